/*
 * Contract for a text-input source. Callers start or restart input with an initial string and an
 * optional delay, and may stop it or set the string. They follow its progress through events for
 * start, changes, Enter, and completion or cancellation.
 */
using UnityEngine.UI;
using UnityEngine.EventSystems;

public interface InputInterface
{
    InputString.InputType GetInputType();
    void InputStart(string initialString, float delayInSeconds = 0);
    void InputRestart(string initialString, float delayInSeconds = 0);
    void Stop();
    void SendEnterKeyUpMessage();
    void SetCurrentString(string str);
    FormLoginInputCursor.State GetState();

    event OnInputStarted InputStarted;
    event OnInputCompleted InputCompleted;
    event OnInputCompletedByEnterKey InputCompletedByEnterKey;
    event OnInputCompletedByBreakOrWasCanceled InputCompletedByBreakOrWasCanceled;
    event OnEnterKeyPressed EnterKeyPressed;
    event OnInputStringChanged InputStringChanged;
    event StopInput CheckStopInput;
}
