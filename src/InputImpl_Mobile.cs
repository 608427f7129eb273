/*
 * Drives one on-screen keyboard session for the InputInterface contract by polling MobileKeyboard
 * from a coroutine. InputStart resets the flags and launches InputControl, which opens the
 * keyboard. Each frame it copies the keyboard text through InputStringChanged and writes the
 * possibly edited result back, until ShouldStopJob sees done, cancel, a break, a restart or the
 * subscriber's stop check. Stop and InputRestart only set flags that the running coroutine reads,
 * and the coroutine then picks the ending: break or cancel, a restart, or normal completion.
 * Android system keys and application pause tear the session down without raising completion
 * events.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class InputImpl_Mobile : MonoBehaviour, InputInterface
{
    public event OnInputStarted InputStarted;
    public event OnInputCompleted InputCompleted;
    public event OnInputCompletedByBreakOrWasCanceled InputCompletedByBreakOrWasCanceled;
    public event OnInputCompletedByEnterKey InputCompletedByEnterKey;
    public event OnInputStringChanged InputStringChanged;
    public event StopInput CheckStopInput;
    public event OnEnterKeyPressed EnterKeyPressed;

    bool _breakInput = false;
    bool _restart = false;
    float restartDelay = 0.0f;

    bool _completeInputSuchAsEnterKeyPressed = false;
    string _inputResult = string.Empty;

    /// <summary>
    /// Reported through GetState: work while the coroutine polls the keyboard, and dontwork before
    /// it starts, after it ends and after Stop.
    /// </summary>
    public FormLoginInputCursor.State _state = FormLoginInputCursor.State.dontwork;

    public FormLoginInputCursor.State GetState()
    {
        return _state;
    }

    public InputString.InputType GetInputType()
    {
        return InputString.InputType.Mobile;
    }

    public void SetCurrentString(string str)
    {
        _inputResult = (str == null) ? string.Empty : str;

        if (MobileKeyboard.Exists && MobileKeyboard.Active)
        {
            MobileKeyboard.Text = _inputResult;
        }
    }

    /// <summary>
    /// The delay is later compared with Time.realtimeSinceStartup, so it counts seconds: 0.2 waits
    /// about a fifth of a second before the keyboard opens.
    /// </summary>
    public void InputStart(string initialString, float delayInMillisec = 0)
    {
        if(InputStarted != null)
            InputStarted();

        _inputResult = initialString;
        _breakInput = false;
        _restart = false;
        _completeInputSuchAsEnterKeyPressed = false;

        StartCoroutine(InputControl(initialString, delayInMillisec));
    }


    public void InputRestart(string initialString, float delayInMillisec = 0)
    {
        _inputResult = initialString;

        // While a keyboard is still on screen, the running coroutine is told to end through
        // _restart. It then closes the keyboard and calls InputStart itself with restartDelay,
        // instead of a second coroutine being started alongside it.
        if(MobileKeyboard.Visible)
        {
            restartDelay = delayInMillisec;

            _breakInput = false;
            _restart = true;
            _completeInputSuchAsEnterKeyPressed = false;
            return;
        }

        InputStart(initialString, delayInMillisec);
    }


    public void Stop()
    {
        // Only sets flags; a running coroutine notices _breakInput at its next loop check and
        // raises InputCompletedByBreakOrWasCanceled.
        _breakInput = true;
        _restart = false;
        _completeInputSuchAsEnterKeyPressed = false;

        _state = FormLoginInputCursor.State.dontwork;
    }

    #region Unity callbacks
    void Awake()
    {
        _state = FormLoginInputCursor.State.dontwork;
    }

    void OnApplicationPause(bool pause)
    {
        if (pause)
        {
            Stop();
            // Stopping coroutines here ends InputControl before it can raise any completion event;
            // Update does the same for system keys.
            StopAllCoroutines();

            if (MobileKeyboard.Active)
            {
                MobileKeyboard.Active = false;
            }
        }
    }

    void Update()
    {
        if (SystemKeyPressed())
        {
            if (MobileKeyboard.Active)
            {
                MobileKeyboard.Active = false;
            }
            Stop();
            StopAllCoroutines();
        }
    } 
    #endregion

    IEnumerator InputControl(string text, float delayInSeconds = 0)
    {
        // Waits one frame so that a Stop issued in the same frame as InputStart cancels before the
        // keyboard opens.
        yield return null;

        if (_breakInput)
        {
            yield break;
        }

        _state = FormLoginInputCursor.State.work;

        if (delayInSeconds != 0)
        {
            float time = Time.realtimeSinceStartup;
            while ((Time.realtimeSinceStartup - time) < delayInSeconds)
            {
                yield return null;
            }
        }

        _inputResult = (text == null) ? string.Empty : text;
        MobileKeyboard.Open(_inputResult);

        yield return null;

        while (!ShouldStopJob())
        {
            yield return null;

            // Example: the keyboard shows "ab" and a subscriber filters it to "a"; _inputResult
            // becomes "a" and is written back so the keyboard matches the filtered text.
            if (_inputResult != MobileKeyboard.Text)
            {
                _inputResult = MobileKeyboard.Text;

                if (InputStringChanged != null)
                {
                    _inputResult = InputStringChanged(_inputResult);
                }

                if (_inputResult != MobileKeyboard.Text)
                {
                    MobileKeyboard.Text = _inputResult;
                }
            }

            // Entered for a finished, not canceled keyboard or after SendEnterKeyUpMessage; the
            // subscriber's return value replaces the keyboard text. When Done is set, the loop
            // condition ends the session at its next check.
            if (MobileKeyboard.Done && !MobileKeyboard.Canceled || _completeInputSuchAsEnterKeyPressed)
            {
                if (MobileKeyboard.Done)
                {
                    _state = FormLoginInputCursor.State.dontwork;
                }

                if (InputCompletedByEnterKey != null)
                {
                    MobileKeyboard.Text = InputCompletedByEnterKey(MobileKeyboard.Text, _completeInputSuchAsEnterKeyPressed);
                }

                _completeInputSuchAsEnterKeyPressed = false;
            }
        }

        yield return null;

        _state = FormLoginInputCursor.State.dontwork;

        // A break or cancel closes the keyboard and reports the last text, without restarting and
        // without raising InputCompleted.
        if (_breakInput || MobileKeyboard.Canceled)
        {
            if (MobileKeyboard.Active)
            {
                MobileKeyboard.Active = false;
            }

            if (InputCompletedByBreakOrWasCanceled != null)
            {
                InputCompletedByBreakOrWasCanceled(_inputResult);
            }
            yield break;
        }

        if (MobileKeyboard.Active)
        {
            MobileKeyboard.Active = false;
        }

        // A restart requested through InputRestart reopens at once with the current text and
        // restartDelay; otherwise the session ends with InputCompleted.
        if (_restart)
        {
            InputStart(_inputResult, restartDelay);
        }
        else
        {
            if (InputCompleted != null)
                InputCompleted(_inputResult);
        }
    }


    bool ShouldStopJob()
    {
        // Any one of these ends the polling loop. On the native Android path Exists is always
        // true, so only the other conditions apply there.
        if
        (
               !MobileKeyboard.Exists
            || MobileKeyboard.Done
            || MobileKeyboard.Canceled
            || _breakInput
            || _restart
            || ((CheckStopInput != null) && CheckStopInput())
        )
        {
            return true;
        }

        return false;
    }

    public void SendEnterKeyUpMessage()
    {
        _completeInputSuchAsEnterKeyPressed = true;
    }

    bool SystemKeyPressed()
    {
        // Only on Android: Home, Escape (the back button) or Menu held this frame makes Update
        // close the keyboard and stop input.
        if (Application.platform == RuntimePlatform.Android)
        {
            return Input.GetKey(KeyCode.Home) || Input.GetKey(KeyCode.Escape) || Input.GetKey(KeyCode.Menu);
        }
        return false;
    }
}
