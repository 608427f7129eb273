using UnityEngine;

public class WaitingState : GameObjectState
{
	public WaitingState(MapObject obj) : base(obj) 
	{
	}
		
	/// <summary>
	/// Leaving this empty keeps bots inactive while waiting.
	/// </summary>
	public override void UpdateAction()
	{
		// отключаем ботов в этом состоянии
	}
}
