/*
 * Confirmation window for a reinforcement. SetupForm sizes the bordered window for the chosen
 * mode, rebuilds the buttons and cost counters from a resource-cost dictionary, then fills and
 * positions a scroll list of deployed units. Each setup begins by resetting all buttons and
 * counters, so the form can be reconfigured again and again without keeping values from a previous
 * setup. Cost entries are copied into a SortedDictionary so counters appear in ResourceType order.
 * Button clicks are forwarded to the public Callback fields, and a loading label stays visible
 * until the scroll reports that it has initialized.
 */
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

[System.Serializable]
public class FormReinforceConfirmation : PureGUI.PureForm
{
    /// <summary>
    /// Mode picks the layout: both ScrollCostCounter modes show a row of cost counters above the
    /// buttons and use CostCounterAboveButtonsFormSize, while ScrollOneCostButton puts a single
    /// cost on the reinforce button and uses NoCostCounterAboveButtonsFormSize.
    /// </summary>
    public enum Mode
    {
        ScrollCostCounterOneTextButton,
        ScrollCostCounterTwoTextButtons,
        ScrollOneCostButton
    }

	// ButtonsXOffset is horizontal gap between buttons
	public Vector2 NoCostCounterAboveButtonsFormSize;
	public Vector2 CostCounterAboveButtonsFormSize;
	public float ButtonsXOffset;
		
	public PureGUI.PureWidget FormRootWidget;
	
	public PureGUI.PureButton ReinforceButton;
	public PureGUI.PureButton ChangeButton;
	public Callback OnChangeClickedCallback;
	public Callback OnReinforceClickedCallback;
	public Callback OnCloseClickedCallback;
		
	public PureGUI.PureFXFLabelWidget TitleSprite;
	public PureGUI.PureFXFLabelWidget LoadingTextSprite;

	public IconValueCostCounter ReinforceButtonCostCounter;
	public PureGUI.PureFXFLabelWidget ChangeButtonTextSprite;
	public PureGUI.PureWidget CostCountersAboveButtonsGroup;
	public IconValueCostCounter[] CostCountersAboveButtons;
	public float OffsetBetweenCostCounters;
	
	public PureGUI.PureScrollList ReinforceUnitsScroll;
	
	public exSpriteFontStyle UpgradeCostAvailableStyle;
	public exSpriteFontStyle ButtonWhiteFontStyle;
	public exSpriteFontStyle UpgradeCostUnavailableStyle;

    public PureGUI.PureWidget ShadowsGroup;
    		
	BorderedWindowSizeManager _sizeManager;
	int _maxUnscrollableReinforceUnitsCount;
	/// <summary>
	/// float.MinValue marks that the scroll's initial X has not been captured yet;
	/// ControlReinforceUnitsScrollXPosition replaces it on its first run.
	/// </summary>
	float _scrollDefaultPosition = float.MinValue;

    /// <summary>
    /// Both OnEnable and OnDisable reactivate FormRootWidget, so after a DisableRoot call the root
    /// is active again once the form is enabled or disabled.
    /// </summary>
    protected override void OnEnable()
    {		
        EnableRoot();
        base.OnEnable();
		LocalizeLocalizableSpritesTexts();
    }
    
    protected override void OnDisable()
    {
        EnableRoot();
        base.OnDisable();

        // Removes a subscription still pending if the form is disabled before the scroll finished
        // initializing; UpdateReinforceUnitsScroll adds it again on the next setup.
        ReinforceUnitsScroll.ScrollInitializedCallback -= OnReinforceUnitsScrollInitialized;
    }

    void LocalizeLocalizableSpritesTexts()
    {
        LoadingTextSprite.Text = GlobalConstants.DialogStrings.Loading;
    }
	
    public void DisableRoot()
    {
        if (FormRootWidget != null)
        {
            FormRootWidget.Active = false;
        }
    }
	
    public void EnableRoot()
    {
        if (FormRootWidget != null)
        {
            FormRootWidget.Active = true;
        }
    }

    /// <summary>
    /// One-shot handler: it unsubscribes itself and hides the loading label once the scroll list
    /// reports it is initialized.
    /// </summary>
    void OnReinforceUnitsScrollInitialized(object obj)
    {
        ReinforceUnitsScroll.ScrollInitializedCallback -= OnReinforceUnitsScrollInitialized;
        LoadingTextSprite.Active = false;
    }

    public void SetupForm(Mode formMode, string title, string reinforceButtonText, Dictionary<ResourceType, CostValueType> reinforceCost, List<DeployedUnits> scrollData, bool changeButtonIsGray = true)
    {       
        TitleSprite.Text = title;
        
        // Order matters here: the scroll list is refreshed before its X position is computed from
        // the same data.
        SetFormSize(formMode);        
        SetupButtonsAndUpdateCost(formMode, reinforceButtonText, reinforceCost, changeButtonIsGray);
        UpdateReinforceUnitsScroll(scrollData);
		ControlReinforceUnitsScrollXPosition(scrollData);
    }

