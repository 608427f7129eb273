/*
 * Makes an attacker map object perform its switch action on a timer. Entering and leaving call the
 * object's switch-state hooks. Each UpdateAction plans the next AIAction: a delayed begin action
 * when SwitchDelay is set and the delay is not yet active, otherwise a regular switch every
 * SwitchPeriod. Effects and sound are skipped while a delayed switch is active.
 */
using UnityEngine;

public class SwitchingState : GameObjectState
{
	Vector3 _lastRotateTo = Vector3.zero;
	public SwitchingState(MapObject obj) : base(obj) 
	{
	}
		
	public override void Enter()
	{
		_obj.EnterSwitchState();
		base.Enter();
	}
	
	public override void Leave()
	{
		_obj.LeaveSwitchState();
		base.Leave();
	}
	
	//if this is delay - no sound
	protected override void ApplyEffectsAndSound()
	{
		AttackerBattleMapObject attacker = _obj as AttackerBattleMapObject;
		if (attacker != null && attacker.SwitchDelay > 0 && attacker.DelaySwitch)
		{
			return;
		}
		base.ApplyEffectsAndSound();
	}		
	
	
	public override void UpdateAction()
	{	
		AttackerBattleMapObject attacker = _obj as AttackerBattleMapObject;
		if (attacker == null)
		{
			return;
		}
		
		
		// Delay phase: the begin action runs SwitchDelay after the last action, and its period
		// covers the delay plus one switch period. A delay of 500 and a period of 2000 give 2500.
		if (attacker.SwitchDelay > 0 && !attacker.DelaySwitch)
		{
			PlanSwitchAction(attacker, attacker.SwitchDelay, attacker.DelaySwitchBegin, attacker.SwitchDelay + attacker.SwitchPeriod, true);
		}
		else
		{
			PlanSwitchAction(attacker, attacker.SwitchPeriod, attacker.Switch, attacker.SwitchPeriod, false);
		}
	}
	
	void PlanSwitchAction(AttackerBattleMapObject attacker, long actionlength, CallbackL action, long actionPeriod, bool updateRotateTo)
	{
		Unit unit = attacker as Unit;
		Vector3 pos;
		if (unit != null)
		{
			unit.UnitCheckMovementRotation();
			pos = unit.GetPositionWithOffset();
			if (updateRotateTo)
			{
				// The rotation target is refreshed only when planning the delay phase. Regular
				// switches reuse the stored value, which is zero until then.
				_lastRotateTo = unit.GetRotateTo();
			}
		}
		else
		{
			pos = attacker.Position.ToVector3_XZ();
		}
		
		// Scheduled relative to the object's LastActionAt, not the current server time.
		_obj.NextAction = new AIAction(_obj.LastActionAt + actionlength, pos, action, actionPeriod, false, false, true, _lastRotateTo);
	}
}
