/*
 * Binds one label widget to the shared input backend. Typed text flows from the backend through
 * OnInputStringChanged, which filters it, stores it in Message, mirrors it into the label and
 * hands it back to be shown on the keyboard. ResetTarget switches the label and records whether it
 * is multiline, so RestoreLabel can later undo the one-line, right-aligned layout that
 * ControlTextPosition applies while typing. Subscription to backend events is tracked by
 * _subscribedToEvets and follows OnEnable, OnDisable and target changes. Completion, cancel and
 * enter events from the backend are relayed to the public callbacks, each followed by OnInputStop.
 */
using UnityEngine;
using PureGUI;
using System.Collections.Generic;
using System;
using System.Text.RegularExpressions;

public class Keyboard : MonoBehaviour
{
    #region Callback declaration

    public Callback OnNotEnglishSymbolsEntered;
    public Callback OnInputStart;
    public Callback OnInputStop;
    public CallbackSB InputCompletedByEnterKey;
    public CallbackS InputCompleted;
    public CallbackS InputCompletedByBreakOrWasCanceled;
    public CallbackSS TextFiltered;
    public CallbackFXFLabelWidget TargetTextWidgetLeaved;
    public CallbackFXFLabelWidget NewTargetTextWidgetWasSet;
    public CustomStringControl KeyboardOwnerTextControl;
    public CallbackS EnterKeyPressed;
    #endregion

    public FormLoginInputCursor Cursor;

    public PureFXFLabelWidget MessageLbl;

    public bool DontRemoveTextOnEnterKeyPressed;

    InputString _input;


    bool _subscribedToEvets = false;

    /// <summary>
    /// Returned by OnCheckStopInput, so setting it through Stop ends the backend's polling loop;
    /// BeginInput clears it again.
    /// </summary>
    bool _completeInput = false;
    bool m_useOneLineWhileImput = false;

    /// <summary>
    /// Captured by SetupLabel for the current label and read by ControlTextPosition and
    /// RestoreLabel.
    /// </summary>
    bool m_currentLabelIsMultiline = false;

    /// <summary>
    /// Character filters applied by FilterInputStringByKeyboardFlags after the label's own regex
    /// filter.
    /// </summary>
    public bool FilterWhiteSpace = false;
    public bool FilterControlChar = true;
    public bool FilterNonASCII = false;

    string _message = null;
    public string Message
    {
        get
        {
            return _message;
        }

        // Label text is written only on a real change, and is skipped when no label is bound.
        set
        {
            if (_message != value)
            {
                _message = value;

                if (MessageLbl != null)
                {
                    MessageLbl.Text = _message;
                }
            }
        }
    }

			
    public InputInterface Manager
    {
        get
        {
            // While the application quits and the singleton is gone, this returns null instead of
            // touching the singleton. The getter also caches the singleton in _input, which
            // GetInputState and OnInputCompletedByEnterKey read directly.
            if (!MonoSingleton<InputString>.isInstantinated && MonoSingleton<InputString>.applicationIsQuitting)
            {
                return null;
            }
				
            _input = MonoSingleton<InputString>.get;

            if (_input == null)
            {
                return null;
            }
				
            return _input.manager;
        }
    }


    #region Unity callbacks
    void Awake()
    {
        SetupLabel(MessageLbl);
        AttachCursorToLabel(MessageLbl);
    }

    void OnEnable()
    {
        SubscribeToInputManagerEvents();
    }

    void OnDisable()
    {
        UnsubscribeFromInputManagerEvents();

        if (MessageLbl != null)
        {
            RestoreLabel(MessageLbl);
        }
    }
		
    #endregion

    public void BeginInput()
    {
        if (!MonoSingleton<GUIBehaviour>.isInstantinated)
        {
            return;
        }
        if (!MonoSingleton<GUIBehaviour>.get.Initialized)
        {
            return;
        }
        if(MessageLbl == null)
        {
            return;
        }

        // Clearing this lets a session stopped through Stop run again; without it,
        // OnCheckStopInput would end the new session at once.
        _completeInput = false;

        // if manager = null or target text field not exists, input afford will destroy there.
        if (Manager == null)
        {
            return;
        }

        AttachCursorToLabel(MessageLbl);
        // InputRestart either starts a session after a 0.2 second wait or, if a keyboard is
        // visible, asks the running one to reopen with the current Message.
        Manager.InputRestart(Message, 0.2f);
    }

