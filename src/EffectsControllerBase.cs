/*
 * Gives effect controllers a null-tolerant calling surface. Each extension method checks the
 * controller reference and forwards to the matching virtual Impl method, so callers can hold an
 * unassigned controller without testing it. EffectsControllerBase supplies empty defaults for
 * every hook, and subclasses override only the events they react to.
 */
using UnityEngine;

public static class EffectsControllerBaseHelper
{
	public static void StartAttackRepeatableEffects(this EffectsControllerBase in_controller)
	{
		// Unity's overloaded comparison also treats a destroyed component as null here, so calls
		// on a destroyed controller are skipped.
		if(in_controller != null)
		{
			in_controller.StartAttackRepeatableEffectsImpl();
		}
	}
	
	public static void StopAttackRepeatableEffects(this EffectsControllerBase in_controller)
	{
		if(in_controller != null)
		{
			in_controller.StopAttackRepeatableEffectsImpl();
		}
	}

	public static void StartAttackContinuousffects(this EffectsControllerBase in_controller)
	{
		if(in_controller != null)
		{
			in_controller.StartAttackContinuousffectsImpl();
		}
	}
	
	public static void StopAttackContinuousffects(this EffectsControllerBase in_controller)
	{
		if(in_controller != null)
		{
			in_controller.StopAttackContinuousffectsImpl();
		}
	}

	public static void OnTargetChange(this EffectsControllerBase in_controller, Unit in_attacker)
	{
		if(in_controller != null)
		{
			in_controller.OnTargetChangeImpl(in_attacker);
		}
	}

	public static void OnAnimationChange(this EffectsControllerBase in_controller, MapObject in_target, string animationName)
	{
		if(in_controller != null)
		{
			in_controller.OnAnimationChangeImpl(in_target, animationName);
		}
	}

	/// <summary>
	/// As an extension method this runs only when called explicitly through a controller reference;
	/// it forwards to OnDestroyImpl and is not Unity's destroy message.
	/// </summary>
	public static void OnDestroy(this EffectsControllerBase in_controller)
	{
		if(in_controller != null)
		{
			in_controller.OnDestroyImpl();
		}
	}
		
	public static void OnGUISetup(this EffectsControllerBase in_controller, MapObject in_logicMapObject)
	{
		if(in_controller != null)
		{
			in_controller.OnGUISetupImpl(in_logicMapObject);
		}
	}

	public static void OnStartSpecialMoveEffect(this EffectsControllerBase in_controller, MapObject in_logicMapObject)
	{
		if(in_controller != null)
		{
			in_controller.OnStartSpecialMoveEffectImpl(in_logicMapObject);
		}
	}

	public static void OnStopSpecialMoveEffect(this EffectsControllerBase in_controller, MapObject in_logicMapObject)
	{
		if(in_controller != null)
		{
			in_controller.OnStopSpecialMoveEffectImpl(in_logicMapObject);
		}
	}
}

public class EffectsControllerBase : MonoBehaviour 
{
	public virtual void StartAttackRepeatableEffectsImpl()
	{}
	
	public virtual void StopAttackRepeatableEffectsImpl()
	{}
	
	public virtual void StartAttackContinuousffectsImpl()
	{}
	
	public virtual void StopAttackContinuousffectsImpl()
	{}
	
	public virtual void OnTargetChangeImpl(Unit in_attacker)
	{}

	/// <summary>
	/// OnChildEffectInitImpl has no forwarding helper in EffectsControllerBaseHelper, so callers
	/// invoke it directly.
	/// </summary>
	public virtual void OnChildEffectInitImpl()
	{}

	public virtual void OnAnimationChangeImpl (MapObject in_target, string animationName)
	{}

	public virtual void OnDestroyImpl()
	{}

	public virtual void OnStartSpecialMoveEffectImpl(MapObject obj)
	{}
	
	public virtual void OnStopSpecialMoveEffectImpl(MapObject obj)
	{}

	public virtual void OnGUISetupImpl(MapObject in_logicMapObject)
	{}

}
