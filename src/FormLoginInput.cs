/*
 * A form that works either as a text-input prompt or as a plain or error message box, picked
 * through ViewMode, whose setter reshapes the widgets. Display texts are held in string fields.
 * ApplyParams fills them from a dictionary and UpdateWidgets copies them to the labels; OnEnable
 * first resets the label and button texts from global constants. The OK and Later clicks pass
 * HandlerName and the stored Params to their callbacks. Input-box clicks and application pause are
 * also forwarded to callbacks.
 */
using PureGUI;
using UnityEngine;
using System.Collections.Generic;

public class FormLoginInput : PureForm
{
    public CallbackStrDict OnOkCallback;
    public CallbackStrDict OnLaterCallback;
    public OnInputCompleted InputComplete;
    public Callback OnInputBoxPressedCallback;
    public Callback OnCloseForm;
    public CallbackB OnPaused;
    
    public string TitleNormalSpriteBackID;
    public string TitleErrorSpriteBackID;

    public PureFXFLabelWidget TitleSprite;
    public PureFXFLabelWidget InputBoxLabelSprite;
    public PureFXFLabelWidget MessageLbl;
    public PureFXFLabelWidget ErrorMessageSprite;
    public PureFXFLabelWidget ButtonSprite;
    public PureFXFLabelWidget LaterSprite;
    public PureSprite InputBoxSprite;
    public float MobileModeFormYPosition;
    public PureFXFLabelWidget PromptTextSprite;
    public PureFXFLabelWidget UnderInputBoxTextSprite;
    public PureSprite TitleNormalSprite;
    public PureFXFLabelWidget InfoTextAboveInputBox;

    public PureButton OkButton;
    public PureButton LaterButton;
    
    public FormLoginInputCursor Cursor;

    public exSpriteFontStyle WhiteFontStyle;
    public exSpriteFontStyle GreenFontStyle;
    
    public int ButtonsTransformMirrorX;

    /// <summary>
    /// These strings are only copied to the labels when UpdateWidgets runs.
    /// </summary>
    [HideInInspector]
    public string TitleWidgetText = string.Empty;
    [HideInInspector]
    public string InputBoxLabelText = string.Empty;
    public string LoginWidgetText = string.Empty;
    public string ErrorWidgetText = string.Empty;
    public string UnderInputBoxWidgetText = string.Empty;
    public string ButtonWidgetText = "Ok";
    public string LaterButtonWidgetText = "Later";
    public string PromptText = string.Empty;

    /// <summary>
    /// Replaced with a new dictionary by each ApplyParams call, then passed to the OK and Later
    /// callbacks.
    /// </summary>
    [HideInInspector]
    public Dictionary<string, object> Params = new Dictionary<string, object>();
    [HideInInspector]
    public string HandlerName = string.Empty;

    private bool _selected;

    private Mode _viewMode = Mode.LoginInput;

    /// <summary>
    /// LoginInput shows the input box and the Later button; both message-box modes hide them and
    /// centre the OK button, and MessageBoxError also swaps the title background.
    /// </summary>
    public enum Mode : int
    {
        LoginInput,                    
        MessageBox,            
        MessageBoxError
    }

    public bool Selected
    {
        get
        {
            return _selected;
        }
        set
        {
            _selected = value;
            // The prompt shows only while the input is not selected, the form is in LoginInput
            // mode, and the message label is empty.
            PromptTextSprite.Active = !value && 
                                    ViewMode == Mode.LoginInput && 
                                    string.IsNullOrEmpty(MessageLbl.Text) ? true : false;
        }
    }
    public Mode ViewMode
    {
        get
        {
            return _viewMode;
        }
        set
        {
            _viewMode = value;
            SetupViewMode(value);
        }
    }

    private void Awake()
    {
        // Subscribed once in Awake, so the handler stays attached for the form's whole life.
        InputBoxSprite.Clicked += OnInputBoxPressed;
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        // These assignments replace any label, button or Later texts that ApplyParams set before
        // the form was enabled.
        InputBoxLabelText = GlobalConstants.FormLoginInputConstants.InputTextBoxLabel;
        ButtonWidgetText = GlobalConstants.FormLoginInputConstants.ButtonText;
        LaterButtonWidgetText = GlobalConstants.FormLoginInputConstants.LaterButtonText;
        InfoTextAboveInputBox.Text = GlobalConstants.FormLoginInputConstants.InfoTextAboveInputBox;
        
        if (ViewMode != Mode.LoginInput)
        {
            HidePrompt();
        }

        UpdateWidgets();
    }

    public void SetPrompt(string value)
    {
        PromptText = value;
        PromptTextSprite.Text = PromptText;
    }

    private void OnApplicationPause(bool pPause)
    {
        if (OnPaused != null)
        {
            OnPaused(pPause);
        }
    }

    private void Ok_PureMessage(object sender)
    {
        if (OnOkCallback != null)
        {
            OnOkCallback(HandlerName, Params);
        }
    }

    private void Later_PureMessage(object sender)
    {
        if (OnLaterCallback != null)
        {
            OnLaterCallback(HandlerName, Params);
        }
    }

    private void OnInputBoxPressed(object sender)
    {
        if (OnInputBoxPressedCallback != null)
        {
            OnInputBoxPressedCallback();
        }
    }

