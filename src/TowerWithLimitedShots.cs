/*
 * A defensive attacker whose shots are limited by a stored attacks-left count, read from the
 * visit, opponent or own world depending on the app state. Each Attack fires only while the battle
 * attack counter is below that count. It then refreshes the fill level, runs the AfterAttackCheck
 * hook and freezes the object once the count is used up. Subclasses can rename the stored fields
 * and supply fill visuals. In builder mode a Reload bubble appears while the tower is not full.
 */
using UnityEngine;

public class TowerWithLimitedShots : AttackerBattleMapObject
{
	/// <summary>
	/// Virtual so that subclasses can read their shot count from a different stored field.
	/// </summary>
	public virtual string GetAttacksLeftFieldName()
	{
		return "attacks_left";
	}

	public virtual string GetMaxAttacksFieldName()
	{
		return "max_attacks";
	}

	public int AttacksLeft()
	{
		if (MonoSingleton<App>.Get.AppState == AppState.Visit)
		{
			return ClassSingleton<LibModel>.Get.GetFromVisitWorldNoDry("map", this.ObjectId.ToString(), this.GetAttacksLeftFieldName());
		}
		if (MonoSingleton<App>.Get.BattleOrReplay())
		{
			return ClassSingleton<LibModel>.Get.GetFromOpponentWorldNoDry("map", this.ObjectId.ToString(), this.GetAttacksLeftFieldName());
		}
		return ClassSingleton<LibModel>.Get.Get("map", this.ObjectId.ToString(), this.GetAttacksLeftFieldName());
	}

	public int MaxAttacks()
	{
		return Config.GetBuffedValueForItem(base.ClassId, this.GetMaxAttacksFieldName(), this.Properties, this.IsOurWorldForProperty(), 0, false);
	}

	/// <summary>
	/// Subtracts shots already fired this battle from the stored count; for example, 5 left and
	/// counter 2 gives 3.
	/// </summary>
	public int AttacksLeftInBattle()
	{
		return this.AttacksLeft() - base.AttacksCounter;
	}

	public override void Attack(long time)
	{
		// The attack delay starts whether or not a shot is actually fired below.
		base.DelayAttackBegin();
		if (base.AttacksCounter < this.AttacksLeft())
		{
			base.Attack(time);
		}
		// Runs even when no shot was fired, so a tower that has used up its shots still freezes.
		this.CheckAttacks();
	}

	protected void CheckAttacks()
	{
		this.UpdateFillLevel(true);
		this.AfterAttackCheck();
		// For example, with 3 attacks left and a counter of 3, the tower enters FreezeState.
		if (base.AttacksCounter >= this.AttacksLeft())
		{
			base.SetState(new FreezeState(this), false);
		}
	}

	public override void UpdateHintBubble()
	{
		// The Reload bubble shows only after the tutorial, in builder mode, when the tower is not
		// full, not selected, not building, and has a transform.
		if (ClassSingleton<LibModel>.Get.TutorialCompleted() && !this.Full() && !this.Selected && !(this.ObjState is BuildingProcessState) && MonoSingleton<App>.Get.AppState == AppState.Builder && this.ObjectTransform != null)
		{
			if (this._hintBubble == null)
			{
				this._hintBubble = ObjectsPool.instance.request_obj_instance("800002", "1", this.GameObject.transform.position, Quaternion.identity, ObjectPrefabType.Bubble);
			}
			if (this._hintBubble == null)
			{
				return;
			}
			base.SetBubbleRotationScript(this._hintBubble, this.BubbleOffset, true, null);
			HintBubble component = this._hintBubble.GetComponent<HintBubble>();
			component.UpdateHint(GlobalConstants.BubblesStrings.Reload, string.Empty);
		}
		else if (this._hintBubble != null)
		{
			this.ReturnHintBubbleToPool();
		}
	}

	protected virtual void AfterAttackCheck()
	{
	}

	public virtual float GetFillLevel()
	{
		// Fraction of the buffed maximum still available in battle; for example, 3 remaining of a
		// maximum of 6 gives 0.5.
		return this.AttacksLeftInBattle() / (float)this.MaxAttacks();
	}

	public void UpdateFillLevel(bool in_smooth)
	{
		this.UpdateFillLevelImpl(this.GetFillLevel(), in_smooth);
	}

	public virtual void UpdateFillLevelBySelectTool()
	{
	}

	public virtual void UpdateFillLevelImpl(float in_lvl, bool in_smooth)
	{
	}

	/// <summary>
	/// Compares the stored count with the buffed maximum and ignores shots fired in the current
	/// battle.
	/// </summary>
	public bool Full()
	{
		return this.AttacksLeft() == this.MaxAttacks();
	}
}
