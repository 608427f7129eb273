/*
 * Drives a yes/no dialog in one of three modes given by DataType: a plain message, a message with
 * resource counters, or a message with a cost widget. Each public Set method stores title, message
 * and yes parameter, then calls SetToDefault to return to plain-message layout and size. It then
 * applies its mode's settings and calls UpdateWidgets, which writes texts and counters and places
 * an optional resource icon beside the message. The two data modes then size the window from the
 * measured message height and align the message to the top. Width and Height forward to a
 * BorderedWindowSizeManager. The yes and no handlers call YesCallback with YesCallbackParam or
 * NoCallback with no argument.
 */
using UnityEngine;
using PureGUI;

public class FormMessageBoxYesNo : PureForm
{
    /// <summary>
    /// Selected only through the Set methods; SetToDefault returns to Message.
    /// </summary>
    public enum DataType
    {
        Message,
        MessageWithResourcesData,
        MessageWithIconCostValue
    }

    //GUI
    public PureFXFLabelWidget   MessageTextSprite;
    public PureFXFLabelWidget   TitleTextSprite;
    /// <summary>
    /// Backs the Width and Height properties.
    /// </summary>
    public BorderedWindowSizeManager SizeManager;

    [HideInInspector] public string               MessageText = string.Empty;
    [HideInInspector] public string               MessageTitle = string.Empty;
    /// <summary>
    /// Handed to YesCallback on the yes button; the no callback receives nothing.
    /// </summary>
    [HideInInspector] public object               YesCallbackParam;

    //Кнопки
    public PureFXFLabelWidget   yesButton;
    public PureFXFLabelWidget   noButton;

    //группы ресурсов
    public PureWidget           MineralsGroup;
    public PureWidget           UraniumGroup;
    public PureWidget           GoldOreGroup;

    /// <summary>
    /// X positions for minerals and uranium groups when the gold ore group is hidden.
    /// </summary>
    public Vector2              TwoResourcesGroupsX;
    /// <summary>
    /// X positions for minerals, uranium and gold ore groups, indexes 0 to 2, when all three are
    /// shown.
    /// </summary>
    public Vector3              ThreeResourcesGroupsX;

    //иконки ресурсов
    public PureSprite           IconUranium;
    public PureSprite           IconMinerals;
    public PureSprite           IconGoldOre;

    public PureFXFLabelWidget   ResourcesDataLabel;
    public SmoothTextCounter    MineralsCounterText;
    public SmoothTextCounter    UraniumCounterText;
    public SmoothTextCounter    GoldOreCounterText;

    //Внутренние данные
    [HideInInspector]
    public int Uraniums = 0;
    [HideInInspector]
    public int Minerals = 0;
    [HideInInspector]
    public int GoldOre = 0;
    /// <summary>
    /// Cleared to hide the gold ore counter; the group also needs Feature.GoldOreGUI() to be true.
    /// </summary>
    [HideInInspector]
    public bool _showGoldOreCounter = true;

    public CallbackObject YesCallback;
    public Callback NoCallback;

    //стили для счетчиков защитанного ресурса
    public exSpriteFontStyle NormalCounterStyle;
    /// <summary>
    /// Counter style used when the caller asks for buff styling.
    /// </summary>
    public exSpriteFontStyle BuffCounterStyle;

    //иконка ресурса в тексте
    private bool _showResourceIcon = false;
    private ResourceType _resourceIconType = ResourceType.none;

    /// <summary>
    /// Divides the icon width to get the gap between the icon and the text; 0 is replaced by 1 on
    /// use.
    /// </summary>
    public float IconFarDistanceFromTextCoefficient;

    //для вычисления размера окна и высоты текста в нём
    public Vector2  DefaultWindowSize;
    public float    MessageTextSpriteDefaultY;
    /// <summary>
    /// Vertical padding unit in the height formula and in the top offset of the message.
    /// </summary>
    public int      ResizeModeMessageTopBottomOffset;

    public PureWidget ResourcesDataGroup;

    //спрайты
    public PureSprite   TitleSprite;
    public PureButton   YesButton;

    //общая группа для кнопок с программируемой стоймостью
    public IconValueCostCounter IconCostWidget;

    //внутренние переменные
    private float? _initMessageIconsY = null;
    private DataType _windowType = DataType.Message;

    public DataType WindowType
    {
        get
        {
            return _windowType;
        }
    }

    #region SIZE_MANAGER
    public float Width
    {
        get
        {
            return SizeManager.Width;
        }

        set
        {
            SizeManager.Width = value;
        }
    }