    public void BreakInput(bool forceStopCursor = false)
    {
        if (!MonoSingleton<GUIBehaviour>.isInstantinated)
        {
            return;
        }
        if (!MonoSingleton<GUIBehaviour>.get.Initialized)
        {
            return;
        }

        if (Manager == null)
        {
            return;
        }


        // The backend is stopped first so its coroutine sees the break; the cursor is then
        // stopped, forced when requested.
        Manager.Stop();
        Cursor.StopCursor(forceStopCursor);
    }



    public FormLoginInputCursor.State GetInputState()
    {
        if (!MonoSingleton<GUIBehaviour>.isInstantinated)
        {
            return FormLoginInputCursor.State.dontwork;
        }
        if (!MonoSingleton<GUIBehaviour>.get.Initialized)
        {
            return FormLoginInputCursor.State.dontwork;
        }

        // Without a label or subscribed events this component cannot react to input, so it reports
        // dontwork even if the backend is working.
        if (Manager == null || MessageLbl == null || !_subscribedToEvets)
        {
            return FormLoginInputCursor.State.dontwork;
        }
        return _input.manager.GetState();
    }

    public InputString.InputType GetInputType()
    {
        InputInterface manager = Manager;
        if (manager == null)
        {
            // Falls back to Mobile when no backend is available.
            return InputString.InputType.Mobile;
        }

        return Manager.GetInputType();
    }


    #region Subscribe to input events
    void SubscribeToInputManagerEvents()
    {
        if (MessageLbl == null)
        {
            return;
        }

        InputInterface manager = Manager;
        if (manager == null)
        { 
            return;
        }

        // The flag keeps repeated OnEnable or ResetTarget calls from adding each handler twice,
        // which would run every callback twice per event.
        if (!_subscribedToEvets)
        {
            manager.InputStarted += OnInputStarted;
            manager.CheckStopInput += OnCheckStopInput;
            manager.InputStringChanged += OnInputStringChanged;
            manager.InputCompleted += OnInputCompleted;
            manager.InputCompletedByBreakOrWasCanceled += OnInputCompletedByBreakOrWasCanceled;
            manager.InputCompletedByEnterKey += OnInputCompletedByEnterKey;
            manager.EnterKeyPressed += OnEnterKeyPressedUpdateVoidCatched;


            _subscribedToEvets = true;
        }
    }

    void UnsubscribeFromInputManagerEvents()
    {
        InputInterface manager = Manager;
        if (manager == null)
        {
            return;
        }

        // Handlers are removed unconditionally; removing a handler that is not attached leaves a
        // C# event unchanged.
        manager.InputStarted -= OnInputStarted;
        manager.CheckStopInput -= OnCheckStopInput;
        manager.InputStringChanged -= OnInputStringChanged;
        manager.InputCompleted -= OnInputCompleted;
        manager.InputCompletedByBreakOrWasCanceled -= OnInputCompletedByBreakOrWasCanceled;
        manager.InputCompletedByEnterKey -= OnInputCompletedByEnterKey;
        manager.EnterKeyPressed -= OnEnterKeyPressedUpdateVoidCatched;

        _subscribedToEvets = false;
    }
    #endregion

    #region Input events
    void OnInputStarted()
    {
        ControlTextPosition();
        StartCursor();

        if (OnInputStart != null)
        {
            OnInputStart();
        }
    }

    /// <summary>
    /// The backend polls this every frame; it becomes true only after Stop.
    /// </summary>
    bool OnCheckStopInput()
    {
        return _completeInput;
    }

    string OnInputStringChanged(string text)
    {
        MonoSingleton<TouchControl>.get.LastTouchTime = Time.realtimeSinceStartup;

        // The pattern picks the first run of word characters. In .NET, \w also matches non-Latin
        // letters, so a second test looks for anything outside digits, ASCII letters and
        // underscore. Example: "abcж def" yields "abcж", which contains ж and raises
        // OnNotEnglishSymbolsEntered.
        Match m = Regex.Match(text, @"((\w+)(?=(.*?)))+");
        bool wrongNotEnglishSymbolEntered = Regex.IsMatch((m.Value), @"[^\dA-Za-z_]");

        string originalText = text;

        // The label's Filter, set from localized text by the Filter attribute, is a regex whose
        // case-insensitive matches are deleted.
        if (MessageLbl != null && !string.IsNullOrEmpty(MessageLbl.Filter))
        {
            text = Regex.Replace(text, MessageLbl.Filter, string.Empty, RegexOptions.IgnoreCase);
        }

        text = FilterTextSymbolsByKeyboardSettings(text);

        if (KeyboardOwnerTextControl != null)
        {
            text = KeyboardOwnerTextControl(text, MessageLbl);
        }


        // TextFiltered fires only when some stage changed the text, and receives both the original
        // and the final string.
        if (!string.Equals(originalText, text))
        {
            if (TextFiltered != null)
            {
                TextFiltered(originalText, text);
            }
        }

        Message = text;

        if (wrongNotEnglishSymbolEntered == true)
        {
            if (OnNotEnglishSymbolsEntered != null)
                OnNotEnglishSymbolsEntered();
        }

        ControlTextPosition();

        // The backend writes this value back to the keyboard, so filtered characters disappear
        // from the keyboard as well.
        return text;
    }

