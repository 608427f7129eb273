/*
 * Lays out a cost readout: a text label with at most one icon, chosen by resource or crystal type,
 * plus an optional background sized to the text. Every Setup overload starts with Init, which
 * records the initial Y and default font once and then calls Clear to wipe icons, text, font,
 * alignment, background size and grayscale. After that, the overload chooses an icon, sizes it in
 * SetupIcon, sets font and text, and places label and icon in SetupPositions according to the
 * alignment. The alignment and icon side are remembered so SetFontStyle can redo the layout. With
 * a ParentButton assigned, the widget's Y shifts with the button's visual state.
 */
using PureGUI;
using UnityEngine;

public class IconValueCostCounter : PureWidget
{

    #region Prefab Components

    public PureSprite IconMineral;
    public PureSprite IconUranium;
    public PureSprite IconRedmin;
    public PureSprite IconGoldOre;

    public PureFXFLabelWidget ValueCounter;

    public PureSprite IconCrystallSmall;
    public PureSprite IconCrystallMid;
    public PureSprite IconCrystallBig;
    public PureSprite IconCrystallBoost;

    public PureSprite CounterBack;
    /// <summary>
    /// Background size captured the first time ResetCounterBack runs; every later Clear restores
    /// it.
    /// </summary>
    private Vector2? _initCounterBackSize;

    #endregion

    public bool IgnorePureWidgetStateChange;
    public Vector2 IconSize;
    /// <summary>
    /// Padding added to the text width when the background is stretched.
    /// </summary>
    public int CounterBackOverSize = 10;
    public float OffsetBetweenIconAndCostValue;
    public PureButton ParentButton;
    public float ParentButtonPressedOffsetY = 1;

    /// <summary>
    /// Nullable so that whichever runs first, Init or a button state change, fixes the resting Y.
    /// </summary>
    private float? _initialY;
    private TextAnchor _widgetAlignment = TextAnchor.MiddleCenter;
    private bool _iconFromRight = true;
    /// <summary>
    /// The label's font at first Init. Clear restores it so that a style passed to one Setup does
    /// not carry over into the next.
    /// </summary>
    private exSpriteFontStyle _defaultFontStyle;

    private PureSprite _activeIcon;
    public PureSprite ActiveIcon
    {
        get { return _activeIcon; }
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        if (ParentButton != null)
        {
            // Subscribing here and unsubscribing in OnDisable keeps at most one handler attached
            // through enable and disable cycles.
            ParentButton.PureWidgetStateChange += OnPureWidgetStateChange;
        }
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        if (ParentButton != null)
        {
            ParentButton.PureWidgetStateChange -= OnPureWidgetStateChange;
        }
    }

    public void OnPureWidgetStateChange(PureWidget in_targetWidget, WIDGET_VISUAL_STATE_ENUM in_fromState, WIDGET_VISUAL_STATE_ENUM in_toState)
    {
        // While ignoring, the widget stays wherever it currently is.
        if (IgnorePureWidgetStateChange) return;

        if (_initialY == null)
        {
            _initialY = Widget.Transform.Y;
        }

        // Active and Disable shift the widget by the pressed offset, while Normal and every other
        // state return it to rest. For example, a rest Y of 10 with offset 1 gives 11.
        switch (in_toState)
        {
            case WIDGET_VISUAL_STATE_ENUM.Active:
                Widget.Transform.Y = _initialY.Value + ParentButtonPressedOffsetY;
                break;
            case WIDGET_VISUAL_STATE_ENUM.Disable:
                Widget.Transform.Y = _initialY.Value + ParentButtonPressedOffsetY;
                break;
            case WIDGET_VISUAL_STATE_ENUM.Normal:
                Widget.Transform.Y = _initialY.Value;
                break;
            default:
                Widget.Transform.Y = _initialY.Value;
                break;
        }

        Widget.Transform.UpdateTransform();
    }

    public void Setup(string value, exSpriteFontStyle fontStyle = null)
    {
        Init();
        // An empty value leaves the widget blank after Init's Clear.
        if (string.IsNullOrEmpty(value)) return;

        // This overload has no icon. Only the text is centred and the background is fitted;
        // SetupPositions is not called, so the stored alignment stays at its cleared default.
        ValueCounter.SetTextAlignment(TextAnchor.MiddleCenter);

        SetCounterFontStyle(fontStyle);
        ValueCounter.Text = value;
        SetupCounterBack();
    }

