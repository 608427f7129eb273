// Stand-in for UnityEngine (Unity 4.6 API): the immediate-mode GUI. Nothing is drawn; a text button is pressed only when
// the host presses it (Host.PressButton).
namespace UnityEngine
{
    public enum TextAnchor
    {
        UpperLeft = 0,
        UpperCenter = 1,
        UpperRight = 2,
        MiddleLeft = 3,
        MiddleCenter = 4,
        MiddleRight = 5,
        LowerLeft = 6,
        LowerCenter = 7,
        LowerRight = 8
    }

    public class GUIStyleState
    {
        public Color textColor { get; set; }
    }

    public class GUIStyle
    {
        public GUIStyleState normal { get; set; } = new GUIStyleState();

        public TextAnchor alignment { get; set; }
    }

    public sealed class GUISkin : Object
    {
        public GUIStyle label { get; set; } = new GUIStyle();
    }

    public class GUI
    {
        public static Color color { get; set; } = Color.white;

        public static GUISkin skin { get; set; } = new GUISkin();

        // The text of the button the host pressed for the next OnGUI pass.
        internal static string s_Pressed;

        public static bool Button(Rect position, string text)
        {
            if (s_Pressed == null || text != s_Pressed) return false;
            s_Pressed = null;
            return true;
        }

        public static bool Button(Rect position, Texture image)
        {
            return false;
        }

        public static bool Toggle(Rect position, bool value, string text)
        {
            return value;
        }

        public static void Label(Rect position, string text)
        {
        }

        public static void Label(Rect position, string text, GUIStyle style)
        {
        }

        public static void BeginGroup(Rect position)
        {
        }

        public static void EndGroup()
        {
        }
    }
}