    public override void UpdateWidgets()
    {
        base.UpdateWidgets();
        TitleSprite.Text = TitleWidgetText;
        InputBoxLabelSprite.Text = InputBoxLabelText;
        MessageLbl.Text = LoginWidgetText;
        ErrorMessageSprite.Text = ErrorWidgetText;
        ButtonSprite.Text = ButtonWidgetText;
        LaterSprite.Text = LaterButtonWidgetText;
        UnderInputBoxTextSprite.Text = UnderInputBoxWidgetText;
        PromptTextSprite.Text = PromptText;
    }

    public void ApplyParams(Dictionary<string, object> pParams)
    {
        // A fresh dictionary means keys from an earlier call don't linger. Every key, known or
        // not, is copied into Params. Known keys also set a display field, and their values must
        // be non-null because ToString is called on them.
        Params = new Dictionary<string, object>();

        foreach (KeyValuePair<string, object> item in pParams)
        {
            if (item.Key == "title")
            {
                TitleWidgetText = item.Value.ToString();
            }
            if (item.Key == "label")
            {
                InputBoxLabelText = item.Value.ToString();
            }
            if (item.Key == "description")
            {
                LoginWidgetText = item.Value.ToString();
            }
            if (item.Key == "info_message")
            {
                ErrorWidgetText = item.Value.ToString();
            }
            if (item.Key == "under_input_box_message")
            {
                UnderInputBoxWidgetText = item.Value.ToString();
            }
            if (item.Key == "button")
            {
                ButtonWidgetText = item.Value.ToString();
            }
            if (item.Key == "later")
            {
                LaterButtonWidgetText = item.Value.ToString();
            }
            if (item.Key == "on_button")
            {
                HandlerName = item.Value.ToString();
            }

            Params.Add(item.Key, item.Value);
        }

        UpdateWidgets();
    }

    public void SetWidgetToUpCenterOfScreen()
    {
        // The Y offset is set on the widget's transform, but the update is run on the form
        // object's own PureTransform.
        PureTransform formTransform = base.gameObject.GetComponent<PureTransform>();
        Widget.Transform.Y = MobileModeFormYPosition;
        formTransform.UpdateTransform();
    }

    public void GoToDisabledOkButtonState()
    {
        OkButton.Enabled = false;
        ButtonSprite.FontStyle = WhiteFontStyle;
    }

    public void GoToEnabledOkButtonState()
    {
        OkButton.Enabled = true;
        ButtonSprite.FontStyle = GreenFontStyle;
    }

    public void HideLaterButtonAndSetUpToCenterOkButton()
    {
        LaterButton.Active = false;
        OkButton.Transform.X = 0.0f;
        OkButton.Transform.UpdateTransform();
    }

    public void ShowLaterButtonAndSetUpButtons()
    {
        LaterButton.Active = true;
        OkButton.Transform.X = ButtonsTransformMirrorX;
		LaterButton.Transform.X = -ButtonsTransformMirrorX;
        OkButton.Transform.UpdateTransform();
    }

    /// <summary>
    /// Makes sure the Later button is visible and places the two buttons mirrored at plus and minus
    /// ButtonsTransformMirrorX. Mobile input also moves the form to MobileModeFormYPosition. Both
    /// known input types disable OK and refresh the labels; any other type only repositions the
    /// buttons. The transforms are updated after the switch so the new X values take effect.
    /// </summary>
    public void ControlInitialVisualElementsStates(InputString.InputType inputType)
    {
        if (!LaterButton.Active)
        {
            LaterButton.Active = true;
        }

        OkButton.Transform.X = ButtonsTransformMirrorX;
        LaterButton.Transform.X = -ButtonsTransformMirrorX;
            
        switch (inputType)
        {
        case InputString.InputType.Mobile:
            SetWidgetToUpCenterOfScreen();
            GoToDisabledOkButtonState();
            UpdateWidgets();
            break;
        case InputString.InputType.StandaloneOrEditorOrWeb:
            GoToDisabledOkButtonState();
            UpdateWidgets();
            break; 
        default:
            break;
        }

        OkButton.Transform.UpdateTransform();
        LaterButton.Transform.UpdateTransform();
    }

    private void SetBackTitleSprite(bool pError)
    {
        // Chooses the error or the normal atlas sprite for the title background.
        FormUtility.SetImageFromAtlas(TitleNormalSprite.NormalState.Sprite, pError ? TitleErrorSpriteBackID : TitleNormalSpriteBackID);
    }

    /// <summary>
    /// Every mode ends with OK enabled, so setting ViewMode after
    /// ControlInitialVisualElementsStates turns the disabled OK button back on.
    /// </summary>
    private void SetupViewMode(Mode pMode)
    {
        switch (pMode)
        {
            case Mode.LoginInput:
                ShowLaterButtonAndSetUpButtons();
                InputBoxSprite.Active = true;
                SetBackTitleSprite(false);
                InputBoxLabelSprite.Active = true;
                UnderInputBoxTextSprite.Active = true;
                break;
            case Mode.MessageBox:
                HideLaterButtonAndSetUpToCenterOkButton();
                InputBoxSprite.Active = false;
                SetBackTitleSprite(false);
                InputBoxLabelSprite.Active = false;
                UnderInputBoxTextSprite.Active = false;
                HidePrompt();
                break;
            case Mode.MessageBoxError:
                HideLaterButtonAndSetUpToCenterOkButton();
                InputBoxSprite.Active = false;
                SetBackTitleSprite(true);
                InputBoxLabelSprite.Active = false;
                UnderInputBoxTextSprite.Active = false;
                HidePrompt();
                break;
            default:
                break;
        }

        GoToEnabledOkButtonState();
    }

    public void HidePrompt()
    {
        PromptTextSprite.Active = false;
    }
}
