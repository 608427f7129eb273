/*
 * Attacking hero unit that adds player control, perk handling and builder-scene behaviour on top
 * of Unit. The player may redirect the hero a limited number of times (user_controls).
 * SaveHeroControlTarget stores the chosen object and shows a pooled marker bubble with ground
 * circles, and SelectControlledTarget forces the unit path toward it. While that object stays
 * targetable, defenders are ignored and the normal target bubble is suppressed.
 * HasControlledTarget is polled along these paths and releases the marker once the target can no
 * longer be targeted. In the builder scene the hero regenerates at its heroplace or roams between
 * HeroObjectsForRoaming.
 */
using System;
using System.Collections.Generic;
using PureGUI;
using UnityEngine;
using Random = UnityEngine.Random;


public class Hero : Unit
{
    private bool _heroPerkActive;

    public static Action<Hero> OnHeroReceiveDamage;
    
    private MapObject _heroControlTarget;
    private int _userControlsUsed;
    private GameObject _heroTargetBubble;
    private bool _targetWas;

    private Dictionary<GlobalConstants.HeroType, Vector3> _heroControlBubbleOffsetByType;

    public Hero()
    {
        // Marker bubble offsets by hero type: tanks shift left, damagers right, and other types
        // get none.
        _heroControlBubbleOffsetByType = new Dictionary<GlobalConstants.HeroType, Vector3>
        {
            {GlobalConstants.HeroType.Tank, new Vector3(-0.5f, 0f, 0f)},
            {GlobalConstants.HeroType.Damager, new Vector3(0.5f, 0f, 0f)}
        };
    }

    public MapObject Heroplace;

    public bool HeroPerkActive
    {
        get{ return _heroPerkActive; }
        set{ _heroPerkActive = value; }
    }

    public bool UsedPerk()
    {
        // True both for a hero without a perk code and after its perk was used.
        return GetHeroPerkCode() == 0 || HeroPerkUsed == true;
    }

    public override void CheckAndResetStimpackBuff(long time)
    {
        // An active perk keeps the stimpack buff from being reset.
        if (HeroPerkActive)
        {
            return;
        }

        base.CheckAndResetStimpackBuff(time);
    }

    public List<MapObject> HeroObjectsForRoaming;
    
    public int UserControls
    {
        get { return (int) Properties.GetValueOrDefault("user_controls", 0); }
    }
    
    public MapObject HeroControlTarget
    {
        get { return _heroControlTarget; }
    }

    public int UserControlsUsed
    {
        get { return _userControlsUsed; }
    }
    
    public void SaveHeroControlTarget(MapObject target)
    {
        // Null, untargetable or repeated targets are ignored, so re-selecting the same object does
        // not recreate the marker.
        if (target == null || target.CanBeTarget() == false || target == HeroControlTarget)
        {
            return;
        }

        // Lets HasControlledTarget release the marker once this target dies.
        _targetWas = true;
        _heroControlTarget = target;

        RequestHeroTargetBubble(target);
    }

    private void RequestHeroTargetBubble(MapObject target)
    {
        if (target == null || target.GameObject == null)
        {
            return;
        }

        var position = GetFixedPosition(target.Position, target.Width, target.Height);
        CreateRadiusEffect(position, target);

        // The pooled bubble is requested once, then moved for later targets until it is released.
        if (_heroTargetBubble == null)
        {
            _heroTargetBubble = ObjectsPool.instance.request_obj_instance("HeroControlBubble",
                "1", position, Quaternion.identity, ObjectPrefabType.Bubble);
        }

        if (_heroTargetBubble == null)
        {
            return;
        }

        SetupHeroControlTargetBubble(position);
        
        HeroControlBubble controller = _heroTargetBubble.GetComponent<HeroControlBubble>();
        controller.SetupAndShow(ClassId);
    }

    private void CreateRadiusEffect(Vector3 position, MapObject target)
    {
        // Raised 0.01 so the circles sit just above the ground plane.
        position.y += 0.01f;
        var groundCircles = ObjectsPool.instance.request_effect_instantiation("ground_circles", "1", position, Quaternion.identity);
        if (groundCircles != null)
        {
            var circlesEffect = groundCircles.GetComponent<GroundCirclesEffect>();
            if (circlesEffect != null)
            {
                circlesEffect.UpdateScaleCurveMultiplier(target.Width);
            }                
        }
    }
    
    private void SetupHeroControlTargetBubble(Vector3 position)
    {
        _heroTargetBubble.transform.position = position;
        
        PureWidget widget = _heroTargetBubble.GetComponent<PureWidget>();
        if (widget != null)
        {
            widget.Transform.SetNeedRefreshPosition();
        }
        
        BubblesRotation rotationController = _heroTargetBubble.GetComponent<BubblesRotation>();
        // With no transform to follow, the bubble stays at the fixed world position.
        rotationController.obj_transform = null;
        rotationController.no_obj_transform_position = position;
        rotationController.bubble_offset = GetHeroControlBubbleOffset();
        rotationController.AutoScaling = true;
    }
    
