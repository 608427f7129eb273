using System.Collections.Generic;
using PureGUI;
using UnityEngine;

/// <summary>
/// Pop-up menu of text buttons shown next to a scroll row (visit, view squad, invite, promote ...).
/// Each button carries its title as content, so the form's click handler tells the buttons apart by
/// Content.ContentString; unused buttons are hidden.
/// </summary>
public class SquadItemWidgetMenu : PureWidget
{
    /// <summary>
    /// Top opens the menu downwards from its position, Bottom opens it upwards.
    /// </summary>
    public enum VerticalAlingmentMode
    {
        Top,
        Bottom
    }

    /// <summary>
    /// Per-title changes to a button: a grey look, a label other than the title, and whether it
    /// takes clicks.
    /// </summary>
    public class ButtonSetupInfo
    {
        public bool IsGray;
        public string Text;
        public bool Enabled;

        public ButtonSetupInfo(bool isGray, string text, bool enabled)
        {
            IsGray = isGray;
            Text = text;
            Enabled = enabled;
        }
    }

    public List<PureButton> Buttons = new List<PureButton>();
    public List<PureFXFLabelWidget> ButtonTexts = new List<PureFXFLabelWidget>();
    public exSpriteFontStyle NormalTextStyle;
    public exSpriteFontStyle GrayTextStyle;
    /// <summary>Distance between the centres of two neighbouring buttons.</summary>
    public float ButtonStep = 50f;

    public void SetupButtonsCustomButtonsSetup(VerticalAlingmentMode mode, PureScrollItem ownerItem, PureScrollList ownerScroll,
                                               Dictionary<string, ButtonSetupInfo> customSetup, string[] titles)
    {
        int count = Mathf.Min(titles.Length, Buttons.Count);
        for (int i = 0; i < Buttons.Count; i++)
        {
            PureButton button = Buttons[i];
            PureFXFLabelWidget label = i < ButtonTexts.Count ? ButtonTexts[i] : null;
            if (i >= count)
            {
                button.Active = false;
                continue;
            }

            string title = titles[i];
            ButtonSetupInfo info = null;
            if (customSetup != null)
            {
                customSetup.TryGetValue(title, out info);
            }

            button.Active = true;
            if (button.Content == null)
            {
                button.gameObject.AddComponent<PureContent>();
            }
            button.Content.ContentString = title;
            button.Enabled = info == null || info.Enabled;
            button.SetGrayscalesValueForStates(info != null && info.IsGray);

            // Buttons follow each other down from the menu's top, or up from its bottom.
            int slot = mode == VerticalAlingmentMode.Top ? i : i - (count - 1);
            button.Transform.Y = slot * ButtonStep;
            button.Transform.UpdateTransform();

            if (label != null)
            {
                label.Text = info != null && !string.IsNullOrEmpty(info.Text) ? info.Text : title;
                exSpriteFontStyle style = info != null && info.IsGray ? GrayTextStyle : NormalTextStyle;
                if (style != null)
                {
                    label.FontStyle = style;
                }
            }
        }
        Transform.Height = count * ButtonStep;
    }

    /// <summary>
    /// Opens the menu downwards from the clicked widget with the given titles.
    /// </summary>
    public void ShowAt(PureWidget widget, Dictionary<string, ButtonSetupInfo> customSetup, string[] titles)
    {
        Transform.X = widget.transform.position.x;
        Transform.Y = -widget.transform.position.y;
        Transform.UpdateTransform();
        SetupButtonsCustomButtonsSetup(VerticalAlingmentMode.Top, null, null, customSetup, titles);
        Show();
    }

    public void Show()
    {
        Active = true;
    }

    public void Hide()
    {
        Active = false;
    }
}