    public void SimulateEnterKeyPressed()
    {
        Manager.SendEnterKeyUpMessage();
    }

    /// <summary>
    /// Normal completion clears the text and stops the cursor without forcing it.
    /// </summary>
    void OnInputCompleted(string result)
    {
        Message = string.Empty;
        Cursor.StopCursor(false);

        if (InputCompleted != null)
            InputCompleted(result);

        if (OnInputStop != null)
        {
            OnInputStop();
        }
    }

    void OnInputCompletedByBreakOrWasCanceled(string result)
    {
        if (MessageLbl != null)
        {
            RestoreLabel(MessageLbl);
        }

        if (InputCompletedByBreakOrWasCanceled != null)
            InputCompletedByBreakOrWasCanceled(result);

        if (OnInputStop != null)
        {
            OnInputStop();
        }
    }

    /// <summary>
    /// Calling Stop on the backend makes its loop exit as a break, so
    /// OnInputCompletedByBreakOrWasCanceled runs after this handler and restores the label. The
    /// returned Message becomes the keyboard text: it is empty unless
    /// DontRemoveTextOnEnterKeyPressed keeps it.
    /// </summary>
    string OnInputCompletedByEnterKey(string result, bool enterKeyPressedEmulation)
    {
        if (!DontRemoveTextOnEnterKeyPressed)
        {
            Message = string.Empty;
        }

        if (MessageLbl != null && DontRemoveTextOnEnterKeyPressed)
        {
            RestoreLabel(MessageLbl);
        }

        _input.manager.Stop();
        Cursor.StopCursor(false);

        if (InputCompletedByEnterKey != null)
            InputCompletedByEnterKey(result, enterKeyPressedEmulation);

        if (OnInputStop != null)
        {
            OnInputStop();
        }

        return Message;
    }

    void OnEnterKeyPressedUpdateVoidCatched()
    {
        if (EnterKeyPressed != null)
        {
            EnterKeyPressed(Message);
        }
    }
    #endregion

    /// <summary>
    /// A null label detaches input: events are unsubscribed and input is force-stopped. The break
    /// and stop callbacks then receive the last Message before it is cleared.
    /// </summary>
    public void ResetTarget(PureFXFLabelWidget in_labelWidget, bool beginInput = true)
    {
        if (in_labelWidget == null)
        {
            UnsubscribeFromInputManagerEvents();
            BreakInput(true);

            AttachCursorToLabel(null);

            if (InputCompletedByBreakOrWasCanceled != null)
            {
                InputCompletedByBreakOrWasCanceled(Message);
            }

            if (OnInputStop != null)
            {
                OnInputStop();
            }
        }

        // The old label is restored before SetupLabel runs, so RestoreLabel still sees the old
        // label's multiline flag.
        if (TargetTextWidgetLeaved != null && MessageLbl != null)
        {
            RestoreLabel(MessageLbl);
            TargetTextWidgetLeaved(MessageLbl);
        }

        SetupLabel(in_labelWidget);

        MessageLbl = in_labelWidget;

        if (in_labelWidget == null)
        {
            Message = string.Empty;
            return;
        }

        SubscribeToInputManagerEvents();

        // Adopts the label's existing text, then pushes it into the backend so that an open
        // keyboard shows the same string.
        Message = in_labelWidget.Text;

        if (NewTargetTextWidgetWasSet != null)
        {
            NewTargetTextWidgetWasSet(in_labelWidget);
        }

        AttachCursorToLabel(in_labelWidget);
        ControlTextPosition();

        InputInterface manager = Manager;
        if (manager != null)
        {
            manager.SetCurrentString(Message);
        }

        if (beginInput)
        {
            BeginInput();
        }
    }

