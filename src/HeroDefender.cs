/*
 * Defending hero that waits at its heroplace until a target comes within the heroplace's range or
 * it takes damage, then activates. The first time its HP falls below half, it casts its perk once,
 * enabling class-specific effects for classes 6000 and 6100 through the Atlas and Kratos helpers.
 * The perk lasts for the perk's AttackSpeed. It is turned off both by a Job polling server time
 * and by checks on each move and attack.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class HeroDefender : UnitTargeted
{
    private const int HP_PERCENT_TO_CAST_ABILITY = 50;

    public MapObject Heroplace;

    private HeroPerk _heroPerk;
    private long _disablePerkAt;
    private Job _disableHeroPerkEffectJob;

    public override void SetStateAfterDeployed()
    {
        SetState(new DefenderHeroWaitingState(this));
    }

    public override void Deploy(long time)
    {
        IsDeployed = true;
        LastActionAt = time;
        _deployTime = time;
        OnUnitMoved();

        // Each deployed defender takes the next value of the shared counter as its UnitIndex, so
        // consecutive defenders get consecutive indices.
        BattleLogBuilder.Instance().DefendersDeployed = BattleLogBuilder.Instance().DefendersDeployed + 1;
        UnitIndex = BattleLogBuilder.Instance().DefendersDeployed;

        UpdatePositionOffset();
        SyncModelPositionWithPositionOnce();

        OnMovingToPosition(Position);

        SetStateAfterDeployed();

        Vector3 pathPos = Vector3.zero;
        // Without a next point, the model is turned toward the world origin.
        if (NextPoint != null)
        {
            pathPos = NextPoint.ToVector3_XZ();
        }

        RotateModel(pathPos);
    }

    public override void SetTarget(MapObject target, long time)
    {
        if (ObjState is DefenderHeroWaitingState)
        {
            HeroplaceBattleMapObject heroPlace = Heroplace as HeroplaceBattleMapObject;
            if (heroPlace == null)
            {
                return;
            }

            // While waiting, targets outside the heroplace's range or rejected by FilterTarget are
            // ignored.
            if (heroPlace.CheckDistanceToPosition(target.Position.ToVector2()) && !FilterTarget(target))
            {
                SetTargetAndSplashCoord(target);
                ActivateHero(time);
            }
        }
        else
        {
            base.SetTarget(target, time);
        }
    }

    private void ActivateHero(long time)
    {
        // Keeps LastActionAt from moving backward.
        LastActionAt = System.Math.Max(LastActionAt, time);
        SetState(new ActivationState(this));
    }

    protected override void AfterInstantiate()
    {
        base.AfterInstantiate();

        ResetHeroController();
    }

    private void ResetHeroController()
    {
        // Other class ids have no hero controller to reset.
        switch (ClassId)
        {
            case 6000:
                ResetAtlasController();
                break;
            case 6100:
                ResetKratosController();
                break;
            default: break;
        }
    }

    private void DisableHeroPerkEffect()
    {
        switch (ClassId)
        {
            case 6000:
                DisableAtlasPerkEffect(_heroPerk);
                break;
            case 6100:
                DisableKratosPerkEffect(_heroPerk);
                break;
            default: break;
        }
    }

    protected override void ResetViewController()
    {
        ResetHeroController();
        _heroPerk = null;
    }

    public override void ReceiveDamage(int damage, long time, bool splash, int attackerCode, bool attacker)
    {
        base.ReceiveDamage(damage, time, splash, attackerCode, attacker);
        
        // Integer percent: HP 499 of 1000 gives 49 and casts; HP 500 gives 50 and does not.
        if (HeroPerkUsed == false && IsDestroyed == false && DeployedAndAlive() &&
            GetHeroPerkCode() > 0 && HP * 100 / HPMax < HP_PERCENT_TO_CAST_ABILITY)
        {
            // Marked as used before the perk is created, so a failed creation is not retried.
            HeroPerkUsed = true;

            _heroPerk = MapObject.CreateUnit(GetHeroPerkCode(), string.Empty) as HeroPerk;
            if (_heroPerk == null)
            {
                return;
            }
            
            _heroPerk.CastPerkOnHero(this, time);
            // The perk's AttackSpeed serves as its duration.
            _disablePerkAt = time + _heroPerk.AttackSpeed;
            CastDefenderHeroPerk(time);

            StartDisablePerkEffectJob();

            UpdateHitpointsBubble(false);
        }

        // Any hit wakes a waiting hero, even one that does not trigger the perk.
        if(ObjState is DefenderHeroWaitingState)
        {
            ActivateHero(time);
        }
    }
    
    private void CastDefenderHeroPerk(long time)
    {
        switch (ClassId)
        {
            case 6000:
                CastPerkAtlas(true, time);
                EnableAtlasPerkEffect(_heroPerk);
                break;
            case 6100:
                CastPerkKratos(true, time);
                EnableKratosPerkEffect(_heroPerk);
                break;
            default: break;
        }
    }

	public override void MoveToNextPoint(long time)
	{
        CheckAndResetHeroPerk(time);

        base.MoveToNextPoint(time);
    }

    public override void Attack(long time)
    {
        CheckAndResetHeroPerk(time);

        base.Attack(time);
    }

    private void CheckAndResetHeroPerk(long time)
    {
        // Runs on every move and attack once the disable time has passed while a perk object is
        // held.
        if (time >= _disablePerkAt && _heroPerk != null)
        {
            _heroPerk.ResetPerkOnHero(this, time);
            DisableHeroPerkEffect();
        }
    }

    public override void Clear()
    {
        JobHelper.kill_job(_disableHeroPerkEffectJob);

        base.Clear();
    }

    private void StartDisablePerkEffectJob()
    {
        // A previous disable job is killed, so only one is pending.
        JobHelper.kill_job(_disableHeroPerkEffectJob);
        _disableHeroPerkEffectJob = new Job(DisablePerkEffectRoutine());
    }

    private IEnumerator DisablePerkEffectRoutine()
    {
        // Polls server time each frame, so the effect ends on the synced clock rather than on
        // frame time.
        while (SyncQueue.get.serverTime < _disablePerkAt)
        {
            yield return null;
        }
        
        DisableHeroPerkEffect();
    }
}
