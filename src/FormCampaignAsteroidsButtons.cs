/*
 * Drives the home, battle log and fight (scan) buttons: it sets their localized labels on enable,
 * forwards clicks to the public callbacks and styles the fight button and its cost counter from a
 * scan cost. Button press states shift label heights relative to positions captured in Awake. A
 * badge shows how many new attacks are waiting.
 */
using PureGUI;
using UnityEngine;

public class FormCampaignAsteroidsButtons : PureForm
{
	public Callback HomeClickedCallback;
	public Callback BattleLogClickedCallback;
	public Callback FightClickedCallback;

	public PureButton HomeButton = null;
	public PureFXFLabelWidget HomeButtonText;

	public PureButton BattleLogButton = null;
	public PureFXFLabelWidget BattleLogButtonText;
	public PureWidget BattleLogCounterNewAttacksGroup;
	public PureFXFLabelWidget BattleLogCounterNewAttacks;

	public PureButton FightButton = null;
	public PureFXFLabelWidget FightButtonText;

	public PureFXFLabelWidget HintText;

	public IconValueCostCounter ScanCostCounter;

	public exSpriteFontStyle FightButtonCostUnavailableFontStyle;  
	public exSpriteFontStyle FightButtonCostAvailableFontStyle;

	public exSpriteFontStyle ButtonsGrayFontStyle;
	public exSpriteFontStyle BattleLogButtonNormalFontStyle;

	private float _homeButtonTextInitialY;
	private float _battlelogButtonInitialY;

	void Awake()
	{
		_homeButtonTextInitialY = HomeButtonText.Transform.Y;
		// Captured once, before any press state, as the resting heights the state handlers offset
		// from; the battle log value is the button's own Y, not its label's.
		_battlelogButtonInitialY = BattleLogButton.Transform.Y;
    }

	protected override void OnEnable()
	{
		base.OnEnable();
		HomeButtonText.Text = GlobalConstants.GuiButtons.AsteroidsHome;
		BattleLogButtonText.Text = GlobalConstants.GuiButtons.AsteroidsBattlelog;
		FightButtonText.Text = GlobalConstants.FormBattleButtonsConstants.ScanText;
		HintText.Text = GlobalConstants.DialogStrings.FightOtherPlayers;

		// Paired with the removals in OnDisable so re-enabling doesn't add a second handler.
		HomeButton.PureWidgetStateChange += OnHomeButtonStateChange;
		BattleLogButton.PureWidgetStateChange += OnBattleLogButtonStateChange;
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		
		HomeButton.PureWidgetStateChange -= OnHomeButtonStateChange;
		BattleLogButton.PureWidgetStateChange -= OnBattleLogButtonStateChange;
	}
	
	public void SetScanCost(CostValueType cost, bool gray = false)
	{
		SetupFightButton(cost, gray);
	}

	void SetupFightButton(CostValueType cost, bool gray = false)
	{
		// Gray wins over everything; otherwise the counter gets the available or unavailable style
		// depending on whether the cost is affordable. The label only switches between gray and
		// the available style, so an unaffordable scan changes the colour of just the counter.
		exSpriteFontStyle style = (gray) ? ButtonsGrayFontStyle : (CostValueType.EnoughResources(cost) ? FightButtonCostAvailableFontStyle : FightButtonCostUnavailableFontStyle);
		FightButtonText.FontStyle = (gray == true) ? ButtonsGrayFontStyle : FightButtonCostAvailableFontStyle;
		FightButton.SetGrayscalesValueForStates(gray);
		ScanCostCounter.Setup(TextAnchor.MiddleRight, cost, style, 1f, true);
		ScanCostCounter.SetGrayScale(gray);
	}

	private void OnHomeButtonStateChange(PureWidget in_targetWidget, WIDGET_VISUAL_STATE_ENUM in_fromState, WIDGET_VISUAL_STATE_ENUM in_toState)
	{
		GlobalConstants.GuiButtons.SetupButtonTextYPosition(HomeButtonText, _homeButtonTextInitialY, in_toState);
	}

	private void OnBattleLogButtonStateChange(PureWidget in_targetWidget, WIDGET_VISUAL_STATE_ENUM in_fromState, WIDGET_VISUAL_STATE_ENUM in_toState)
	{
		GlobalConstants.GuiButtons.SetupButtonTextYPositionAndCounterGroup(null, 0.0f, BattleLogButton, _battlelogButtonInitialY, in_toState);
	}

	public void SetNumberOfNewAttacks(int number)
    {
		// The text is written even for zero or negative counts, but the group is hidden then, so
		// only a positive count is shown.
		BattleLogCounterNewAttacksGroup.Active = number > 0;
		BattleLogCounterNewAttacks.Text = number.ToString();
	}

	public void DisableBattleLogCounter()
	{
		BattleLogCounterNewAttacksGroup.Active = false;
	}

	void HomeClicked_PureMessage(object sender)
	{
		if (HomeClickedCallback != null)
		{
			HomeClickedCallback.Invoke();
		}
	}
		
	void FightClicked_PureMessage(object sender)
	{
		if (FightClickedCallback != null)
		{
			FightClickedCallback.Invoke();
		}
	}
	
	void BattleLogClicked_PureMessage()
	{
		if (BattleLogClickedCallback != null)
		{
			BattleLogClickedCallback.Invoke();
		}
	}

	public void SetBattleLogButtonGray(bool gray)
	{
		BattleLogButton.SetGrayscalesValueForStates(gray);
		BattleLogButtonText.FontStyle = (gray) ? ButtonsGrayFontStyle : BattleLogButtonNormalFontStyle;
	}
}