    void ControlTextPosition()
    {
        if (MessageLbl != null)
        {
            // Mobile platforms and one-line labels switch clipping off and align by width. Text
            // 120 wide in a field 100 wide is right-aligned so its end stays visible; at 80 wide
            // it stays left. Multiline labels on other platforms keep their layout.
            if (Application.platform == RuntimePlatform.Android
                || Application.platform == RuntimePlatform.IPhonePlayer
                || Application.platform == RuntimePlatform.WP8Player
                || !m_currentLabelIsMultiline)
            {
                FXF_Text text = MessageLbl.GetFXFText();
                text.ClipLimit = TEXT_CLIP_BY_LIMIT_ENUM.NO_CLIP;

                if (text.GetTextDimensionWithSpace().x >= text.TextFieldSize.x)
                {
                    text.HorizontalAligment = HORIZONTAL_ALIGMENT_ENUM.H_ALIGN_RIGHT;
                }
                else
                {
                    text.HorizontalAligment = HORIZONTAL_ALIGMENT_ENUM.H_ALIGN_LEFT;
                }
            }


            // The cursor is repositioned in every case, after any alignment change.
            Cursor.ControlCursorPosition(true);
        }
    }

    public void Stop()
    {
        _completeInput = true;
    }

    public void StartCursor()
    {
        ControlTextPosition();
        Cursor.StartCursor();
    }

    /// <summary>
    /// Stops the cursor only when it already reports dontwork.
    /// </summary>
    public void StopCursor(bool force = true)
    {
        if (Cursor.state == FormLoginInputCursor.State.dontwork)
        {
            Cursor.StopCursor(force);
        }
    }

    /// <summary>
    /// Parents the cursor to the label's transform and makes the cursor track that label; a null
    /// label leaves the cursor where it is.
    /// </summary>
    void AttachCursorToLabel(PureFXFLabelWidget in_label)
    {
        if (Cursor == null)
        {
            return;
        }

        if (in_label != null)
        {
            Cursor.Transform.Parent = in_label.Transform;
            Cursor.SpriteToControl = in_label;

            Cursor.Transform.UpdateTransform();
            in_label.Transform.UpdateTransform();
        }
    }

    void SetupLabel(PureFXFLabelWidget in_label)
    {
        if (in_label != null)
        {
            FXF_Text text = in_label.GetFXFText();
            // Both multiline clip modes count as multiline; every other mode is treated as one
            // line.
            m_currentLabelIsMultiline = (text.ClipLimit == TEXT_CLIP_BY_LIMIT_ENUM.MULTI_LINE_CLIP
                                        || text.ClipLimit == TEXT_CLIP_BY_LIMIT_ENUM.MULTI_LINE_NO_CLIP);
        }
    }

    /// <summary>
    /// Undoes ControlTextPosition by putting back a clip mode chosen from the recorded multiline
    /// flag, together with left alignment.
    /// </summary>
    void RestoreLabel(PureFXFLabelWidget in_label)
    {
        if (in_label != null)
        {
            FXF_Text text = MessageLbl.GetFXFText();
            if (m_currentLabelIsMultiline)
            {
                text.ClipLimit = TEXT_CLIP_BY_LIMIT_ENUM.MULTI_LINE_CLIP;
            }
            else
            {
                text.ClipLimit = TEXT_CLIP_BY_LIMIT_ENUM.ONE_LINE_CLIP;
            }

            text.HorizontalAligment = HORIZONTAL_ALIGMENT_ENUM.H_ALIGN_LEFT;
        }
    }

    // return filtered input string
    string FilterTextSymbolsByKeyboardSettings(string text)
    {
        text = FilterInputStringByKeyboardFlags(text);
        return text;
    }


    /// <summary>
    /// Example with the defaults, where only FilterControlChar is on: "a", tab, "b" loses the tab
    /// (code 9) and becomes "ab". With all flags off, the input string is returned as is.
    /// </summary>
    string FilterInputStringByKeyboardFlags(string in_string)
    {
        if (!FilterWhiteSpace && !FilterControlChar && !FilterNonASCII)
        {
            return in_string;
        }

        List<char> _filteredChars = new List<char>(in_string.ToCharArray());

        if (FilterWhiteSpace)
        {
            _filteredChars.RemoveAll(CharIsWhiteSpace);
        }

        if (FilterControlChar)
        {
            _filteredChars.RemoveAll(CharIsControl);
        }

        if (FilterNonASCII)
        {
            _filteredChars.RemoveAll(CharIsNoASCII);
        }

        return new string(_filteredChars.ToArray());
    }


    /// <summary>
    /// Only the plain space counts; tabs are removed by the control filter instead.
    /// </summary>
    static bool CharIsWhiteSpace(char in_char)
    {
        return in_char == ' ';
    }

    static bool CharIsControl(char in_char)
    {
        int _char = in_char;
        // Codes 0 to 31, plus 127 (DEL).
        return _char < 32 || _char == 127;
    }

    /// <summary>
    /// Any char above 127, such as é (233), counts as non-ASCII.
    /// </summary>
    static bool CharIsNoASCII(char in_char)
    {
        return in_char > 127;
    }
}
