using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Sentry cannon Battle Object
/// </summary>
public class SentryCannon : AttackerBattleMapObject
{
    bool? _enabled;
    private bool _idlePlayed;

    /// <summary>
    /// Finds the target on map as enemy unit.
    /// </summary>
    public override void SearchForTarget()
    {
        // Clears the previous target first, so when Targets is empty the cannon is left with no
        // target at all.
        ResetTargetAndCoord();

        // The first unit of the favourite type wins; if no unit is of that type, the first entry
        // in Targets is used.
        if (Targets.Count > 0)
        {
            MapObjectType fav = GetFavouriteTarget();
            MapObject target = Targets[0];
            for (int i = 0; i < Targets.Count; ++i)
            {
                if (TargetIsUnitAndFavourite(Targets[i], GetFavouriteTarget()))
                {
                    target = Targets[i];
                    break;
                }
            }

            SetTargetAndSplashCoord(target);
        }
    }

    /// <summary>
    /// Invoke only if object is not revealed.
    /// </summary>
    public override void Reveal()
    {
        if (MonoSingleton<App>.isInstantinated == false)
        {
            return;
        }

        // A null _enabled means the object has never been shown or hidden yet. In Builder mode
        // EnableObject always runs again, so the model is shown even when the cached flag says it
        // already is.
        if (!_enabled.HasValue || _enabled.Value == false || App.get.AppState == AppState.Builder)
        {
            _enabled = EnableObject();
        }
    }

    /// <summary>
    /// Invoke only if object is not hidden.
    /// </summary>
    public override void Hide()
    {
        if (MonoSingleton<App>.isInstantinated == false)
        {
            return;
        }

        // This mirrors Reveal: it is skipped only when the cannon is already known to be hidden,
        // and Builder mode always forces DisableObject to run.
        if (!_enabled.HasValue || _enabled.Value == true || App.get.AppState == AppState.Builder)
        {
            // _enabled is stored as the inverse of what DisableObject returns, so a successful
            // disable leaves it false.
            _enabled = !DisableObject();

        }
    }

    /// <summary>
    /// Turret only can triggered to cannon
    /// </summary>
    public override void CheckDistanceAndSetTargetForTurret(Unit unit, long time)
    {
        Vector2 dist = GetTrueDistance(unit);

        if (CheckDistanceToPosition(dist))
        {
            if (!Targets.Contains(unit))
            {
                Targets.Add(unit);
            }

            // The first unit that comes in range pops the cannon up. LastActionAt never moves
            // backwards, so an earlier timestamp cannot reset the action timer.
            if (!Triggered)
            {
                LastActionAt = Math.Max(time, LastActionAt);
                SetState(new TriggeredState(this), false);
            }
            else
            {
                if (ObjState is SearchingForTargetState)
                {
                    SetTargetAndActivationState(unit, time);
                }
            }
        }
        else
        {
            // A unit that leaves range is dropped from Targets even when it was never in the list.
            Targets.Remove(unit);
        }
    }

    public override bool CheckDistanceToPosition(Vector2 pos)
    {
        Vector3 startPosTrue = GetFixedPosition(Position, Width, Height);
        Vector2 startPos = new Vector2(startPosTrue.x, startPosTrue.z);

        // While hidden, only TriggerRadius counts and there is no minimum. After triggering, the
        // unit must lie between MinAttackRange and AttackRange.
        int radius = Triggered ? AttackRange : TriggerRadius;
        int lowerRadius = Triggered ? MinAttackRange : 0;
        // The distance is rounded half away from zero before the comparison. For example, 5.5
        // becomes 6, so it fails when AttackRange is 5.
        float distance = (float)Math.Round(Vector2.Distance(pos, startPos), MidpointRounding.AwayFromZero);

        return distance <= radius && distance >= lowerRadius;
    }

    public override void EnableCurrentStateEffects()
    {
        base.EnableCurrentStateEffects();
        if (MonoSingleton<App>.isInstantinated == false) return;

        // The cannon is shown in Builder mode, while it is being built, and in battle or replay
        // except in the idle, freeze and wait-for-normal states.
        bool visible = App.get.AppState == AppState.Builder ||
            GetObjStateBasedOnState(true) is BuildingProcessState ||
            (App.get.BattleOrReplay() &&
            !((ObjState is FreezeState) ||
            (ObjState is WaitForNormalState) ||
            (ObjState is TurretIdleState)));

        if (visible)
        {
            Reveal();
        }
        else
        {
            // This hides the cannon only when it has never been toggled or is flagged
            // enabled. An object already flagged hidden is left as it is.
            if (!_enabled.HasValue || _enabled.Value == true)
            {
                Hide();
            }
        }
    }



    /// <summary>
    /// Get the next animation for current state
    /// </summary>
    /// <returns>Next animation item</returns>
    public override string GetAnimationForCurrentState()
    {
        string animationName = base.GetAnimationForCurrentState();

        bool isBattle = MonoSingleton<App>.isInstantinated && App.get.BattleOrReplay();
        if (ObjState is TriggeredState)
        {
            animationName = SelectRandomAnimation(ActivationAnimationsList);
        }
        else if (!isBattle || GetObjStateBasedOnState(true) is BuildingProcessState)
        {
            // The idle animation is picked only once per instance, and later calls fall back to
            // the base animation.
            if (!_idlePlayed)
            {
                _idlePlayed = true;
                animationName = SelectRandomAnimation(IdleAnimationsList);
            }
        }
        // When the object has neither animation item, an empty name is returned so that nothing is
        // played.
        return AnimationItem == null && BasicAnimationItem == null ? string.Empty : animationName;
    }

    /// <summary>
    /// Sets the cannon to battle and after triggered state.
    /// </summary>
    /// <param name="time">Timestamp.</param>
    public void SetTriggered(long time)
    {
        LastActionAt = time;
        SetState(new TriggeredState(this), false);
    }
}
