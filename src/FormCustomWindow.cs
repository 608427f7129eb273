/*
 * Shows a popup described by PopupParameters. InitializePopup fills the title, message, window
 * size, picture and buttons, and can start a job that presses the first button after a delay.
 * Every press goes through PressButton: with an action handler set, the handler gets the button's
 * action, url and blur flag and is left to close the popup; without one, the popup closes itself.
 * ClosePopup stops the job, forgets the handler and the button data, hides the widget and raises
 * OnClosed. The button data list is kept index-aligned with the form's buttons, so a clicked
 * button's position finds its data.
 */
using System.Collections;
using System.Collections.Generic;
using PureGUI;
using UnityEngine;

/// <summary>
/// The server-described popup ("custom", also the default popup type): a title, a text, an
/// optional picture loaded from pic_url, a window size, up to as many buttons as the form has, each
/// with its own action and url, and an optional automatic press of the first button after
/// auto_handler_in seconds.
/// </summary>
public class FormCustomWindow : PureForm, PopupInterface
{
    /// <summary>
    /// Data of one shown button; null action or url from the parameters becomes an empty string, so
    /// the handler gets empty strings for them rather than null.
    /// </summary>
    private class ButtonData
    {
        public string Action = string.Empty;
        public string Url = string.Empty;
        public bool DisableBlurscreen;
    }

    public event OnPopupClosed OnClosed;

    public PureButton ButtonCloseSprite;
    public PureSprite TitleSprite;
    public PureFXFLabelWidget TitleTextSprite;
    public PureFXFLabelWidget MessageTextSprite;
    public List<PureButton> Buttons = new List<PureButton>();
    public List<PureFXFLabelWidget> ButtonTexts = new List<PureFXFLabelWidget>();
    public PureSprite Picture;

    public BorderedWindowSizeManager SizeManager;
    public Vector2 DefaultWindowSize;

    private readonly List<ButtonData> _buttons = new List<ButtonData>();
    private OnPopupActionQuery _onActionQuery;
    private Job _autoHandlerJob;

    public void InitializePopup(PopupParameters param, OnPopupActionQuery onActionQuery = null)
    {
        _onActionQuery = onActionQuery;

        // A null or empty title hides both the title sprite and its text; localized parameters are
        // used as given, otherwise the Get methods supply the text.
        string title = param.localized ? param.title : param.GetTitle();
        TitleSprite.Active = !string.IsNullOrEmpty(title);
        TitleTextSprite.Active = !string.IsNullOrEmpty(title);
        TitleTextSprite.Text = title;
        MessageTextSprite.TextWithColor = param.localized ? param.description : param.GetDescription();

        // Each axis falls back on its own, so window_width 500 with no height gives a size of
        // (500, DefaultWindowSize.y).
        SizeManager.SetSize(new Vector2(param.window_width ?? DefaultWindowSize.x, param.window_height ?? DefaultWindowSize.y));

        SetupPicture(param);
        SetupButtons(param);

        ButtonCloseSprite.Active = !param.no_close;

        // Only a positive delay starts a job, and the earlier job is killed first, so a popup set
        // up again keeps a single countdown.
        if (param.auto_handler_in > 0)
        {
            JobHelper.kill_job(_autoHandlerJob);
            _autoHandlerJob = new Job(AutoHandlerRoutine(param.auto_handler_in));
        }
    }

    private void SetupPicture(PopupParameters param)
    {
        Picture.Active = !string.IsNullOrEmpty(param.pic_url);
        if (!Picture.Active)
        {
            return;
        }

        // A missing value keeps the layout's current position or size.
        Picture.Transform.X = param.pic_x ?? Picture.Transform.X;
        Picture.Transform.Y = param.pic_y ?? Picture.Transform.Y;
        Picture.Transform.Width = param.pic_width ?? Picture.Transform.Width;
        Picture.Transform.Height = param.pic_height ?? Picture.Transform.Height;
        Picture.Transform.UpdateTransform();

        string url = param.pic_url;
        // The url and sprite are captured before the asynchronous load; the callback applies the
        // texture only when the loaded url is the requested one, so a late texture for another url
        // is dropped.
        exSprite target = Picture.NormalState.Sprite;
        MonoSingleton<TextureDownloadManager>.instance.Load(
            url,
            (int)Picture.Transform.Width,
            (int)Picture.Transform.Height,
            true,
            (Texture2D texture, string loadedUrl) =>
            {
                if (texture != null && loadedUrl == url && target != null)
                {
                    target.SetTexture(texture);
                    target.Commit();
                }
            });
    }