    /// <summary>
    /// If count of units are enough to create two and more scroll pages, shadows should be activate.
    /// From this function begins definetion of shadows groud activity.
    /// </summary>
	void ControlReinforceUnitsScrollXPosition(List<DeployedUnits> scrollData)
	{
		// Captures the scroll's initial X only on the first call, so later centering offsets are
		// measured from that position instead of piling up.
		if (_scrollDefaultPosition == float.MinValue)
		{
			_scrollDefaultPosition = ReinforceUnitsScroll.Transform.X;
		}

		// Integer count of whole items that fit in the scroll's width, e.g. width 600 and item
		// width 100 give 6.
		_maxUnscrollableReinforceUnitsCount = (int)(ReinforceUnitsScroll.Transform.Width / ReinforceUnitsScroll.Item.Transform.Width);
		bool IsNeedToScroll = scrollData.Count > _maxUnscrollableReinforceUnitsCount;

		ShadowsGroup.Active = IsNeedToScroll;

		ReinforceUnitsScroll.Locked = ! IsNeedToScroll;
		// With few units the list is locked and shifted so the items sit centered: with width 600,
		// item width 100 and 4 units, X = default + 300 - 200 = default + 100.
		ReinforceUnitsScroll.Transform.X = 
			IsNeedToScroll ? 
				_scrollDefaultPosition 
				: 
				_scrollDefaultPosition + (ReinforceUnitsScroll.Transform.Width / 2) - (ReinforceUnitsScroll.Item.Transform.Width * scrollData.Count / 2);
	}
	
	public void UpdateReinforceUnitsScroll(List<DeployedUnits> scrollData)
	{
		// Everything is hidden first, so a null list leaves both the scroll and the loading label
		// hidden.
		ReinforceUnitsScroll.Active = false;
		LoadingTextSprite.Active = false;

		if (scrollData != null)
		{
			ReinforceUnitsScroll.ScrollInitializedCallback += OnReinforceUnitsScrollInitialized;            
			LoadingTextSprite.Active = true;
			ReinforceUnitsScroll.Active = true;			
			ReinforceUnitsScroll.ResetScrollPosAndBaseItem();
            // Sorts the caller's list in place with DeployedUnits' default comparison before it is
            // handed to the scroll.
            scrollData.Sort();
			ReinforceUnitsScroll.Refresh(scrollData.Cast<PureGUI.IScrollItemData>().ToList());
		}
	}
	
	void ReinforceButtonClicked_PureMessage(object sender)
	{
		if (OnReinforceClickedCallback != null)
		{
			OnReinforceClickedCallback();
		}
	}
	
	void ChangeButtonClicked_PureMessage(object sender)
	{
		if (OnChangeClickedCallback != null)
		{
			OnChangeClickedCallback();
		}
	}
	
	void CloseClicked_PureMessage(object sender)
	{
		if (OnCloseClickedCallback != null)
		{
			OnCloseClickedCallback();
		}
	}
	
	/// <summary>
	/// Returns buttons and counters to a blank state: change button ungrayed and hidden, every cost
	/// counter cleared and hidden, and the counter group moved back to X 0.
	/// </summary>
	void ResetButtonsAndCounters()
	{	
		ReinforceButtonCostCounter.Clear();
        
		ChangeButton.SetGrayscalesValueForStates(false);
		ChangeButton.Active = false;

		foreach(var costCounter in CostCountersAboveButtons)
		{
            costCounter.Clear();
			costCounter.Active = false;
		}

        CostCountersAboveButtonsGroup.Transform.X = 0;
        CostCountersAboveButtonsGroup.Transform.UpdateTransform();
		CostCountersAboveButtonsGroup.Active = false; // invisible, because they would  be reactivated at correct time (in SetupCostCounters)
	}	

	void SetFormSize(Mode formMode)
	{
		// The size manager is looked up on this GameObject once and cached.
		if (_sizeManager == null)
		{
			_sizeManager = gameObject.GetComponent<BorderedWindowSizeManager>();
		}

		_sizeManager.SetSize(
			formMode == Mode.ScrollOneCostButton ? 
				NoCostCounterAboveButtonsFormSize
				:
				CostCounterAboveButtonsFormSize);
	}