    protected override void TargetUpdateBubble(MapObject target)
    {
        // While a controlled target is alive, the regular target bubble is not updated.
        if (HasControlledTarget())
        {
            return;
        }
        
        base.TargetUpdateBubble(target);
    }

    private Vector3 GetHeroControlBubbleOffset()
    {
        // Unmapped classes and hero types missing from the offset table get no offset.
        if (GlobalConstants.HeroClassToHeroType.ContainsKey(ClassId) == false)
        {
            return Vector3.zero;
        }
		
        GlobalConstants.HeroType heroType = GlobalConstants.HeroClassToHeroType[ClassId];
        return  _heroControlBubbleOffsetByType.GetValueOrDefault(heroType, Vector3.zero);
    }

    private void ReleaseHeroTargetBubble()
    {
        if (_heroTargetBubble == null)
        {
            return;
        }

        ObjectsPool.instance.disable_obj(_heroTargetBubble, "HeroControlBubble", "1", ObjectPrefabType.Bubble);
        _heroTargetBubble = null;
    }

    protected override bool IgnoreDefenders()
    {
        if (HasControlledTarget())
        {
            return true;
        }

        return base.IgnoreDefenders();
    }

    public override void Clear()
    {
        ClearControlledTarget();
        
        base.Clear();
    }

    public void ClearControlledTarget()
    {
        _heroControlTarget = null;
        ReleaseHeroTargetBubble();
    }

    protected override void OnDestroyed(long time)
    {
        ReleaseHeroTargetBubble();
        
        base.OnDestroyed(time);
    }

    public bool HasControlledTarget()
    {
        // Checked on every call; the release below runs once, when a previously saved target stops
        // being targetable.
        var controlledTargetIsAlive = HeroControlTarget != null && HeroControlTarget.CanBeTarget();
        
        if (_targetWas && !controlledTargetIsAlive)
        {
            _targetWas = false;
            ReleaseHeroTargetBubble();
        }
        
        return controlledTargetIsAlive;
    }

    internal void SelectControlledTarget(long time)
    {
        if (HasControlledTarget() == false)
        {
            return;
        }

        UnitPath path = UnitPath.GetPathMap(Code);
        // The path is forced toward the chosen target before being recomputed; PathChangedHandler
        // then widens the wave radius for it.
        path.SetForceTargetAndPriorityPoint(HeroControlTarget);

        PathChangedHandler();
		SetStateAfterDeployed();
    }

    public override void PathChangedHandler()
    {
        if(HasControlledTarget())
        {
            UnitPath path = UnitPath.GetPathMap(Code);
            path.UseDoubleWaveRadius();
        }

        base.PathChangedHandler();
    }

    /// <summary>
    /// Можно ли выполнить действие по перетаскиванию цели для персонажа.
    /// </summary>
    public bool CanPerformUserControl()
    {
        // Example: with user_controls 2, a third request is refused after two IncrementControlUsed
        // calls.
        return IsDestroyed == false && _userControlsUsed < UserControls;
    }

    public override void InstantiateUnitInSamePositionAndRotation()
    {
        base.InstantiateUnitInSamePositionAndRotation();

        if (_hitpointsBubble == null)
        {
            return;
        }
        
        Vector3 bonusBubbleOffset = Vector3.zero;
        // The hitpoints bubble is lifted by the unit's vertical position offset.
        bonusBubbleOffset.y = PositionOffset.y;

        SetBubbleRotationScript(_hitpointsBubble, BubbleOffset + bonusBubbleOffset, true);
        UpdateHitpointsBubble();
    }

	public override void ReceiveDamage(int damage, long time, bool splash, int attackerCode, bool attacker)
	{
		// Damage to a destroyed hero is dropped and raises no notification.
		if(IsDestroyed)
		{
			return;
		}

		base.ReceiveDamage (damage, time, splash, attackerCode, attacker);
		// Listeners of the static OnHeroReceiveDamage hear every accepted hit, after the base
		// damage handling.
		NotifyOnHPChange ();
	}

	public void NotifyOnHPChange()
	{
		if (OnHeroReceiveDamage != null)
		{
			OnHeroReceiveDamage(this);
		}
	}

	public void SetBuilderStoppedState() {
        UpdateHitpointsBubble();
		SetState(new BuilderSceneStoppedState(this));
	}

