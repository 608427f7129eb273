/*
 * Static facade over two keyboard backends: Unity's TouchScreenKeyboard and AndroidKeyboard. The
 * static constructor chooses Unity's keyboard on every platform except Android, and
 * DeviceFeatures.UnityKeyboard switches Android to it too. Each property asks unityKeyboard() and
 * forwards to the matching backend. On the Unity path, every state property falls back to false or
 * empty until Open has created a keyboard instance.
 */
using UnityEngine;

public static class MobileKeyboard
{
    static MobileKeyboard()
    {
        // Hides Unity's native input field shown above the keyboard; OpenFallback turns it back
        // on.
        TouchScreenKeyboard.hideInput = true;

        if (Application.platform != RuntimePlatform.Android)
        {
            isUnityKeyboard = true;
        }
    }

    static TouchScreenKeyboard _unityKeyboard = null;
    static bool isUnityKeyboard = false;

    public static bool IsTextSet
    {
        get
        {
            if (unityKeyboard())
            {
                return true;
            }
            return AndroidKeyboard.IsTextSet;
        }
    }


    public static void Open(string text = "")
    {
        // Devices flagged for the Unity keyboard take the fallback, which shows the input field
        // and opens a default, single-line keyboard with autocorrection off.
        if(DeviceFeatures.UnityKeyboard)
        {
            OpenFallback(text);
            return;
        }
        if (isUnityKeyboard)
        {
            _unityKeyboard = TouchScreenKeyboard.Open(text);
        }
        else
        {
            AndroidKeyboard.Open(text);
        }
    }

    public static void OpenFallback(string text)
    {
        TouchScreenKeyboard.hideInput = false;
        _unityKeyboard = TouchScreenKeyboard.Open(text, TouchScreenKeyboardType.Default, false, false, false);
    }

    public static bool Exists
    {
        get
        {
            // Only the Unity path can lack a keyboard; the Android path always reports one.
            if (unityKeyboard())
            {
                return _unityKeyboard != null;
            }
            return true;
        }
    }

    static bool unityKeyboard ()
    {
        return isUnityKeyboard || DeviceFeatures.UnityKeyboard;
    }

    public static string Text
    {
        get
        {
            if (unityKeyboard())
            {
                if (_unityKeyboard != null)
                {
                    return _unityKeyboard.text;
                }
                return string.Empty;
            }
            return AndroidKeyboard.Text;
        }

        set
        {
            if (unityKeyboard())
            {
                if (_unityKeyboard != null)
                {
                    _unityKeyboard.text = value;
                }
            }
            else if (AndroidKeyboard.Text != value)
            {
                AndroidKeyboard.Text = value;
            }
        }
    }

    public static bool Done
    {
        get
        {
            if (unityKeyboard())
            {
                if (_unityKeyboard != null)
                {
                    return _unityKeyboard.done;
                }
                return false;
            }
            return AndroidKeyboard.IsDone;
        }
    }

    public static bool Canceled
    {
        get
        {
            if (unityKeyboard ())
            {
                if (_unityKeyboard != null)
                {
                    return _unityKeyboard.wasCanceled;
                }
                return false;
            }
            return AndroidKeyboard.IsCanceled;
        }
    }

    public static bool Visible
    {
        get
        {
            if (unityKeyboard())
            {
                // Visibility is read from the static TouchScreenKeyboard.visible, so it does not
                // depend on an instance having been opened.
                return TouchScreenKeyboard.visible;
            }
            return AndroidKeyboard.IsVisible;
        }
    }

    public static bool Active
    {
        get
        {
            if (unityKeyboard())
            {
                if (_unityKeyboard != null)
                {
                    return _unityKeyboard.active;
                } 
                return false; 

            }
            return AndroidKeyboard.Active;
        }

        set
        {
            if (unityKeyboard())
            {
                if (_unityKeyboard != null)
                {
                    _unityKeyboard.active = value;
                }
            }
            else
            {
                AndroidKeyboard.Active = value;
            }           
        }
    }
}
