using PureGUI;
using UnityEngine;

/// <summary>
/// Sizes a window drawn from nine bordered parts: four corners, four edges and the middle. The
/// window is centred on this object; setting Width or Height places the corners at the window's
/// corners and stretches the edges and the middle between them.
/// </summary>
public class BorderedWindowSizeManager : MonoBehaviour
{
    public PureWidget WidnowBorderTopLeft;
    public PureWidget WindowBorderTopRight;
    public PureWidget WindowBorderBottomLeft;
    public PureWidget WindowBorderBottomRight;
    public PureWidget WindowBorderTop;
    public PureWidget WindowBorderBottom;
    public PureWidget WindowBorderLeft;
    public PureWidget WindowBorderRight;
    public PureWidget WindowCenter;

    [SerializeField]
    private float width;
    [SerializeField]
    private float height;

    public float Width
    {
        get { return width; }
        set
        {
            width = value;
            UpdateParts();
        }
    }

    public float Height
    {
        get { return height; }
        set
        {
            height = value;
            UpdateParts();
        }
    }

    public void SetSize(Vector2 size)
    {
        width = size.x;
        height = size.y;
        UpdateParts();
    }

    /// <summary>
    /// The corner sizes come from the top-left corner; the other corners are taken to be the same
    /// size. Y grows downwards, as in the GUI's transforms.
    /// </summary>
    private void UpdateParts()
    {
        float cornerWidth = 0f;
        float cornerHeight = 0f;
        if (WidnowBorderTopLeft != null)
        {
            cornerWidth = WidnowBorderTopLeft.Transform.Width;
            cornerHeight = WidnowBorderTopLeft.Transform.Height;
        }

        float left = -width / 2f + cornerWidth / 2f;
        float right = width / 2f - cornerWidth / 2f;
        float top = -height / 2f + cornerHeight / 2f;
        float bottom = height / 2f - cornerHeight / 2f;
        float innerWidth = Mathf.Max(0f, width - 2f * cornerWidth);
        float innerHeight = Mathf.Max(0f, height - 2f * cornerHeight);

        Place(WidnowBorderTopLeft, left, top, null, null);
        Place(WindowBorderTopRight, right, top, null, null);
        Place(WindowBorderBottomLeft, left, bottom, null, null);
        Place(WindowBorderBottomRight, right, bottom, null, null);
        Place(WindowBorderTop, 0f, top, innerWidth, null);
        Place(WindowBorderBottom, 0f, bottom, innerWidth, null);
        Place(WindowBorderLeft, left, 0f, null, innerHeight);
        Place(WindowBorderRight, right, 0f, null, innerHeight);
        Place(WindowCenter, 0f, 0f, innerWidth, innerHeight);
    }

    private static void Place(PureWidget part, float x, float y, float? partWidth, float? partHeight)
    {
        if (part == null)
        {
            return;
        }
        part.Transform.X = x;
        part.Transform.Y = y;
        if (partWidth.HasValue)
        {
            part.Transform.Width = partWidth.Value;
        }
        if (partHeight.HasValue)
        {
            part.Transform.Height = partHeight.Value;
        }
        part.Transform.UpdateTransform();
    }
}
