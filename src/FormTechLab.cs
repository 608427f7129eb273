/*
 * Runs a statue crafting window through four states. Assigning FormState resets every group and
 * text, turns on the elements for that state, sets the title and info text from
 * SelectedStatueItem, loads its model and refreshes the crystal counters from UserInfo. In the
 * Start state, the content buttons choose a StatueType; that type's button is disabled and its
 * reason text shown. The owner fills the statue scroll, which shows a loading label until it
 * reports that it has initialized. Clicking a statue stores it and moves to StatueChosen. Button
 * clicks go out through callbacks, and the owner sends back costs, timers and button states
 * through the public Update and SetEnable methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PureGUI;
using UnityEngine;

public class FormTechLab : PureForm
{
    /// <summary>
    /// StatueChosen, InProcess and Finished each read SelectedStatueItem.ItemCode when applied, so
    /// a statue must be selected before the form enters any of them.
    /// </summary>
    public enum State
    {
        Start,
        StatueChosen,
        InProcess,
        Finished
    }

    #region callbacks
    public Callback OnCloseCallback;
    public Callback BackClickedCallback;
    public Callback OnStartStateContentTypeChanged;

    public CallbackStatueData OnStatueItemClicked;
    public CallbackStatueData CreateStatueButtonClicked;
    public Callback FinishStatueButtonClicked;

    public Callback DeployStatueButtonClicked;
    public Callback ReclaimStatueButtonClicked;
    #endregion

    #region PureGUI scene refs

    public PureFXFLabelWidget TitleTextSprite;

    public PureWidget StartStateGroup;
    public PureWidget NotStartStateGroup;
    public PureWidget StatueChosenOrInProcessStateGroup;
    public PureWidget FinishedStateGroup;
    public PureWidget BottomCrystallsGroup;

    public PureSprite WindowDownBorderSprite;

    public PureButton BackButton;
    public PureFXFLabelWidget BackButtonTextSprite;

    /// <summary>
    /// Set by a statue click and cleared whenever FormState is set to Start.
    /// </summary>
    [HideInInspector]
    public StatueItemData SelectedStatueItem;

    /// <summary>
    /// Null until the first read or assignment of FormState; the getter falls back to Start.
    /// </summary>
    private State? _formSate;
    #endregion

    #region Start State Group
    public CrystalsInfoPanel CrystalsPanel;

    public PureFXFLabelWidget StatueReasonTextSprite;

    public PureButton EntityButton;
    public PureFXFLabelWidget EntityButtonTextSprite;
    public PureSprite EntityButtonIconSprite;

    public PureButton ShadowButton;
    public PureFXFLabelWidget ShadowButtonTextSprite;
    public PureSprite ShadowButtonIconSprite;

    public PureButton SpiritButton;
    public PureFXFLabelWidget SpiritButtonTextSprite;
    public PureSprite SpiritButtonIconSprite;

    public PureButton ImpulseButton;
    public PureFXFLabelWidget ImpulseButtonTextSprite;
    public PureSprite ImpulseButtonIconSprite;

    public PureScrollList StatueScroll;

    public PureFXFLabelWidget LoadingMessageTextSprite;

    public int ContentButtonIconFromTextOffset;
    public int ContentButtonIconAndTextXoffset;

    /// <summary>
    /// Null until a type is chosen. OnEnable and the SelectedContentType getter both default it to
    /// Entity.
    /// </summary>
    private StatueType? _selectedContentType;

    /// <summary>
    /// Keeps repeated UpdateStatueScroll calls from adding the init handler more than once.
    /// </summary>
    private bool _statueScrollInitializedSubscribed;
    /// <summary>
    /// The scroll's X, captured on the first layout pass and used as the base when short lists are
    /// centred.
    /// </summary>
    private float? _scrollDefaultPosition;
    /// <summary>
    /// How many whole items fit across the scroll width, worked out again on each layout pass.
    /// </summary>
    private int _maxUnscrollableElementsCount;
    #endregion

    #region Statue Choosen/In Process State Group
    public PureRenderer3DSetup Model;

    public PureFXFLabelWidget TimeCounterTitleTextSprite;
    public PureFXFLabelWidget TimeCounterTextSprite;
    public PureFXFLabelWidget ButtonActionInfoTextSprite;
    public PureFXFLabelWidget InfoTextSprite;
    public PureFXFLabelWidget ResearchReasonText;

    public PureButton CreateFinishButton;
    public IconValueCostCounter CreateFinishButtonCostCounter;

    public exSpriteFontStyle NormalCreateFinishButtonFontStyle;
    public exSpriteFontStyle UnavailableCreateFinishButtonFontStyle;
    public exSpriteFontStyle GrayCreateFinishButtonFontStyle;

    public PureButton DeployStatueButton;
    public PureFXFLabelWidget DeployStatueButtonText;

    public PureButton ReclaimStatueButton;
    public PureFXFLabelWidget ReclaimStatueButtonText;

    public PureFXFLabelWidget DeployToGetBonusText;
    public PureFXFLabelWidget ReclaimToReceiveBonusText;

    public PureFXFLabelWidget DeployToGetBonusCounterText;
    public IconValueCostCounter ReclaimToReceiveCounter;

    public PureFXFLabelWidget ErrorTextSprite;

    public exSpriteFontStyle NormalStateButtonStyle;
    public exSpriteFontStyle DisableStateButtonStyle;
    #endregion

    #region PureForm overrides

    public State FormState
    {
        // A first read goes through the setter, so it also applies the Start layout and clears
        // SelectedStatueItem.
        get { return _formSate ?? (FormState = State.Start); }
        set
        {
            _formSate = value;
            // Every assignment rebuilds the layout, even when the value is the same.
            ControlGroupsActivityByState(value);
        }
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        LocalizeLocalizableSpritesTexts();
        // Defaults are filled only when unset, so the state and content type carry over across
        // disable and enable. Setting the type here also runs OnStartStateContentTypeChanged.
        if (!_selectedContentType.HasValue)
        {
            SelectedContentType = StatueType.Entity;
        }
        if (!_formSate.HasValue)
        {
            FormState = State.Start;
        }
        // Runs again so the buttons match a type kept from an earlier enable.
        ControlContent(SelectedContentType);
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        // Detaches any pending init handler and clears the flag, so the next UpdateStatueScroll
        // attaches it again.
        UnsubscribeFromStatueScrollInitialized();
    }
    #endregion

    #region Localization stuff

    private void LocalizeLocalizableSpritesTexts()
    {
        LoadingMessageTextSprite.Text = GlobalConstants.DialogStrings.Loading;
        BackButtonTextSprite.Text = GlobalConstants.ShopStrings.BackText;
        DeployStatueButtonText.Text = GlobalConstants.FormSelectedObjectConstants.ButtonTextDeploy;
        ReclaimStatueButtonText.Text = GlobalConstants.FormSelectedObjectConstants.ButtonTextReclaim;
        DeployToGetBonusText.Text = GlobalConstants.FormTechLabConstants.DeployToGetBonusText;
        ReclaimToReceiveBonusText.Text = GlobalConstants.FormTechLabConstants.ReclaimToReceiveText;
        ResearchReasonText.Text = GlobalConstants.FormTechLabConstants.ResearchReasonText;
        EntityButtonTextSprite.Text = GlobalConstants.FormTechLabConstants.EnityButtonText;
        ShadowButtonTextSprite.Text = GlobalConstants.FormTechLabConstants.ShadowButtonText;
        SpiritButtonTextSprite.Text = GlobalConstants.FormTechLabConstants.SpiritButtonText;
        ImpulseButtonTextSprite.Text = GlobalConstants.FormTechLabConstants.ImpulseButtonText;

        // Runs after the button texts are assigned above. Each icon is placed against its text
        // sprite using the two offsets.
        FormUtility.SetPositionForTextWithIcon(EntityButtonIconSprite, EntityButtonTextSprite,
            ContentButtonIconFromTextOffset, ContentButtonIconAndTextXoffset, true);
        
        FormUtility.SetPositionForTextWithIcon(ShadowButtonIconSprite, ShadowButtonTextSprite,
            ContentButtonIconFromTextOffset, ContentButtonIconAndTextXoffset, true);
        
        FormUtility.SetPositionForTextWithIcon(SpiritButtonIconSprite, SpiritButtonTextSprite,
            ContentButtonIconFromTextOffset, ContentButtonIconAndTextXoffset, true);
        
        FormUtility.SetPositionForTextWithIcon(ImpulseButtonIconSprite, ImpulseButtonTextSprite,
            ContentButtonIconFromTextOffset, ContentButtonIconAndTextXoffset, true);
    }
    #endregion

    #region pure callbacks

    private void BackButtonClicked_PureMessage(object sender)
    {
        // The callback runs before the switch to Start, so it can still read SelectedStatueItem
        // before the setter clears it.
        if (BackClickedCallback != null)
        {
            BackClickedCallback();
        }

        FormState = State.Start;
    }

    private void CloseButtonClicked_PureMessage(object sender)
    {
        if (OnCloseCallback != null)
        {
            OnCloseCallback();
        }
    }
    #endregion

    #region groups activity control
    private void ControlGroupsActivityByState(State state)
    {
        // Everything is turned off and emptied first, so each state below only has to turn on its
        // own elements.
        StartStateGroup.Active = false;
        NotStartStateGroup.Active = false;
        StatueChosenOrInProcessStateGroup.Active = false;
        FinishedStateGroup.Active = false;
        BackButton.Active = false;
        TimeCounterTextSprite.Text = string.Empty;
        ButtonActionInfoTextSprite.Text = string.Empty;
        InfoTextSprite.Text = string.Empty;
        ResearchReasonText.Active = false;
        ErrorTextSprite.Text = string.Empty;
        TimeCounterTitleTextSprite.Text = string.Empty;
        BottomCrystallsGroup.Active = false;
        WindowDownBorderSprite.Active = false;
        ButtonActionInfoTextSprite.Active = false;
        CreateFinishButton.Active = false;

        // The title is chosen before the switch runs. In Start, or with no item, it is the generic
        // title; otherwise it is localized from the item code with the shop_item_ prefix.
        TitleTextSprite.Text = state == State.Start || SelectedStatueItem == null
            ? GlobalConstants.FormTechLabConstants.TitleText
            : L10N.GetLocalizedL10NInfoClassIdOrCode(string.Empty, SelectedStatueItem.ItemCode.ToString(), "shop_item_");

        if (SelectedStatueItem != null)
        {
            // Runs before the Start branch clears the item, so the info text is filled even on the
            // way back to Start.
            UpdateInfoText(L10N.GetLocalizedL10NInfoClassIdOrCode(string.Empty, SelectedStatueItem.ItemCode.ToString(), string.Empty));
        }

        switch (state)
        {
            case State.Start:
                SelectedStatueItem = null;
                StartStateGroup.Active = true;
                BottomCrystallsGroup.Active = true;
                break;
            case State.StatueChosen:
                TimeCounterTitleTextSprite.Text = GlobalConstants.FormTechLabConstants.TimeCounterTotalTimeTitleText;
                NotStartStateGroup.Active = true;
                StatueChosenOrInProcessStateGroup.Active = true;
                BackButton.Active = true;
                BottomCrystallsGroup.Active = true;

                CreateFinishButton.Active = true;

                // Throws if SelectedStatueItem is null, as in the InProcess and Finished branches.
                SetModelToRenderer(SelectedStatueItem.ItemCode);
                break;
            case State.InProcess:
                TimeCounterTitleTextSprite.Text = GlobalConstants.FormTechLabConstants.ResearchTimeEstimateLabelText;

                ButtonActionInfoTextSprite.Text = GlobalConstants.FormTechLabConstants.FinishSculptingText;
                ButtonActionInfoTextSprite.Active = true;
                NotStartStateGroup.Active = true;
                StatueChosenOrInProcessStateGroup.Active = true;
                BottomCrystallsGroup.Active = true;
                ResearchReasonText.Active = true;

                CreateFinishButton.Active = true;

                SetModelToRenderer(SelectedStatueItem.ItemCode);
                break;
            case State.Finished:
                NotStartStateGroup.Active = true;
                FinishedStateGroup.Active = true;
                WindowDownBorderSprite.Active = true;
                SetModelToRenderer(SelectedStatueItem.ItemCode);
                break;
        }
        // Runs for every state, so the counters are refreshed on each assignment to FormState.
        UpdateCrystallCounters();
    }

    public void UpdateCrystallCounters()
    {
        // Reads the current values from the UserInfo singleton on every call: three values for
        // each of four families, plus the booster count.
        CrystalsPanel.UpdateEntityCrystallsCounters(MonoSingleton<UserInfo>.get.entity_fr,
            MonoSingleton<UserInfo>.get.entity_sh,
            MonoSingleton<UserInfo>.get.entity_cr);

        CrystalsPanel.UpdateShadowCrystallsCounters(MonoSingleton<UserInfo>.get.shadow_fr,
            MonoSingleton<UserInfo>.get.shadow_sh,
            MonoSingleton<UserInfo>.get.shadow_cr);

        CrystalsPanel.UpdateSpiritCrystallsCounters(MonoSingleton<UserInfo>.get.spirit_fr,
            MonoSingleton<UserInfo>.get.spirit_sh,
            MonoSingleton<UserInfo>.get.spirit_cr);

        CrystalsPanel.UpdateImpulseCrystallsCounters(MonoSingleton<UserInfo>.get.impulse_fr,
            MonoSingleton<UserInfo>.get.impulse_sh,
            MonoSingleton<UserInfo>.get.impulse_cr);

        CrystalsPanel.UpdateBoostCounter(MonoSingleton<UserInfo>.get.statue_booster);
    }
    #endregion

    #region content choosing
    public StatueType SelectedContentType
    {
        // A first read goes through the setter, which also updates the buttons and fires
        // OnStartStateContentTypeChanged.
        get { return _selectedContentType ?? (SelectedContentType = StatueType.Entity); }
        set
        {
            // Every assignment updates the buttons and notifies the owner, even when the type is
            // unchanged.
            _selectedContentType = value;
            ControlContent(value);
            if (OnStartStateContentTypeChanged != null)
            {
                OnStartStateContentTypeChanged();
            }
        }
    }

    private void StatueItemClicked_PureMessage(object sender)
    {
        // The click can come from a child widget, so the search walks up to the enclosing
        // StatueWidget. If none is found, the click is ignored.
        var statueWidget = FormUtility.FindParentWidgetItem<StatueWidget>(sender as PureWidget);

        if (statueWidget == null)
        {
            return;
        }

        // The scroll item must be a StatueItemData, because the StatueChosen layout reads its
        // ItemCode.
        SelectedStatueItem = statueWidget.ScrollItemData as StatueItemData;
        // The layout switches before the owner is notified, so the callback runs with the
        // StatueChosen elements already active.
        FormState = State.StatueChosen;

        if (OnStatueItemClicked != null)
        {
            OnStatueItemClicked(SelectedStatueItem);
        }
    }

    private void ContentButtonClicked_PureMessage(object sender)
    {
        // Matches the sender against the four buttons by reference; any other sender changes
        // nothing.
        if (sender == EntityButton)
        {
            SelectedContentType = StatueType.Entity;
        }
        else if (sender == ShadowButton)
        {
            SelectedContentType = StatueType.Shadow;
        }
        else if (sender == SpiritButton)
        {
            SelectedContentType = StatueType.Spirit;
        }
        else if (sender == ImpulseButton)
        {
            SelectedContentType = StatueType.Impulse;
        }
    }

    private void ControlContent(StatueType type)
    {
        // All four buttons are enabled first and then the selected one is disabled. For example,
        // Shadow leaves only ShadowButton disabled.
        EntityButton.Enabled = true;
        ShadowButton.Enabled = true;
        SpiritButton.Enabled = true;
        ImpulseButton.Enabled = true;

        switch (type)
        {
            case StatueType.Entity:
                StatueReasonTextSprite.Text = GlobalConstants.FormTechLabConstants.EnityStatuesReasonText;
                EntityButton.Enabled = false;
                break;
            case StatueType.Shadow:
                StatueReasonTextSprite.Text = GlobalConstants.FormTechLabConstants.ShadowStatuesReasonText;
                ShadowButton.Enabled = false;
                break;
            case StatueType.Spirit:
                StatueReasonTextSprite.Text = GlobalConstants.FormTechLabConstants.SpiritStatuesReasonText;
                SpiritButton.Enabled = false;
                break;
            case StatueType.Impulse:
                StatueReasonTextSprite.Text = GlobalConstants.FormTechLabConstants.ImpulseStatuesReasonText;
                ImpulseButton.Enabled = false;
                break;
        }
    }

    private void SubscribeToStatueScrollInitialized()
    {
        // The flag makes this call do nothing while a handler is already attached.
        if (_statueScrollInitializedSubscribed)
        {
            return;
        }

        StatueScroll.ScrollInitializedCallback += StatueScrollInitialized;
        _statueScrollInitializedSubscribed = true;
    }

    private void UnsubscribeFromStatueScrollInitialized()
    {
        StatueScroll.ScrollInitializedCallback -= StatueScrollInitialized;
        _statueScrollInitializedSubscribed = false;
    }

    private void StatueScrollInitialized(object obj)
    {
        // Removes itself, so the handler fires once for each subscription.
        UnsubscribeFromStatueScrollInitialized();
        HideLoadingMessage();
    }
    #endregion

    #region start group

    public void UpdateStatueScroll(List<StatueItemData> data)
    {
        // A null or empty list hides the scroll and the loading label. Otherwise the label stays
        // up until the scroll reports that it has initialized.
        if (data != null && data.Count > 0)
        {
            ShowLoadingMessage();
            SubscribeToStatueScrollInitialized();
            StatueScroll.Active = true;
            StatueScroll.Refresh(data.Cast<IScrollItemData>().ToList());
            // Positions the scroll after its contents are refreshed.
            ControlScrollXPosition(data.Count);
        }
        else
        {
            StatueScroll.Active = false;
            HideLoadingMessage();
        }
    }

    public void UpdateStatuePlacedCounters(int count, int max)
    {
        CrystalsPanel.UpdateStatuePlacedCounters(count, max);
    }

    public void ShowLoadingMessage()
    {
        LoadingMessageTextSprite.Text = GlobalConstants.DialogStrings.Loading;
        LoadingMessageTextSprite.Active = true;
    }

    public void HideLoadingMessage()
    {
        LoadingMessageTextSprite.Active = false;
    }

    private void SetModelToRenderer(int code)
    {
        // If no config is found, the renderer keeps its current model. Otherwise asset_version
        // must be present, and builder_suffix defaults to empty.
        var config = LibProcessor.GetConfigItemByCode(code);
        if (config != null)
        {
            FormUtility.SetModelToRenderer(Model, null, code, config["asset_version"].ToString(),
                config.GetValueOrDefault("builder_suffix", string.Empty).ToString());

            if (Model.ObjectToRender != null)
            {
                var animation = Model.ObjectToRender.GetComponentInChildren<Animation>();
                if (animation != null)
                {
                    // Stops the animation in the model's hierarchy, so it is shown without
                    // playing.
                    animation.Stop();
                }
            }
        }
    }

    private void ControlScrollXPosition(int dataElementsCount)
    {
        if (_scrollDefaultPosition == null)
        {
            _scrollDefaultPosition = StatueScroll.Transform.X;
        }

        // Integer truncation. For example, width 600 and item width 140 give 4.28, which becomes
        // 4.
        _maxUnscrollableElementsCount = (int)(StatueScroll.Transform.Width / StatueScroll.Item.Transform.Width);

        bool need_scroll = dataElementsCount > _maxUnscrollableElementsCount;
        StatueScroll.Locked = !need_scroll;

        // For example, with base X 0, width 600, item width 140 and 3 items, X = 0 + 300 - 210 =
        // 90, which centres the row and locks it. With 5 items, X stays 0 and scrolling is
        // unlocked.
        StatueScroll.Transform.X = need_scroll
            ? _scrollDefaultPosition.Value
            : _scrollDefaultPosition.Value + StatueScroll.Transform.Width / 2f - StatueScroll.Item.Transform.Width * dataElementsCount / 2f;
    }
    #endregion

    #region create/finish group

    private void CreateFinishButtonClicked_PureMessage(object sender)
    {
    
        // Only StatueChosen and InProcess act on the click; in any other state it is ignored.
        if (FormState == State.StatueChosen)
        {
            if (CreateStatueButtonClicked != null)
            {
                CreateStatueButtonClicked(SelectedStatueItem);
            }
        } else if (FormState == State.InProcess)
        {
            if (FinishStatueButtonClicked != null)
            {
                FinishStatueButtonClicked();
            }
        }
    }

    public void UpdateStatueBuildingTimeCounter(int value)
    {
        // The value is a number of seconds, formatted for the timer label.
        TimeCounterTextSprite.Text = FormUtility.FormatSecondsWithoutZeros(value, true, false);
    }

	public void UpdateFinishNowButton(CostValueType value)
	{
        exSpriteFontStyle style = null;

        // For example, a cost of 50 with 30 spice selects the unavailable font style. Either way
        // the button is not greyed.
        if (value.Value > MonoSingleton<UserInfo>.get.spice)
		{
            style = UnavailableCreateFinishButtonFontStyle;
        } else
        {
            style = NormalCreateFinishButtonFontStyle;
        }

        CreateFinishButtonCostCounter.Setup(value, style, 1f, true);
        CreateFinishButton.SetGrayscalesValueForStates(false);
    }

    public void UpdateCreateFinishButton(CrystalCost value, bool grayScales = false)
    {
        // The greyscale setting goes to the cost icon when there is one, to the cost font and to
        // the button itself.
        CreateFinishButtonCostCounter.Setup(value);
        ControlCreateFinishButtonGrayScale(grayScales);
    }

    private void ControlCreateFinishButtonGrayScale(bool grayScales)
    {
        if (CreateFinishButtonCostCounter.ActiveIcon != null)
        {
            CreateFinishButtonCostCounter.ActiveIcon.SetGrayscalesValueForStates(grayScales);
        }

        CreateFinishButtonCostCounter.SetFontStyle(grayScales ? GrayCreateFinishButtonFontStyle : NormalCreateFinishButtonFontStyle);

        CreateFinishButton.SetGrayscalesValueForStates(grayScales);
    }

    public void UpdateInfoText(string value)
    {
        InfoTextSprite.Text = value;
    }
    #endregion

    #region deploy/reclaim group

    private void DeployStatueButtonClicked_PureMessage(object sender)
    {
        if (DeployStatueButtonClicked != null)
        {
            DeployStatueButtonClicked();
        }
    }

    private void ReclaimStatueButtonClicked_PureMessage(object sender)
    {
        if (ReclaimStatueButtonClicked != null)
        {
            ReclaimStatueButtonClicked();
        }
    }

    public void UpdateDeployToGetBonusCounter(string description)
    {
        DeployToGetBonusCounterText.TextWithColor = description;
    }

    public void UpdateReclaimToReceiveBonusCounter(CrystalCost value)
    {
        ReclaimToReceiveCounter.Setup(TextAnchor.MiddleLeft, value);
    }

    public void UpdateErrorTextCounter(string text)
    {
        ErrorTextSprite.Text = text;
    }

    public void SetEnableToDeployButton(bool enabled)
    {
        // The deploy button is only greyed, so its clicks still reach DeployStatueButtonClicked.
        // The reclaim button below is disabled through Enabled instead.
        DeployStatueButton.SetGrayscalesValueForStates(!enabled);
        DeployStatueButtonText.FontStyle = enabled ? NormalStateButtonStyle : DisableStateButtonStyle;
    }

    public void SetEnableToReclaimButton(bool enabled)
    {
        ReclaimStatueButton.Enabled = enabled;
        ReclaimStatueButtonText.FontStyle = enabled ? NormalStateButtonStyle : DisableStateButtonStyle;
    }
    #endregion
}
