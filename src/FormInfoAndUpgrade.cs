/*
 * Fills one reusable info-or-upgrade panel for a selected map object from its config dictionaries.
 * The caller assigns the public data fields (CurrentObjectData, NextLevelItemConfig,
 * MaxLevelItemConfig, Cost, IsUnit and the rest) and then calls Init, which stores the mode flags,
 * hides and empties every widget, and builds a class-name key from class_id. SetupForm looks that
 * key up among the InfoUpgradeSetup entries on the same GameObject. It then runs each setup step
 * in turn: upgrade button, titles and description, time and experience, field and line-scale
 * widgets, 3D model or icon, scroll list, reason text and crystals panel. Field and scale rows
 * come from pre-made pools marked busy while in use and freed on every reset. Clicks reach the
 * *_PureMessage handlers, which forward to the public callback fields when one is assigned.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

/// <summary>
/// Standart upgrade and info form.
/// </summary>
public class FormInfoAndUpgrade : PureGUI.PureForm
{
    /// <summary>
    /// Each click handler below checks its callback for null first, so leaving any of these
    /// unassigned simply ignores that click.
    /// </summary>
    public Callback OnCloseClicked;
    public Callback OnUpgradeClicked;
    public Callback BackButtonClicked;

    public Callback UnderFieldsInfoButtonClicked;
    /// <summary>
    /// Called with the clicked scroll item's code, and only when that code resolves to a value
    /// greater than zero.
    /// </summary>
    public CallbackI OnScrollItemClicked;
    public Callback OnReasonTextClicked;
    public Callback CancelButtonClicked;
    public Callback YesButtonClicked;
    /// <summary>
    /// Receives the AvailableTechnologyWidget whose remove button was pressed, found by walking up
    /// from the button.
    /// </summary>
    public CallbackAvailableTechnology AvailableTechItemRemoveClicked;

    public PureGUI.PureFXFLabelWidget TitleTextSprite = null;
    public PureGUI.PureFXFLabelWidget LevelTextSprite = null;

    public PureGUI.PureFXFLabelWidget ReasonTextSprite = null;
    public SpritePulse ReasonTextPulse = null;

    public PureGUI.PureFXFLabelWidget InfoBorderDescriptionTextSprite = null;
    public PureGUI.PureFXFLabelWidget DescriptionUnderBordersTextSprite = null;
    public PureGUI.PureFXFLabelWidget SquadHQIsFullText = null;

    public PureGUI.PureWidget AvailableTechnologyGroup = null;
    public PureGUI.PureFXFLabelWidget AvailableTechnologyTextSprite = null;
    public PureGUI.PureFXFLabelWidget LoadingScrollTextSprite = null;

    public PureGUI.PureWidget FieldInfoWidgetsGroup = null;
    /// <summary>
    /// Pre-made field rows handed out by GetFromPoolNotBusyFieldInfoWidget. The pool must hold at
    /// least as many rows as the largest FieldInfoDataList shown, because each data entry takes one
    /// free row and marks it busy.
    /// </summary>
    public List<FieldInfoWidget> FieldsWidgetsPool = new List<FieldInfoWidget>();

    public PureGUI.PureWidget LineScalesWidgetsGroup = null;
    /// <summary>
    /// Pre-made line-scale rows handed out by GetFromPoolNotBusyLineScaleWidget. As with the field
    /// pool, it must hold at least one row per LineScaleInfoDataList entry.
    /// </summary>
    public List<LineScaleWidget> LineScaleWidgetsPool = new List<LineScaleWidget>();

    public PureGUI.PureWidget StatueInfoGroup = null;
    public PureGUI.PureFXFLabelWidget StatueBonusLabelTextSprite = null;
    public PureGUI.PureFXFLabelWidget StatueReclaimLabelTextSprite = null;
    public PureGUI.PureFXFLabelWidget StatueBonusCounterTextSprite = null;
    public IconValueCostCounter StatueReclaimCostCounter;

    public PureGUI.PureScrollList AvailableTechnologyScroll = null;
    public PureGUI.PureScrollList LabUnitsAndPerksScroll = null;
    
    /// <summary>
    /// Class ids as strings, compared with UnitDetails.ClassId.ToString() by
    /// IsPerkOrLabUnitAvailable. A null or empty array marks every perk and lab unit as
    /// unavailable.
    /// </summary>
    public string[] AvailablePerksOrLabUnits;

    public PureGUI.PureButton BackButton = null;
    public PureGUI.PureFXFLabelWidget BackButtonTextSprite = null;

    public PureGUI.PureButton UnderFieldsInfoButton = null;
    public PureGUI.PureFXFLabelWidget UnderFieldsInfoButtonTextSprite = null;

    public PureGUI.PureWidget UpgradeButtonGroup = null;
    public PureGUI.PureButton UpgradeButton;
    public IconValueCostCounter UpgradeButtonCostCounter;
    /// <summary>
    /// SetupUpgradeButton picks between the available and unavailable styles by affordability. The
    /// gray style is used by SetUpgradeButtonGray and for a grayed under-fields button.
    /// </summary>
    public exSpriteFontStyle UpgradeButtonCostAvailableFontStyle, UpgradeButtonCostUnavailableFontStyle, UpgradeButtonCostGrayFontStyle;

    public PureGUI.PureWidget CancelYesButtonsGroup = null;
    public IconValueCostCounter YesButtonCostCounter;
    public PureGUI.PureFXFLabelWidget CancelButtonText = null;

    public PureGUI.PureRenderer3DSetup Model = null;
    public PureGUI.PureSprite ModelGroupIcon = null;

    public CrystalsInfoPanel CrystalsPanel;

    public PureGUI.PureWidget TimeCounterExpLevelGroup = null;
    public PureGUI.PureFXFLabelWidget ExpLevelCounterTextSprite = null;
    public PureGUI.PureSprite ExpLevelStarIcon = null;
    public PureGUI.PureFXFLabelWidget TimeCounterWithIconTextSprite = null;
    /// <summary>
    /// Extra gap subtracted when the star icon is placed to the left of the experience text in
    /// SetExpLevelCounter.
    /// </summary>
    public int TimeCounterExpLevelXOffset = 0;
    public PureGUI.PureWidget UpgradeTimeWithLabelGroup = null;
    public PureGUI.PureFXFLabelWidget UpgradeTimeLabelTextSprite = null;
    public PureGUI.PureFXFLabelWidget UpgradeTimeCounterTextSprite = null;

    /// <summary>
    /// Read as the counter and the maximum by SetupUnitsReady; the caller must assign both before
    /// Init for that scale to show real numbers.
    /// </summary>
    public int SpaceportCurrentUnits = -1;
    public int SpaceportUnitsLimit = -1;

    /// <summary>
    /// Config of the current level. It is required: GetClassName logs an error without it, and
    /// SetupTexts indexes "level", "class_id" and "Name" directly. NextLevelItemConfig feeds the
    /// upgrade-mode values and MaxLevelItemConfig the maximum of each scale.
    /// </summary>
    public Dictionary<string, object> CurrentObjectData = null;
    public Dictionary<string, object> NextLevelItemConfig = null;
    public Dictionary<string, object> MaxLevelItemConfig = null;

    /// <summary>
    /// Upgrade price. When it is null, or its resource type is not minerals, uranium or gold_ore,
    /// the price always counts as affordable.
    /// </summary>
    public CostValueType Cost = null;

    /// <summary>
    /// Selects unit lookups (GetConfigAllUnitsByCode, the "unit_" name key and the current
    /// UpgradeTime) over item lookups (GetConfigItemByCode, the "shop_item_" key and the next
    /// level's BuildTime).
    /// </summary>
    public bool IsUnit = false;

    /// <summary>
    /// ForceHideUnderFieldsInfoButton hides that button even when the setup asks for it.
    /// GrayScaleUnderFieldsInfoButton grays the button and its label when it is shown.
    /// </summary>
    public bool ForceHideUnderFieldsInfoButton;
    public bool GrayScaleUnderFieldsInfoButton;

    public MapObject SelectedObject = null;
    /// <summary>
    /// Together with a positive _hpDronBay, this adds an extra bonus figure to the Hitpoints scale
    /// (see SetDroneBayBuff).
    /// </summary>
    public bool UnderDroneBayBuff = false;
    /// <summary>
    /// Zero shows the upgrade-time-with-label group; any positive value shows the
    /// experience-and-time group instead.
    /// </summary>
    public int Experience = 0;
    /// <summary>
    /// When null, SetupStatue leaves the statue group hidden even for the statue description type.
    /// </summary>
    public StatueItemData Statue;

    /// <summary>
    /// Items for the UnitsAndTechnologies scroll. This form writes their RemoveMode and resets
    /// their ItemsToRemoveCount; null skips that scroll entirely.
    /// </summary>
    public List<AvailableTechnologyItem> AvailableTechnologyData;
    /// <summary>
    /// Y positions for InfoBorderDescriptionTextSprite, one per inside-border description type.
    /// </summary>
    public float DescriptionInsideBorderCenterY;
    public float DescriptionInsideBorderBottomY;

    /// <summary>
    /// Shown by SetupReasonText, only in upgrade mode and only when not empty.
    /// </summary>
    public string ReasonText = string.Empty;

    /// <summary>
    /// Fetched lazily from the same GameObject on the first SetupForm call that finds it, then
    /// reused.
    /// </summary>
    InfoUpgradeSetup _classesSetup;

    /// <summary>
    /// True for info mode and false for upgrade mode. It decides which config is read, which texts
    /// are formatted and whether upgrade widgets appear.
    /// </summary>
    bool _info;
    int _hpDronBay;
    bool _ourWorld;
    /// <summary>
    /// Setup entry matched for the current class. Init clears it, and it stays null when SetupForm
    /// finds no match. ResetItemsToRemoveAndOffCancelYesButtonsGroup reuses it.
    /// </summary>
    Info _setup;
    /// <summary>
    /// Substituted as {0} into the under-border description by SetupUnderbordersDescription.
    /// </summary>
    object _descriptionParam;

    /// <summary>
    /// These flags keep each scroll's initialized handler from being added twice while a refresh is
    /// still pending.
    /// </summary>
    bool _perksScrollInitializedSubscribed = false;
    bool _unitsAvailableTechnologynitializedSubscribed = false;

    /// <summary>
    /// OffsetBetweenLineScaleWidgets is used for up to three scales and
    /// OffsetBetweenLineScaleWidgets4Lines for four or more. OffsetBetweenFieldInfoWidgets applies
    /// unless the setup gives its own offset.
    /// </summary>
    public int OffsetBetweenLineScaleWidgets;
    public int OffsetBetweenLineScaleWidgets4Lines;
    public int OffsetBetweenFieldInfoWidgets;

    #region events

    /// <summary>
    /// Fixed labels are re-assigned on every enable, so they follow the current localization each
    /// time the form opens.
    /// </summary>
    protected override void OnEnable()
    {
        base.OnEnable();

        LocalizeLocalizableSpritesTexts();
    }

    /// <summary>
    /// Clears the object reference and removes both pending scroll-initialized handlers, so a
    /// scroll finishing after the form closes no longer calls into it.
    /// </summary>
    protected override void OnDisable()
    {
        base.OnDisable();

        SelectedObject = null;

        UnsubscribeFromPerksScrollInitialized();
        UnsubscribeFromAvailableTechnologyScrollInitialized();

        ReasonTextPulse.StopPulse();
    }

    #endregion

    #region localize

    /// <summary>
    /// Only assigns localized constants to labels whose text does not depend on the shown object.
    /// </summary>
    void LocalizeLocalizableSpritesTexts()
    {
        UpgradeTimeLabelTextSprite.Text = GlobalConstants.FormBuildingUpgradeConstants.UpgradeTimeLabelText;
        SquadHQIsFullText.Text = GlobalConstants.FormBuildingUpgradeConstants.SquadHQIsFullText;
        LoadingScrollTextSprite.Text = GlobalConstants.DialogStrings.Loading;

        BackButtonTextSprite.Text = GlobalConstants.FormSquadControlConstants.SquadInfoBackButton;

        StatueBonusLabelTextSprite.Text = GlobalConstants.FormBuildingUpgradeConstants.StatueBonusLabel;
        StatueReclaimLabelTextSprite.Text = GlobalConstants.FormTechLabConstants.ReclaimToReceiveText;
    }

    #endregion

    /// <summary>
    /// Mode flags are stored before Reset and SetupForm because every step reads them. Clearing
    /// _setup drops the previous object's entry. For example, class_id 80100 yields the key "80100"
    /// in upgrade mode and "80100info" in info mode.
    /// </summary>
    public void Init(bool info, int HpDronBay = 0, bool ourWorld = true, bool backButton = false, MapObject selectedObject = null, object descriptionParam = null)
    {
        _info = info;
        _hpDronBay = HpDronBay;
        _ourWorld = ourWorld;
        _setup = null;
        _descriptionParam = descriptionParam;

        SelectedObject = selectedObject;

        // Reset hides and empties everything first, so nothing from a previously shown object
        // stays visible when the new setup skips a widget.
        Reset(backButton);

        // Returns null after logging when the data or its class_id is missing; that null is passed
        // on to SetupForm as it is.
        string className = GetClassName(info);

        SetupForm(className);
    }

    /// <summary>
    /// Public so a caller can re-run the whole setup under a chosen class name without going
    /// through Init.
    /// </summary>
    public void SetupForm(string className)
    {
        if (_classesSetup == null)
        {
            // When the component is missing, this logs and returns with nothing set up.
            // _classesSetup stays null, so the next call tries again; InitializeClassesInfo runs
            // only once the component is found.
            _classesSetup = gameObject.GetComponent<InfoUpgradeSetup>();
            if (_classesSetup == null)
            {
                fxLog.Error(this, "'InfoUpgradeSetup' component not found");
                return;
            }

            _classesSetup.InitializeClassesInfo();
        }

        // Find returns the first entry whose ClassName matches, so with duplicate names the
        // earlier one wins; with no match _setup is null.
        _setup = _classesSetup.ClassesInfo.Find(el => el.ClassName == className);

        // Runs before the null check, so in upgrade mode the upgrade button still appears when no
        // setup matched. A matched setup can suppress it through DontShowUpgradeButton.
        SetupUpgradeButton();

        if (_setup == null)
        {
            fxLog.Error(this, "Setup info for current class name not found");
            return;
        }

        // Besides the title and description, SetupTexts also fills the Cancel/Yes labels; that
        // group stays hidden until SwitchOnOffCancelYesButtonsGroup turns it on.
        SetupTexts(_setup);
        SetupBuildTimeAndExp(_setup);

        SetupFieldsAndScaleInfoWidgets(_setup);

        SetupRenderer(_setup);

        UpdateScroll(_setup);

        SetupReasonText(_setup);

        SetupCrystalsInfoGroup(_setup);
    }

    /// <summary>
    /// Shown only when the setup asks for it, the app is in the Builder state and the selected
    /// object is a TechLabBuilderMapObject; in every other case the panel stays hidden from Reset.
    /// </summary>
    void SetupCrystalsInfoGroup(Info setup)
    {
        if (!setup.ShowCrystalsInfoPanel || App.Instance.AppState != AppState.Builder)
            return;

        var statueSquadMapObject = SelectedObject as TechLabBuilderMapObject;
        if (statueSquadMapObject == null)
            return;

        // Passes the user's twelve crystal counters and the statue booster, plus the current
        // statue count and the selected lab's maximum.
        CrystalsPanel.SetupCounters(UserInfo.Instance.entity_fr, UserInfo.Instance.entity_sh, UserInfo.Instance.entity_cr,
            UserInfo.Instance.shadow_fr, UserInfo.Instance.shadow_sh, UserInfo.Instance.shadow_cr,
            UserInfo.Instance.spirit_fr, UserInfo.Instance.spirit_sh, UserInfo.Instance.spirit_cr,
            UserInfo.Instance.impulse_fr, UserInfo.Instance.impulse_sh, UserInfo.Instance.impulse_cr,
            UserInfo.Instance.statue_booster, TechLabBuilderMapObject.GetStatuesCount(), statueSquadMapObject.GetMaxStatues());

        CrystalsPanel.Active = true;
    }

    /// <summary>
    /// Only upgrade mode shows a reason, and only when ReasonText was assigned a non-empty value.
    /// </summary>
    void SetupReasonText(Info setup)
    {
        if (_info)
            return;

        if (string.IsNullOrEmpty(ReasonText))
            return;

        ReasonTextSprite.Active = true;
        ReasonTextSprite.Text = ReasonText;
    }

    /// <summary>
    /// Skipped in info mode and when the matched setup says so; otherwise the group is shown and
    /// the cost counter is filled.
    /// </summary>
    void SetupUpgradeButton()
    {
        if (_info)
            return;

        if (_setup != null && _setup.DontShowUpgradeButton)
            return;

        bool notEnoughResources = false;
        // Compares the price against the user's stock of the same resource. For example, a
        // minerals cost of 500 with 300 minerals owned selects the unavailable style.
        if (Cost != null &&
            ((Cost.Type == ResourceType.minerals && Cost.Value > UserInfo.Instance.minerals) ||
            (Cost.Type == ResourceType.uranium && Cost.Value > UserInfo.Instance.uranium) ||
            (Cost.Type == ResourceType.gold_ore && Cost.Value > UserInfo.Instance.gold_ore)))
        {
            notEnoughResources = true;
        }

        exSpriteFontStyle style = notEnoughResources ? UpgradeButtonCostUnavailableFontStyle : UpgradeButtonCostAvailableFontStyle;

        // The group is shown even when the price cannot be paid; only the cost text style tells
        // the two cases apart.
        UpgradeButtonGroup.Active = true;

        UpgradeButtonCostCounter.Setup(Cost, style);
    }

    /// <summary>
    /// Skipped in info mode or when the setup hides the upgrade time; SetExpLevelCounter decides
    /// which of the two time groups is visible.
    /// </summary>
    void SetupBuildTimeAndExp(Info setup)
    {
        if (_info || setup.DontShowUpgradeTime)
            return;

        SetExpLevelCounter();

        // A missing key reads as 0 and shows the Instant text rather than a duration.
        var upgradeTime = IsUnit ? (int)DictionaryUtils.GetValueOrDefault(CurrentObjectData, "UpgradeTime", 0) : (int)DictionaryUtils.GetValueOrDefault(NextLevelItemConfig, "BuildTime", 0);
        if (upgradeTime == 0)
        {
            UpgradeTimeCounterTextSprite.Text = GlobalConstants.FormBuildingUpgradeConstants.InstantLabelText;
            TimeCounterWithIconTextSprite.Text = GlobalConstants.FormBuildingUpgradeConstants.InstantLabelText;
        }
        else
        {
            // Both time labels get the same text because SetExpLevelCounter shows only one of
            // their groups.
            string formattedString = FormUtility.FormatSecondsWithoutZeros(upgradeTime, true);
            UpgradeTimeCounterTextSprite.Text = formattedString;
            TimeCounterWithIconTextSprite.Text = formattedString;
        }
    }

    /// <summary>
    /// Shows the 3D model when the setup asks for one; otherwise shows the icon looked up from the
    /// current class_id.
    /// </summary>
    void SetupRenderer(Info setup)
    {
        if (setup.ShowModel)
        {
            Model.Widget.Active = true;
            
            // The delegate may fill setup.PathForModel for this object, so it runs before the path
            // is checked.
            if (setup.FillPathForModelDelegate != null)
                setup.FillPathForModelDelegate.Invoke(SelectedObject, setup); 

            if (!string.IsNullOrEmpty(setup.PathForModel))
            {
                FormUtility.SetModelToRenderer(Model, setup.PathForModel);
            }
            else
            {
                // The code starts from the current config in info mode and from the next level's
                // config in upgrade mode.
                int code = _info ? (int)DictionaryUtils.GetValueOrDefault(CurrentObjectData, "code", 0) : (int)DictionaryUtils.GetValueOrDefault(NextLevelItemConfig, "code", 0);

                // A positive ClassForModel takes the code from the LibModel "user"/"upgrades"
                // entry for that class. In upgrade mode that code is then followed one step along
                // its UpgradeTo, and an UpgradeTo of 0 keeps it unchanged.
                if (setup.ClassForModel > 0)
                {
                    code = ClassSingleton<LibModel>.Instance.Get("user", "upgrades", setup.ClassForModel.ToString());

                    if (!_info)
                    {
                        Dictionary<string, object> data = IsUnit ? LibProcessor.GetConfigAllUnitsByCode(code) : LibProcessor.GetConfigItemByCode(code);
                        if (data != null)
                        {
                            var codeTo = (int)DictionaryUtils.GetValueOrDefault(data, "UpgradeTo", 0);
                            if (codeTo == 0)
                                codeTo = code;
                            code = codeTo;
                        }
                    }
                }

                // The selected object's own renderer code overrides every code chosen above.
                if (setup.GetCodeForRendererFromObject && SelectedObject != null)
                    code = SelectedObject.GetCodeForRendererInfo();

                SetModelToRenderer(code);

                // Runs only on this code-based branch, after the model was assigned; the
                // path-based branch never calls it.
                if (setup.SetupModelDelegate != null)
                    setup.SetupModelDelegate(Model, SelectedObject);
            }
        }
        else
        {
            ModelGroupIcon.Active = true;

            // A missing class_id reads as 0 and is passed to SetIcon as it is.
            var iconId = (int)DictionaryUtils.GetValueOrDefault(CurrentObjectData, "class_id", 0);

            FormUtility.SetIcon(ref ModelGroupIcon, iconId, "PureGUI", true);
        }
    }

    /// <summary>
    /// When no config is found for the code, the renderer is left without a new model.
    /// asset_version defaults to "1".
    /// </summary>
    void SetModelToRenderer(int code)
    {
        if (IsUnit)
        {
            var data = LibProcessor.GetConfigAllUnitsByCode(code);
            if (data != null)
                FormUtility.SetModelToRenderer(Model, SelectedObject, code, DictionaryUtils.GetValueOrDefault(data, "asset_version", "1").ToString(), true);
        }
        else
        {
            var data = LibProcessor.GetConfigItemByCode(code);
            if (data != null)
            {
                FormUtility.SetModelToRenderer(Model, SelectedObject, code, DictionaryUtils.GetValueOrDefault(data, "asset_version", "1").ToString(),
                    DictionaryUtils.GetValueOrDefault(data, "builder_suffix", string.Empty).ToString());

                // For items, the first Animation found under the rendered object is stopped, so
                // the model stays still.
                if (Model.ObjectToRender != null)
                {
                    var animationInChildren = Model.ObjectToRender.GetComponentInChildren<Animation>();
                    if (animationInChildren != null)
                        animationInChildren.Stop();
                }
            }
        }
    }

    /// <summary>
    /// Builds the title, level label and description, then places the description as the setup's
    /// DescriptionType says.
    /// </summary>
    void SetupTexts(Info setup)
    {
        // The direct cast requires CurrentObjectData to hold an int under "level"; a missing key
        // or another type throws here.
        var currentLevel = (int)CurrentObjectData["level"];
        string customName;

        //keep original name if not found in localization

        string descrptionKey = GetDescriptionKey();
        // The name is looked up under a "unit_" or "shop_item_" prefix plus the description key.
        // When the lookup comes back empty, the raw "Name" value is used instead.
        if (IsUnit)
        {
            customName = L10N.GetLocalizedL10NInfo("unit_" + descrptionKey, false);              
        }
        else
        {
            customName = L10N.GetLocalizedL10NInfo("shop_item_" + descrptionKey, false);              
        }

        // The level label keeps its text but is hidden at level 0.
        LevelTextSprite.Active = currentLevel > 0;
        LevelTextSprite.Text = string.Format(GlobalConstants.FormBuildingUpgradeConstants.CounterLevelText, currentLevel.ToString());
        if (_info)
        {
            TitleTextSprite.Text = !string.IsNullOrEmpty(customName) ? customName : CurrentObjectData["Name"].ToString();
        }
        else
        {
            // In upgrade mode, a units lab that is not yet upgraded gets the BuildTo title format;
            // every other object gets the UpgradeTo format.
            UnitsLabBuilderMapObject unitslab = SelectedObject as UnitsLabBuilderMapObject;
            if (unitslab != null && !unitslab.IsUpgraded())
                TitleTextSprite.Text = string.Format(GlobalConstants.FormBuildingUpgradeConstants.BuildToTitleText, (!string.IsNullOrEmpty(customName) ? customName : CurrentObjectData["Name"].ToString()));
            else
                TitleTextSprite.Text = string.Format(GlobalConstants.FormBuildingUpgradeConstants.UpgradeToTitleText, (!string.IsNullOrEmpty(customName) ? customName : CurrentObjectData["Name"].ToString()));
        }

        // The description key comes from GetDescriptionKey.
        string description = L10N.GetLocalizedL10NInfo(descrptionKey, false);
        int classId = (int) CurrentObjectData["class_id"];
        // With the feature on, class 80100 swaps in the description stored under its class id plus
        // "r8", for example "80100r8".
        if (Feature.DroneBayBuff() && classId == 80100) // Drone Bay
            description = L10N.GetLocalizedL10NInfo(classId + "r8", false);

        // Each placement activates only its own label; None and unknown values leave the
        // description hidden from Reset.
        switch (setup.DescriptionType)
        {
            case Info.Description.InsideBorderBottom:
                InfoBorderDescriptionTextSprite.Active = true;
                InfoBorderDescriptionTextSprite.Text = description;
                InfoBorderDescriptionTextSprite.Transform.Y = DescriptionInsideBorderBottomY;
                InfoBorderDescriptionTextSprite.Transform.UpdateTransform();
                break;
            case Info.Description.InsideBorderCenter:
                InfoBorderDescriptionTextSprite.Active = true;
                InfoBorderDescriptionTextSprite.Text = description;
                InfoBorderDescriptionTextSprite.Transform.Y = DescriptionInsideBorderCenterY;
                InfoBorderDescriptionTextSprite.Transform.UpdateTransform();
                break;
            case Info.Description.UnderBorders:
                SetupUnderbordersDescription(description);
                break;
            case Info.Description.StatueBuffWithUnderBorders:
                SetupStatue();
                SetupUnderbordersDescription(description);
                break;
            case Info.Description.None:
            default:
                break;
        }

        SetupTextForCamcelYesButtons(setup);
    }

    /// <summary>
    /// Cancel and Yes labels come from the setup's custom label values; the Yes label is written
    /// into its cost counter rather than a plain text.
    /// </summary>
    void SetupTextForCamcelYesButtons(Info setup)
    {
        CancelButtonText.Text = Info.GetCustomLabelText(setup.CancelButtonText);
        YesButtonCostCounter.Setup(Info.GetCustomLabelText(setup.YesButtonText));
    }

    /// <summary>
    /// Takes description_id from the current config in info mode, or from the next level's config
    /// in upgrade mode. It falls back to the current class_id. For example, with class_id 80100 and
    /// no description_id the key is "80100"; with both missing it is an empty string.
    /// </summary>
    string GetDescriptionKey()
    {
        Dictionary<string, object> objectDataToGetDescriptionKey = _info ? CurrentObjectData : NextLevelItemConfig;

        string classIdStr = DictionaryUtils.GetValueOrDefault(CurrentObjectData, "class_id", string.Empty).ToString();
        
        classIdStr = DictionaryUtils.GetValueOrDefault(objectDataToGetDescriptionKey, "description_id", classIdStr).ToString();

        return classIdStr;
    }
    
    /// <summary>
    /// The description is used as a format string with _descriptionParam as {0}, so any placeholder
    /// above {0} in it would make string.Format throw.
    /// </summary>
    void SetupUnderbordersDescription(string description)
    {
        DescriptionUnderBordersTextSprite.Active = true;
        DescriptionUnderBordersTextSprite.Text = string.Format(description, _descriptionParam);
    }

    /// <summary>
    /// Fills the buff text and the reclaim crystal cost; the cost counter is left-middle anchored.
    /// </summary>
    void SetupStatue()
    {
        if (Statue == null)
            return;

        StatueInfoGroup.Active = true;
        StatueBonusCounterTextSprite.TextWithColor = Statue.BuffText;
        StatueReclaimCostCounter.Setup(TextAnchor.MiddleLeft, Statue.ReclaimCrystal);
    }

    /// <summary>
    /// Appends "info" in info mode, so the info and upgrade layouts of one class are separate setup
    /// entries.
    /// </summary>
    string GetClassName(bool info)
    {
        if (CurrentObjectData == null)
        {
            fxLog.Error(this, "Error: CurrentObjectData == null");
            return null;
        }
        string className = DictionaryUtils.GetValueOrDefault(CurrentObjectData, "class_id", string.Empty).ToString();
        if (string.IsNullOrEmpty(className))
        {
            fxLog.Error(this, "Error: classId not found.");
            return null;
        }
        if (info)
            className += "info";
        return className;
    }

    /// <summary>
    /// The loading label is shown while a scroll refreshes and hidden by that scroll's initialized
    /// handler.
    /// </summary>
    public void ShowLoadingScrollMessage()
    {
        LoadingScrollTextSprite.Active = true;
    }

    public void HideLoadingScrollMessage()
    {
        LoadingScrollTextSprite.Active = false;
    }

    /// <summary>
    /// Unlike the one-argument overload, this one also activates the model widget and passes the
    /// version and suffix through unchanged.
    /// </summary>
    void SetModelToRenderer(int code, string asset_version, string builderSuffix)
    {
        Model.Widget.Active = true;
        FormUtility.SetModelToRenderer(Model, SelectedObject, code, asset_version, builderSuffix);
    }

    #region pure sprite events

    /// <summary>
    /// Each of these handlers only forwards the click to its callback when one is assigned.
    /// </summary>
    void ReasonTextClicked_PureMessage(object sender)
    {
        if (OnReasonTextClicked != null)
            OnReasonTextClicked();
    }

    void UpgradeButtonClicked_PureMessage(object sender)
    {
        if (OnUpgradeClicked != null)
            OnUpgradeClicked();
    }

    void BackButtonClicked_PureMessage(object sender)
    {
        if (BackButtonClicked != null)
            BackButtonClicked();
    }

    void UnderFieldsInfoButtonClicked_PureMessage(object sender)
    {
        if (UnderFieldsInfoButtonClicked != null)
            UnderFieldsInfoButtonClicked();
    }

    void CloseDialog_PureMessage(object sender)
    {
        if (OnCloseClicked != null)
            OnCloseClicked();
    }

    /// <summary>
    /// Graying restyles the button and its cost text. Ungraying re-runs SetupUpgradeButton to bring
    /// back the affordability style, which also re-shows the group and refills the counter unless
    /// info mode or the setup suppresses it.
    /// </summary>
    public void SetUpgradeButtonGray(bool gray)
    {
        UpgradeButton.SetGrayscalesValueForStates(gray);
        UpgradeButtonCostCounter.SetGrayScale(gray);

        if (gray)
        {
            UpgradeButtonCostCounter.SetFontStyle(UpgradeButtonCostGrayFontStyle);
        }
        else
        {
            SetupUpgradeButton();
        }
    }

    /// <summary>
    /// The two groups are mutually exclusive by Experience, and both stay hidden in info mode.
    /// </summary>
    void SetExpLevelCounter()
    {
        TimeCounterExpLevelGroup.Active = Experience > 0 && !_info;
        UpgradeTimeWithLabelGroup.Active = Experience == 0 && !_info;

        ExpLevelCounterTextSprite.Text = string.Format(GlobalConstants.FormBuildingUpgradeConstants.ExperienceCounterFormat.TrimStart(), PureGUI.PureTextHelper.ToDigitNumber(Experience));
        // The star sits to the left of the right-aligned text. For example, text at X 100 with
        // width 40 and an offset of 5 puts the star at 55.
        ExpLevelStarIcon.Transform.X = ExpLevelCounterTextSprite.Transform.X - ExpLevelCounterTextSprite.GetTextWidth() - TimeCounterExpLevelXOffset;
        ExpLevelStarIcon.Transform.UpdateTransform();
    }

    /// <summary>
    /// Returns every widget this form can show to hidden and empty, so each setup step only has to
    /// turn on what it uses.
    /// </summary>
    void Reset(bool backButton)
    {
        TitleTextSprite.Text = string.Empty;
        LevelTextSprite.Text = string.Empty;
        InfoBorderDescriptionTextSprite.Text = string.Empty;
        DescriptionUnderBordersTextSprite.Text = string.Empty;

        InfoBorderDescriptionTextSprite.Active = false;
        DescriptionUnderBordersTextSprite.Active = false;

        ReasonTextSprite.Text = string.Empty;
        ReasonTextSprite.Active = false;

        UpgradeButtonGroup.Active = false;
        UpgradeButtonCostCounter.Clear();
        CancelYesButtonsGroup.Active = false;
        YesButtonCostCounter.Clear();
        CancelButtonText.Text = string.Empty;
        AvailableTechnologyGroup.Active = false;

        Model.Widget.Active = false;
        ModelGroupIcon.Active = false;

        SquadHQIsFullText.Active = false;

        HideLoadingScrollMessage();

        // The back button is the one widget whose visibility comes from the Init argument rather
        // than from the setup.
        BackButton.Active = backButton;

        AvailableTechnologyScroll.Active = false;
        LabUnitsAndPerksScroll.Active = false;

        TimeCounterExpLevelGroup.Active = false;
        UpgradeTimeWithLabelGroup.Active = false;

        StatueInfoGroup.Active = false;
        StatueBonusCounterTextSprite.Text = string.Empty;
        StatueReclaimCostCounter.Clear();

        UnderFieldsInfoButton.Active = false;
        UnderFieldsInfoButtonTextSprite.Text = string.Empty;

        CrystalsPanel.Active = false;

        ResetFieldsWidgets();
        ResetLineScaleWidget();
    }

    /// <summary>
    /// Frees every pooled field row by clearing its text, hiding it and marking it not busy.
    /// </summary>
    void ResetFieldsWidgets()
    {
        FieldInfoWidgetsGroup.Active = false;
        foreach (var fieldsWidgetsBox in FieldsWidgetsPool)
        {
            fieldsWidgetsBox.Counter.TextWithColor = string.Empty;
            fieldsWidgetsBox.Widget.Active = false;
            fieldsWidgetsBox.busy = false;
        }
    }

    /// <summary>
    /// Frees every pooled scale row the same way and also clears its SavingSpace flag.
    /// </summary>
    void ResetLineScaleWidget()
    {
        LineScalesWidgetsGroup.Active = false;
        foreach (var lineScalesBox in LineScaleWidgetsPool)
        {
            lineScalesBox.RightLowerCounterTextSprite.TextWithColor = string.Empty;
            lineScalesBox.RightUpperLabelTextSprite.TextWithColor = string.Empty;
            lineScalesBox.Widget.Active = false;
            lineScalesBox.busy = false;
            lineScalesBox.SavingSpace = false;
        }
    }

    /// <summary>
    /// Items without a resolvable code, or with a code of zero or less, never reach the callback.
    /// </summary>
    void ItemInfoClicked_PureMessage(object sender)
    {
        int? code = GetItemInfoClickedCode(sender);
        if (code.HasValue && code.Value > 0 && OnScrollItemClicked != null)
            OnScrollItemClicked(code.Value);
    }

    /// <summary>
    /// Checks unit order items first and only then available technology items. It returns null when
    /// the click came from neither, or when the item holds data of another type.
    /// </summary>
    int? GetItemInfoClickedCode(object sender)
    {
        int? code = null;
        PureGUI.PureScrollItem itemClicked = FormUtility.FindParentWidgetItem<UnitOrderItemWidget_Normal>(sender as PureGUI.PureWidget);
        if (itemClicked != null)
        {
            var unitDetail = itemClicked.ScrollItemData as UnitDetails;
            if (unitDetail != null)
                code = unitDetail.Code;
        }
        else
        {
            // event from available technology scroll
            itemClicked = FormUtility.FindParentWidgetItem<AvailableTechnologyWidget>(sender as PureGUI.PureWidget);
            if (itemClicked != null)
            {
                var techItem = itemClicked.ScrollItemData as AvailableTechnologyItem;
                if (techItem != null)
                    code = techItem.code;
            }
        }
        return code;
    }
    
    /// <summary>
    /// Only toggles visibility; the labels were filled earlier by SetupTextForCamcelYesButtons.
    /// </summary>
    public void SwitchOnOffCancelYesButtonsGroup(bool active)
    {
        CancelYesButtonsGroup.Active = active;
    }

    void CancelButtonClicked_PureMessage(object sender)
    {
        if (CancelButtonClicked != null)
            CancelButtonClicked();
    }

    /// <summary>
    /// Zeroes every pending remove count, redraws the scroll and hides Cancel/Yes. It relies on
    /// _setup from the last successful SetupForm, because UpdateScroll reads its ScrollType.
    /// </summary>
    public void ResetItemsToRemoveAndOffCancelYesButtonsGroup()
    {
        if (AvailableTechnologyData == null)
            return;
        foreach (var techItem in AvailableTechnologyData)
        {
            techItem.ItemsToRemoveCount = 0;     
        }
        UpdateScroll(_setup);
        SwitchOnOffCancelYesButtonsGroup(false);
    }

    void YesButtonClicked_PureMessage(object sender)
    {
        if (YesButtonClicked != null)
            YesButtonClicked();
    }

    #endregion

    #region scroll managment

    /// <summary>
    /// Both scrolls are hidden first, and then at most one is turned on for the setup's ScrollType.
    /// The group and its label show for every type except None.
    /// </summary>
    public void UpdateScroll(Info data)
    {
        HideLoadingScrollMessage();

        AvailableTechnologyGroup.Active = data.ScrollType != Info.InfoScroll.None;
        AvailableTechnologyScroll.Active = false;
        LabUnitsAndPerksScroll.Active = false;
        AvailableTechnologyTextSprite.Text = data.GetScrollLabelText();

        switch (data.ScrollType)
        {
            case Info.InfoScroll.None:
                break;
            case Info.InfoScroll.Perks:
                UpdateLabUnitsPerksScroll(CreatePerksUnitDetailsScrollData());
                break;
            case Info.InfoScroll.LabUnits:
                UpdateLabUnitsPerksScroll(CreateLabUnitsScrollData());
                break;
            case Info.InfoScroll.UnitsAndTechnologies:
                UpdateAvailableTechnologyScroll(data);
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// A null data list leaves this scroll hidden. The loading label stays up until the scroll
    /// reports that it is initialized.
    /// </summary>
    void UpdateAvailableTechnologyScroll(Info setup)
    {
        if (AvailableTechnologyData == null)
            return;

        ShowLoadingScrollMessage();
        AvailableTechnologyScroll.Active = true;
        // The handler is added before Refresh, so an initialization raised during Refresh is not
        // missed.
        SubscribeToAvailableTechnologyScrollInitialized();
        AvailableTechnologyScroll.ResetScrollPosAndBaseItem();
        
        // RemoveMode is set before Refresh, so the widgets are built with the current mode.
        ControlRemoveModeForAvailableTechnologyData(setup);
        
        AvailableTechnologyScroll.Refresh(new List<PureGUI.IScrollItemData>(AvailableTechnologyData.ToArray()));
    }

    /// <summary>
    /// Outside the Builder state RemoveMode keeps whatever value the items already had.
    /// </summary>
    void ControlRemoveModeForAvailableTechnologyData(Info setup)
    {
        if (AvailableTechnologyData == null || App.Instance.AppState != AppState.Builder)
            return;

        foreach (var techItem in AvailableTechnologyData)
        {
            techItem.RemoveMode = setup.RemoveAvailableTechnologyItemsMode;                
        }
    }

    /// <summary>
    /// An empty or null list leaves this scroll hidden, as UpdateScroll set it, and shows no
    /// loading label.
    /// </summary>
    void UpdateLabUnitsPerksScroll(List<UnitDetails> data)
    {
        if (data != null && data.Count > 0)
        {
            ShowLoadingScrollMessage();
            SubscribeToPerksScrollInitialized();
            LabUnitsAndPerksScroll.Active = true;
            LabUnitsAndPerksScroll.ResetScrollPosAndBaseItem();
            LabUnitsAndPerksScroll.Refresh(new List<PureGUI.IScrollItemData>(data.ToArray()));
            // The scroll is locked when every item fits its width. For example, a width of 600
            // with items 150 wide fits 4, so 4 items lock it and 5 leave it scrollable.
            LabUnitsAndPerksScroll.Locked = data.Count <= LabUnitsAndPerksScroll.Transform.Width / LabUnitsAndPerksScroll.Item.Transform.Width;
        }
    }

    /// <summary>
    /// Marks each perk as available when its class id is in AvailablePerksOrLabUnits. In upgrade
    /// mode it is marked new when it is not yet available but appears in CanBuildClasses of the
    /// config this object upgrades to.
    /// </summary>
    List<UnitDetails> CreatePerksUnitDetailsScrollData()
    {
        List<UnitDetails> details = new List<UnitDetails>();

        List<UnitDetails> perks = AllUnits.GetAllUnitsByType("perks");

        // When the UpgradeTo lookup returns null, the current config's own CanBuildClasses is
        // used.
        var upgradedTechnologyItemData = LibProcessor.GetConfigItemByCode((int)DictionaryUtils.GetValueOrDefault(CurrentObjectData, "UpgradeTo", 0));
        if (upgradedTechnologyItemData == null)
            upgradedTechnologyItemData = CurrentObjectData;
        string[] availableUnitsShop = DictionaryUtils.GetValueOrDefault(upgradedTechnologyItemData, "CanBuildClasses", null) as string[];

        for (int i = 0; i < perks.Count; i++)
        {
            var detail = perks[i];
            bool isAvailable = IsPerkOrLabUnitAvailable(detail.ClassId.ToString());
            detail.IsNew = !isAvailable && !_info && availableUnitsShop != null && Array.IndexOf(availableUnitsShop, detail.ClassId.ToString()) != -1;
            detail.Available = isAvailable;
            details.Add(detail);
        }

        return details;
    }

    /// <summary>
    /// Same marking as the perks list, but only for units flagged LabUnit; all other units are
    /// skipped.
    /// </summary>
    List<UnitDetails> CreateLabUnitsScrollData()
    {
        List<UnitDetails> details = new List<UnitDetails>();

        List<UnitDetails> units = AllUnits.GetAllUnitsByType("units");

        var upgradedTechnologyItemData = LibProcessor.GetConfigItemByCode((int)DictionaryUtils.GetValueOrDefault(CurrentObjectData, "UpgradeTo", 0));
        if (upgradedTechnologyItemData == null)
            upgradedTechnologyItemData = CurrentObjectData;
        string[] availableUnitsShop = DictionaryUtils.GetValueOrDefault(upgradedTechnologyItemData, "CanBuildClasses", null) as string[];

        for (int i = 0; i < units.Count; i++)
        {
            var detail = units[i];
            if (!detail.LabUnit)
            {
                continue;
            }

            bool isAvailable = IsPerkOrLabUnitAvailable(detail.ClassId.ToString());
            detail.IsNew = !isAvailable && !_info && availableUnitsShop != null && Array.IndexOf(availableUnitsShop, detail.ClassId.ToString()) != -1;
            detail.Available = isAvailable;
            
            details.Add(detail);
        }

        return details;
    }

    /// <summary>
    /// Linear exact string match, so "12" and "012" count as different ids.
    /// </summary>
    bool IsPerkOrLabUnitAvailable(string perkId)
    {
        if (AvailablePerksOrLabUnits == null || AvailablePerksOrLabUnits.Length == 0)
            return false;

        for (int i = 0; i < AvailablePerksOrLabUnits.Length; ++i)
        {
            if (AvailablePerksOrLabUnits[i] == perkId)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Adds the handler once; calling again before it fires does nothing.
    /// </summary>
    void SubscribeToPerksScrollInitialized()
    {
        if (_perksScrollInitializedSubscribed)
            return;

        LabUnitsAndPerksScroll.ScrollInitializedCallback += PerksScrollInitialized;
        _perksScrollInitializedSubscribed = true;
    }

    /// <summary>
    /// Removing a handler that was never added has no effect on a C# event, so OnDisable can call
    /// this unconditionally.
    /// </summary>
    void UnsubscribeFromPerksScrollInitialized()
    {
        LabUnitsAndPerksScroll.ScrollInitializedCallback -= PerksScrollInitialized;
        _perksScrollInitializedSubscribed = false;
    }

    /// <summary>
    /// One-shot: the handler removes itself before hiding the loading label, so a later refresh has
    /// to subscribe again.
    /// </summary>
    void PerksScrollInitialized(object obj)
    {
        UnsubscribeFromPerksScrollInitialized();
        HideLoadingScrollMessage();
    }

    void SubscribeToAvailableTechnologyScrollInitialized()
    {
        if (_unitsAvailableTechnologynitializedSubscribed)
            return;

        AvailableTechnologyScroll.ScrollInitializedCallback += AvailableTechnologyScrollInitialized;
        _unitsAvailableTechnologynitializedSubscribed = true;
    }

    void UnsubscribeFromAvailableTechnologyScrollInitialized()
    {
        AvailableTechnologyScroll.ScrollInitializedCallback -= AvailableTechnologyScrollInitialized;
        _unitsAvailableTechnologynitializedSubscribed = false;
    }

    void AvailableTechnologyScrollInitialized(object obj)
    {
        UnsubscribeFromAvailableTechnologyScrollInitialized();
        HideLoadingScrollMessage();
    }

    // user clicked on scroll item AvailableTechnologyWidget remove item count button
    void RemoveAvailableTechnologyItem_PureMessage(object sender)
    {
        // Only clicks from a PureAutoButton inside an AvailableTechnologyWidget reach the
        // callback; anything else is ignored.
        PureGUI.PureAutoButton btn = sender as PureGUI.PureAutoButton;
        if (btn == null)
            return;

        var item = FormUtility.FindParentWidgetItem<AvailableTechnologyWidget>(btn);
        if (item == null)
            return;

        if (AvailableTechItemRemoveClicked != null)
        {
            AvailableTechItemRemoveClicked(item);
        }
    }    

    #endregion

    #region fields and scales

    /// <summary>
    /// The pools are freed and the scale widths decided before any row is taken. A setup's own
    /// field offset overrides the form's default. The scale offset switches at four entries, and
    /// LineScaleInfoDataList is read directly, so the setup must supply a list, even an empty one.
    /// </summary>
    void SetupFieldsAndScaleInfoWidgets(Info info)
    {
        ResetFieldsWidgets();
        ResetLineScaleWidget();

        CheckLineScaleWidgetsWidthType(info);

        SetupYPositionForFieldInfoWidgets(info, GetFieldInfoWidgetsForData(info.FieldInfoDataList),
            info.OffsetBetweenFieldInfoWidgets.HasValue ? info.OffsetBetweenFieldInfoWidgets.Value : OffsetBetweenFieldInfoWidgets);

        SetupYPositionForLineScaleWidgets(info, GetLineScaleWidgetsForData(info.LineScaleInfoDataList),
            info.LineScaleInfoDataList.Count < 4 ? OffsetBetweenLineScaleWidgets : OffsetBetweenLineScaleWidgets4Lines);
    }

    /// <summary>
    /// Centres the stack on Y 0. For example, 3 rows 40 high with an offset of 10 total 140, so the
    /// first sits at -70 + 20 = -50 and the rest at 0 and 50. The last parameter is not read.
    /// </summary>
    void SetupYPositionForLineScaleWidgets(Info info, List<PureGUI.PureWidget> widgets, int YOffsetBetweenWidgets, bool fieldsInfoWidgets = false)
    {
        if (widgets == null || widgets.Count == 0)
            return;

        float widgetHeight, totalHeight;
        GetTotalHeight(widgets, YOffsetBetweenWidgets, out widgetHeight, out totalHeight);

        var firstWidgetY = -totalHeight / 2f + widgetHeight / 2;

        SetupYPositionForWidgets(widgets, YOffsetBetweenWidgets, widgetHeight, firstWidgetY);
    }

    /// <summary>
    /// The under-fields button adds its height to the total before centring, so the rows move to
    /// make room for it. FieldsInfoGroupFromTopOffset shifts the whole block.
    /// </summary>
    void SetupYPositionForFieldInfoWidgets(Info info, List<PureGUI.PureWidget> widgets, int YOffsetBetweenWidgets)
    {
        if (widgets == null || widgets.Count == 0)
            return;

        float widgetHeight, totalHeight;
        GetTotalHeight(widgets, YOffsetBetweenWidgets, out widgetHeight, out totalHeight);

        totalHeight = SetupUnderFieldsInfoButton(totalHeight, info, YOffsetBetweenWidgets);

        var firstWidgetY = (info.FieldsInfoGroupFromTopOffset.HasValue ? info.FieldsInfoGroupFromTopOffset.Value : 0f) - totalHeight / 2 + widgetHeight / 2;

        SetupYPositionForWidgets(widgets, YOffsetBetweenWidgets, widgetHeight, firstWidgetY);
    }

    /// <summary>
    /// The first widget's height stands for all of them, so pooled rows are expected to be of equal
    /// height.
    /// </summary>
    static void GetTotalHeight(List<PureGUI.PureWidget> widgets, int YOffsetBetweenWidgets, out float widgetHeight, out float totalHeight)
    {
        widgetHeight = widgets[0].Transform.Height;
        totalHeight = widgetHeight * widgets.Count + YOffsetBetweenWidgets * (widgets.Count - 1);
    }

    static void SetupYPositionForWidgets(List<PureGUI.PureWidget> widgets, int YOffsetBetweenWidgets, float widgetHeight, float firstWidgetY)
    {
        float curY = firstWidgetY;
        for (int i = 0; i < widgets.Count; ++i)
        {
            PureGUI.PureWidget w = widgets[i];
            w.Active = true;
            w.Transform.Y = curY;
            w.Transform.UpdateTransform();
            curY += widgetHeight + YOffsetBetweenWidgets;
        }
    }

    /// <summary>
    /// Extends the block by the button height plus its gap and places the button at the far end.
    /// For example, rows totalling 140, a button 30 high and a gap of 10 give 180; the rows then
    /// sit at -70, -20 and 30, and the button at 90 - 15 = 75.
    /// </summary>
    float SetupUnderFieldsInfoButton(float totalHeight, Info info, int YOffsetBetweenWidgets)
    {
        if (!info.ShowUnderFieldsInfoButton || ForceHideUnderFieldsInfoButton)
            return totalHeight;

        var buttonHeight = UnderFieldsInfoButton.Transform.Height;
        var underFieldsButtonOffset = buttonHeight + (info.UnderFieldsInfoButtonYOffset.HasValue ? info.UnderFieldsInfoButtonYOffset.Value : YOffsetBetweenWidgets);
        totalHeight += underFieldsButtonOffset;
        UnderFieldsInfoButton.Active = true;
        UnderFieldsInfoButton.Transform.Y = (info.FieldsInfoGroupFromTopOffset.HasValue ? info.FieldsInfoGroupFromTopOffset.Value : 0f)
            + totalHeight / 2 - UnderFieldsInfoButton.Transform.Height / 2;
        UnderFieldsInfoButton.Transform.UpdateTransform();

        ControlUnderFieldsInfoButtonGrayScale();

        UnderFieldsInfoButtonTextSprite.Text = Info.GetCustomLabelText(info.UnderFieldsInfoButtonText);

        return totalHeight;
    }

    /// <summary>
    /// The label reuses the upgrade cost styles, gray or available, so both buttons look alike.
    /// </summary>
    void ControlUnderFieldsInfoButtonGrayScale()
    {
        UnderFieldsInfoButtonTextSprite.FontStyle = GrayScaleUnderFieldsInfoButton ? UpgradeButtonCostGrayFontStyle : UpgradeButtonCostAvailableFontStyle;
        UnderFieldsInfoButton.SetGrayscalesValueForStates(GrayScaleUnderFieldsInfoButton);
    }

    /// <summary>
    /// The setup's short or long choice is applied first. Any field rows force every scale to
    /// Short, overriding that choice.
    /// </summary>
    void CheckLineScaleWidgetsWidthType(Info info)
    {
        var fieldDataList = info.FieldInfoDataList;
        var scaleDataList = info.LineScaleInfoDataList;
        for (int i = 0; i < scaleDataList.Count; i++)
        {
            scaleDataList[i].Width = info.LineScalesIsShort ? LineScaleInfoData.WidthType.Short : LineScaleInfoData.WidthType.Long;
        }
        if (fieldDataList != null && fieldDataList.Count > 0 && scaleDataList != null)
        {
            for (int i = 0; i < scaleDataList.Count; i++)
            {
                scaleDataList[i].Width = LineScaleInfoData.WidthType.Short;
            }
        }
    }

    /// <summary>
    /// Each data entry takes the first free pooled row and marks it busy. The group is activated
    /// only when there is at least one entry.
    /// </summary>
    List<PureGUI.PureWidget> GetLineScaleWidgetsForData(List<LineScaleInfoData> lineScaleInfoDataList)
    {
        var result = new List<PureGUI.PureWidget>();
        if (lineScaleInfoDataList == null || lineScaleInfoDataList.Count == 0)
            return result;

        LineScalesWidgetsGroup.Active = true;

        for (var i = 0; i < lineScaleInfoDataList.Count; ++i)
        {
            var data = lineScaleInfoDataList[i];

            var widget = GetFromPoolNotBusyLineScaleWidget();
            widget.busy = true;

            // More than three scales switch every row to its space-saving layout.
            data.SavingSpace = lineScaleInfoDataList.Count > 3;

            SetupScalesTexts(data);
            widget.Refresh(data, _info); 
            result.Add(widget.Widget);
        }
        return result;
    }

    /// <summary>
    /// Fills CounterValue, CounterNextValue, MaxCounterValue and CounterTextValue by UniqType; an
    /// unknown type leaves them untouched.
    /// </summary>
    void SetupScalesTexts(LineScaleInfoData data)
    {
        switch (data.UniqType)
        {
            case LineScaleInfoData.LineScaleUniq.None:
                SetupTextByPropertyName(data);
                break;
            case LineScaleInfoData.LineScaleUniq.SquadUnitsCapacity:
                SetupSquadUnitsCapacity(data);
                break;
            case LineScaleInfoData.LineScaleUniq.SquadUnitsInside:
                SetupSquadUnitsInside(data);
                break;
            case LineScaleInfoData.LineScaleUniq.EnergyCapacityInfo:
                SetupEnergyCapacityInfo(data);
                break;
            case LineScaleInfoData.LineScaleUniq.UnitsReady:
                SetupUnitsReady(data);
                break;
            case LineScaleInfoData.LineScaleUniq.LoadingCost:
                SetupLoadingCost(data);
                break;
            case LineScaleInfoData.LineScaleUniq.DividedByCellSize:
                SetupPropertyDividedByRadius(data);
                break;
            case LineScaleInfoData.LineScaleUniq.TotalPerkDamage:
                SetupTotalPerkDamage(data);
                break;
            case LineScaleInfoData.LineScaleUniq.PerkDuration:
                SetupPerkDuration(data);
                break;
            case LineScaleInfoData.LineScaleUniq.PrismaticDamage:
                SetupPrismaticDamage(data);
                break;
            case LineScaleInfoData.LineScaleUniq.HeroRegenTime:
                SetupHeroRegenTime(data);
                break;
            case LineScaleInfoData.LineScaleUniq.HeroPerkDPSIncrease:
                SetupHeroPerkDPSIncrease(data);
                break;
            case LineScaleInfoData.LineScaleUniq.HeroPerkMoveSpeedIncrease:
                SetupHeroPerkMoveSpeedIncrease(data);
                break;
            case LineScaleInfoData.LineScaleUniq.DefencePerkDuration:
                SetupDefencePerkDuration(data);
                break;
            case LineScaleInfoData.LineScaleUniq.FieldValueInPercents:
                SetupFieldValueInPercents(data);
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Values are shown with a percent sign. For example, 15 now and 20 next give the one-buff
    /// format with "15%" and "5%"; info mode, or no change, shows only "15%".
    /// </summary>
    void SetupFieldValueInPercents(LineScaleInfoData data)
    {
        data.CounterValue = (int)DictionaryUtils.GetValueOrDefault(CurrentObjectData, data.ConfigPropertyName, 0);
        data.CounterNextValue = _info ? 0 : (int)DictionaryUtils.GetValueOrDefault(NextLevelItemConfig, data.ConfigPropertyName, 0);
        data.MaxCounterValue = (int)DictionaryUtils.GetValueOrDefault(MaxLevelItemConfig, data.ConfigPropertyName, 0);

        float numberDifference = data.CounterNextValue - data.CounterValue;
        if (numberDifference == 0 || _info)
        {
            data.CounterTextValue = string.Format(data.infoUpgradeTextFormat, (string.Format("{0:0.#}{1}", data.CounterValue, "%")));
        }
        else
        {
            data.CounterTextValue = string.Format(data.infoUpgradeOneBuffTextFormat,
                (string.Format("{0:0.#}{1}", data.CounterValue, "%")),
                (string.Format("{0:0.#}{1}", numberDifference, "%")));
        }
    }

    /// <summary>
    /// Config values are in milliseconds and shown in seconds with one decimal, so 2500 shows as
    /// 2.5 followed by the seconds suffix.
    /// </summary>
    void SetupDefencePerkDuration(LineScaleInfoData data)
    {
        data.CounterValue = (int)DictionaryUtils.GetValueOrDefault(CurrentObjectData, data.ConfigPropertyName, 0);
        data.CounterNextValue = _info ? 0 : (int)DictionaryUtils.GetValueOrDefault(NextLevelItemConfig, data.ConfigPropertyName, 0);
        data.MaxCounterValue = (int)DictionaryUtils.GetValueOrDefault(MaxLevelItemConfig, data.ConfigPropertyName, 0);

        float numberDifference = data.CounterNextValue - data.CounterValue;
        if (numberDifference == 0 || _info)
        {
            data.CounterTextValue = string.Format(data.infoUpgradeTextFormat, (string.Format("{0:0.#}{1}", data.CounterValue / 1000f, GlobalConstants.FormUtilityConstants.s)));
        }
        else
        {
            data.CounterTextValue = string.Format(data.infoUpgradeOneBuffTextFormat,
                (string.Format("{0:0.#}{1}", data.CounterValue / 1000f, GlobalConstants.FormUtilityConstants.s)),
                (string.Format("{0:0.#}{1}", numberDifference / 1000f, GlobalConstants.FormUtilityConstants.s)));
        }
    }

    // DPS increase calculation
    int GetHeroIncreaseDPS(LineScaleInfoData data, Dictionary<string, object> heroConfig, Dictionary<string, object> perkConfig)
    {       
        // The attack period in seconds is AttackSpeed plus AttackDelay over 1000, with each
        // defaulting to 1000. For example, damage 100, a perk bonus of 20 and 800 + 200 ms give
        // floor(120/1) - floor(100/1) = 20.
        float attackSpeed = float.Parse((((int)DictionaryUtils.GetValueOrDefault(heroConfig, "AttackSpeed", 1000) +
            (int)DictionaryUtils.GetValueOrDefault(heroConfig, "AttackDelay", 1000)).ToString())) / 1000;
        if (attackSpeed == 0)
            attackSpeed = 1;

        float heroDamage = float.Parse((DictionaryUtils.GetValueOrDefault(heroConfig, "Damage", 0).ToString()));
        int defaultDPS = Mathf.FloorToInt(heroDamage / attackSpeed);
        
        int dpsValue = Mathf.FloorToInt(((heroDamage + (int)DictionaryUtils.GetValueOrDefault(perkConfig, data.ConfigPropertyName, 0)) / attackSpeed));

        return dpsValue - defaultDPS;
    }

    /// <summary>
    /// Needs a selected hero place with a linked Hero, otherwise it returns and leaves data
    /// untouched. The next hero level follows UpgradeTo, defaulting to the hero's own code, and the
    /// maximum comes from the UpgradeTo chain.
    /// </summary>
    void SetupHeroPerkDPSIncrease(LineScaleInfoData data)
    {
        if (SelectedObject == null)
            return;

        HeroplaceBuilderMapObject tempHeroMapObject = SelectedObject as HeroplaceBuilderMapObject;
        if (tempHeroMapObject == null)
            return;

        Hero currentHero = tempHeroMapObject.LinkedHero as Hero;
        if (currentHero == null)
            return;

        var config = currentHero.Properties;
        var nextLevelConfig = LibProcessor.GetConfigHeroByCode((int)DictionaryUtils.GetValueOrDefault(config, "UpgradeTo", currentHero.Code));
        var maxLevelItemConfig = ConfigSearchHelper.GetUnitConfigChain("UpgradeTo", config);

        int defaultDPS = GetHeroIncreaseDPS(data, config, CurrentObjectData);
        // When the current and next configs are the same dictionary, the current DPS is reused
        // instead of being computed again.
        int nextLevelDPS = CurrentObjectData == NextLevelItemConfig ? defaultDPS : GetHeroIncreaseDPS(data, nextLevelConfig, NextLevelItemConfig);
        int maxLevelDPS = GetHeroIncreaseDPS(data, maxLevelItemConfig, MaxLevelItemConfig);

        data.CounterValue = defaultDPS;
        data.CounterNextValue = _info ? 0 : nextLevelDPS;   
        data.MaxCounterValue = maxLevelDPS;

        int numberDifference = nextLevelDPS - defaultDPS;
        // Only a positive increase shows the one-buff format; a drop or no change shows the
        // current figure alone.
        if (numberDifference <= 0 || _info)
        {
            data.CounterTextValue = string.Format(data.infoUpgradeTextFormat, PureGUI.PureTextHelper.ToDigitNumber(defaultDPS));
        }
        else
        {
            data.CounterTextValue = string.Format(data.infoUpgradeOneBuffTextFormat,
                PureGUI.PureTextHelper.ToDigitNumber(defaultDPS),
                PureGUI.PureTextHelper.ToDigitNumber(numberDifference));
        }
    }

    /// <summary>
    /// Each level's figure is the perk's value minus the hero's base MoveSpeed at the matching
    /// level. For example, 350 against 300 shows 50. It has the same hero-place prerequisites as
    /// the DPS scale.
    /// </summary>
    void SetupHeroPerkMoveSpeedIncrease(LineScaleInfoData data)
    {
        if (SelectedObject == null)
            return;

        HeroplaceBuilderMapObject tempHeroMapObject = SelectedObject as HeroplaceBuilderMapObject;
        if (tempHeroMapObject == null)
            return;

        Hero currentHero = tempHeroMapObject.LinkedHero as Hero;
        if (currentHero == null)
            return;

        var config = currentHero.Properties;
        var nextLevelConfig = LibProcessor.GetConfigHeroByCode((int)DictionaryUtils.GetValueOrDefault(config, "UpgradeTo", currentHero.Code));
        var maxLevelItemConfig = ConfigSearchHelper.GetUnitConfigChain("UpgradeTo", config);

        int defaultSpeed = (int)DictionaryUtils.GetValueOrDefault(CurrentObjectData, data.ConfigPropertyName, 0) - (int)DictionaryUtils.GetValueOrDefault(config, "MoveSpeed", 0);
        int nextLevelSpeed = (int)DictionaryUtils.GetValueOrDefault(NextLevelItemConfig, data.ConfigPropertyName, 0) - (int)DictionaryUtils.GetValueOrDefault(nextLevelConfig, "MoveSpeed", 0);
        int maxLevelSpeed = (int)DictionaryUtils.GetValueOrDefault(MaxLevelItemConfig, data.ConfigPropertyName, 0) - (int)DictionaryUtils.GetValueOrDefault(maxLevelItemConfig, "MoveSpeed", 0);

        data.CounterValue = defaultSpeed;
        data.CounterNextValue = _info ? 0 : nextLevelSpeed;
        data.MaxCounterValue = maxLevelSpeed;

        int numberDifference = nextLevelSpeed - defaultSpeed;
        if (numberDifference == 0 || _info)
        {
            data.CounterTextValue = string.Format(data.infoUpgradeTextFormat, PureGUI.PureTextHelper.ToDigitNumber(defaultSpeed));
        }
        else
        {
            data.CounterTextValue = string.Format(data.infoUpgradeOneBuffTextFormat,
                PureGUI.PureTextHelper.ToDigitNumber(defaultSpeed),
                PureGUI.PureTextHelper.ToDigitNumber(numberDifference));
        }
    }

    /// <summary>
    /// Values are passed to FormatSecondsTwoMaxNoZeros unchanged, and the difference is formatted
    /// the same way.
    /// </summary>
    void SetupHeroRegenTime(LineScaleInfoData data)
    {
        data.CounterValue = (int)DictionaryUtils.GetValueOrDefault(CurrentObjectData, data.ConfigPropertyName, 0);
        data.CounterNextValue = _info ? 0 : (int)DictionaryUtils.GetValueOrDefault(NextLevelItemConfig, data.ConfigPropertyName, 0);
        data.MaxCounterValue = (int)DictionaryUtils.GetValueOrDefault(MaxLevelItemConfig, data.ConfigPropertyName, 0);

        float numberDifference = data.CounterNextValue - data.CounterValue;
        if (numberDifference == 0 || _info)
        {
            data.CounterTextValue = string.Format(data.infoUpgradeTextFormat, FormUtility.FormatSecondsTwoMaxNoZeros((int)data.CounterValue));
        }
        else
        {
            data.CounterTextValue = string.Format(data.infoUpgradeOneBuffTextFormat,
                FormUtility.FormatSecondsTwoMaxNoZeros((int)data.CounterValue), 
                FormUtility.FormatSecondsTwoMaxNoZeros((int)numberDifference));
        }
    }

    /// <summary>
    /// The perk id is read from the config property; the level comes from that perk's config, or 0
    /// when no perk config exists.
    /// </summary>
    int GetHeroPerkLevel(LineScaleInfoData data, Dictionary<string, object> config)
    {
        int perkId = (int)DictionaryUtils.GetValueOrDefault(config, data.ConfigPropertyName, 0);
        var perkConfig = LibProcessor.GetConfigHeroPerkByCode(perkId);
        int level = perkConfig == null ? 0 : (int)DictionaryUtils.GetValueOrDefault(perkConfig, "level", 0);
        return level;
    }

    /// <summary>
    /// Multitarget mode reads multitarget_dmg. Otherwise the text is a "min - max" range, with the
    /// min from the configured property and the max from overheat_2_dmg. All figures are turned
    /// into per-second values before formatting.
    /// </summary>
    void SetupPrismaticDamage(LineScaleInfoData data)
    {
        PrismaticRay prismBattleObject = SelectedObject as PrismaticRay;

        int maxDamage = 0;
        int nextLevelMaxDamage = 0;
        float buffedRayDamage = 0f;

        bool multitargetingEnabled = prismBattleObject != null && prismBattleObject.IsMultitargetingEnabled();

        float counterValue;
        float counterBuffedValue;
        float maxCounterValue;

        if (multitargetingEnabled)
        {
            data.CounterValue = Math.Abs((int)DictionaryUtils.GetValueOrDefault(CurrentObjectData, "multitarget_dmg", 0));
            data.CounterNextValue = Math.Abs((int)DictionaryUtils.GetValueOrDefault(NextLevelItemConfig, "multitarget_dmg", 0));
            data.MaxCounterValue = Math.Abs((int)DictionaryUtils.GetValueOrDefault(MaxLevelItemConfig, "multitarget_dmg", 0));

            counterValue = data.CounterValue;
            // In multitarget mode the buffed current damage is kept for info text, and
            // maxCounterValue becomes the buffed next-level damage used for the upgrade
            // difference.
            buffedRayDamage = Math.Abs(Config.GetBuffedValueOfVal((int)counterValue,
                (int)DictionaryUtils.GetValueOrDefault(CurrentObjectData, "class_id", 0), "multitarget_dmg", _ourWorld));
            counterBuffedValue = 0;
            maxCounterValue = data.CounterNextValue;
            maxCounterValue = Math.Abs(Config.GetBuffedValueOfVal((int)maxCounterValue,
                (int)DictionaryUtils.GetValueOrDefault(NextLevelItemConfig, "class_id", 0), "multitarget_dmg", _ourWorld));
        }
        else
        {
            data.CounterValue = Math.Abs((int)DictionaryUtils.GetValueOrDefault(CurrentObjectData, data.ConfigPropertyName, 0));
            data.CounterNextValue = Math.Abs((int)DictionaryUtils.GetValueOrDefault(NextLevelItemConfig, data.ConfigPropertyName, 0));
            data.MaxCounterValue = Math.Abs((int)DictionaryUtils.GetValueOrDefault(MaxLevelItemConfig, data.ConfigPropertyName, 0));

            maxDamage = Math.Abs((int)DictionaryUtils.GetValueOrDefault(CurrentObjectData, "overheat_2_dmg", 0));
            nextLevelMaxDamage = Math.Abs((int)DictionaryUtils.GetValueOrDefault(NextLevelItemConfig, "overheat_2_dmg", 0));
            buffedRayDamage = Math.Abs(Config.GetBuffedValueOfVal(maxDamage,
                    (int)DictionaryUtils.GetValueOrDefault(CurrentObjectData, "class_id", 0), "Damage", _ourWorld));

            counterValue = data.CounterValue;
            counterBuffedValue = maxDamage;
            maxCounterValue = nextLevelMaxDamage;
        }

        // The same attack-period rule as the default scale: a zero period counts as one second.
        // For example, 1500 + 500 ms with 300 damage gives 150 per second.
        int attackSpeedMilliseconds = (int)DictionaryUtils.GetValueOrDefault(CurrentObjectData, "AttackSpeed", 0)
                                        + (int)DictionaryUtils.GetValueOrDefault(CurrentObjectData, "AttackDelay", 0);
        float attackSpeed = attackSpeedMilliseconds/ 1000f;

        if (attackSpeedMilliseconds == 0)
            attackSpeed = 1;

        counterValue /= attackSpeed;
        counterBuffedValue /= attackSpeed;
        maxCounterValue /= attackSpeed;

        float buffedRayDamagePerSec = buffedRayDamage / attackSpeed;

        // maxDamage and nextLevelMaxDamage are reused here to hold the floored per-second figures.
        counterValue = Mathf.FloorToInt(counterValue);
        maxDamage = Mathf.FloorToInt(counterBuffedValue);
        nextLevelMaxDamage = Mathf.FloorToInt(maxCounterValue);
        buffedRayDamage = Mathf.FloorToInt(buffedRayDamagePerSec);

        if (multitargetingEnabled)
        {
            if (_info)
            {
                SetupBuffedCounterTextValue(data, counterValue, buffedRayDamage);
            }
            else
            {
                SetCounterTextValueTwoParameters(data, counterValue, Mathf.FloorToInt(maxCounterValue - counterValue));
            }
        }
        else
        {
            if (_info)
            {
                SetupBuffedCounterTextValuePrismatic(data, counterValue, buffedRayDamage, maxDamage);
            }
            else
            {
                string maxDamageStr = string.Format("{0} - {1}",
                    PureGUI.PureTextHelper.ToDigitNumber(counterValue),
                    PureGUI.PureTextHelper.ToDigitNumber(maxDamage));
                // The upgrade difference compares the per-second overheat maxima of the next and
                // current levels.
                int numberDifference = nextLevelMaxDamage - maxDamage;
                if (numberDifference == 0)
                {
                    data.CounterTextValue = string.Format(data.infoUpgradeTextFormat, maxDamageStr);
                }
                else
                {
                    data.CounterTextValue = string.Format(data.infoUpgradeOneBuffTextFormat, maxDamageStr, numberDifference);
                }
            }
        }
    }

    /// <summary>
    /// Integer division floors milliseconds to whole seconds, so 2500 ms shows as 2.
    /// </summary>
    void SetupPerkDuration(LineScaleInfoData data)
    {
        data.CounterValue = (int)DictionaryUtils.GetValueOrDefault(CurrentObjectData, data.ConfigPropertyName, 0) / 1000;
        data.CounterNextValue = _info ? 0 : (int)DictionaryUtils.GetValueOrDefault(NextLevelItemConfig, data.ConfigPropertyName, 0) / 1000;
        data.MaxCounterValue = (int)DictionaryUtils.GetValueOrDefault(MaxLevelItemConfig, data.ConfigPropertyName, 0) / 1000;

        SetCounterTextValueGreenIncrease(data);
    }

    /// <summary>
    /// Total damage is |Damage| times AttacksBeforeDie, so 50 damage with 6 attacks shows 300. Info
    /// mode compares it with the buffed value of the configured property.
    /// </summary>
    void SetupTotalPerkDamage(LineScaleInfoData data)
    {
        int attacksBeforeDie = (int)DictionaryUtils.GetValueOrDefault(CurrentObjectData, "AttacksBeforeDie", 0);
        int nextLevelAttacksBeforeDie = (int)DictionaryUtils.GetValueOrDefault(NextLevelItemConfig, "AttacksBeforeDie", 0);
        int maxLevelAttacksBeforeDie = (int)DictionaryUtils.GetValueOrDefault(MaxLevelItemConfig, "AttacksBeforeDie", 0);
        data.CounterValue = Mathf.Abs((int)DictionaryUtils.GetValueOrDefault(CurrentObjectData, "Damage", 0)) * attacksBeforeDie;
        data.CounterNextValue = Mathf.Abs((int)DictionaryUtils.GetValueOrDefault(NextLevelItemConfig, "Damage", 0)) * nextLevelAttacksBeforeDie;
        data.MaxCounterValue = Mathf.Abs((int)DictionaryUtils.GetValueOrDefault(MaxLevelItemConfig, "Damage", 0)) * maxLevelAttacksBeforeDie;

        float buffedValue = Math.Abs(Config.GetBuffedValueForItem((int)DictionaryUtils.GetValueOrDefault(CurrentObjectData, "class_id", 0), data.ConfigPropertyName, CurrentObjectData, _ourWorld));

        if (_info)
        {
            SetupBuffedCounterTextValue(data, data.CounterValue, buffedValue);
        }
        else
        {
            float numberDifference = data.CounterNextValue - data.CounterValue;
            if (numberDifference == 0)
            {
                SetCounterTextValueOneParameter(data, data.CounterValue);
            }
            else
            {
                // Upgrade mode always builds its text from this fixed format, with the current
                // total as {0} and the increase as {1}.
                data.CounterTextValue = string.Format("{0}#G+{1}##", PureGUI.PureTextHelper.ToDigitNumber(data.CounterValue), PureGUI.PureTextHelper.ToDigitNumber(numberDifference));
            }
        }
    }

    void SetupPropertyDividedByRadius(LineScaleInfoData data)
    {
        // Integer division by 40 drops remainders, so 130 shows as 3.
        data.CounterValue = (int)DictionaryUtils.GetValueOrDefault(CurrentObjectData, data.ConfigPropertyName, 0) / 40;
        data.CounterNextValue = _info ? 0 : (int)DictionaryUtils.GetValueOrDefault(NextLevelItemConfig, data.ConfigPropertyName, 0) / 40;
        data.MaxCounterValue = (int)DictionaryUtils.GetValueOrDefault(MaxLevelItemConfig, data.ConfigPropertyName, 0) / 40;

        SetCounterTextValueGreenIncrease(data);
    }

    /// <summary>
    /// Both wrappers pass a fixed format whose {0} is the current value and {1} the increase.
    /// </summary>
    void SetCounterTextValueBlueIncrease(LineScaleInfoData data)
    {
        SetCounterTextValueIncrease(data, "{0}#B+{1}##");
    }

    void SetCounterTextValueGreenIncrease(LineScaleInfoData data)
    {
        SetCounterTextValueIncrease(data, "{0}#G+{1}##");
    }

    /// <summary>
    /// Info mode shows just the number with no text format. Upgrade mode shows the current value
    /// alone when nothing changes, or the current value plus the difference otherwise.
    /// </summary>
    void SetCounterTextValueIncrease(LineScaleInfoData data, string colorFormat)
    {
        if (_info)
        {
            data.CounterTextValue = PureGUI.PureTextHelper.ToDigitNumber(data.CounterValue);
        }
        else
        {
            float numberDifference = data.CounterNextValue - data.CounterValue;
            if (numberDifference == 0)
            {
                SetCounterTextValueOneParameter(data, data.CounterValue);
            }
            else
            {
                data.CounterTextValue = string.Format(colorFormat, PureGUI.PureTextHelper.ToDigitNumber(data.CounterValue), PureGUI.PureTextHelper.ToDigitNumber(numberDifference));
            }
        }
    }

    /// <summary>
    /// The cost is the configured property times max_attacks at each level, so 25 times 4 shows
    /// 100.
    /// </summary>
    void SetupLoadingCost(LineScaleInfoData data)
    {
        data.CounterValue = (int)DictionaryUtils.GetValueOrDefault(CurrentObjectData, data.ConfigPropertyName, 0)
            * (int)DictionaryUtils.GetValueOrDefault(CurrentObjectData, "max_attacks", 0);
        data.CounterNextValue = _info ? 0 : (int)DictionaryUtils.GetValueOrDefault(NextLevelItemConfig, data.ConfigPropertyName, 0)
            * (int)DictionaryUtils.GetValueOrDefault(NextLevelItemConfig, "max_attacks", 0);
        data.MaxCounterValue = (int)DictionaryUtils.GetValueOrDefault(MaxLevelItemConfig, data.ConfigPropertyName, 0)
            * (int)DictionaryUtils.GetValueOrDefault(MaxLevelItemConfig, "max_attacks", 0);

        SetCounterTextValueGreenIncrease(data);
    }

    /// <summary>
    /// Shows "current/limit" from the spaceport fields with no upgrade difference.
    /// </summary>
    void SetupUnitsReady(LineScaleInfoData data)
    {
        data.CounterValue = SpaceportCurrentUnits;
        data.MaxCounterValue = SpaceportUnitsLimit;
        data.CounterTextValue = string.Format("{0}/{1}", PureGUI.PureTextHelper.ToDigitNumber(SpaceportCurrentUnits), PureGUI.PureTextHelper.ToDigitNumber(SpaceportUnitsLimit));
    }

    /// <summary>
    /// Shows the user's current energy against this level's energy_limit.
    /// </summary>
    void SetupEnergyCapacityInfo(LineScaleInfoData data)
    {
        int energyLimit = (int)DictionaryUtils.GetValueOrDefault(CurrentObjectData, "energy_limit", 0);

        int currentEnergy = UserInfo.Instance.energy;

        data.CounterValue = currentEnergy;
        data.MaxCounterValue = energyLimit;
        data.CounterTextValue = string.Format("{0}/{1}", PureGUI.PureTextHelper.ToDigitNumber(currentEnergy), PureGUI.PureTextHelper.ToDigitNumber(energyLimit));
        
    }

    /// <summary>
    /// Unlike most scales, this one computes the next-level difference even in info mode.
    /// </summary>
    void SetupSquadUnitsCapacity(LineScaleInfoData data)
    {
        int nextunitsSquadMax = (int)DictionaryUtils.GetValueOrDefault(NextLevelItemConfig, "max_donated_units", 0);
        int unitsSquadMax = (int)DictionaryUtils.GetValueOrDefault(CurrentObjectData, "max_donated_units", 0);
        int numberDifference = nextunitsSquadMax - unitsSquadMax;
        int maxUnitsSquadMax = (int)DictionaryUtils.GetValueOrDefault(MaxLevelItemConfig, "max_donated_units", 0);

        data.CounterValue = unitsSquadMax;
        data.CounterNextValue = nextunitsSquadMax;
        data.MaxCounterValue = maxUnitsSquadMax;

        if (numberDifference == 0)
        {
            SetCounterTextValueOneParameter(data, unitsSquadMax);
        }
        else
        {
            data.CounterTextValue = string.Format("{0}#G+{1}##", PureGUI.PureTextHelper.ToDigitNumber(unitsSquadMax), PureGUI.PureTextHelper.ToDigitNumber(numberDifference));
        }
    }

    /// <summary>
    /// Also shows the "full" label when the housing space reaches the donate limit; Reset hid that
    /// label before.
    /// </summary>
    void SetupSquadUnitsInside(LineScaleInfoData data)
    {
        int armyHousingSpace = SquadBuilderMapObject.SquadCurrentArmyHousingSpace();
        int donateLimit = SquadBuilderMapObject.SquadDonateLimit();

        data.CounterValue = armyHousingSpace;
        data.MaxCounterValue = donateLimit;

        SquadHQIsFullText.Active = armyHousingSpace >= donateLimit;

        data.CounterTextValue = string.Format("{0}/{1}", PureGUI.PureTextHelper.ToDigitNumber(armyHousingSpace), PureGUI.PureTextHelper.ToDigitNumber(donateLimit));
    }

    /// <summary>
    /// Default scale: absolute config values. The buffed figure for DmgOnDeath is the current value
    /// buffed under the "Damage" key, and every other property uses the item's buffed value for
    /// that property.
    /// </summary>
    void SetupTextByPropertyName(LineScaleInfoData data)
    {
        data.CounterValue = Math.Abs((int)DictionaryUtils.GetValueOrDefault(CurrentObjectData, data.ConfigPropertyName, 0));
        data.CounterNextValue = Math.Abs((int)DictionaryUtils.GetValueOrDefault(NextLevelItemConfig, data.ConfigPropertyName, 0));
        data.MaxCounterValue = Math.Abs((int)DictionaryUtils.GetValueOrDefault(MaxLevelItemConfig, data.ConfigPropertyName, 0));

        float counterValue = data.CounterValue;
        float counterNextValue = data.CounterNextValue;

        float buffedValue = 0f;
        if (data.ConfigPropertyName == "DmgOnDeath")
        {
            buffedValue = Math.Abs(Config.GetBuffedValueOfVal((int)data.CounterValue,
                (int)DictionaryUtils.GetValueOrDefault(CurrentObjectData, "class_id", 0), "Damage", _ourWorld));
        }
        else
        {
            buffedValue = Math.Abs(Config.GetBuffedValueForItem((int)DictionaryUtils.GetValueOrDefault(
                    CurrentObjectData, "class_id", 0), data.ConfigPropertyName, CurrentObjectData, _ourWorld));
        }

        // Damage not marked per shot is shown per second, using the same attack-period rule, and
        // floored after dividing.
        if (data.ConfigPropertyName == "Damage" && !data.DamagePerShot)
        {
            int attackSpeedMilliseconds = (int)DictionaryUtils.GetValueOrDefault(CurrentObjectData, "AttackSpeed", 0)
                                            + (int)DictionaryUtils.GetValueOrDefault(CurrentObjectData, "AttackDelay", 0);
            float attackSpeed = attackSpeedMilliseconds / 1000f;

            if (attackSpeedMilliseconds == 0)
                attackSpeed = 1;

            counterValue /= attackSpeed;
            counterNextValue /= attackSpeed;

            float buffedValuePerSec = buffedValue / attackSpeed;

            counterValue = Mathf.FloorToInt(counterValue);
            counterNextValue = Mathf.FloorToInt(counterNextValue);
            buffedValue = Mathf.FloorToInt(buffedValuePerSec);
        }

        if (_info)
        {
            SetupBuffedCounterTextValue(data, counterValue, buffedValue);
        }
        else
        {
            SetCounterTextValueTwoParameters(data, counterValue, counterNextValue - counterValue);
        }
    }

    /// <summary>
    /// The bonus is the buffed maximum minus the current maximum; zero shows the range alone.
    /// </summary>
    void SetupBuffedCounterTextValuePrismatic(LineScaleInfoData data, float counterValue, float buffedValue, float currentMaxValue)
    {
        float numberDifference = buffedValue - currentMaxValue;

        string maxDamageStr = string.Format("{0} - {1}",
                    PureGUI.PureTextHelper.ToDigitNumber(counterValue),
                    PureGUI.PureTextHelper.ToDigitNumber(currentMaxValue));

        if (numberDifference == 0)
        {
            data.CounterTextValue = string.Format(data.infoUpgradeTextFormat, maxDamageStr);
        }
        else
        {
            data.CounterTextValue = string.Format(data.infoUpgradeOneBuffTextFormat, maxDamageStr, 
                PureGUI.PureTextHelper.ToDigitNumber(numberDifference));
        }
    }

    /// <summary>
    /// Counts the bonuses that apply: a positive buff difference and the drone bay bonus. For
    /// example, 100 with a buffed 120 and a drone bay bonus of 30 gives the two-buff format with 20
    /// and 30. It returns that count.
    /// </summary>
    int SetupBuffedCounterTextValue(LineScaleInfoData data, float counterValue, float buffedValue)
    {
        float numberDifference = buffedValue - counterValue;

        int counter = 0;
        if (numberDifference > 0)
            counter++;

        if (SetDroneBayBuff(data))
            counter++;

        if (counter == 0)
        {
            SetCounterTextValueOneParameter(data, counterValue);
        }
        else if (counter == 1)
        {
            if (SetDroneBayBuff(data))
            {
                SetCounterTextValueTwoParameters(data, counterValue, _hpDronBay);
            }
            else
            {  
                SetCounterTextValueTwoParameters(data, counterValue, numberDifference);
            }
        }
        else if (counter == 2)
        {
            SetCounterTextValueTreeParameters(data, counterValue, numberDifference, _hpDronBay);
        }

        return counter;
    }

    /// <summary>
    /// Follows exactly the same steps and returns the same count as SetupBuffedCounterTextValue.
    /// </summary>
    int SetupBuffedCounterTextValueWithSpecials(LineScaleInfoData data, float counterValue, float buffedValue)
    {
        float numberDifference = buffedValue - counterValue;

        int counter = 0;
        if (numberDifference > 0)
            counter++;

        if (SetDroneBayBuff(data))
            counter++;

        if (counter == 0)
        {
            SetCounterTextValueOneParameter(data, counterValue);
        }
        else if (counter == 1)
        {
            if (SetDroneBayBuff(data))
            {
                SetCounterTextValueTwoParameters(data, counterValue, _hpDronBay);
            }
            else
            {  
                SetCounterTextValueTwoParameters(data, counterValue, numberDifference);
            }
        }
        else if (counter == 2)
        {
            SetCounterTextValueTreeParameters(data, counterValue, numberDifference, _hpDronBay);
        }

        return counter;
    }

    void SetCounterTextValueOneParameter(LineScaleInfoData data, float counterValue)
    {
        data.CounterTextValue = string.Format(data.infoUpgradeTextFormat, PureGUI.PureTextHelper.ToDigitNumber(counterValue));
    }

    /// <summary>
    /// A zero second value falls back to the one-value format, so a "+0" never appears.
    /// </summary>
    void SetCounterTextValueTwoParameters(LineScaleInfoData data, float counterValue, float counter2Value)
    {
        if (counter2Value == 0)
        {
            SetCounterTextValueOneParameter(data, counterValue);
        }
        else
        {
            data.CounterTextValue = string.Format(data.infoUpgradeOneBuffTextFormat, PureGUI.PureTextHelper.ToDigitNumber(counterValue),
                PureGUI.PureTextHelper.ToDigitNumber(counter2Value));
        }
    }

    /// <summary>
    /// Either zero bonus drops to the two-value format with the other one.
    /// </summary>
    void SetCounterTextValueTreeParameters(LineScaleInfoData data, float counterValue, float counter2Value, float counter3Value)
    {
        if (counter2Value == 0)
        {
            SetCounterTextValueTwoParameters(data, counterValue, counter3Value);
        }
        else if (counter3Value == 0)
        {
            SetCounterTextValueTwoParameters(data, counterValue, counter2Value);
        }
        else
        {
            data.CounterTextValue = string.Format(data.infoUpgradeTwoBuffTextFormat, PureGUI.PureTextHelper.ToDigitNumber(counterValue),
                PureGUI.PureTextHelper.ToDigitNumber(counter2Value), PureGUI.PureTextHelper.ToDigitNumber(counter3Value));
        }
    }

    /// <summary>
    /// Only tests the condition and sets nothing: the property must be Hitpoints, the flag set and
    /// the bonus positive.
    /// </summary>
    bool SetDroneBayBuff(LineScaleInfoData data)
    {
        return data.ConfigPropertyName == "Hitpoints" && UnderDroneBayBuff && _hpDronBay > 0;
    }

    /// <summary>
    /// Returns the first row not marked busy, or null when every row is taken.
    /// </summary>
    LineScaleWidget GetFromPoolNotBusyLineScaleWidget()
    {
        var result = LineScaleWidgetsPool.Find(el => !el.busy);
        return result;
    }
    #endregion

    #region Fields

    /// <summary>
    /// Each field entry takes one free pooled row. The group is activated only when there is at
    /// least one entry.
    /// </summary>
    List<PureGUI.PureWidget> GetFieldInfoWidgetsForData(List<FieldInfoData> fieldsInfoDataList)
    {
        var result = new List<PureGUI.PureWidget>();
        if (fieldsInfoDataList == null || fieldsInfoDataList.Count == 0)
            return result;

        FieldInfoWidgetsGroup.Active = true;

        for (var i = 0; i < fieldsInfoDataList.Count; ++i)
        {
            var data = fieldsInfoDataList[i];

            var widget = GetFromPoolNotBusyFieldInfoWidget();
            widget.busy = true;

            SetupFieldInfoDataText(data);

            widget.Refresh(data);
            result.Add(widget.Widget);
        }
        return result;
    }

    /// <summary>
    /// CounterValue is cleared first, so None and unknown types show an empty value.
    /// </summary>
    public void SetupFieldInfoDataText(FieldInfoData data)
    {
        data.CounterValue = string.Empty;

        switch (data.type)
        {
            case InfoUpgradeSetup.FieldsInfoValueType.None:
                break;
            case InfoUpgradeSetup.FieldsInfoValueType.Range:
            case InfoUpgradeSetup.FieldsInfoValueType.TriggerRadius:
                SetupRange(data);
                break;
            case InfoUpgradeSetup.FieldsInfoValueType.IonCannonRange:
                SetupIonCannonRange(data);
                break;
            case InfoUpgradeSetup.FieldsInfoValueType.DamageRadiusBombs:
                SetupDamageRadiusBombs(data);
                break;
            case InfoUpgradeSetup.FieldsInfoValueType.DroneBayRange:
                SetupIntCounterValueForField(data, "BuffRange");
                break;

            case InfoUpgradeSetup.FieldsInfoValueType.IncreaseHP:
                SetupIntCounterValueForField(data, "HPBuff");
                break;
            case InfoUpgradeSetup.FieldsInfoValueType.DamageType:
                SetupDamageType(data);
                break;
            case InfoUpgradeSetup.FieldsInfoValueType.DamageTypePrismatic:
                SetupDamageTypePrismatic(data);
                break;
            case InfoUpgradeSetup.FieldsInfoValueType.Targets:
                SetupTargets(data);
                break;
            case InfoUpgradeSetup.FieldsInfoValueType.TargetsIonCannon:
                SetupTargetsIonCannon(data);
                break;
            case InfoUpgradeSetup.FieldsInfoValueType.TargetsTrapWithUnits:
                SetupTargetsTrapWithUnits(data);
                break;
            case InfoUpgradeSetup.FieldsInfoValueType.FavoriteTarget:
                SetupFavoriteTarget(data);
                break;
            case InfoUpgradeSetup.FieldsInfoValueType.HousingSpace:
                SetupIntCounterValueForField(data, "HousingSpace");
                break;
            case InfoUpgradeSetup.FieldsInfoValueType.MovementSpeed:
                SetupIntCounterValueForField(data, "MoveSpeed");
                break;
            case InfoUpgradeSetup.FieldsInfoValueType.TrainingTime:
                SetupTime(data, "BuildTime");
                break;
            case InfoUpgradeSetup.FieldsInfoValueType.AffectTargetsGround:
                data.CounterValue = GlobalConstants.FormBuildingUpgradeConstants.GroundText;
                break;
            case InfoUpgradeSetup.FieldsInfoValueType.AffectTargetsExplosives:
                data.CounterValue = GlobalConstants.FormBuildingUpgradeConstants.PerkAffectsExplosivesText;
                break;
            case InfoUpgradeSetup.FieldsInfoValueType.AffectTargetsAll:
                data.CounterValue = GlobalConstants.FormBuildingUpgradeConstants.GroundAndAirText;
                break;
            case InfoUpgradeSetup.FieldsInfoValueType.EffectTypeSingle:
                data.CounterValue = GlobalConstants.FormBuildingUpgradeConstants.SingleText;
                break;
            case InfoUpgradeSetup.FieldsInfoValueType.EffectTypeSplash:
                data.CounterValue = GlobalConstants.FormBuildingUpgradeConstants.SplashText;
                break;
            case InfoUpgradeSetup.FieldsInfoValueType.EnergyCost:
                SetupIntCounterValueForField(data, "base_energy");
                break;
            case InfoUpgradeSetup.FieldsInfoValueType.RagePerkDuration:
                SetupTime(data, "AttackSpeed", true);
                break;
            case InfoUpgradeSetup.FieldsInfoValueType.HeroPerkUnitType:
                SetupRagePerkUnitType(data);
                break;
            case InfoUpgradeSetup.FieldsInfoValueType.TotalAttacksTimePerks:
                SetupTotalAttacksTimePerks(data);
                break;           
            default:
                break;
        }
    }

    /// <summary>
    /// The duration is AttackSpeed times the attack count plus one more AttackSpeed, in whole
    /// seconds. For example, 500 ms and 4 attacks give 2500, which shows as 2.
    /// </summary>
    void SetupTotalAttacksTimePerks(FieldInfoData data)
    {
        int attackSpeed = (int)DictionaryUtils.GetValueOrDefault(CurrentObjectData, "AttackSpeed", 0);
        int attacks = (int)DictionaryUtils.GetValueOrDefault(CurrentObjectData, "AttacksBeforeDie", 0);
        int duration = attackSpeed * attacks + attackSpeed;
        duration /= 1000;

        data.CounterValue = FormUtility.FormatSecondsWithoutZeros(duration, true);
    }

    /// <summary>
    /// A class id that parses to a MapObjectType shows that type's localized name; any other value
    /// shows the Any text.
    /// </summary>
    void SetupRagePerkUnitType(FieldInfoData data)
    {
        MapObjectType type;
        int unitClassId = (int)DictionaryUtils.GetValueOrDefault(CurrentObjectData, "summoned_units_class_id", MapObjectType.Unknown);
        if (EnumUtils.TryParse(unitClassId, out type))
        {
            data.CounterValue = L10N.GetLocalizedEnumTypeValueMapObjectType(type);
        }
        else
        {
            data.CounterValue = GlobalConstants.FormBuildingUpgradeConstants.AnyText;
        }
    }

    /// <summary>
    /// With milliseconds set, the value is first floored to whole seconds before formatting.
    /// </summary>
    void SetupTime(FieldInfoData data, string propertyName, bool milliseconds = false)
    {
        int time = (int)DictionaryUtils.GetValueOrDefault(CurrentObjectData, propertyName, 0);
        if(milliseconds)
            time /= 1000;
        data.CounterValue = FormUtility.FormatSecondsWithoutZeros(time, true);
    }

    /// <summary>
    /// Only the first preferred target is used. Its damage multiplier is appended only when it is
    /// above 1.
    /// </summary>
    void SetupFavoriteTarget(FieldInfoData data)
    {
        MapObjectType favoriteType;
        string[] preferedTargetBuilding = DictionaryUtils.GetValueOrDefault(CurrentObjectData, "PreferedTargetBuilding", null) as string[];
        if (preferedTargetBuilding != null && preferedTargetBuilding.Length > 0 && EnumUtils.TryParse(preferedTargetBuilding[0], out favoriteType))
        {
            int multi = (int) DictionaryUtils.GetValueOrDefault(CurrentObjectData, "PreferedTargetDamageMod", 0);
            string xMultiplier = multi > 1 ? string.Format(GlobalConstants.FormBuildingUpgradeConstants.XParamFormat, multi) : string.Empty;
            data.CounterValue = string.Format(GlobalConstants.FormBuildingUpgradeConstants.TwoParamsFormat, L10N.GetLocalizedEnumTypeValueMapObjectType(favoriteType), xMultiplier);
        }
        else
        {
            data.CounterValue = GlobalConstants.FormBuildingUpgradeConstants.AnyText;
        }
    }

    /// <summary>
    /// A live ion cannon object decides targets from its own flags; without one, the config flags
    /// are used.
    /// </summary>
    void SetupTargetsIonCannon(FieldInfoData data)
    {
        IonCannon ionCannon = SelectedObject as IonCannon;

        if (ionCannon == null)
        {
            SetupTargets(data);
            return;
        }

        bool airTargets = ionCannon.CanAttackAirTargets;
        bool groundTargets = ionCannon.CanAttackGroundTargets;

        bool both = airTargets && groundTargets;
        if (both)
        {
            data.CounterValue = GlobalConstants.FormBuildingUpgradeConstants.GroundAndAirText;
        }
        else
        {
            data.CounterValue = airTargets ? GlobalConstants.FormBuildingUpgradeConstants.AirText : GlobalConstants.FormBuildingUpgradeConstants.GroundText;
        }
    }

    /// <summary>
    /// A live trap object shows either Air or Ground from its flag; without one, the config flags
    /// are used.
    /// </summary>
    void SetupTargetsTrapWithUnits(FieldInfoData data)
    {
        TrapWithUnitsBattleMapObject trapWithUnits = SelectedObject as TrapWithUnitsBattleMapObject;

        if (trapWithUnits == null)
        {
            SetupTargets(data);
            return;
        }

        bool airTargets = trapWithUnits.CanAttackAirTargets;

        data.CounterValue = airTargets ? GlobalConstants.FormBuildingUpgradeConstants.AirText : GlobalConstants.FormBuildingUpgradeConstants.GroundText;
    }

    /// <summary>
    /// When neither flag is set, the text falls back to Ground.
    /// </summary>
    void SetupTargets(FieldInfoData data)
    {
        bool airTargets = (bool)DictionaryUtils.GetValueOrDefault(CurrentObjectData, "AirTargets", false);
        bool groundTargets = (bool)DictionaryUtils.GetValueOrDefault(CurrentObjectData, "GroundTargets", false);

        bool both = airTargets && groundTargets;
        if (both)
        {
            data.CounterValue = GlobalConstants.FormBuildingUpgradeConstants.GroundAndAirText;
        }
        else
        {
            data.CounterValue = airTargets ? GlobalConstants.FormBuildingUpgradeConstants.AirText : GlobalConstants.FormBuildingUpgradeConstants.GroundText;
        }
    }

    /// <summary>
    /// The radius is divided by 40 before the check, so a radius under 40, for example 30, still
    /// counts as single target.
    /// </summary>
    void SetupDamageType(FieldInfoData data)
    {
        int splashRadius = (int)DictionaryUtils.GetValueOrDefault(CurrentObjectData, "SplashRadius", 0);
        splashRadius /= 40;
        data.CounterValue = splashRadius == 0 ? GlobalConstants.FormBuildingUpgradeConstants.SingleText :  GlobalConstants.FormBuildingUpgradeConstants.SplashText;
    }

    void SetupDamageTypePrismatic(FieldInfoData data)
    {
        PrismaticRay prismBattleObject = SelectedObject as PrismaticRay;
        if (prismBattleObject != null)
        {
            data.CounterValue = prismBattleObject.IsMultitargetingEnabled() ? GlobalConstants.FormBuildingUpgradeConstants.MultipleText : GlobalConstants.FormBuildingUpgradeConstants.SingleText;
        }
        else
        {
            //fallback
            data.CounterValue = GlobalConstants.FormBuildingUpgradeConstants.SingleText;
        }
    }

    void SetupDamageRadiusBombs(FieldInfoData data)
    {
        int splashRadius = (int)DictionaryUtils.GetValueOrDefault(CurrentObjectData, "SplashRadius", 0);

        splashRadius /= 40;

        data.CounterValue = PureGUI.PureTextHelper.ToDigitNumber(splashRadius);
    }

    /// <summary>
    /// An ion cannon that cannot attack all target kinds reads AttackRangeGround; otherwise
    /// AttackRange is used.
    /// </summary>
    void SetupIonCannonRange(FieldInfoData data)
    {
        IonCannon ionCannon = SelectedObject as IonCannon;

        string attackRangeFieldName = "AttackRange";
        if (ionCannon != null && !ionCannon.CanAttackAll())
            attackRangeFieldName = "AttackRangeGround";

        SetupRangeForField(data, attackRangeFieldName);
    }

    void SetupRange(FieldInfoData data)
    {
        SetupRangeForField(data, "AttackRange");
    }

    /// <summary>
    /// Both ranges are divided by 40. A non-zero minimum gives a range, so 120 and 400 show as "3 -
    /// 10"; otherwise only the maximum is shown.
    /// </summary>
    void SetupRangeForField(FieldInfoData data, string attackRangeFieldName)
    {
        int attackRange = (int)DictionaryUtils.GetValueOrDefault(CurrentObjectData, attackRangeFieldName, 0);
        int minAttackRange = (int)DictionaryUtils.GetValueOrDefault(CurrentObjectData, "MinAttackRange", 0);

        attackRange /= 40;
        minAttackRange /= 40;

        if (minAttackRange == 0)
        {
            data.CounterValue = PureGUI.PureTextHelper.ToDigitNumber(attackRange);
        }
        else
        {
            data.CounterValue = string.Format("{0} - {1}", PureGUI.PureTextHelper.ToDigitNumber(minAttackRange),
                PureGUI.PureTextHelper.ToDigitNumber(attackRange));
        }
    }

    void SetupIntCounterValueForField(FieldInfoData data, string propertyName)
    {
        int value = (int)DictionaryUtils.GetValueOrDefault(CurrentObjectData, propertyName, 0);
        data.CounterValue = PureGUI.PureTextHelper.ToDigitNumber(value);
    }

    /// <summary>
    /// Returns the first free field row, or null when every row is busy.
    /// </summary>
    FieldInfoWidget GetFromPoolNotBusyFieldInfoWidget()
    {
        var result = FieldsWidgetsPool.Find(el => !el.busy);
        return result;
    }
    #endregion
}
