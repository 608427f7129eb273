/*
 * Hero place for builder and visit mode. It caches its effect view controller and shows the linked
 * hero's level in its name bubble. It reads its map record to decide whether it defends and which
 * hero code sits on it. Each state change calls SetHeroState. That sends the linked hero to regen
 * at the place's fixed position while the place is broken, working or not defending, otherwise
 * stops the hero in builder mode, and then updates the visual effect.
 */
using System;
using System.Collections.Generic;
using Object = System.Object;
using UnityEngine;

//------------------------------------------------------
public class HeroplaceBuilderMapObject : BuilderMapObject, IHeroplaceMapObject
{
	public const float CENTER_HEIGHT_FOR_HERO = 0.3f;

	protected bool m_viewControllerInited = false;
	protected HeroplaceEffectViewController m_viewController = null;
	
	/// <summary>
	/// The hero tied to this place. While it is null, the level text is empty and state changes
	/// skip the hero update.
	/// </summary>
	public MapObject LinkedHero=null;
	
	public void TryInitViewController()
	{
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

	protected override void ResetViewController()
	{
		m_viewControllerInited = false;
		m_viewController = null;
	}

	public override string GetStringLevel()
	{
		if (LinkedHero != null)
		{
			var heroProps = LinkedHero.Properties;
			var heroLevel = (int) heroProps.GetValueOrDefault("level", 0);
			// Example: hero level 3 gives a leading space followed by the formatted level. Level 0
			// or a missing level gives an empty string.
			var level = heroLevel > 0 ? " " + string.Format(GlobalConstants.ShopStrings.LevelFormat, heroLevel.ToString()) : string.Empty;
			return level;
		}
		else
		{
			return string.Empty;
		}
	}
		
	protected override void UpdateNameLevel(NameLevelBubble nameLevelBubbleScript)
	{
		if(nameLevelBubbleScript == null)
		{
			return;
		}
		
		bool needShowLevel = false;
		int level = 0;
		if(LinkedHero != null)
		{
			level = (int) LinkedHero.Properties.GetValueOrDefault("level", 0);
			needShowLevel = level > 0;
		}
		// The localized header wins. When it is null or empty, the Name property is used instead.
		string localizedTextHeader = L10N.GetLocalizedL10NInfoClassIdOrCode(ClassId.ToString(), Code.ToString(), "shop_item_");
		nameLevelBubbleScript.UpdateNameLevel (!String.IsNullOrEmpty(localizedTextHeader) ? localizedTextHeader : Properties.GetValueOrDefault("Name", string.Empty).ToString(), level, needShowLevel);
	}
	
	protected override void DefaultSelectedSound()
	{
		if(Selected)
		{
			MapObjPlay3DSound(string.Format("{0}.{1}", "buildings", "tap_heroplace"));
		}
	}
	
	public override void Clear ()
	{
		if(m_viewController != null)
		{
			m_viewController.SetupEffectType(HeroplaceEffectViewController.HeroplaceEffectStateEnum.DISABLE);
		}
		
		base.Clear ();
	}
	
	protected override void AfterInstantiate()
	{
		base.AfterInstantiate();
		// Forces the next TryInitViewController call to look up the component on the newly
		// instantiated GameObject.
		m_viewControllerInited = false;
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
		
		// Visit mode reads the visited player's world, and every other state reads the player's
		// own world.
		Dictionary<string, System.Object> world = ClassSingleton<LibModel>.Get.our_world;
        if (MonoSingleton<App>.Get.AppState == AppState.Visit)
        {
            world = ClassSingleton<LibModel>.Get.visit_world;
        }
		
		bool defendActive = true;
		ClassSingleton<LibModel>.Get.ExecuteOnWorld(world, () => defendActive = ClassSingleton<LibModel>.Get.Get("map", ObjectId.ToString(), "dont_defend") == 0);

		return defendActive;
	}
	
	public int GetHeroCode()
	{
		Dictionary<string, System.Object> world = ClassSingleton<LibModel>.Get.our_world;
        if (MonoSingleton<App>.Get.AppState == AppState.Visit)
        {
            world = ClassSingleton<LibModel>.Get.visit_world;
        }
		
		int heroId = 0;
		// Two lookups in the same world: the map record gives the hero id, which then keys the
		// heroes table to get the code.
		ClassSingleton<LibModel>.Get.ExecuteOnWorld(world, () => heroId = ClassSingleton<LibModel>.Get.Get("map", ObjectId.ToString(), "hero_id"));
		
		var heroCode = 0;
		ClassSingleton<LibModel>.Get.ExecuteOnWorld(world, () => heroCode = ClassSingleton<LibModel>.Get.Get("heroes", heroId.ToString(), "code"));
		
		return heroCode;
	}
	
	public bool SpecialIsBuildingOrUpgrade()
	{
		GameObjectState objState = GetObjStateBasedOnState(true);
		return objState is WorkingProcessState;
	}

	public bool IsRegenOrUpgradeState()
	{
		var objState = GetObjStateBasedOnState(true);
		return objState is BrokenState || objState is WorkingProcessState;
	}
	
	public override Int2 GetEntrancePoint()
	{
		var fixedPosition = GetFixedPosition(Position, Width, Height);

		if (!IsRegenOrUpgradeState() && !IsDefendState())
		{
			fixedPosition.y += Height/2 + Height%2 - 1;
		}

		return new Int2(fixedPosition.x, fixedPosition.z, true);
    }

	public override void OnStateChanged ()
	{
		if(LinkedHero != null)
		{
			SetHeroState();
		}
		base.OnStateChanged();
	}

	public void SetHeroState()
	{
		// Does nothing unless the App singleton exists and is in builder or visit mode, or when
		// LinkedHero is not a Hero.
		if(!MonoSingleton<App>.isInstantinated || !MonoSingleton<App>.Get.BuilderOrVisit())
		{
			return;
		}
		
		Hero linkedHero = LinkedHero as Hero;
		if(linkedHero == null)
		{
			return;
		}

		var objState = GetObjStateBasedOnState(true);
		// IsDefendState is false for any non-normal state, so a normal place that does not defend
		// also sends the hero to regen at the fixed position.
		if (objState is BrokenState || objState is WorkingProcessState || !IsDefendState())
		{
			var fixedPosition = GetFixedPosition(Position, Width, Height);
			linkedHero.SetRegenState(new Int2(fixedPosition.x, fixedPosition.z, true));
		}
		else if (
			!(linkedHero.ObjState is BuilderSceneStoppedState) &&
			!(linkedHero.ObjState is RoamingState))
		{
			linkedHero.SetBuilderStoppedState();
		}
		else
		{
			// Reached when the hero is already stopped in the builder scene or roaming. Its state
			// is kept and only its hitpoints bubble is refreshed.
			linkedHero.UpdateHitpointsBubble(true);
		}
		
		// Runs on every path past the early returns.
		HeroplaceHelperMapObject.SetVisualEffect(this, objState);
	}

	public override MapObjectType GetObjectType()
    {
        return MapObjectType.Heroplace;
    }

    internal override bool IgnoreResChangedSound()
    {
        return true;
    }

	internal override bool IgnoreBrokenStateSoundOnLeave()
	{
		return true;
	}
}