    public float Height
    {
        get
        {
            return SizeManager.Height;
        }

        set
        {
            SizeManager.Height = value;
        }
    }
    #endregion

    /// <summary>
    /// Counters are written only in resources mode; in other modes they keep earlier values but are
    /// inside ResourcesDataGroup, which SetToDefault hides.
    /// </summary>
    public override void UpdateWidgets()
    {
        ControlResourcesGroupsXByGoldOreVisibility();

        TitleTextSprite.Text = MessageTitle;

        if (WindowType == DataType.MessageWithResourcesData)
        {
            MineralsCounterText.CounterValue = Minerals;
            UraniumCounterText.CounterValue = Uraniums;
            GoldOreCounterText.CounterValue = GoldOre;
        }

        // All icons are hidden first so only the one chosen later is switched back on.
        IconUranium.Active = false;
        IconMinerals.Active = false;
        IconGoldOre.Active = false;

        SetMessageTextAndControlIconVisibilityAndPosition();
    }

    /// <summary>
    /// Chooses two- or three-column layout for the resource groups. Each X is compared first so
    /// UpdateTransform runs only for groups that actually move.
    /// </summary>
    private void ControlResourcesGroupsXByGoldOreVisibility()
    {
        bool goldOreGroupActive = Feature.GoldOreGUI() && _showGoldOreCounter;
        GoldOreGroup.Active = goldOreGroupActive;

        if (goldOreGroupActive)
        {
            if (MineralsGroup.Transform.X != ThreeResourcesGroupsX[0])
            {
                MineralsGroup.Transform.X = ThreeResourcesGroupsX[0];
                MineralsGroup.Transform.UpdateTransform();
            }

            if (UraniumGroup.Transform.X != ThreeResourcesGroupsX[1])
            {
                UraniumGroup.Transform.X = ThreeResourcesGroupsX[1];
                UraniumGroup.Transform.UpdateTransform();
            }

            if (GoldOreGroup.Transform.X != ThreeResourcesGroupsX[2])
            {
                GoldOreGroup.Transform.X = ThreeResourcesGroupsX[2];
                GoldOreGroup.Transform.UpdateTransform();
            }
        }
        else
        {
            if (MineralsGroup.Transform.X != TwoResourcesGroupsX[0])
            {
                MineralsGroup.Transform.X = TwoResourcesGroupsX[0];
                MineralsGroup.Transform.UpdateTransform();
            }

            if (UraniumGroup.Transform.X != TwoResourcesGroupsX[1])
            {
                UraniumGroup.Transform.X = TwoResourcesGroupsX[1];
                UraniumGroup.Transform.UpdateTransform();
            }
        }
    }

    /// <summary>
    /// Without an icon, the message is just set. With one, the height reported for empty text is
    /// kept as oneStrHeight, then the real message is set and measured for its full size.
    /// </summary>
    private void SetMessageTextAndControlIconVisibilityAndPosition()
    {
        if (!_showResourceIcon || !IconForResourceIsAvailable())
        {
            MessageTextSprite.TextWithColor = MessageText;
            return;
        }

        if (!_initMessageIconsY.HasValue)
        {
            // Read once because later placements overwrite the icons' Y.
            _initMessageIconsY = IconUranium.Transform.Y;
        }

        FXF_Text fxfText = MessageTextSprite.GetFXFText();

        MessageTextSprite.TextWithColor = string.Empty;
        Vector2 textDimension = fxfText.GetTextDimension(false);
        float oneStrHeight = textDimension.y;

        MessageTextSprite.TextWithColor = MessageText;
        textDimension = fxfText.GetTextDimension(false);

        SetupResourceIconToTextLeftUpEdge(textDimension, oneStrHeight);
    }

