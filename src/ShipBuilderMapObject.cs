/*
 * Drives a builder-base object that shows energy state. It picks a hint bubble and a progress
 * bubble from the user's energy, the pending recharges and a configured limit, and caches whether
 * a repair action would succeed. Recharges and the user's energy give EnergyAndRecharges, which
 * GetLimit turns into EnergyToLimit, the hint text and the progress text. Selecting the object
 * swaps its materials to a looked-up shader and animates a color along a curve read once from a
 * template prefab. Deselecting or releasing the GameObject stops that highlight.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Builder unit MapObject
/// </summary>
public class ShipBuilderMapObject : BuilderMapObject
{
	public static Int2 BuilderPosition = new Int2(-33, -38);
    const string SHIP_SELECT_PREFAB_NAME = "SelectHiglightEffectHelper";
    const string HIGLIGHT_SHADER_NAME = "FXGL/UnlitMainColored(s+4)";
    const string HIGHLIGHT_LEVEL_SHADER_PROPETRY_NAME = "_Color";

    /// <summary>
    /// Cached result of CanBeActivated. Null means not computed yet, and ResetCanBeActivated sets
    /// it back to null so the next call runs the action again.
    /// </summary>
    bool? _canBeActivated;

    /// <summary>
    /// Cached components of the current progress bubble. Both are cleared in
    /// ReturnProgressBubbleToPool, so a later bubble from the pool is looked up afresh.
    /// </summary>
    ObjectPropertiesCommon _progressBubbleProps;
    TimerScript _progressBubbleTimerScript;
    Job m_HiglightRoutineJob;
    HashSet<Material> m_materialSet = null;
    int m_higlightValueShaderPropID;
    AnimationCurve m_highlightCurve = null;
    Shader m_higlightShader = null;
    /// <summary>
    /// Set at the start of the first TryPrepareHiglightRes call, before the lookups run, so the
    /// template, shader and property id are fetched at most once even if the template is missing.
    /// </summary>
    bool m_higlightResPrepared = false;

    /// <summary>
    /// Updates the hint bubble only if it very necessary.
    /// </summary>
    public override void UpdateHintBubble()
    {
        // A bubble is shown only after the tutorial, for class 90100 or 90200, in builder mode
        // while the object is not selected, building or working. Every other case falls through to
        // return any existing bubble to the pool.
        if (ClassSingleton<LibModel>.get.TutorialCompleted())
        {
            if(ClassId == 90100 || ClassId == 90200)
            {
                if (!Selected && !(ObjState is BuildingProcessState) && !(ObjState is WorkingProcessState) && App.get.AppState == AppState.Builder && ObjectTransform != null)
                {
                    // An existing bubble is reused. If the pool hands back none, the method
                    // returns with no bubble.
                    if(_hintBubble == null) _hintBubble = ObjectsPool.instance.request_obj_instance("800002", "1", GameObject.transform.position, Quaternion.identity, ObjectPrefabType.Bubble);

                    if (_hintBubble == null)
                    {
                        return;
                    }

                    SetBubbleRotationScript(_hintBubble, BubbleOffset);

                    HintBubble hintBubbleScript = _hintBubble.GetComponent<HintBubble>();
                    // Class 90200 shows Activate or NotActivated from the cached CanBeActivated
                    // result. Class 90100 shows Ready or Recharge from the energy total.
                    if (ClassId == 90200)
                    {
                        if(CanBeActivated())
                        {
                            hintBubbleScript.UpdateHint(GlobalConstants.BubblesStrings.Activate, string.Empty);
                        }
                        else
                        {
                            hintBubbleScript.UpdateHint(GlobalConstants.BubblesStrings.NotActivated, string.Empty);
                        }
                    }
                    else
                    {
						if (FullOrFullRechargeInProgress()) 
						{
							hintBubbleScript.UpdateHint (GlobalConstants.BubblesStrings.Ready, string.Empty);
						}
						else 
						{
							hintBubbleScript.UpdateHint (GlobalConstants.BubblesStrings.Recharge, string.Empty);
						}
                    }
					return;
                }
            }
        }

        if (_hintBubble != null)
        {
            ReturnHintBubbleToPool();
        }
    }

    /// <summary>
    /// Checks energy needed for robot activation.
    /// </summary>
    /// <returns><c>true</c>, if possible, <c>false</c> otherwise.</returns>
    public bool CanBeActivated()
    {
        if (_canBeActivated.HasValue)
        {
            return _canBeActivated.Value;
        }
        // The action is built from the object's code, state, id and the UpgradeTo property, which
        // is 0 when absent. An empty or null error string from Execute counts as success.
        RepairAction action = new RepairAction(Code, this.State, ObjectId, (int)DictionaryUtils.GetValueOrDefault(Properties, "UpgradeTo", 0));
        string err = action.Execute(true, true, true, true);

        _canBeActivated = string.IsNullOrEmpty(err);
        return _canBeActivated.Value;
    }

    public void ResetCanBeActivated()
    {
        _canBeActivated = null;
    }

    /// <summary>
    /// Gets the energy recharges count.
    /// </summary>
    /// <returns>The energy recharges count.</returns>
    public int Recharges()
    {
        return ClassSingleton<LibModel>.get.Get("map", ObjectId.ToString(), "recharges");
    }

    public bool FullOrFullRechargeInProgress()
    {
        // True once energy plus pending recharges reaches the limit: limit 10, energy 7 and
        // recharges 3 give 0, so true. Full compares energy alone.
        return EnergyToLimit() <= 0;
    }

    public bool Full()
    {
        return MonoSingleton<UserInfo>.get.energy >= GetLimit();
    }

    public static int GetLimit()
    {
        // The limit comes from the config item of the upgrade code stored for class 90100, so
        // every instance shares it. It is 0 when that config item is missing.
        int code = ClassSingleton<LibModel>.get.Get("user", "upgrades", 90100.ToString());
        Dictionary<string, object> configItem = LibProcessor.GetConfigItemByCode(code);
        if (configItem == null)
        {
            return 0;
        }

        return (int)DictionaryUtils.GetValueOrDefault(configItem, "energy_limit", 0);
    }

    public int EnergyAndRecharges()
    {
        return MonoSingleton<UserInfo>.get.energy + Recharges();
    }

    public int EnergyToLimit()
    {
        return GetLimit() - EnergyAndRecharges();
    }

    public string[] GetAvailablePerks()
    {
       
        // While building, the buildable classes come from the config of the UpgradeFrom code, or
        // the object's own Code when that is absent. Otherwise, or when that config is missing,
        // they come from this object's Properties. The result is null when the entry is absent or
        // is not a string array.
        if(ObjState is BuildingProcessState)
        {
            int codeFrom = (int)DictionaryUtils.GetValueOrDefault(Properties, "UpgradeFrom", Code);
            Dictionary<string, object> configItem = LibProcessor.GetConfigItemByCode(codeFrom);
            if (configItem != null)
            {
                return DictionaryUtils.GetValueOrDefault(configItem, "CanBuildClasses", null) as string[];
            }
        }
        return DictionaryUtils.GetValueOrDefault(Properties, "CanBuildClasses", null) as string[];
    }

    protected override void SetupIconForProgress()
    {
        if(_progressBubbleProps == null)
        {
            //not cached yet
            _progressBubbleProps = _progressBubble.GetComponent<ObjectPropertiesCommon>();
        }

        if(_progressBubbleProps == null)
        {
            //failed to find script
            return;
        }

        if (ObjState is WorkingProcessState)
        {
            _progressBubbleProps.BubbleIconGroupTransform.gameObject.SetActive(true);
            _progressBubbleProps.BubbleIcon.Active = true;

            // The icon is set only when the class changes. The else branch resets the marker to
            // -1, so re-entering the working state sets the icon again.
            if (_lastIconClassForProgress != ClassId)
            {
                FormUtility.SetIcon(ref _progressBubbleProps.BubbleIcon, "energy_plus_one", "PureGUI", true);
            }

            _lastIconClassForProgress = ClassId;

            if (_progressBubbleTimerScript == null)
            {
                _progressBubbleTimerScript = _progressBubble.GetComponentInChildren<TimerScript>();
            }

            if (_progressBubbleTimerScript != null)
            {
                _progressBubbleTimerScript.UpdateTimer(GetTotalRechargeTime());
            }
        }
        else
        {
            _lastIconClassForProgress = -1;
            if (_progressBubbleProps.BubbleIconGroupTransform.gameObject.activeSelf)
            {
                _progressBubbleProps.BubbleIconGroupTransform.gameObject.SetActive(false);
            }
        }
    }

    protected override string GetProgressText()
    {
        if (ObjState is BuildingProcessState)
        {
            return base.GetProgressText();
        }
        else
        {
            return string.Format(GlobalConstants.BubblesStrings.BubbleEnergyProgress,
                   MonoSingleton<UserInfo>.get.energy, EnergyAndRecharges());
        }
    }

    int GetTotalRechargeTime()
    {
        if(!(ObjState is WorkingProcessState))
        {
            return 0;
        }

        int recharges = Recharges();
        // At is when the next energy unit arrives. When that time has already passed, 0 is
        // returned.
        int timeTillNextEnergy = At - MonoSingleton<SyncQueue>.get.serverTimeSec;

        if (timeTillNextEnergy <= 0)
        {
            return 0;
        }

        // The unit in progress is covered by timeTillNextEnergy, so only the remaining recharges
        // are multiplied by recharge_time. Example: 3 recharges, recharge_time 600 and 120 s left
        // give 2*600 + 120 = 1320. With a boost and boost_amp 2 the recharge part halves, giving
        // 600 + 120 = 720.
        recharges--;
        int totalTime = recharges * (int)DictionaryUtils.GetValueOrDefault(Properties, "recharge_time", 0);

        if(BoostTill > 0)
        {
            int amp = (int)DictionaryUtils.GetValueOrDefault(Properties, "boost_amp", 1);
            // An amp of 0 is skipped so the division never divides by zero.
            if (amp != 0)
            {
                totalTime /= amp;
            }
        }

        return totalTime + timeTillNextEnergy;
    }

    protected override void ReturnProgressBubbleToPool()
    {
        _progressBubbleProps = null;
        _progressBubbleTimerScript = null;
        base.ReturnProgressBubbleToPool();
    }

    public override void InstantiateMapObject(bool buildingProcessPrefab = false)
    {
        base.InstantiateMapObject(buildingProcessPrefab);
        // Runs after the base instantiation, so the animation controller is taken from the newly
        // created GameObject.
        SetWaitingState();
    }

	public void SetWaitingState()
	{
		if (GameObject != null)
		{
			HyperionAnimationController hyperionAnimationController = GameObject.GetComponent<HyperionAnimationController>();
			if (hyperionAnimationController == null) return;
			hyperionAnimationController.SetHyperionToWaitState();
		}
	}

    protected override void OnSelectedChanged()
    {
        if(Selected)
        {
            StartHiglight();
        }
        else
        {
            ForceStopHiglight();
        }
    }

    public override void ReleaseGameObject(bool immediate = true)
    {
        // The highlight is stopped and its job killed before the base release.
        ForceStopHiglight();
        JobHelper.kill_job(m_HiglightRoutineJob);
        base.ReleaseGameObject(immediate);
    }

    void StartHiglight()
    {
        // A running job means the highlight is already on, so a repeated selection does not
        // restart it.
        if (m_HiglightRoutineJob != null && m_HiglightRoutineJob.running == true)
        {
            return;
        }

        TryPrepareHiglightRes();

        // The material switch manager returns the materials used for the highlight effect. Each
        // gets the highlight shader before the color animation job starts.
        m_materialSet = SubsystemMgrBase<GameObjectMaterialSwitchMgr>.instance.StartMaterialEffectToGameObject(
                GameObject,
                GameObjectMaterialSwitchMgr.EFFECT_TYPE_ENUM.HIGHLIGHT);

        if(m_materialSet != null && m_materialSet.Count > 0)
        {
            foreach(Material m in m_materialSet)
            {
                m.shader = m_higlightShader;
            }
        }
        m_HiglightRoutineJob = Job.make(UpdateHiglightRoutine());
    }

    void ForceStopHiglight()
    {
        if (m_HiglightRoutineJob != null && m_HiglightRoutineJob.running == true)
        {
            m_HiglightRoutineJob.kill();
        }
        SubsystemMgrBase<GameObjectMaterialSwitchMgr>.instance.StopMaterialEffectToGameObject(
                GameObject,
                GameObjectMaterialSwitchMgr.EFFECT_TYPE_ENUM.HIGHLIGHT);
    }

    IEnumerator UpdateHiglightRoutine()
    {
        // The animation lasts as long as the time of the curve's last key. Each frame, the curve
        // value scales white and is written to the color property of every highlight material.
        // Example: a value of 0.3 gives the color (0.3, 0.3, 0.3, 0.3).
        float timeLeft = m_highlightCurve[m_highlightCurve.length - 1].time;
        float currentTime = 0f;
        while (timeLeft >0)
        {
            timeLeft -= Time.deltaTime;
            currentTime += Time.deltaTime;
            float higlightValue = m_highlightCurve.Evaluate(currentTime);
            Color hlColor = Color.white;
            hlColor *= higlightValue;
            if(m_materialSet != null && m_materialSet.Count >0)
            {
                foreach(Material matToPrepareObj in m_materialSet)
                {
                    matToPrepareObj.SetColor(m_higlightValueShaderPropID, hlColor);
                }
            }
            yield return null;
        }
    }

    void TryPrepareHiglightRes()
    {
        if (m_higlightResPrepared == false)
        {
            m_higlightResPrepared = true;
            GameObject selectHiglightTemplate = ResourcesManager.FindPrefabForOtherObj(SHIP_SELECT_PREFAB_NAME);
            if (selectHiglightTemplate != null)
            {
                ObjectHiglightOnSelect siblingScript = selectHiglightTemplate.GetComponent<ObjectHiglightOnSelect>();
                if (siblingScript != null)
                {
                    m_highlightCurve = siblingScript.HighlightCurve;
                }
            }
            // The shader and the property id are resolved by name once and reused by StartHiglight
            // and the coroutine.
            m_higlightShader = Shader.Find(HIGLIGHT_SHADER_NAME);
            m_higlightValueShaderPropID = Shader.PropertyToID(HIGHLIGHT_LEVEL_SHADER_PROPETRY_NAME);
        }
    }

    public override bool IgnoreHighlight()
    {
        return true;
    }
}