    public void Setup(CostValueType value, exSpriteFontStyle fontStyle = null, float iconSizeMultiplicationCoef = 1, bool iconFromRight = true)
    {
        Init();
        // A null value leaves the cleared, empty state.
        if (value == null) return;

        var icon = GetIcon(value.Type);

        // Resource types with no matching sprite give a null icon, and the text is still laid out
        // as if an icon of size zero were there.
        if (icon != null)
            SetupIcon(iconSizeMultiplicationCoef, icon);

        SetCounterFontStyle(fontStyle);
        ValueCounter.Text = PureTextHelper.ToDigitNumber(value.Value);
        SetupPositions(TextAnchor.MiddleCenter, icon, iconFromRight);
    }

    public void Setup(TextAnchor widgetAlignment, CostValueType value, exSpriteFontStyle fontStyle = null, 
                      float iconSizeMultiplicationCoef = 1f, bool iconFromRight = true)
    {
        Init();
        if (value == null) return;

        var icon = GetIcon(value.Type);

        if (icon != null)
            SetupIcon(iconSizeMultiplicationCoef, icon);

        SetCounterFontStyle(fontStyle);
        ValueCounter.Text = PureTextHelper.ToDigitNumber(value.Value);
        SetupPositions(widgetAlignment, icon, iconFromRight);
    }
    public void Setup(string value, ResourceType resourceType, float iconSizeMultiplicationCoef = 1, exSpriteFontStyle fontStyle = null)
    {
        Init();
        if (string.IsNullOrEmpty(value)) return;

        var icon = GetIcon(resourceType);

        // SetupIcon runs even for a null icon, which leaves IconSize at zero.
        SetupIcon(iconSizeMultiplicationCoef, icon);
        SetCounterFontStyle(fontStyle);
        ValueCounter.Text = value;
        SetupPositions(TextAnchor.MiddleCenter, icon);
    }

    public void Setup(CrystalCost value, exSpriteFontStyle fontStyle = null, float iconSizeMultiplicationCoef = 1)
    {
        Init();
        if (value == null) return;

        // The crystal sprite comes from FormUtility.ChooseCrystalObject, and its image is then set
        // up for the crystal type.
        var icon = FormUtility.ChooseCrystalObject<PureSprite>(value.Type, IconCrystallSmall, IconCrystallMid, IconCrystallBig, IconCrystallBoost);

        if (icon != null)
        {
            SetupIcon(iconSizeMultiplicationCoef, icon);
            FormUtility.SetupImageToCrystalIcon(value.Type, icon);
        }

        SetCounterFontStyle(fontStyle);
        ValueCounter.Text = PureTextHelper.ToDigitNumber(value.Cost);
        SetupPositions(TextAnchor.MiddleCenter, icon);
    }

    public void Setup(TextAnchor widgetAlignment, CrystalCost value, float iconSizeMultiplicationCoef = 1, 
                      exSpriteFontStyle fontStyle = null, bool iconFromRight = true)
    {
        Init();
        if (value == null) return;

        var icon = FormUtility.ChooseCrystalObject<PureSprite>(value.Type, IconCrystallSmall, IconCrystallMid, IconCrystallBig, IconCrystallBoost);

        if (icon != null)
        {
            SetupIcon(iconSizeMultiplicationCoef, icon);
            FormUtility.SetupImageToCrystalIcon(value.Type, icon);
        }

        SetCounterFontStyle(fontStyle);
        ValueCounter.Text = PureTextHelper.ToDigitNumber(value.Cost);
        SetupPositions(widgetAlignment, icon, iconFromRight);
    }

    public void Setup(string value, CrystalType crystalType, float iconSizeMultiplicationCoef = 1, exSpriteFontStyle fontStyle = null)
    {
        Init();
        if (string.IsNullOrEmpty(value)) return;

        var icon = FormUtility.ChooseCrystalObject<PureSprite>(crystalType, IconCrystallSmall, IconCrystallMid, IconCrystallBig, IconCrystallBoost);

        if (icon != null)
        {
            SetupIcon(iconSizeMultiplicationCoef, icon);
            FormUtility.SetupImageToCrystalIcon(crystalType, icon);
        }

        SetCounterFontStyle(fontStyle);
        ValueCounter.Text = value;
        SetupPositions(TextAnchor.MiddleCenter, icon);
    }

