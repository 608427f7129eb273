/*
 * Shows the army and ship counters, their colour indicators and two reinforce buttons. The owner
 * sets UnitsBuilt and MaxEnergy and calls the Show/Hide/Setup methods. UpdateWidgets then draws
 * "built/limit" and "energy/max" from those fields, the LibModel unit limit and UserInfo energy.
 * Button clicks go to plain callbacks. Icon clicks go to popup callbacks only while the app is in
 * the Builder state.
 */
using PureGUI;
using System.Collections.Generic;
using UnityEngine;

public class FormUnitsLimit : PureForm
{
	/// <summary>
	/// Invoked by the two reinforce buttons; a null callback makes the click do nothing.
	/// </summary>
	public Callback ReinforceAllClickedCallback;

	public Callback EnergyReinforceAllClickedCallback;

	/// <summary>
	/// Receive a dictionary with "title", "message_code" and "buttonText" entries when the ship or
	/// army icon is clicked.
	/// </summary>
	public OnClickedForPopup OnIconShipClicked;

	public OnClickedForPopup OnIconArmyClicked;

	public PureFXFLabelWidget LabelSprite;

	public PureFXFLabelWidget ShipLabelSprite;

	public PureSprite BorderSprite;

	public PureFXFLabelWidget UnitsLimitCounter;

	public PureSprite IndicatorGreen;

	public PureSprite IndicatorRed;

	public PureSprite IndicatorYellow;

	public PureSprite ShipIndicatorGreen;

	public PureSprite ShipIndicatorRed;

	public PureSprite ShipIndicatorYellow;

	public PureFXFLabelWidget ShipEnegryCounter;

	public PureWidget ReinforceGroup;

	public PureWidget EnergyReinforceGroup;

	public PureFXFLabelWidget ReinforceAllButtonText;

	public PureFXFLabelWidget EnergyReinforceAllButtonText;

	public float DoubleClickInterval = 0.5f;

	private float _lastTimeClick;

	/// <summary>
	/// Number of units already built, set by the owner and shown as the numerator of the unit
	/// counter.
	/// </summary>
	public int UnitsBuilt;

	/// <summary>
	/// Denominator of the ship energy counter; set by the owner before UpdateWidgets.
	/// </summary>
	public int MaxEnergy;

	public PureButton ReinforcementButton;

	public PureButton EnergyReinforcementButton;

	/// <summary>
	/// Font styles for the energy button text; only the available style is applied in the code
	/// shown.
	/// </summary>
	public exSpriteFontStyle ButtonAvailableFontStyle;

	public exSpriteFontStyle ButtonUnavailableFontStyle;

	public FormUnitsLimit()
	{
	}

	public void HideEnergyReinforcementButton()
	{
		this.EnergyReinforcementButton.Active = false;
	}

	public void HideReinforcementButton()
	{
		this.ReinforcementButton.Active = false;
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		this.LabelSprite.Text = GlobalConstants.GuiButtons.ArmyText;
		this.ShipLabelSprite.Text = GlobalConstants.GuiButtons.ShipText;
	}

	private void ReinforceAllClicked_PureMessage(object sender)
	{
		if (this.ReinforceAllClickedCallback != null)
		{
			this.ReinforceAllClickedCallback();
		}
	}

	private void EnergyReinforceAllClicked_PureMessage(object sender)
	{
		if (this.EnergyReinforceAllClickedCallback != null)
		{
			this.EnergyReinforceAllClickedCallback();
		}
	}

	public void SetFinishEnergyProductionText()
	{
		this.EnergyReinforceAllButtonText.Text = GlobalConstants.GuiButtons.FinishProductionText;
	}

	public void SetFinishProductionText()
	{
		this.ReinforceAllButtonText.Text = GlobalConstants.GuiButtons.FinishProductionText;
	}