	void SetupButtonsAndUpdateCost(Mode formMode, string reinforceButtonText, Dictionary<ResourceType, CostValueType> costs, bool changeButtonIsGray)
	{
		ResetButtonsAndCounters();

		// With null or empty costs the method returns right after the reset, leaving the change
		// button and all cost counters hidden.
		if (costs == null || costs.Count == 0)
		{
			return;
		}

        // Copying into a SortedDictionary orders the counters by ResourceType key, so the layout
        // does not depend on the caller's insertion order.
        SortedDictionary<ResourceType, CostValueType> costs_sorted = new SortedDictionary<ResourceType, CostValueType>();
        foreach(var res in costs)
            costs_sorted.Add(res.Key, res.Value);

		switch (formMode)
		{
		case Mode.ScrollCostCounterOneTextButton:
			bool allResourcesAreSufficient;

			SetupCostCounters(costs_sorted, out allResourcesAreSufficient);

			ReinforceButton.Transform.X = 0;
			ReinforceButton.Transform.UpdateTransform();

			// The button label uses the unavailable style when any cost shown above it cannot be
			// paid.
			ReinforceButtonCostCounter.Setup(reinforceButtonText, allResourcesAreSufficient ? UpgradeCostAvailableStyle : UpgradeCostUnavailableStyle);
			ReinforceButtonCostCounter.Show();
            break;

		case Mode.ScrollCostCounterTwoTextButtons:
			SetupCostCounters(costs_sorted, out allResourcesAreSufficient);

			// Places the reinforce button right of center by half the gap plus half its width;
			// with ButtonsXOffset 20 and width 200 it lands at X 110, and the change button below
			// mirrors this on the left.
			ReinforceButton.Transform.X = formMode == Mode.ScrollCostCounterOneTextButton ? 0 : ButtonsXOffset / 2 + ReinforceButton.Transform.Width / 2;
			ReinforceButton.Transform.UpdateTransform();

			ReinforceButtonCostCounter.Setup(reinforceButtonText, allResourcesAreSufficient ? UpgradeCostAvailableStyle : UpgradeCostUnavailableStyle);
			ReinforceButtonCostCounter.Show();

			ChangeButtonTextSprite.Text = GlobalConstants.FormReinforceConfirmationConstants.ChangeButtonText;
			// A grayed change button gets the white text style; otherwise its text uses the
			// available style.
			ChangeButtonTextSprite.FontStyle = changeButtonIsGray ? ButtonWhiteFontStyle : UpgradeCostAvailableStyle;

			ChangeButton.Active = true;
			ChangeButton.Transform.X = -(ButtonsXOffset / 2 + ChangeButton.Transform.Width / 2f);
			ChangeButton.Transform.UpdateTransform();

			ChangeButton.SetGrayscalesValueForStates(changeButtonIsGray);
			break;

		case Mode.ScrollOneCostButton:
            ReinforceButton.Transform.X = 0;
            ReinforceButton.Transform.UpdateTransform();
            
            // Only the first cost in sorted order is shown on the button; the inner break leaves
            // after one entry.
            foreach(var cost in costs_sorted)
            {
                ReinforceButtonCostCounter.Setup(
                    cost.Value,
                    CostValueType.EnoughResources(cost.Value) ? UpgradeCostAvailableStyle : UpgradeCostUnavailableStyle,
                    1, true);
                ReinforceButtonCostCounter.Show();
                break;
            }
			break;

		default:
			break;
		}
	}

	/// <summary>
	/// Fills CostCountersAboveButtons in sorted order, one per cost, skipping costs beyond the
	/// array length, and reports through allResourcesAreSufficient whether every shown cost can be
	/// paid.
	/// </summary>
	private void SetupCostCounters(SortedDictionary<ResourceType, CostValueType> costs, out bool allResourcesAreSufficient)
    {
	    allResourcesAreSufficient = true;
	    float countersWidth = 0;

	    IconValueCostCounter currentCostCounter;
	    CostValueType currentCostValue;
        bool currentResourceIsSufficient = true;
        float? groupDefaultLocalX = null;

        int i = 0;

        foreach(var cost in costs)
        {
            if (i >= CostCountersAboveButtons.Length)
            {
                break;
            }

            currentCostValue = cost.Value;
            currentCostCounter = CostCountersAboveButtons[i];
            currentResourceIsSufficient = CostValueType.EnoughResources(currentCostValue);

            if (! currentResourceIsSufficient)
            {
                allResourcesAreSufficient = false;
            }

            // Sufficient costs use the white style, insufficient ones the unavailable style.
            currentCostCounter.Setup(currentCostValue, 
                    currentResourceIsSufficient ? ButtonWhiteFontStyle: UpgradeCostUnavailableStyle,
                    1, false);
            currentCostCounter.Show();

            if (groupDefaultLocalX == null)
            {                    				
                // The first counter's left bound is kept so the group offset can account for where
                // a counter's content starts relative to its origin.
                groupDefaultLocalX = currentCostCounter.LeftBoundLocalX;
            }

            // Counters are laid out left to right at the running width.
            currentCostCounter.Transform.X = countersWidth;
            currentCostCounter.Transform.UpdateTransform();

            // Adds the counter width plus the gap, except after the last cost: widths 80 and 60
            // with offset 10 put the counters at X 0 and 90, for a total of 150.
            countersWidth += currentCostCounter.Width + (i < costs.Count - 1 ? OffsetBetweenCostCounters : 0);
            i++;
        }		
					
        // Shifts the group left by half the total width and by the first counter's left bound so
        // the row is centered; for a total of 150 that is -75 - leftBound.
        CostCountersAboveButtonsGroup.Transform.X = -countersWidth / 2 - (groupDefaultLocalX ?? 0f);
        CostCountersAboveButtonsGroup.Transform.UpdateTransform();
		
		CostCountersAboveButtonsGroup.Active = true;
    }
}