    private void SetupCounterBack()
    {
        if (CounterBack != null)
        {
            // For example, text 60 wide plus the default oversize of 10 gives a background 70
            // wide.
            CounterBack.Transform.Width = ValueCounter.GetTextWidth() + CounterBackOverSize;
            CounterBack.Transform.UpdateTransform();
        }
    }

    /// <summary>
    /// Besides placing and sizing the icon, this activates it and records it as the active icon,
    /// which SetFontStyle, LeftBoundLocalX and GetHeight rely on.
    /// </summary>
    private void SetupIconPosition(PureSprite icon, float x)
    {
        if (icon != null)
        {
            icon.Active = true;
            icon.Transform.Width = IconSize.x;
            icon.Transform.Height = IconSize.y;
            icon.Transform.X = x;
            icon.Transform.UpdateTransform();
            _activeIcon = icon;
        }
    }

    private void SetupPositions(TextAnchor widgetAlignment, PureSprite icon, bool iconFromRight = true)
    {
        _widgetAlignment = widgetAlignment;
        _iconFromRight = iconFromRight;
        SetupCounterBack();
        float textWidth, totalWidth;
        GetTotalWidth(out textWidth, out totalWidth);

        // Centre alignment centres the whole group on zero. For example, with icon 20, gap 4 and
        // text 56 the total is 80: the label starts at -40 and the icon centres at 30, so it spans
        // 20 to 40.
        if (widgetAlignment == TextAnchor.UpperCenter || widgetAlignment == TextAnchor.MiddleCenter || widgetAlignment == TextAnchor.LowerCenter)
        {
            if (iconFromRight)
            {
                ValueCounter.SetTextAlignment(TextAnchor.MiddleLeft);
                ValueCounter.Transform.X = -totalWidth / 2;
                ValueCounter.Transform.UpdateTransform();
                SetupIconPosition(icon, totalWidth / 2 - IconSize.x / 2);
            }
            else
            {
                // This mirrors the case above: the label is right-aligned ending at 40 and the
                // icon centres at -30.
                ValueCounter.SetTextAlignment(TextAnchor.MiddleRight);
                ValueCounter.Transform.X = totalWidth / 2;
                ValueCounter.Transform.UpdateTransform();
                SetupIconPosition(icon,  - totalWidth / 2 + IconSize.x / 2);
            }
         
        }
        else if (widgetAlignment == TextAnchor.UpperLeft || widgetAlignment == TextAnchor.MiddleLeft || widgetAlignment == TextAnchor.LowerLeft)
        {
            // Left alignment grows rightwards from 0. With the sizes above and the icon on the
            // right, it centres at 56+4+10=70. With the icon on the left, it centres at 0 and the
            // label starts at 10+4=14.
            ValueCounter.SetTextAlignment(TextAnchor.MiddleLeft);
            if (iconFromRight)
            {
                ValueCounter.Transform.X = 0;
                ValueCounter.Transform.UpdateTransform();
                SetupIconPosition(icon, textWidth + OffsetBetweenIconAndCostValue + IconSize.x / 2);
            }
            else
            {
                SetupIconPosition(icon, 0);
                ValueCounter.Transform.X = IconSize.x / 2 + OffsetBetweenIconAndCostValue;
                ValueCounter.Transform.UpdateTransform();
            }
            
        }
        else if (widgetAlignment == TextAnchor.UpperRight || widgetAlignment == TextAnchor.MiddleRight || widgetAlignment == TextAnchor.LowerRight)
        {
            // Right alignment mirrors left. With the icon on the right, it centres at 0 and the
            // label ends at -14. With the icon on the left, the label ends at 0 and the icon
            // centres at -70.
            ValueCounter.SetTextAlignment(TextAnchor.MiddleRight);

            if (iconFromRight)
            {
                SetupIconPosition(icon, 0);
                ValueCounter.Transform.X = -IconSize.x / 2 - OffsetBetweenIconAndCostValue;
                ValueCounter.Transform.UpdateTransform();
            }
            else
            {
                ValueCounter.Transform.X = 0;
                ValueCounter.Transform.UpdateTransform();
                SetupIconPosition(icon, - textWidth - OffsetBetweenIconAndCostValue - IconSize.x / 2);
            }
        }
    }

