/*
 * Battle-side hero place. It looks up its effect view controller lazily, once per reset, and
 * disables the effect when cleared. On each state change it sets the visual effect from its state.
 * It reads the opponent's world to decide whether it is defending.
 */
using System;
using Object = System.Object;
using UnityEngine;

public class HeroplaceBattleMapObject : AttackerBattleMapObject, IHeroplaceMapObject
{
	protected bool m_viewControllerInited = false;
	protected HeroplaceEffectViewController m_viewController = null;
	
	public HeroplaceBattleMapObject() 
	{		
	}
	
	public void TryInitViewController()
	{
		// The flag is set even when no controller is found, so a missing component is searched for
		// only once until ResetViewController clears the flag.
		if(m_viewControllerInited) return;
		
		m_viewControllerInited = true;
		if(GameObject != null)
		{
			m_viewController = GameObject.GetComponent<HeroplaceEffectViewController>();
		}
	}
	
	public HeroplaceEffectViewController GetViewController()
	{
		TryInitViewController();
		return m_viewController;
	}

	public override void Clear ()
	{
		if(m_viewController != null)
		{
			m_viewController.SetupEffectType(HeroplaceEffectViewController.HeroplaceEffectStateEnum.DISABLE);
		}
		
		base.Clear ();
	}
	
	protected override void ResetViewController()
	{
		m_viewControllerInited = false;
		m_viewController = null;
	}

	/// <summary>
	/// Определяет, можно ли атаковать/апгрейдить/... Гх#6149
	/// </summary>
	public bool IsDefendState()
	{
		if(!RealStateIsNormal())
		{
			return false;
		}

		bool defendActive = true;
		// Evaluated inside the opponent's world. A dont_defend value of 0 means defending, and any
		// other value means not defending.
		ClassSingleton<LibModel>.Get.ExecuteOnWorld(ClassSingleton<LibModel>.Get.opponent, () => defendActive = ClassSingleton<LibModel>.Get.Get("map", ObjectId.ToString(), "dont_defend") == 0);

		return defendActive;
	}

	public override void OnStateChanged ()
	{
		GameObjectState objState = GetObjStateBasedOnState(true);
		HeroplaceHelperMapObject.SetVisualEffect(this, objState);
		base.OnStateChanged ();
	}
	
	public override MapObjectType GetObjectType()
	{
		return MapObjectType.Heroplace;
	}
}