    /// <summary>
    /// X is half the text width plus the chosen icon's width over the coefficient, negated.
    /// Example: width 200, icon 30, coefficient 1 gives X = -130. Y puts the icon at the first
    /// line's centre: text height 60, oneStrHeight 20, base 0 give Y = -20. Every icon gets the
    /// same position; only the active one is visible.
    /// </summary>
    private void SetupResourceIconToTextLeftUpEdge(Vector2 textDimension, float oneStrHeight)
    {
        if (!_showResourceIcon || !IconForResourceIsAvailable())
        {
            return;
        }

        if (IconFarDistanceFromTextCoefficient == 0f)
        {
            IconFarDistanceFromTextCoefficient = 1f;
        }

        float IconXpos = (textDimension.x / 2.0f)
            + ((_resourceIconType == ResourceType.minerals) ? (IconMinerals.Transform.Width / IconFarDistanceFromTextCoefficient) 
              : ((_resourceIconType == ResourceType.gold_ore) ? (IconGoldOre.Transform.Width / IconFarDistanceFromTextCoefficient)
                : (IconUranium.Transform.Width / IconFarDistanceFromTextCoefficient)));

        float IconYpos = textDimension.y;

        IconUranium.Active = (_resourceIconType == ResourceType.uranium);
        IconMinerals.Active = (_resourceIconType == ResourceType.minerals);
        IconGoldOre.Active = (_resourceIconType == ResourceType.gold_ore);

        IconMinerals.Transform.X = -IconXpos;
        IconUranium.Transform.X = -IconXpos;
        IconGoldOre.Transform.X = -IconXpos;

        IconMinerals.Transform.Y = -IconYpos/2f + oneStrHeight/2f + _initMessageIconsY.Value;
        IconUranium.Transform.Y = -IconYpos/2f + oneStrHeight/2f + _initMessageIconsY.Value;
        IconGoldOre.Transform.Y = -IconYpos/2f + oneStrHeight/2f + _initMessageIconsY.Value;

        IconMinerals.Transform.UpdateTransform();
        IconUranium.Transform.UpdateTransform();
        IconGoldOre.Transform.UpdateTransform();
    }