    private void GetTotalWidth(out float textWidth, out float totalWidth)
    {
        textWidth = ValueCounter.GetTextWidth() ;
        // The gap is counted even when there is no icon, so text 56 with gap 4 and no icon gives
        // 60.
        totalWidth = (IconSize.x + OffsetBetweenIconAndCostValue + textWidth);
    }

    /// <summary>
    /// Recomputed from the current text and IconSize on every read, not from the last layout.
    /// </summary>
    public float Width
    {
        get 
        {
            float textWidth, totalWidth;
            GetTotalWidth(out textWidth, out totalWidth);
            return totalWidth;
        }
    }

    public float LeftBoundLocalX
    {
        get
        {
            // Picks whichever of label and active icon has the smaller X; a tie goes to the icon.
            // The anchor offset below turns that X into a left edge.
            var finalWidget = ActiveIcon == null || ValueCounter.Transform.X < ActiveIcon.Transform.X ? ValueCounter : (PureWidget)ActiveIcon;
            var label = finalWidget as PureFXFLabelWidget;
            var sprite = finalWidget as PureSprite;
            float offset = 0;
            if (label != null)
            {
                FXF_Text textarea = label.GetFXFText();

                if(textarea != null)
                {
                    switch (textarea.HorizontalAligment)
                    {
                        // For a right-aligned label at X 0 with text 56 wide, the offset is 56, so
                        // the left bound is -56. A mid or justified label subtracts half the
                        // width.
                        case HORIZONTAL_ALIGMENT_ENUM.H_ALIGN_LEFT: { offset = 0; break;}
                        case HORIZONTAL_ALIGMENT_ENUM.H_ALIGN_JUSTIFY:
                        case HORIZONTAL_ALIGMENT_ENUM.H_ALIGN_MID: { offset = label.GetTextWidth() / 2; break;}
                        case HORIZONTAL_ALIGMENT_ENUM.H_ALIGN_RIGHT: { offset = label.GetTextWidth(); break;}
                    }
                }
            }
            else if(sprite != null)
            {
                // Anchors not listed leave the offset at 0, the same as left anchors.
                switch (sprite.NormalState.Sprite.anchor)
                {
                    case exPlane.Anchor.TopCenter:
                    case exPlane.Anchor.MidCenter:
                    case exPlane.Anchor.BotCenter:
                        {
                            offset = sprite.NormalState.Sprite.Size.x / 2; break;
                        }

                    case exPlane.Anchor.TopLeft:
                    case exPlane.Anchor.MidLeft:
                    case exPlane.Anchor.BotLeft:
                        {
                            offset = 0; break;
                        }

                    case exPlane.Anchor.TopRight:
                    case exPlane.Anchor.MidRight:
                    case exPlane.Anchor.BotRight:
                        {
                            offset = sprite.NormalState.Sprite.Size.x; break;
                        }
                }
            }

            return finalWidget.Transform.X - offset;
        }
    }

    private void SetupIcon(float iconSizeMultiplicationCoef, PureSprite icon)
    {
        // IconSize is recomputed from scratch on each call, so a value set in the inspector does
        // not survive a Setup.
        IconSize = Vector2.zero;

        if (icon != null)
        {
            var baseSprite = icon.NormalState.gameObject.GetComponent<exSprite>();
            if (iconSizeMultiplicationCoef != 1) icon.Transform.ResizeContent = false;
            if (baseSprite != null && IconSize == Vector2.zero)
                IconSize = new Vector2(baseSprite.Size.x, baseSprite.Size.y);
            if (iconSizeMultiplicationCoef != 1) icon.Transform.ResizeContent = true;
        }

        // For example, a 32x32 sprite with coefficient 0.5 gives 16x16. Without an icon or an
        // exSprite the size stays zero.
        IconSize *= iconSizeMultiplicationCoef;
    }

    private PureSprite GetIcon(ResourceType type)
    {
        switch (type)
        {
            case ResourceType.uranium: return IconUranium;
            case ResourceType.minerals: return IconMineral;
            case ResourceType.spice: return IconRedmin;
            case ResourceType.gold_ore: return IconGoldOre;
        }

        // Resource types not listed get no icon.
        return null;
    }

