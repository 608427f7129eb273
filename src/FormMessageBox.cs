/*
 * Fills and lays out a message box with a title, a message and an apply button, plus callbacks for
 * OK and close. SetupForm and SetupFormForCrystalCost first decide whether a resource icon goes
 * beside the message and which one. Both then call the shared Setup, which stores the strings and
 * callback parameter, switches the apply button between plain text and a cost counter, and calls
 * UpdateWidgets. UpdateWidgets writes the texts and hides both icons. When an icon is wanted, the
 * message text is measured and the matching icon is placed against the text's upper-left area. The
 * OK and close handlers pass CallbackParam to OnOk or OnClose when set.
 */
using System;

using UnityEngine;
using PureGUI;

public class FormMessageBox : PureForm
{
    //GUI
    public PureFXFLabelWidget   TitleSprite;
    public PureFXFLabelWidget   MessageSprite;
    public PureFXFLabelWidget   ButtonTextSprite;
    public PureWidget           applyButton;
    public PureWidget           closeButton;
    public PureSprite           IconUranium, IconMinerals;
    public IconValueCostCounter ApplyButtonCostCounter;

    /// <summary>
    /// Divides the icon width to get the gap between the icon and the text; 0 is replaced by 1 on
    /// use.
    /// </summary>
    public float                IconFarDistanceFromTextCoefficient;

    //Внутренние данные
    [HideInInspector]
    public string               Title = string.Empty;
    [HideInInspector]
    public string               Message = string.Empty;
    [HideInInspector]
    public string               ButtonText = string.Empty;
    [HideInInspector]
    public bool                 Error = false;
    /// <summary>
    /// Passed unchanged to OnOk or OnClose.
    /// </summary>
    [HideInInspector]
    public object               CallbackParam;

    public CallbackObject OnOk;
    public CallbackObject OnClose;

    //стили для опасности потратить ресурсы
    public exSpriteFontStyle TextCostCounterDefaultStyle;
    public exSpriteFontStyle TextCostCounterUnavailableStyle;

    //иконка ресурса в тексте
    private bool _showResourceTypeIcon = false;
    /// <summary>
    /// Only minerals and uranium lead to an icon being shown.
    /// </summary>
    private ResourceType _resourceIconType = ResourceType.none;
    /// <summary>
    /// Resting Y of the icons, read once from IconUranium before any repositioning and used as the
    /// base for every later layout.
    /// </summary>
    private float? _initMessageIconsY = null;

    public override void UpdateWidgets()
    {
        TitleSprite.Text = Title;
        ButtonTextSprite.Text = ButtonText;

        // Both icons are hidden first so only the one chosen below is switched back on.
        IconUranium.Active = false;
        IconMinerals.Active = false;

        SetMessageTextAndControlIconVisibilityAndPosition();
    }

    /// <summary>
    /// Without an icon, the message is just set. With one, the text is measured twice: the height
    /// reported for empty text is kept as oneStrHeight, then the real message is set and measured
    /// for its full size.
    /// </summary>
    private void SetMessageTextAndControlIconVisibilityAndPosition()
    {
        if (!_showResourceTypeIcon || !IconForResourceTypeIsAvailable())
        {
            MessageSprite.TextWithColor = Message;
            return;
        }

        if (!_initMessageIconsY.HasValue)
        {
            // Captured only once because SetupResourceIconToTextLeftUpEdge overwrites the icons' Y
            // on every call.
            _initMessageIconsY = IconUranium.Transform.Y;
        }

        FXF_Text fxfText = MessageSprite.GetFXFText();

        MessageSprite.TextWithColor = string.Empty;
        Vector2 textDimension = fxfText.GetTextDimension(false);
        float oneStrHeight = textDimension.y;
        
        MessageSprite.TextWithColor = Message;
        textDimension = fxfText.GetTextDimension(false);

        SetupResourceIconToTextLeftUpEdge(textDimension, oneStrHeight);
    }

    /// <summary>
    /// X is half the text width plus icon width over the coefficient, negated. Example: width 200,
    /// icon 30, coefficient 1.5 gives X = -120. Y centres the icon on the first line: text height
    /// 60, oneStrHeight 20 and base 0 give Y = -30 + 10 = -20. Both icons get the same position;
    /// only the active one is visible.
    /// </summary>
    private void SetupResourceIconToTextLeftUpEdge(Vector2 textDimension, float oneStrHeight)
    {
        if (!_showResourceTypeIcon || !IconForResourceTypeIsAvailable())
        {
            return;
        }

        if (IconFarDistanceFromTextCoefficient == 0f)
        {
            IconFarDistanceFromTextCoefficient = 1f;
        }

        float IconXpos = (textDimension.x / 2.0f) 
            + ((_resourceIconType == ResourceType.minerals) ? (IconMinerals.Transform.Width / IconFarDistanceFromTextCoefficient) : (IconUranium.Transform.Width / IconFarDistanceFromTextCoefficient));

        float IconYpos = textDimension.y;

        IconUranium.Active = (_resourceIconType == ResourceType.uranium);
        IconMinerals.Active = (_resourceIconType == ResourceType.minerals);

        IconMinerals.Transform.X = -IconXpos;
        IconUranium.Transform.X = -IconXpos;

        IconMinerals.Transform.Y = -IconYpos/2f + oneStrHeight/2f + _initMessageIconsY.Value;
        IconUranium.Transform.Y = -IconYpos/2f + oneStrHeight/2f + _initMessageIconsY.Value;

        IconMinerals.Transform.UpdateTransform();
        IconUranium.Transform.UpdateTransform();
    }