	public void SetRegenState(Int2 targetPos) {
		// Re-entering regen at the same cell hides the hitpoints bubble only when the hero stands
		// on the heroplace entrance while the heroplace is regenerating or upgrading.
		if(ObjState is RegenState && targetPos == Position) {
            HeroplaceBuilderMapObject heroPlace = Heroplace as HeroplaceBuilderMapObject;
            CheckBubble(heroPlace != null && heroPlace.GetEntrancePoint() == Position && heroPlace.IsRegenOrUpgradeState());
            SetState(new RegenState(this));

		} else {
            // Otherwise the hero stops if already at the cell, or roams there.
            if(targetPos == Position) {
                SetStoppedState();
    		} else {
    			SetRoamingToPosition(targetPos);
    		}
		}
	}

    private void CheckBubble(bool disable)
    {
        if (disable)
        {
            ReturnBubbleToPool();
        }
        else
        {
            UpdateHitpointsBubble();
        }
        
    }
	
	public void SetRoamingToPosition(Int2 targetPos) {
        UpdateHitpointsBubble();
		BuildPath(targetPos);
		SetState(new RoamingState(this));
	}

	public override void SetStoppedState() {
        
        HeroplaceBuilderMapObject heroplace = Heroplace as HeroplaceBuilderMapObject;
        
        // Without a heroplace, the current state is kept.
        if(heroplace == null)
        {
            return;
        }

        bool isRegenOrUpgradeState = heroplace.IsRegenOrUpgradeState();
        bool isDefendState = heroplace.IsDefendState();
        // Regen is chosen unless the heroplace is defending and neither regenerating nor
        // upgrading; only that case falls back to the base stopped state.
        if (isRegenOrUpgradeState || isDefendState == false)
        {
            CheckBubble(heroplace != null && heroplace.GetEntrancePoint() == Position && isRegenOrUpgradeState);
            SetState(new RegenState(this));
        }
		else
		{
			base.SetStoppedState();
		}
	}

    public override Int2 GetRallyPosition()
    {
        if(HeroObjectsForRoaming != null && HeroObjectsForRoaming.Count > 0)
        {
            var randomPosition = HeroObjectsForRoaming[Random.Range(0, HeroObjectsForRoaming.Count)];
            Int2 point = new Int2(randomPosition.Position);
            // Shifts to the middle row of the chosen object: Height 3 gives 1 + 1 - 1 = 1, Height
            // 4 gives 2 + 0 - 1 = 1, and Height 1 gives 0.
            point.y += randomPosition.Height / 2 + randomPosition.Height % 2 - 1;
            return point;
        }

        // Null when there is nothing to roam to.
        return null;
    }

    #region casting
    /// <summary>
    /// Начать способность - в т.ч. остановка юнита.
    /// </summary>
    public void StartCasting(long time)
    {
        // Casting is refused unless the hero is deployed and alive.
        if(DeployedAndAlive() == false)
        {
            return;
        }

        // CastPerk runs before the casting state is entered.
        CastPerk();

        SetState(new AttackerHeroCastingState(this));
    }

    /// <summary>
    /// Закончить кастинг и начать бежать дальше.
    /// <param name="time">time</param>
    /// </summary>
    public void SetStateAfterCasting(long time)
    {
        SetState(new MovingState(this));
    }
    #endregion

    protected override void LogDeployAction(long time)
    {
        // Logs a D entry flagged as a hero, with this unit's index and object id.
        BattleLogBuilder.Instance().AddEntryUnit(Code, UnitIndex, time, UnitLogAction.D, IsHero(), Position,
            SquadUnit, null, 0, ObjectId, 0, DeployIgnore, SummonedUnitsCode);
    }

    public virtual void CastPerk()
    {
    }

    public override string GetAnimationForCurrentState()
    {
        string result = base.GetAnimationForCurrentState();

        if (ObjState is AttackerHeroCastingState)
        {
            // During casting, a random working animation replaces the base choice.
            result = SelectRandomAnimation(WorkingAnimationsList);
        }

        // With no animation component at all, no animation name is returned.
        if (AnimationItem == null && BasicAnimationItem == null)
        {
            return string.Empty;
        }

        return result;
    }

    public override void EnableCurrentStateEffects()
    {
        base.EnableCurrentStateEffects();

        if (ObjState is AttackerHeroCastingState)
        {
            // Working transforms are shown only for the casting state and are hidden again when
            // its effects are disabled.
            EnableWorkingTransforms();
        }
    }

    public override void DisableCurrentStateEffects()
    {
        base.DisableCurrentStateEffects();

        if (ObjState is AttackerHeroCastingState)
        {
            DisableWorkingTransforms();
        }
    }

    public virtual void EnablePerkEffect(HeroPerk perk)
    {
    }

    public virtual void DisablePerkEffect(HeroPerk perk)
    {
    }

    public void IncrementControlUsed()
    {
        // Not capped here; CanPerformUserControl compares the count with UserControls.
        _userControlsUsed++;
    }
}