    private void DisableSprites()
    {
        if (IconMineral != null) IconMineral.Active = false;
        if (IconUranium != null) IconUranium.Active = false;
        if (IconRedmin != null) IconRedmin.Active = false;
        if (IconGoldOre != null) IconGoldOre.Active = false;

        if (IconCrystallSmall != null) IconCrystallSmall.Active = false;
        if (IconCrystallMid != null) IconCrystallMid.Active = false;
        if (IconCrystallBig != null) IconCrystallBig.Active = false;
        if (IconCrystallBoost != null) IconCrystallBoost.Active = false;
    }

    private bool SetCounterFontStyle(exSpriteFontStyle fStyle)
    {
        // Returns false for null or an unchanged style, so SetFontStyle can skip the relayout.
        if (fStyle == null || ValueCounter.FontStyle == fStyle) return false;
        
        ValueCounter.FontStyle = fStyle;
        return true;
    }

    public void SetFontStyle(exSpriteFontStyle fStyle)
    {
        if (!SetCounterFontStyle(fStyle)) return;
        
        // The text width changes with the font, so the stored alignment, icon and side are laid
        // out again.
        SetupPositions(_widgetAlignment, _activeIcon, _iconFromRight);
    }

    public void Show()
    {
        Widget.Active = true;
    }

    public void Hide()
    {
        Widget.Active = false;
    }

    public float GetHeight()
    {
        // The taller of the icon sprite and the text, or just the text when no icon is active.
        return _activeIcon != null ? Mathf.Max(_activeIcon.NormalState.Sprite.height, ValueCounter.GetTextHeight()) : ValueCounter.GetTextHeight();
    }

    public void Clear()
    {
        // Clear hides the icons but leaves the widget's own Active flag, which Show and Hide
        // control.
        DisableSprites();

        if (ValueCounter != null)
        {
            ValueCounter.Text = string.Empty;
            ValueCounter.Transform.X = 0;
            ValueCounter.Transform.UpdateTransform();
        }

        SetCounterFontStyle(_defaultFontStyle);

        IconSize = Vector2.zero;
        _activeIcon = null;

        _widgetAlignment = TextAnchor.MiddleCenter;
        _iconFromRight = true;
        // Because Init calls Clear before any Setup, the first ResetCounterBack captures the
        // background size before SetupCounterBack can stretch it.
        ResetCounterBack();
        ResetGrayScale();
    }

    private void Init()
    {
        if (_initialY == null)
        {
            _initialY = Widget.Transform.Y;
        }

        if (_defaultFontStyle == null)
        {
            // Captured before Clear so that Clear's font reset has something to restore.
            _defaultFontStyle = ValueCounter.FontStyle;
        }

        // Each Setup starts from a blank state, so an icon from a previous call never stays
        // visible beside a new one.
        Clear();
    }

    private void ResetCounterBack()
    {
        if (CounterBack == null) return;

        if (_initCounterBackSize == null)
        {
            _initCounterBackSize = new Vector2(CounterBack.Transform.Width, CounterBack.Transform.Height);
        }

        CounterBack.Transform.Width = _initCounterBackSize.Value.x;
        CounterBack.Transform.Height = _initCounterBackSize.Value.y;
        CounterBack.Transform.UpdateTransform();
    }
    public void ResetGrayScale()
    {
        SetGrayScale(false);
    }

    public void SetGrayScale(bool gray)
    {
        // Grayscale is applied to every assigned icon and to the label, whether or not they are
        // currently shown.
        if (IconMineral != null) IconMineral.SetGrayscalesValueForStates(gray);
        if (IconUranium != null) IconUranium.SetGrayscalesValueForStates(gray);
        if (IconRedmin != null) IconRedmin.SetGrayscalesValueForStates(gray);
        if (IconGoldOre != null) IconGoldOre.SetGrayscalesValueForStates(gray);

        if (ValueCounter != null) ValueCounter.SetGrayscalesValueForStates(gray);

        if (IconCrystallSmall != null) IconCrystallSmall.SetGrayscalesValueForStates(gray);
        if (IconCrystallMid != null) IconCrystallMid.SetGrayscalesValueForStates(gray);
        if (IconCrystallBig != null) IconCrystallBig.SetGrayscalesValueForStates(gray);
        if (IconCrystallBoost != null) IconCrystallBoost.SetGrayscalesValueForStates(gray);
    }
}
