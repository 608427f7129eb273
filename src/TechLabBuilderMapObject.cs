/*
 * Reads the statue placed in this lab and the player's statue count from the world model, choosing
 * the visit world, the opponent world or the player's own world from the app state. While the lab
 * is in a working process state, the lab view is colored by the current statue's type. Otherwise
 * the view is reset to None. In builder mode a hint bubble offers Deploy when the lab is full, or
 * Create when some statue can be built. Whether a statue can be built is cached until
 * OnStateChanged or ResetCanBuildValue marks the cache dirty.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TechLabBuilderMapObject : BuilderMapObject
{
	/// <summary>
	/// Starts true so the first CanBuildStatue call computes a value instead of returning the
	/// default false.
	/// </summary>
	private bool _canBuildDirty = true;

	private bool _canBuildValue;

	/// <summary>
	/// Visit reads the visited world and battle or replay reads the opponent's world. Every other
	/// state reads the player's own world.
	/// </summary>
	public static int GetStatuesCount()
	{
		if (MonoSingleton<App>.Get.AppState == AppState.Visit)
		{
			return ClassSingleton<LibModel>.Get.GetFromVisitWorldNoDry("user", "resources", "statues");
		}
		if (MonoSingleton<App>.Get.BattleOrReplay())
		{
			return ClassSingleton<LibModel>.Get.GetFromOpponentWorldNoDry("user", "resources", "statues");
		}
		return ClassSingleton<LibModel>.Get.Get("user", "resources", "statues");
	}

	public int GetMaxStatues()
	{
		// Returns 0 when the MaxStatues property is absent.
		return (int)DictionaryUtils.GetValueOrDefault<string, object>(this.Properties, "MaxStatues", 0);
	}

	public StatueItemData GetCurrentStatue()
	{
		int statueCode;
		if (MonoSingleton<App>.Get.AppState == AppState.Visit)
		{
			statueCode = ClassSingleton<LibModel>.Get.GetFromVisitWorldNoDry("map", this.ObjectId.ToString(), "statue");
		}
		else if (MonoSingleton<App>.Get.BattleOrReplay())
		{
			statueCode = ClassSingleton<LibModel>.Get.GetFromOpponentWorldNoDry("map", this.ObjectId.ToString(), "statue");
		}
		else
		{
			statueCode = ClassSingleton<LibModel>.Get.Get("map", this.ObjectId.ToString(), "statue");
		}
		// The buff code and value are read with the plain Get, not with the visit or opponent
		// variants used for the statue code above.
		StatueItemData statueDataByCode = AllStatues.GetStatueDataByCode(statueCode, null);
		int buffCode = this.GetBuffCode();
		int buffValue = this.GetBuffValue();
		// Buff texts are filled only when the stored buff code maps to a config item; otherwise
		// the statue data keeps whatever texts it already had.
		if (LibProcessor.GetConfigItemByCode(buffCode) != null)
		{
			statueDataByCode.BuffText = Statue.GetBuffText(buffCode, buffValue);
			statueDataByCode.ShortBuffText = Statue.GetShortBuffText(buffCode, buffValue);
		}
		return statueDataByCode;
	}

	public int GetBuffValue()
	{
		return ClassSingleton<LibModel>.Get.Get("map", this.ObjectId.ToString(), "statue_buff_value");
	}

	public int GetBuffCode()
	{
		return ClassSingleton<LibModel>.Get.Get("map", this.ObjectId.ToString(), "statue_buff_code");
	}

	public override void OnStateChanged()
	{
		// Invalidates the cached CanBuildStatue result before the base handling runs.
		this._canBuildDirty = true;
		base.OnStateChanged();
	}

	protected override void GameObjectChanged()
	{
		base.GameObjectChanged();
		// A new GameObject brings a new view controller, which has to be given the current color
		// and working state.
		this.UpdateControllerState();
	}

	public override void EnableCurrentStateEffects()
	{
		base.EnableCurrentStateEffects();
		this.UpdateControllerState();
	}

	private void UpdateControllerState()
	{
		// Only the working state shows a statue color. A null current statue leaves the controller
		// unchanged.
		if (this.ObjState is WorkingProcessState)
		{
			StatueItemData currentStatue = this.GetCurrentStatue();
			if (currentStatue != null)
			{
				this.SetTechLabControllerState(currentStatue.Type);
			}
		}
		else
		{
			this.SetTechLabControllerState(StatueType.None);
		}
	}

	public override void DisableCurrentStateEffects()
	{
		base.DisableCurrentStateEffects();
		// Only the working state sets a statue color, so a reset is issued only in that state.
		if (this.ObjState is WorkingProcessState)
		{
			this.SetTechLabControllerState(StatueType.None);
		}
	}

	private void SetTechLabControllerState(StatueType type)
	{
		if (this.GameObject != null)
		{
			TechLabViewController componentInChildren = this.GameObject.GetComponentInChildren<TechLabViewController>();
			if (componentInChildren != null)
			{
				componentInChildren.SetColorAndWorkingByCrystalType(type);
			}
		}
	}

	public override void UpdateHintBubble()
	{
		// Shown only after the tutorial, in builder mode, when the lab is not selected, has a
		// transform, and is neither building nor working. The state must then be Full, or Normal
		// or WaitForNormal with a buildable statue. Because of short-circuiting, CanBuildStatue is
		// evaluated only in those last two states.
		if (ClassSingleton<LibModel>.Get.TutorialCompleted() && !(this.ObjState is BuildingProcessState) && !(this.ObjState is WorkingProcessState) && (this.ObjState is FullState || ((this.ObjState is NormalState || this.ObjState is WaitForNormalState) && this.CanBuildStatue())) && !this.Selected && MonoSingleton<App>.Get.AppState == AppState.Builder && this.ObjectTransform != null)
		{
			// The bubble is requested from the pool once and reused on later calls until it is
			// returned.
			if (this._hintBubble == null)
			{
				this._hintBubble = ObjectsPool.instance.request_obj_instance("800002", "1", this.GameObject.transform.position, Quaternion.identity, ObjectPrefabType.Bubble);
			}
			// The pool can hand back null; in that case nothing is shown on this call.
			if (this._hintBubble == null)
			{
				return;
			}
			base.SetBubbleRotationScript(this._hintBubble, this.BubbleOffset, true, null);
			HintBubble component = this._hintBubble.GetComponent<HintBubble>();
			if (this.ObjState is FullState)
			{
				component.UpdateHint(GlobalConstants.BubblesStrings.Deploy, string.Empty);
			}
			else
			{
				component.UpdateHint(GlobalConstants.BubblesStrings.Create, string.Empty);
			}
		}
		else if (this._hintBubble != null)
		{
			// When any condition fails, an existing bubble goes back to the pool.
			this.ReturnHintBubbleToPool();
		}
	}

	/// <summary>
	/// True when any statue list of any type holds an unlocked entry. For example, {A: [locked,
	/// locked], B: [unlocked]} gives true, and an empty dictionary gives false. The result is
	/// cached.
	/// </summary>
	private bool CanBuildStatue()
	{
		if (!this._canBuildDirty)
		{
			return this._canBuildValue;
		}
		// The flag is cleared before computing, and both return paths store their result in
		// _canBuildValue.
		this._canBuildDirty = false;
		Dictionary<StatueType, List<StatueItemData>> allStatues = AllStatues.GetAllStatues(this);
		if (allStatues.Count > 0)
		{
			using (Dictionary<StatueType, List<StatueItemData>>.Enumerator enumerator = allStatues.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					KeyValuePair<StatueType, List<StatueItemData>> current = enumerator.Current;
					if (current.Value.Find((StatueItemData s) => !s.Locked) != null)
					{
						this._canBuildValue = true;
						return this._canBuildValue;
					}
				}
			}
		}
		this._canBuildValue = false;
		return this._canBuildValue;
	}

	public void ResetCanBuildValue()
	{
		this._canBuildDirty = true;
	}
}
