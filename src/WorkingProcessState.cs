/*
 * State that overrides both Update and UpdateAction with empty bodies, so the base per-frame
 * update and action planning are both skipped.
 */
using UnityEngine;

public class WorkingProcessState : GameObjectState
{
	public WorkingProcessState(MapObject obj) : base(obj) 
	{
	}
		
	public override void Update()
	{
		// отключаем обновление анимации
	}
	
	public override void UpdateAction()
	{
		
	}
}
