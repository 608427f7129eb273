/*
 * Drives a factory building: its prefab code, animations, hint bubble, progress icon and indicator
 * lights. It also computes production limits and reinforcement cost. Live numbers are read from
 * LibModel by ObjectId from the "map", "user", "factory_units" and reinforce sections. Each
 * factory is new-style or old-style, and that choice picks between per-object limits and per-user,
 * per-production-type limits. The factory links to a research center, military base and units lab.
 * It pushes its working flag to the units lab and asks the military base to refresh its lights.
 * GameObjectChanged resets the gate controller and then refreshes the lights.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class FactoryBuilderMapObject : BuilderMapObject
{
    /// <summary>
    /// Scale returned by GetBSLocalScale; the static accessor lets callers read it without an
    /// instance.
    /// </summary>
    public static readonly Vector3 FACTORY_BS_LOCAL_SCALE = new Vector3(2.5f, 1.8f, 1.8f);

    public MapObject ResearchCenter;
    public MapObject MilitarBase;
    public MapObject UnitsLab;
    /// <summary>
    /// Cached result of the class lookup done in NewFactory; _inited guards reuse of the cache.
    /// </summary>
    bool _newFactory = false;
    bool _inited = false;

    protected override void HideBacklayer() { }
    protected override void ShowBacklayer() { }
    /// <summary>
    /// Hide and show do nothing; the backlayer segment is only registered with BackPlateRenderMgr,
    /// and only when CanContainBacklayer allows it.
    /// </summary>
    protected override void InitBacklayer()
    {
        if (CanContainBacklayer())
        {
            BackPlateRenderMgr.instance.RegisterBacklayerSegment(this);
        }
    }

    protected override void InitBacklayerOnInstantiate(bool buildingProcessPrefab)
    {
        // Both building-process and normal prefabs register the same way, so the flag is not used.
        InitBacklayer();
    }

    protected override void GameObjectChanged()
    {
        if (GameObject != null)
        {
            // Gates are reset on the new model before the base handling, and lights are set after
            // it.
            FactoryController fc = GameObject.GetComponent<FactoryController>();
            if (fc != null)
            {
                fc.ResetGates();
            }
        }
        
        base.GameObjectChanged();
        SetLights();
    }

    /// <summary>
    /// A building-process prefab uses the UpgradeTo code, and a missing or zero value falls back to
    /// Code. In builder mode the builder_suffix is appended, so UpgradeTo 121 with suffix "_b"
    /// gives "121_b"; outside builder mode it gives "121".
    /// </summary>
    public override string FindPrefabCode(bool buildingProcessPrefab = false)
    {
        int upgToCode = buildingProcessPrefab ? (int)DictionaryUtils.GetValueOrDefault(Properties, "UpgradeTo", Code) : Code;
        if (upgToCode == 0)
        {
            upgToCode = Code;
        }
        if (MonoSingleton<App>.get.AppState == AppState.Builder)
        {
            return string.Format("{0}{1}", upgToCode.ToString(), DictionaryUtils.GetValueOrDefault(Properties, "builder_suffix", string.Empty));
        }
        return upgToCode.ToString();
    }

    protected override ResourceType GetConsumingResourceInWorkingState()
    {
        return GetConsumingResourceByUnitByParamName("out");
    }

    public int UnitsLabId
    {
        get
        {
            // Read from the LibModel map entry of this object; GetCanBuildUnits treats zero as no
            // lab.
            return ClassSingleton<LibModel>.get.GetFromOurWorldNoDry("map", ObjectId.ToString(), "units_lab_id");
        }
    }

    public int UnitsLabCode
    {
        get
        {
            return ClassSingleton<LibModel>.get.GetFromOurWorldNoDry("map", ObjectId.ToString(), "lab_code");
        }
    }

    public string ProductionType
    {
        get
        {
            // Empty when the property is absent; the hint bubble and limit lookups compare it with
            // "units" and "perks".
            if (Properties.ContainsKey("production_type"))
            {
                return Properties["production_type"].ToString();
            }
            return string.Empty;
        }
    }

    public bool Stopped
    {
        get
        {
            // True only when the stored value is exactly 1.
            return ClassSingleton<LibModel>.get.Get("map", ObjectId.ToString(), "stopped") == 1;
        }        
    }

    public override string GetAnimationForCurrentState()
    {
        string animationName = string.Empty;
        // A stopped factory idles even while in WorkingProcessState, and other states get no
        // animation. The name is discarded when neither animation item exists.
        if (ObjState is WorkingProcessState && !Stopped)
        {
            animationName = SelectRandomAnimation(WorkingAnimationsList);
        } else if (ObjState is NormalState || Stopped)
        {
            animationName = SelectRandomAnimation(IdleAnimationsList);
        }
        return (AnimationItem == null && BasicAnimationItem == null) ? string.Empty : animationName;
    }

    public override void EnableCurrentStateEffects()
    {
        // Freeze transforms are enabled first, so the last branch can switch them off again for
        // stopped, building, cancelled, frozen or waiting factories.
        EnableFreezeTransformsIfNeeded();
        SetWorkStateForUnitsLabBuilderMapObject();
        if (ObjState is WorkingProcessState)
        {
            CheckWorkingTransforms();
        }
        else if (
            Stopped
            || ObjState is BuildingProcessState || ObjState is BuildingCancelState || ObjState is FreezeState || ObjState is WaitForNormalState)
        {
            DisableFreezeTransforms();
        }        
    }

    public void SetWorkStateForUnitsLabBuilderMapObject()
    {
        if (UnitsLab != null)
        {
            UnitsLabBuilderMapObject ul = UnitsLab as UnitsLabBuilderMapObject;
            if (ul != null)
            {
                // The linked lab is told only whether this factory is working; links of another
                // type are ignored.
                ul.SetWorkState(ObjState is WorkingProcessState);
            }
        }
    }

    protected override Vector3 GetBSLocalScale()
    {
        return GetBSLocalScaleStatic();
    }

    public static Vector3 GetBSLocalScaleStatic()
    {
        return FACTORY_BS_LOCAL_SCALE;
    }

    void CheckWorkingTransforms()
    {
        // A working but stopped factory keeps its working transforms off.
        if (Stopped)
        {
            DisableWorkingTransforms();
        } else
        {
            EnableWorkingTransforms();
        }
    }

    public override void UpdateHintBubble()
    {
        // A bubble is wanted after the tutorial when the factory is stopped, when a unit factory
        // can produce but is idle, or when a perk factory is idle.
        if (ClassSingleton<LibModel>.get.TutorialCompleted() && ((Stopped
            || (CanProduce() && !(ObjState is WorkingProcessState) && ProductionType == "units"))
            || (!(ObjState is WorkingProcessState) && ProductionType == "perks")))
        {
            // It is also shown only in builder mode, when unselected, not under construction, and
            // with a model present. Otherwise an existing bubble goes back to the pool.
            if (!Selected && !(ObjState is BuildingProcessState) && MonoSingleton<App>.get.AppState == AppState.Builder && ObjectTransform != null)
            {
                // The bubble is fetched from the pool once and reused on later updates.
                if (_hintBubble == null)
                {
                    _hintBubble = ObjectsPool.instance.request_obj_instance("800002", "1",
                        GameObject.transform.position, Quaternion.identity, ObjectPrefabType.Bubble);
                }
                if (_hintBubble == null)
                {
                    return;
                }
                SetBubbleRotationScript(_hintBubble, BubbleOffset, true);
                HintBubble hb = _hintBubble.GetComponent<HintBubble>();
                // Perk factories show Full or Produce from the perk capacity check; unit factories
                // show Stopped or Produce.
                if (ProductionType == "perks")
                {
                    if (!CanProducePerks())
                    {
                        hb.UpdateHint(GlobalConstants.BubblesStrings.Full, string.Empty);
                    }
                    else
                    {
                        hb.UpdateHint(GlobalConstants.BubblesStrings.Produce, string.Empty);
                    }
                } else
                {
                    if (Stopped)
                    {
                        hb.UpdateHint(GlobalConstants.BubblesStrings.Stopped, string.Empty);
                    }
                    else
                    {
                        hb.UpdateHint(GlobalConstants.BubblesStrings.Produce, string.Empty);
                    }
                }
            }
            else
            {
                if (_hintBubble != null)
                {
                    ReturnHintBubbleToPool();
                }
            }
        }
        else
        {
            if (_hintBubble != null)
            {
                ReturnHintBubbleToPool();
            }
        }
    }

    public bool NewFactory
    {
        get
        {
            if (!_inited)
            {
                // True when the object's classes include "new_factory".
                _newFactory = Array.IndexOf(Classes, "new_factory") != -1;
            }
            return _newFactory;
        }
    }

    public int GetLimit()
    {
        int limit = 0;
        // New factories use a per-object limit from the map; older ones share the user's limit for
        // their production type.
        if (NewFactory)
        {
            limit = ClassSingleton<LibModel>.get.Get("map", ObjectId.ToString(), "limit");
        } else
        {
            limit = ClassSingleton<LibModel>.get.Get("user", "limits", ProductionType);
        }
        return limit;
    }

    public bool CanProduce()
    {
        if (NewFactory)
        {
            // New factories count the line plus finished units. Older ones compare only the
            // finished count, so count 4 with limit 5 still allows production.
            return GetCurrentUnits() < GetLimit();
        } else
        {
            int unitsCount = ClassSingleton<LibModel>.get.Get("user", ProductionType, "count");
            int lim = GetLimit();
            return unitsCount < lim;
        }
    }

    bool CanProducePerks()
    {
        int unitsCount = ClassSingleton<LibModel>.get.Get("user", ProductionType, "count");
        int lim = ClassSingleton<LibModel>.get.Get("user", "limits", ProductionType);
        int productionCount = ClassSingleton<LibModel>.get.Get("user", ProductionType, "production");
        // Units in production count too: count 3 plus production 2 against limit 5 means full.
        bool isFull = unitsCount + productionCount >= lim;
        return !isFull;
    }

    protected override void SetupIconForProgress()
    {
        // Requires _progressBubble to be set; returns quietly if it lacks ObjectPropertiesCommon.
        ObjectPropertiesCommon objProps = _progressBubble.GetComponent<ObjectPropertiesCommon>();
        if (objProps == null)
        {
            return;
        }
        if (ObjState is WorkingProcessState)
        {
            objProps.BubbleIconGroupTransform.gameObject.SetActive(true);
            objProps.BubbleIcon.Active = true;
            int classId = -1;            
            classId = ClassSingleton<LibModel>.get.Get("map", ObjectId.ToString(), "out");            
            // The icon is rebuilt only when the output class changes. Resetting the cache to -1
            // outside the working state makes the next working state set the icon again.
            if (classId != -1 && _lastIconClassForProgress != classId)
            {
                FormUtility.SetIcon(ref objProps.BubbleIcon, classId, "PureGUI");
            }
            _lastIconClassForProgress = classId;
        } else
        {
            _lastIconClassForProgress = -1;
            if (objProps.BubbleIconGroupTransform.gameObject.activeSelf)
            {
                objProps.BubbleIconGroupTransform.gameObject.SetActive(false);
            }
        }
    }

    public int Line()
    {
        return ClassSingleton<LibModel>.get.Get("map", ObjectId.ToString(), "line");
    }

    public int Total()
    {
        return ClassSingleton<LibModel>.get.Get("factory_units", ObjectId.ToString(), "total");
    }

    public int GetCurrentUnits()
    {
        if (NewFactory)
        {
            // New factories add the production line and finished total; older ones add the user's
            // count and in-production units for the production type.
            return Line() + Total();
        }
        else
        {
            return ClassSingleton<LibModel>.get.Get("user", ProductionType, "count") + ClassSingleton<LibModel>.get.Get("user", ProductionType, "production");
        }
    }

    /// <summary>
    /// Maps unit ids to counts from our_world's reinforce entry for this object. Keys that are not
    /// integers are skipped, and a missing entry gives an empty dictionary. Values must be boxed
    /// ints for the cast.
    /// </summary>
    public Dictionary<int, int> GetReinforce()
    {
        Dictionary<int, int> result = new Dictionary<int, int>();
        Dictionary<string, object> reinforce = DictionaryUtils.GetValueOrDefault(ClassSingleton<LibModel>.get.our_world, "reinforce",
            null) as Dictionary<string, object>;
        if (reinforce == null)
        {
            return result;
        }
        Dictionary<string, object> factoryReinforce = DictionaryUtils.GetValueOrDefault(reinforce, ObjectId.ToString(), null) as Dictionary<string, object>;
        if (factoryReinforce == null)
        {
            return result;
        }
        int val;
        foreach (KeyValuePair<string, object> kvp in factoryReinforce)
        {
            if (int.TryParse(kvp.Key, out val))
            {
                result.Add(val, (int)kvp.Value);
            }
        }
        return result;
    }

    public Dictionary<int, int> GetFactoryUnits()
    {
        Dictionary<int, int> result = new Dictionary<int, int>();
        // Same shape as GetReinforce, but read from LibModel.world rather than our_world.
        Dictionary<string, object> factoryUnits = DictionaryUtils.GetValueOrDefault(ClassSingleton<LibModel>.get.world, "factory_units",
            null) as Dictionary<string, object>;
        if (factoryUnits == null)
        {
            return result;
        }
        Dictionary<string, object> factoryUnitsObj = DictionaryUtils.GetValueOrDefault(factoryUnits, ObjectId.ToString(), null) as Dictionary<string, object>;
        if (factoryUnitsObj == null)
        {
            return result;
        }
        int val;
        foreach (KeyValuePair<string, object> kvp in factoryUnitsObj)
        {
            if (int.TryParse(kvp.Key, out val))
            {
                result.Add(val, (int)kvp.Value);
            }
        }
        return result;
    }

    /// <summary>
    /// Returns a result with only Factory set when nothing is queued. Otherwise, for each unit id
    /// it finds the user's upgrade code and its config, then sums Cost times count per resource and
    /// BuildTime times count into Time. For example, 3 units at cost 50 and BuildTime 10 add 150 to
    /// that resource and 30 to Time. Units without config are skipped.
    /// </summary>
    public ReinforceData GetReinforceCostAndTime()
    {
        ReinforceData result = new ReinforceData();
        Dictionary<int, int> reinforce = GetReinforce();
        result.Factory = this;
        if (reinforce.Count == 0)
        {
            return result;
        }
        result.ReinforceUnits = reinforce;
        result.ReinforceCost = new Dictionary<ResourceType, CostValueType>();
        foreach (KeyValuePair<int, int> kvp in reinforce)
        {
            int upgradeCode = ClassSingleton<LibModel>.get.Get("user", "upgrades", kvp.Key.ToString());
            Dictionary<string, object> upg = LibProcessor.GetConfigUnitByCode(upgradeCode);
            if (upg == null)
            {
                continue;
            }
            // The resource type is parsed by name from the config's "Resource" field; the starting
            // value is zero.
            CostValueType cost = new CostValueType(0, (ResourceType)(int)Enum.Parse(typeof(ResourceType), upg["Resource"].ToString()));
            if (!result.ReinforceCost.ContainsKey(cost.Type))
            {
                result.ReinforceCost[cost.Type] = cost;
            }
            // CostValueType is a reference type here, so the entry stored on first sight of a
            // resource accumulates later additions in place.
            result.ReinforceCost[cost.Type].Value += ((int)upg["Cost"]) * kvp.Value;

            result.Time += ((int)upg["BuildTime"]) * kvp.Value;
        }
        return result;
    }

    public void OpenGate()
    {
        // Does nothing without a model or gate controller.
        if (GameObject == null)
        {
            return;
        }
        FactoryController lg = GameObject.GetComponent<FactoryController>();
        if (lg == null)
        {
            return;
        }
        lg.PlayOpenGateAnimation();
    }

    public void SetLights()
    {
        if (GameObject == null)
        {
            return;
        }
        FactoryController lg = GameObject.GetComponent<FactoryController>();
        if (lg == null)
        {
            return;
        }
        ColorsValues col = GetIndicatorColor();
        lg.LightColor = col;
        // A linked military base refreshes its own lights after this factory's color is set.
        MilitaryBaseBuilderMapObject mbBms = MilitarBase as MilitaryBaseBuilderMapObject;
        if (mbBms != null)
        {
            mbBms.SetLights();
        }
    }

    public ColorsValues GetIndicatorColor()
    {
        ColorsValues colV = ColorsValues.Gray;
        // Battle and replay show gray.
        if (MonoSingleton<App>.get.BattleOrReplay())
        {
            colV = ColorsValues.Gray;
        }
        else
        {
            Dictionary<string, object> context = (MonoSingleton<App>.get.AppState == AppState.Builder) ? ClassSingleton<LibModel>.get.our_world : ClassSingleton<LibModel>.get.visit_world;
            Dictionary<string, object> cWorld = ClassSingleton<LibModel>.get.world;
            ClassSingleton<LibModel>.get.world = context;
            if (Total() == GetLimit())
            {
                colV = ColorsValues.Green;
            }
            else if (GetCurrentUnits() == GetLimit())
            {
                colV = ColorsValues.Yellow;
            }
            else
            {
                colV = ColorsValues.Red;
            }
            ClassSingleton<LibModel>.get.world = cWorld;
        }
        return colV;
    }

    protected override Vector3 GetUpgradeBubblePosition()
    {
        Vector3 bblPos = base.GetUpgradeBubblePosition();
        // The upgrade bubble sits one unit further back on z than the base position.
        bblPos.z -= 1;
        return bblPos;
    }

    public List<string> GetCanBuildUnits()
    {
        // Own CanBuildClasses come first; the lab's classes are appended only when lab id and code
        // are non-zero and the lab config exists. Duplicates are kept.
        string[] str = DictionaryUtils.GetValueOrDefault(Properties, "CanBuildClasses", null) as string[];
        List<string> result = new List<string>();
        if(str != null)
        {
            result.AddRange(str);
        }
        int unitsLabId = UnitsLabId;
        if(unitsLabId == 0)
        {
            return result;
        }
        int unitsLabCode = UnitsLabCode;
        if(unitsLabCode == 0)
        {
            return result;
        }
        Dictionary<string, object> lab = LibProcessor.GetConfigItemByCode(unitsLabCode);
        if(lab == null)
        {
            return result;
        }
        string[] str2 = DictionaryUtils.GetValueOrDefault(lab, "CanBuildClasses", null) as string[];
        if(str2 == null)
        {
            return result;
        }
        result.AddRange(str2);
        return result;
    }

    internal override bool IgnoreResChangedSound()
    {
        return true;
    }
}
