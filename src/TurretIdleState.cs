/*
 * Idle behavior for an attacker: it rotates the turret toward random nearby points at random
 * intervals. A non-attacker gets no action. Leaving clears the planned action and stops any
 * rotation.
 */
using UnityEngine;

public class TurretIdleState : GameObjectState
{
	long _minTimeBetweenRotates = 5000;
	long _maxTimeBetweenRotates = 15000;

	bool _firstTime = true;
	
	public TurretIdleState(MapObject obj) : base(obj)
	{
	}

	protected override bool DoNotCallInBattle()
	{
		return true;
	}

	public override void Leave()
	{
		_obj.NextAction = null;
		AttackerBattleMapObject attacker = _obj as AttackerBattleMapObject;
		if (attacker != null)
		{
			attacker.StopRotating();
		}
	}
	
	public override void UpdateAction()
	{
		AttackerBattleMapObject attacker = _obj as AttackerBattleMapObject;

		if (attacker != null)
		{
			// The long bounds convert to float, so this picks a float in 5000..15000 and truncates
			// it to long.
			long delay = (long)Random.Range(_minTimeBetweenRotates, _maxTimeBetweenRotates);
			// On the first plan only, turrets flagged to rotate around on idle start with no
			// delay.
			if (_firstTime && ((AttackerBattleMapObject)_obj).TurretRotationAroundOnIdle)
			{
				delay = 0;
			}
			// The target comes from a random position around the object, using its larger
			// footprint side as range and the map size as bound.
			var p = Int2.GetRandomPosOnRange(_obj.Position, Mathf.Max(_obj.Width, _obj.Height), MapView.MapSize);
			
			// Scheduled from the current server time, unlike the states that plan from
			// LastActionAt.
			_obj.NextAction = new AIAction(
				MonoSingleton<SyncQueue>.get.serverTime + delay,
				p.ToVector3_XZ(),
				attacker.RotateTurret,
				delay);
			_firstTime = false;		
		}
		else
		{
			_obj.NextAction = null; // not allow building to do anything in idle state
		}
	}
}
