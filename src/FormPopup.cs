/*
 * Single-button popup window. InitializePopup fills the title, the message and the first button
 * from PopupParameters, resizes the window to fit the message, and hooks an optional handler to
 * both button callbacks. A click on the close or bottom button invokes the hooked callback when
 * there is one and leaves closing to it; otherwise it closes the popup directly. ClosePopup
 * unhooks the handler, clears the button action data, hides the widget and raises OnClosed.
 */
using PureGUI;
using UnityEngine;

public class FormPopup : PureForm, PopupInterface
{
	private string bottomButtonText = string.Empty;
	private string titleText = string.Empty;
	private string messageText = string.Empty;
	private bool bottomButtonVisibility = true;
	private bool closeButtonVisibility = true;
	private bool titleVisibility = true;

    public event OnPopupClosed OnClosed;

    public OnPopupActionQuery OnCloseClickedCallback;
	public OnPopupActionQuery OnBottomButtonClickedCallback;

	public PureButton ButtonCloseSprite;
	public PureButton ButtonBottomSprite;
	public PureSprite TitleSprite;
	public PureFXFLabelWidget TitleTextSprite;
	public PureFXFLabelWidget MessageTextSprite;
	public PureFXFLabelWidget ButtonBottomTextSprite;

	public BorderedWindowSizeManager SizeManager;
	/// <summary>
	/// Starting Y of the message label, captured on the first resize and restored before each later
	/// one so repeated popups start from the same position.
	/// </summary>
	public float? DefaultMessageTextSpriteY = null;
	public Vector2 DefaultWindowSize;
	public float MessageTextSpriteDefaultY;
	public int ResizeModeMessageTopBottomOffset;

	public float Width {
		get {
			return SizeManager.Width;
		}
		set {
			SizeManager.Width = value;
		}
	}

	public float Height {
		get {
			return SizeManager.Height;
		}
		set {
			SizeManager.Height = value;
		}
	}

	[HideInInspector]
	public string BottomButtonText {
		get {
			return bottomButtonText;
		}
		set {
			bottomButtonText = value;
			ButtonBottomTextSprite.Text = bottomButtonText;
		}
	}

	[HideInInspector]
	public string TitleText {
		get {
			return titleText;
		}
		set {
			titleText = value;
			TitleTextSprite.Text = titleText;
		}
	}

	[HideInInspector]
	public string MessageText {
		get {
			return messageText;
		}
		set {
			messageText = value;
			MessageTextSprite.TextWithColor = messageText;
		}
	}

	public bool BottomButtonVisibility {
		get {
			return bottomButtonVisibility;
		}
		set {
			bottomButtonVisibility = value;
			ButtonBottomSprite.Active = value;
            ButtonBottomTextSprite.Active = value;
        }
	}

	public bool CloseButtonVisibility {
		get {
			return closeButtonVisibility;
		}
		set {
			closeButtonVisibility = value;
			ButtonCloseSprite.Active = value;
		}
	}

	public bool TitleVisibility {
		get {
			return titleVisibility;
		}
		set {
			titleVisibility = value;
			TitleSprite.Active = value;
			TitleTextSprite.Active = value;
		}
	}

	[HideInInspector]
	public string BottomButtonAction = string.Empty;
	[HideInInspector]
	public string BottomButtonUrl = string.Empty;

    OnPopupActionQuery onButtonsClickedHandler;

    public void InitializePopup(PopupParameters param, OnPopupActionQuery onActionQuery = null)
	{
        onButtonsClickedHandler = onActionQuery;
		TitleVisibility = true;
		// With localized set the texts are used as given; otherwise the Get* methods supply them.
		TitleText = param.localized ? param.title : param.GetTitle();
		MessageText = param.localized ? param.description : param.GetDescription();

		ControlWindowHeight();

		// Only the first button is used. With no buttons the bottom button is hidden and the
		// handler is not hooked to it.
		if(param.buttons != null && param.buttons.Length > 0) {
			PopupButton button = param.buttons[0];
			BottomButtonAction = button.action;
			BottomButtonText = param.localized ? button.text : button.GetButtonText();
			BottomButtonUrl = button.url;
			BottomButtonDisableBlurscreen = button.disable_blurscreen;
			if (onButtonsClickedHandler != null) {
				OnBottomButtonClickedCallback += onButtonsClickedHandler;
			}
			BottomButtonVisibility = true;
		}
		else {
			BottomButtonVisibility = false;
		}

		// The handler is hooked to the close callback only when the close button is shown.
		CloseButtonVisibility = !param.no_close;
		if (CloseButtonVisibility && onButtonsClickedHandler != null) 
		{
			OnCloseClickedCallback += onButtonsClickedHandler;
		}
	}

	/// <summary>
	/// Width goes back to the default, and only the height follows the message text.
	/// </summary>
	void ControlWindowHeight()
	{
		if(DefaultMessageTextSpriteY == null) {
			DefaultMessageTextSpriteY = MessageTextSprite.Transform.Y;
		}
		MessageTextSprite.Transform.Y = DefaultMessageTextSpriteY.Value ;
		MessageTextSprite.Transform.UpdateTransform();

        Width = DefaultWindowSize.x;

        // Example: title height 80, text height 120, offset 20, button height 60 and border 25
        // give 40 + 120 + 40 + 30 + 25 = 255.
        Height = TitleSprite.Transform.Height / 2 + MessageTextSprite.GetTextHeight() +
            2 * ResizeModeMessageTopBottomOffset + ButtonBottomSprite.Transform.Height / 2 + SizeManager.WidnowBorderTopLeft.Transform.Height;
	}

	public void ClosePopup()
	{
        // Removes the handler from both callbacks; callbacks added outside InitializePopup stay
        // attached.
        if (onButtonsClickedHandler != null)
        {
            OnBottomButtonClickedCallback -= onButtonsClickedHandler;
            OnCloseClickedCallback -= onButtonsClickedHandler;
            onButtonsClickedHandler = null;
        }

        BottomButtonAction = string.Empty;
        BottomButtonUrl = string.Empty;
        BottomButtonDisableBlurscreen = false;

        Widget.Active = false;
        if (OnClosed != null) OnClosed(this);
    }

	public void ShowPopup() {
		Widget.Active = true;
	}

	public bool IsActive() {
		return Widget.Active;
	}

	/// <summary>
	/// The back button is ignored when the bottom button carries an action, when App is not yet
	/// instantiated, or when the app is outside the Builder state.
	/// </summary>
	public bool IgnoreBackButton() {
        return !string.IsNullOrEmpty(BottomButtonAction) ||
		       !App.isInstantinated ||
            App.get.AppState != AppState.Builder;
	}

    protected override void OnEnable()
    {
        base.OnEnable();
    }

	/// <summary>
	/// The close button passes an empty action, an empty url and false for the blur flag.
	/// </summary>
	void CloseClicked_PureMessage(object sender)
    {
        if (OnCloseClickedCallback != null)
        {
            OnCloseClickedCallback(string.Empty, string.Empty, false);
        }
        else
        {
            ClosePopup();
        }
    }
    
    [HideInInspector]
    public bool BottomButtonDisableBlurscreen = false;

    /// <summary>
    /// Passes the stored action, url and blur flag of the first button to the callback.
    /// </summary>
    void BottomButtonClicked_PureMessage(object sender)
    {
        if (OnBottomButtonClickedCallback != null)
        {
            OnBottomButtonClickedCallback(BottomButtonAction, BottomButtonUrl, BottomButtonDisableBlurscreen);
        }
        else{
            ClosePopup();
        }
    }
}
