/*
 * Waits a random 100 to 999 units of server time, since the int Random.Range excludes its maximum,
 * and then calls the object's ReadyForNormalState. The action is planned only once per state
 * instance, and DoNotCallInBattle returns true.
 */
using UnityEngine;

public class WaitForNormalState : GameObjectState 
{
	const int MIN_STOPPED_TIME = 100;
	const int MAX_STOPPED_TIME = 1000;
	
	bool _actionPlanned;
	
	public WaitForNormalState(MapObject obj) : base(obj)
	{
	}
	
	protected override bool DoNotCallInBattle()
	{
		return true;
	}
	
	public override void UpdateAction()
	{
		if (_actionPlanned)
			return;
	
		int delay = UnityEngine.Random.Range(MIN_STOPPED_TIME, MAX_STOPPED_TIME);
		_obj.NextAction = new AIAction(
			MonoSingleton<SyncQueue>.get.serverTime +  delay,
			_obj.Position.ToVector3_XZ(),
			_obj.ReadyForNormalState,
			delay);
		
		_actionPlanned = true;
	}
}