	/// <summary>
	/// Hides all three army indicators, then turns on the one matching the colour, so at most one
	/// is visible.
	/// </summary>
	public void SetupReinforceAllIndicator(ColorsValues color)
	{
		this.IndicatorGreen.Active = false;
		this.IndicatorRed.Active = false;
		this.IndicatorYellow.Active = false;
		// Any colour other than Red, Green or Yellow leaves all three hidden.
		switch (color)
		{
			case ColorsValues.Red:
			{
				this.IndicatorRed.Active = true;
				break;
			}
			case ColorsValues.Green:
			{
				this.IndicatorGreen.Active = true;
				break;
			}
			case ColorsValues.Yellow:
			{
				this.IndicatorYellow.Active = true;
				break;
			}
		}
	}

	/// <summary>
	/// Same scheme as the army indicators, applied to the ship set.
	/// </summary>
	public void SetupShipIndicator(ColorsValues color)
	{
		this.ShipIndicatorGreen.Active = false;
		this.ShipIndicatorRed.Active = false;
		this.ShipIndicatorYellow.Active = false;
		switch (color)
		{
			case ColorsValues.Red:
			{
				this.ShipIndicatorRed.Active = true;
				break;
			}
			case ColorsValues.Green:
			{
				this.ShipIndicatorGreen.Active = true;
				break;
			}
			case ColorsValues.Yellow:
			{
				this.ShipIndicatorYellow.Active = true;
				break;
			}
		}
	}

	private void ShipClicked_PureMessage(object sender)
	{
		// The popup is offered only in the Builder state; in any other state the click is ignored.
		if (this.OnIconShipClicked != null && MonoSingleton<App>.get.AppState == AppState.Builder)
		{
			Dictionary<string, object> strs = new Dictionary<string, object>()
			{
				{ "title", GlobalConstants.GuiButtons.ShipText },
				{ "message_code", GlobalConstants.GuiHintsButtons.HintShip },
				{ "buttonText", GlobalConstants.DialogStrings.Show }
			};
			this.OnIconShipClicked(strs);
		}
	}

	/// <summary>
	/// Labels the energy button for activation; unlike ShowEnergyReinforcementButton it leaves the
	/// button's grayscale state untouched.
	/// </summary>
	public void ShowActivateButton()
	{
		this.EnergyReinforceAllButtonText.Text = GlobalConstants.DialogStrings.ActivationCaps;
		this.EnergyReinforceAllButtonText.FontStyle = this.ButtonAvailableFontStyle;
		this.EnergyReinforcementButton.Active = true;
	}

	public void ShowEnergyReinforcementButton()
	{
		this.EnergyReinforceAllButtonText.Text = GlobalConstants.DialogStrings.Charge;
		this.EnergyReinforceAllButtonText.FontStyle = this.ButtonAvailableFontStyle;
		// Clears grayscale so the button looks enabled while it shows the charge label.
		this.EnergyReinforcementButton.SetGrayscalesValueForStates(false);
		this.EnergyReinforcementButton.Active = true;
	}

	public void ShowReinforcementButton()
	{
		this.ReinforceAllButtonText.Text = GlobalConstants.GuiButtons.ReinforceAllText;
		this.ReinforcementButton.Active = true;
	}

	public override void UpdateWidgets()
	{
		base.UpdateWidgets();
		// For example, UnitsBuilt 12 with a unit limit of 40 shows "12/40".
		int unitsLimit = ClassSingleton<LibModel>.get.Get("user", "limits", "units");
		this.UnitsLimitCounter.Text = string.Format("{0}/{1}", this.UnitsBuilt, unitsLimit);
		// Energy comes from UserInfo, while the maximum is the value set on this form.
		this.ShipEnegryCounter.Text = string.Format("{0}/{1}", MonoSingleton<UserInfo>.get.energy, this.MaxEnergy);
	}

	private void UnitsLimitBorderClicked_PureMessage(object sender)
	{
		if (this.OnIconArmyClicked != null && MonoSingleton<App>.get.AppState == AppState.Builder)
		{
			Dictionary<string, object> strs = new Dictionary<string, object>()
			{
				{ "title", GlobalConstants.GuiButtons.ArmyText },
				{ "message_code", GlobalConstants.GuiHintsButtons.HintArmy },
				{ "buttonText", GlobalConstants.DialogStrings.Show }
			};
			this.OnIconArmyClicked(strs);
		}
	}
}