    private bool IconForResourceTypeIsAvailable()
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
    /// Icon type precedence: an explicit resourceIconTypeInMessage wins; otherwise the cost's own
    /// type is used, or none when there is no cost. Example: uranium passed with a minerals cost
    /// gives uranium.
    /// </summary>
    public void SetupForm(string title, string message, string button, bool error = false, object callbackObjParam = null, CostValueType applyCostValue = null, bool showResourceIconInMessage = false, ResourceType resourceIconTypeInMessage = ResourceType.none, bool costCounterTextAvailableFontStyle = true)
    {
        _showResourceTypeIcon = showResourceIconInMessage;
        _resourceIconType = (resourceIconTypeInMessage != ResourceType.none) ? resourceIconTypeInMessage : (applyCostValue == null) ? ResourceType.none : applyCostValue.Type;

        Setup<CostValueType>(title, message, button, error, callbackObjParam, applyCostValue, costCounterTextAvailableFontStyle);
    }

    /// <summary>
    /// Crystal costs never show an in-text resource icon.
    /// </summary>
    public void SetupFormForCrystalCost(string title, string message, string button, bool error, object callbackObjParam = null, CrystalCost applyCostValue = null, bool costCounterTextAvailableFontStyle = true)
    {
        _showResourceTypeIcon = false;
        _resourceIconType = ResourceType.none;

        Setup<CrystalCost>(title, message, button, error, callbackObjParam, applyCostValue, costCounterTextAvailableFontStyle);
    }

    /// <summary>
    /// The cost counter is set up before UpdateWidgets so the whole form is laid out in one pass.
    /// </summary>
    private void Setup<T>(string title, string message, string button, bool error, object callbackObjParam, T applyCostValue, bool costCounterTextAvailableFontStyle)
    {
        Title = title;
        Message = message;
        ButtonText = button;
        Error = error;
        CallbackParam = callbackObjParam;
        
        ControlApllyButtonCostCounter<T>(applyCostValue, costCounterTextAvailableFontStyle);
        UpdateWidgets();
    }

    /// <summary>
    /// A non-null cost hides the button text and shows the counter, with the style picked by
    /// costCounterTextAvailableFontStyle. A CostValueType is set up with the extra true argument; a
    /// CrystalCost without it. A null cost brings back the button text and clears and hides the
    /// counter.
    /// </summary>
    private void ControlApllyButtonCostCounter<T>(T costTypeValue, bool costCounterTextAvailableFontStyle)
    {
        if (costTypeValue != null)
        {
            ButtonTextSprite.Active = false;
            exSpriteFontStyle style = (costCounterTextAvailableFontStyle) ? TextCostCounterDefaultStyle : TextCostCounterUnavailableStyle;

            CostValueType costValueType = costTypeValue as CostValueType;

            if (costValueType != null)
            {
                ApplyButtonCostCounter.Setup(costValueType, style, 1f, true);    
            }
            else
            {
                CrystalCost crystalCost = costTypeValue as CrystalCost;

                if (crystalCost != null)
                {
                    ApplyButtonCostCounter.Setup(crystalCost, style, 1f);
                }
            }
            
            ApplyButtonCostCounter.Show();
        }
        else
        {
            ButtonTextSprite.Active = true;
            ApplyButtonCostCounter.Clear();
            ApplyButtonCostCounter.Hide();
        }
    }

    #region CALLBACKS
    /// <summary>
    /// Close handler; forwards CallbackParam to OnClose when one is assigned.
    /// </summary>
    private void Close_PureMessage(object sender)
    {
        if (OnClose != null)
            OnClose(CallbackParam);
    }

    private void Ok_PureMessage(object sender)
    {
        if (OnOk != null)
            OnOk(CallbackParam);
    }
    #endregion

    /// <summary>
    /// Hides both the apply and the close buttons; ShowButtons turns them back on.
    /// </summary>
    public void HideButtons()
    {
        applyButton.Active = false;
        closeButton.Active = false;
    }

    public void ShowButtons()
    {
        applyButton.Active = true;
        closeButton.Active = true;
    }
}