    private void SetupButtons(PopupParameters param)
    {
        _buttons.Clear();
        // With three form buttons and two parameter buttons, the first two are shown and the third
        // hidden; parameter buttons beyond the form's count are dropped, and _buttons[i] always
        // belongs to Buttons[i].
        int count = param.buttons == null ? 0 : param.buttons.Length;
        for (int i = 0; i < Buttons.Count; i++)
        {
            bool used = i < count;
            Buttons[i].Active = used;
            // ButtonTexts may be shorter than Buttons, so a button without a text widget is still
            // shown and used.
            if (i < ButtonTexts.Count)
            {
                ButtonTexts[i].Active = used;
            }
            if (!used)
            {
                continue;
            }

            PopupButton button = param.buttons[i];
            _buttons.Add(new ButtonData
            {
                Action = button.action ?? string.Empty,
                Url = button.url ?? string.Empty,
                DisableBlurscreen = button.disable_blurscreen
            });
            if (i < ButtonTexts.Count)
            {
                ButtonTexts[i].Text = param.localized ? button.text : button.GetButtonText();
            }
        }
    }

    private IEnumerator AutoHandlerRoutine(int delay)
    {
        // Real time, so the delay also runs while the game's time scale is zero.
        float clickAt = Time.realtimeSinceStartup + delay;
        while (Time.realtimeSinceStartup < clickAt)
        {
            yield return null;
        }
        // With no buttons in the parameters, index 0 is out of range, so a set handler receives an
        // empty action, the same as a close click.
        PressButton(0);
    }

    public void ClosePopup()
    {
        JobHelper.kill_job(_autoHandlerJob);
        _onActionQuery = null;
        _buttons.Clear();

        Widget.Active = false;
        if (OnClosed != null)
        {
            OnClosed(this);
        }
    }

    public void ShowPopup()
    {
        Widget.Active = true;
    }

    public bool IsActive()
    {
        return Widget.Active;
    }

    /// <summary>
    /// The back button is ignored when a button carries an action, when App is not made yet, or
    /// outside the builder.
    /// </summary>
    public bool IgnoreBackButton()
    {
        // A popup that closes only through its buttons' actions is not dismissed by the back
        // button.
        return _buttons.Exists(b => !string.IsNullOrEmpty(b.Action)) ||
               !App.isInstantinated ||
               App.get.AppState != AppState.Builder;
    }

    /// <summary>
    /// With no handler the popup closes itself; otherwise closing is left to the handler.
    /// </summary>
    private void PressButton(int index)
    {
        if (_onActionQuery == null)
        {
            ClosePopup();
            return;
        }
        // An index that matches no shown button is reported to the handler as an empty action with
        // no blur flag.
        if (index < 0 || index >= _buttons.Count)
        {
            _onActionQuery(string.Empty, string.Empty, false);
            return;
        }
        ButtonData data = _buttons[index];
        _onActionQuery(data.Action, data.Url, data.DisableBlurscreen);
    }

    private void Button_PureMessage(object sender)
    {
        // IndexOf gives -1 for a sender that is not one of Buttons, which PressButton treats like
        // a close.
        PressButton(Buttons.IndexOf(sender as PureButton));
    }

    private void CloseClicked_PureMessage(object sender)
    {
        // With a handler set, the close button is reported as an empty action and the handler
        // decides whether to close.
        if (_onActionQuery != null)
        {
            _onActionQuery(string.Empty, string.Empty, false);
        }
        else
        {
            ClosePopup();
        }
    }

    protected override void OnDestroy()
    {
        // Stops the countdown so it cannot press a button on a destroyed form.
        JobHelper.kill_job(_autoHandlerJob);
        base.OnDestroy();
    }
}