    /// <summary>
    /// Only minerals and uranium allow an icon beside the message.
    /// </summary>
    private bool IconForResourceIsAvailable()
    {
        if (_resourceIconType == ResourceType.minerals)
        {
            return true;
        }

        if (_resourceIconType == ResourceType.uranium)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Icon settings are assigned after SetToDefault because it clears them.
    /// </summary>
    public void SetMessage(string title, string message, object yesCallbackParam, bool showResourceIcon = false, ResourceType resourceIconType = ResourceType.none)
    {
        MessageTitle = title;
        MessageText = message;
        YesCallbackParam = yesCallbackParam;

        SetToDefault();

        _showResourceIcon = showResourceIcon;
        _resourceIconType = resourceIconType;

        UpdateWidgets();
    }

    /// <summary>
    /// Resources mode. UpdateWidgets runs before the height is computed so GetTextHeight measures
    /// the new message. Height adds half the title, the text, the resource group, three padding
    /// units, half the yes button and the top-left border. Example: 20 + 60 + 50 + 30 + 20 + 16 =
    /// 196.
    /// </summary>
    public void SetMessageWithMineralsUraniumResourcesData(string title, string message, object yesCallbackParam, string resourcesLabelText,
        int uraniums, int minerals, int goldOre, bool showGoldOreCounter = true, bool countersBuffFontStyles = false)
    {
        MessageTitle = title;
        MessageText = message;
        YesCallbackParam = yesCallbackParam;

        SetToDefault();

        _showResourceIcon = false;
        _resourceIconType = ResourceType.none;

        ResourcesDataGroup.Active = true;
        ResourcesDataLabel.Text = resourcesLabelText;

        Uraniums = uraniums;
        Minerals = minerals;
        GoldOre = goldOre;
        _showGoldOreCounter = showGoldOreCounter;

        _windowType = DataType.MessageWithResourcesData;

        MessageTextSprite.SetTextAlignment(TextAnchor.UpperCenter);

        ControlCountersBuffFontStyles(countersBuffFontStyles);

        UpdateWidgets();

        Width = DefaultWindowSize.x;
        Height = TitleSprite.Transform.Height / 2f + MessageTextSprite.GetTextHeight() + ResourcesDataGroup.Transform.Height
               + 3 * ResizeModeMessageTopBottomOffset + YesButton.Transform.Height / 2f + SizeManager.WidnowBorderTopLeft.Transform.Height;

        // Places the message just below the title by one padding unit, using the title's world Y
        // from its Unity transform.
        MessageTextSprite.Transform.Y = -TitleSprite.transform.position.y + TitleSprite.Transform.Height / 2f + ResizeModeMessageTopBottomOffset;
        MessageTextSprite.Transform.UpdateTransform();
    }

    /// <summary>
    /// Applies one style to all three counters.
    /// </summary>
    private void ControlCountersBuffFontStyles(bool countersBuffFontStyles)
    {
        exSpriteFontStyle style = (countersBuffFontStyles) ? BuffCounterStyle : NormalCounterStyle;

        UraniumCounterText.SetFontStyle(style);
        MineralsCounterText.SetFontStyle(style);
        GoldOreCounterText.SetFontStyle(style);
    }

    /// <summary>
    /// Cost-widget mode, with the same order and height formula as resources mode but using the
    /// cost widget's height in place of the resource group.
    /// </summary>
    public void SetMessageWithIconCostValue<T>(string title, string message, object yesCallbackParam, T iconCostValue, exSpriteFontStyle iconCostValueFontStyle = null, bool iconCostValueInGrayScales = false)
    {
        MessageTitle = title;
        MessageText = message;
        YesCallbackParam = yesCallbackParam;

        SetToDefault();

        _showResourceIcon = false;
        _resourceIconType = ResourceType.none;

        SetupIconCostValueWidget<T>(iconCostValue, iconCostValueFontStyle, iconCostValueInGrayScales);

        _windowType = DataType.MessageWithIconCostValue;
        MessageTextSprite.SetTextAlignment(TextAnchor.UpperCenter);

        UpdateWidgets();

        Width = DefaultWindowSize.x;
        Height = TitleSprite.Transform.Height / 2f + MessageTextSprite.GetTextHeight() + IconCostWidget.GetHeight() 
               + 3 * ResizeModeMessageTopBottomOffset + YesButton.Transform.Height / 2f + SizeManager.WidnowBorderTopLeft.Transform.Height;

        MessageTextSprite.Transform.Y = -TitleSprite.transform.position.y + TitleSprite.Transform.Height / 2f + ResizeModeMessageTopBottomOffset;
        MessageTextSprite.Transform.UpdateTransform();
    }

    /// <summary>
    /// The runtime type must be exactly CostValueType or CrystalCost to configure the widget, and
    /// iconCostValue must not be null because GetType is called on it. Grayscale and visibility are
    /// set in every case.
    /// </summary>
    private void SetupIconCostValueWidget<T>(T iconCostValue, exSpriteFontStyle iconCostValueFontStyle, bool iconCostValueInGrayScales)
    {
        if (iconCostValue.GetType() == typeof(CostValueType))
        {
            IconCostWidget.Setup(iconCostValue as CostValueType, iconCostValueFontStyle, 1f, true);
        }
        else if (iconCostValue.GetType() == typeof(CrystalCost))
        {
            IconCostWidget.Setup(iconCostValue as CrystalCost, iconCostValueFontStyle, 1f);
        }

        IconCostWidget.SetGrayscalesValueForStates(iconCostValueInGrayScales);
        IconCostWidget.Active = true;
    }

    /// <summary>
    /// Returns the dialog to plain-message mode: default Yes/No texts, no icon, cleared and hidden
    /// cost widget and resource group, zeroed counts, default size, centred text at its default Y.
    /// Every Set method calls it first.
    /// </summary>
    public void SetToDefault()
    {
        _windowType = DataType.Message;

        ControlCountersBuffFontStyles(NormalCounterStyle != null);

        yesButton.Text = GlobalConstants.DialogStrings.Yes;
        noButton.Text = GlobalConstants.DialogStrings.No;

        _showResourceIcon = false;
        _resourceIconType = ResourceType.none;

        ResourcesDataLabel.Text = string.Empty;

        IconCostWidget.Clear();
        IconCostWidget.Active = false;
        ResourcesDataGroup.Active = false;

        Uraniums = 0;
        Minerals = 0;
        GoldOre = 0;

        Width = DefaultWindowSize.x;
        Height = DefaultWindowSize.y;

        MessageTextSprite.SetTextAlignment(TextAnchor.MiddleCenter);

        MessageTextSprite.Transform.Y = MessageTextSpriteDefaultY;
        MessageTextSprite.Transform.UpdateTransform();
    }

    /// <summary>
    /// Must be called after a Set method, since those restore the default Yes/No texts through
    /// SetToDefault.
    /// </summary>
    public void SetButtons(string yesButtonText, string noButtonText)
    {
        yesButton.Text = yesButtonText;
        noButton.Text = noButtonText;
    }

    #region CallBacks
    private void ButtonYesClicked_PureMessage(object sender)
    {
        if (YesCallback != null)
            YesCallback(YesCallbackParam);
    }

    /// <summary>
    /// No handler; calls NoCallback when assigned.
    /// </summary>
    private void ButtonNoClicked_PureMessage(object sender)
    {
        if (NoCallback != null)
            NoCallback();
    }
    #endregion
}
