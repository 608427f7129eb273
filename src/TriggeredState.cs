/*
 * State for a triggered map object. Entering marks a SentryCannon as triggered, and each update
 * schedules the attacker's Trigger action TriggerTime after its last action. A non-attacker is
 * moved to FreezeState instead. Leaving rewinds the animation after the base leave runs.
 */
using UnityEngine;

public class TriggeredState : GameObjectState
{
	public TriggeredState(MapObject obj) : base(obj) 
	{
	}
		
	public override void Enter()
	{
		var cannon = _obj as SentryCannon;
		if (cannon != null)
		{
			cannon.Triggered = true;
		}
		base.Enter();
	}
	
	public override void Leave()
	{
		base.Leave();
		_obj.RewindAnimationOnKey(true);
	}
	
	public override void UpdateAction()
	{
		var attacker = _obj as AttackerBattleMapObject;
		if (attacker != null)
		{
			_obj.NextAction = new AIAction(attacker.LastActionAt + attacker.TriggerTime, attacker.Position.ToVector3_XZ(), attacker.Trigger, attacker.TriggerTime);
		}
		else
		{
			_obj.SetState(new FreezeState(_obj));
		}
	}
	
	public override string SoundPostfixOnEnter
	{
		get
		{
			return "triggered";
		}
	}
}
