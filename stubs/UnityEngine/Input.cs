// Stand-in for UnityEngine (Unity 4.6 API): Screen, Input, touches, keys and the on-screen keyboard (nothing pressed).
namespace UnityEngine
{
    public sealed class Screen
    {
        /// <summary>Fixed window size; the host may change it.</summary>
        public static int width { get; set; } = 1280;

        public static int height { get; set; } = 720;

        public static float dpi { get; set; } = 96f;

        public static bool fullScreen { get; set; }

        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
    }

    public sealed class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public enum TouchPhase
    {
        Began = 0,
        Moved = 1,
        Stationary = 2,
        Ended = 3,
        Canceled = 4
    }

    public struct Touch
    {
        public int fingerId { get; set; }

        public Vector2 position { get; set; }

        public TouchPhase phase { get; set; }
    }

    public enum KeyCode
    {
        None = 0,
        Escape = 27,
        Home = 278,
        Menu = 319
    }

    public sealed class Input
    {
        static readonly Touch[] noTouches = new Touch[0];

        /// <summary>Zero unless the host or a test sets it.</summary>
        public static Vector3 mousePosition { get; set; }

        public static Touch[] touches
        {
            get { return noTouches; }
        }

        public static int touchCount
        {
            get { return 0; }
        }

        public static bool GetMouseButton(int button)
        {
            return false;
        }

        public static bool GetKey(KeyCode key)
        {
            return false;
        }

        public static bool GetKey(string name)
        {
            return false;
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return false;
        }

        /// <summary>
        /// Any axis name gives 0 here; Unity throws an ArgumentException for a name that is not set
        /// up in the input settings.
        /// </summary>
        public static float GetAxis(string axisName)
        {
            return 0f;
        }
    }

    public enum TouchScreenKeyboardType
    {
        Default = 0
    }

    public class TouchScreenKeyboard
    {
        public static bool hideInput { get; set; }

        /// <summary>No on-screen keyboard is ever shown on the host.</summary>
        public static bool visible
        {
            get { return false; }
        }

        public bool active { get; set; }

        public string text { get; set; }

        public bool done { get; private set; }

        public bool wasCanceled { get; private set; }

        public static TouchScreenKeyboard Open(string text)
        {
            return Open(text, TouchScreenKeyboardType.Default, true, false, false);
        }

        /// <summary>
        /// Type, autocorrection, multiline and secure are ignored, and done and wasCanceled never
        /// become true; in Unity they turn true when the user finishes or cancels.
        /// </summary>
        public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType, bool autocorrection, bool multiline, bool secure)
        {
            TouchScreenKeyboard keyboard = new TouchScreenKeyboard();
            keyboard.text = text ?? "";
            keyboard.active = true;
            return keyboard;
        }
    }
}
