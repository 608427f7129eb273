/*
 * Shows crystal counts for four crystal groups in three sizes each, plus a boost count and a
 * placed-versus-maximum statue count, on labels assigned in the editor. SetupCounters passes its
 * fifteen arguments to the per-group update methods. Each of those writes only its own labels,
 * formatting numbers through PureTextHelper.ToDigitNumber. The fixed caption is set again from
 * GlobalConstants every time the object is enabled. Active reads and writes the PureWidget on the
 * same GameObject.
 */
using PureGUI;
using UnityEngine;

public class CrystalsInfoPanel : MonoBehaviour 
{
	public PureFXFLabelWidget YouHaveTextSprite;
	public PureFXFLabelWidget StatuePlacedTextSprite;

	public PureFXFLabelWidget EntitySmallCrystallsCounterTextSprite;
	public PureFXFLabelWidget EntityMiddleCrystallsCounterTextSprite;
	public PureFXFLabelWidget EntityBigCrystallsCounterTextSprite;

	public PureFXFLabelWidget ShadowSmallCrystallsCounterTextSprite;
	public PureFXFLabelWidget ShadowMiddleCrystallsCounterTextSprite;
	public PureFXFLabelWidget ShadowBigCrystallsCounterTextSprite;

	public PureFXFLabelWidget SpiritSmallCrystallsCounterTextSprite;
	public PureFXFLabelWidget SpiritMiddleCrystallsCounterTextSprite;
	public PureFXFLabelWidget SpiritBigCrystallsCounterTextSprite;

	public PureFXFLabelWidget ImpulseSmallCrystallsCounterTextSprite;
	public PureFXFLabelWidget ImpulseMiddleCrystallsCounterTextSprite;
	public PureFXFLabelWidget ImpulseBigCrystallsCounterTextSprite;

	public PureFXFLabelWidget BoostCounterTextSprite;

	#region Editor
	/// <summary>
	/// Looked up and cached on first access through Widget. It stays null if the GameObject has no
	/// PureWidget.
	/// </summary>
	private PureWidget _widget;
	#endregion

	public PureWidget Widget
	{
		get
		{
			// Because of Unity's overloaded null check, a destroyed component also counts as null
			// here, which triggers a fresh lookup.
			if (_widget == null)
			{ _widget = gameObject.GetComponent<PureWidget>(); }
			return _widget;
		}
	}

	public bool Active
	{
		get
		{
			// Without a widget, the panel reports itself inactive and ignores any value set.
			return Widget == null ? false : Widget.Active;
		}
		set
		{
			if (Widget == null)
			{ return; }
			Widget.Active = value;
		}
	}

	void OnEnable()
	{
		// Runs on every enable, so the caption is rewritten each time the panel is shown again.
		LocalizeLocalizableSpritesTexts();
	}

	private void LocalizeLocalizableSpritesTexts()
	{
		YouHaveTextSprite.Text = GlobalConstants.FormTechLabConstants.YouHaveCounterText;
	}

	public void UpdateStatuePlacedCounters(int count, int max)
	{
		// count and max fill format arguments 0 and 1 in that order. For example, 3 and 5 are
		// passed as {0} = 3 and {1} = 5.
		StatuePlacedTextSprite.Text = string.Format(GlobalConstants.FormTechLabConstants.StatuePlacedCounterText, count, max);
	}

	public void SetupCounters(int entitySmallCount, int entityMiddleCount, int entityBigCount, 
		int shadowSmallCount, int shadowMiddleCount, int shadowBigCount,		  
		int spiritSmallCount, int spiritMiddleCount, int spiritBigCount,		  
		int impulseSmallCount, int impulseMiddleCount, int impulseBigCount,
		int boostCount, int statuePlacedCount, int statueMaxCount)
	{
		// The calls touch separate labels, so their order does not matter. Each label is
		// overwritten with no check for change.
		UpdateEntityCrystallsCounters(entitySmallCount, entityMiddleCount, entityBigCount);
		UpdateShadowCrystallsCounters(shadowSmallCount, shadowMiddleCount, shadowBigCount);
		UpdateSpiritCrystallsCounters(spiritSmallCount, spiritMiddleCount, spiritBigCount);
		UpdateImpulseCrystallsCounters(impulseSmallCount, impulseMiddleCount, impulseBigCount);
		UpdateBoostCounter(boostCount);
		UpdateStatuePlacedCounters(statuePlacedCount, statueMaxCount);
	}

	public void UpdateEntityCrystallsCounters(int small, int middle, int big)
	{
		// Each count goes through the same PureTextHelper formatting. Small, middle and big map to
		// the three labels of the group in that order.
		EntitySmallCrystallsCounterTextSprite.Text = PureTextHelper.ToDigitNumber(small);
		EntityMiddleCrystallsCounterTextSprite.Text = PureTextHelper.ToDigitNumber(middle);
		EntityBigCrystallsCounterTextSprite.Text = PureTextHelper.ToDigitNumber(big);
	}

	public void UpdateShadowCrystallsCounters(int small, int middle, int big)
	{
		ShadowSmallCrystallsCounterTextSprite.Text = PureTextHelper.ToDigitNumber(small);
		ShadowMiddleCrystallsCounterTextSprite.Text = PureTextHelper.ToDigitNumber(middle);
		ShadowBigCrystallsCounterTextSprite.Text = PureTextHelper.ToDigitNumber(big);
	}

	public void UpdateSpiritCrystallsCounters(int small, int middle, int big)
	{
		SpiritSmallCrystallsCounterTextSprite.Text = PureTextHelper.ToDigitNumber(small);
		SpiritMiddleCrystallsCounterTextSprite.Text = PureTextHelper.ToDigitNumber(middle);
		SpiritBigCrystallsCounterTextSprite.Text = PureTextHelper.ToDigitNumber(big);
	}

	public void UpdateImpulseCrystallsCounters(int small, int middle, int big)
	{
		ImpulseSmallCrystallsCounterTextSprite.Text = PureTextHelper.ToDigitNumber(small);
		ImpulseMiddleCrystallsCounterTextSprite.Text = PureTextHelper.ToDigitNumber(middle);
		ImpulseBigCrystallsCounterTextSprite.Text = PureTextHelper.ToDigitNumber(big);
	}

	public void UpdateBoostCounter(int count)
	{
		BoostCounterTextSprite.Text = PureTextHelper.ToDigitNumber(count);
	}
}
