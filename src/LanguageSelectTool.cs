/// <summary>
/// Lets the player pick a language through a language list form and a yes/no message box, wiring
/// their callbacks to this tool's handlers. Clicking a list item fills the message box with a
/// prompt naming that language and shows it. Yes destroys the tool and asks App to reload with the
/// chosen widget's locale and restart, while No closes only the message box. Back destroys the
/// tool; Close first marks a SettingsTool parent as closed, then asks the view's active tool to
/// remove its child tool.
/// </summary>
public class LanguageSelectTool : ToolBase
{
    public LanguageSelectTool(MapView view)
        : base(view, true)
    {
    }

    protected override void Initialize()
    {
    }

    protected override void UnsubscribeToEvents()
    {
    }

    public override void AddForm(string type)
    {
        // Forms are matched by type name. The language list is shown at once, but the message box
        // is only registered here and stays hidden until an item is clicked.
        if (type == typeof(FormLanguageSelect).Name)
        {
            FormLanguageSelect form =
                MonoSingleton<GUIBehaviour>.get.FindForm<FormLanguageSelect>();
            form.FormCloseCallback += FormCloseClickedHandler;
            form.FormBackCallback += FormBackClickedHandler;
            form.LanguageItemClickedCallback += LanguageItemClickedHandler;
            form.InitForm();
            Forms.Add(form);
            ShowForm(form);
        }
        else if (type == typeof(FormMessageBoxYesNo).Name)
        {
            FormMessageBoxYesNo form =
                MonoSingleton<GUIBehaviour>.get.FindForm<FormMessageBoxYesNo>();
            form.YesCallback += YesHandler;
            form.NoCallback += NoHandler;

            form.SetButtons(GlobalConstants.DialogStrings.Yes,
                            GlobalConstants.DialogStrings.No);

            Forms.Add(form);
        }
    }

    public override void AddAllForms()
    {
        AddForm(typeof(FormLanguageSelect).Name);
        AddForm(typeof(FormMessageBoxYesNo).Name);
    }

    public override void RemoveAllForms()
    {
        // Detaching the handlers stops forms obtained from the GUIBehaviour singleton from calling
        // back into this tool.
        PureGUI.PureForm form = FindForm<FormLanguageSelect>();
        if (form != null)
        {
            (form as FormLanguageSelect).FormCloseCallback -= FormCloseClickedHandler;
            (form as FormLanguageSelect).FormBackCallback -= FormBackClickedHandler;
            (form as FormLanguageSelect).LanguageItemClickedCallback -= LanguageItemClickedHandler;
        }

        form = FindForm<FormMessageBoxYesNo>();
        if (form != null)
        {
            (form as FormMessageBoxYesNo).YesCallback -= YesHandler;
            (form as FormMessageBoxYesNo).NoCallback -= NoHandler;
        }
    }

    private void LanguageItemClickedHandler(object scrollItem)
    {
        LanguageSelectItemWidget widget = (LanguageSelectItemWidget)scrollItem;

        FormMessageBoxYesNo messageBox = FindForm<FormMessageBoxYesNo>();

        if (messageBox != null)
        {
            // The clicked widget is passed into SetMessage, and YesHandler casts its argument back
            // to LanguageSelectItemWidget to read LocaleName.
            messageBox.SetMessage(
                GlobalConstants.DialogStrings.ChangeLocaleTitle,
                string.Format(GlobalConstants.DialogStrings.ChangeLocalePrompt,
                              widget.LanguageNameString),
                widget,
                false,
                ResourceType.none);

            ShowForm(messageBox);
        }
    }

    private void YesHandler(object languageScrollItem)
    {
        Destroy();
        string localeName = (languageScrollItem as LanguageSelectItemWidget).LocaleName;
        fxLog.Info(this, "Changing language to: " + localeName);
        MonoSingleton<App>.get.ForceReloadLocaleAndRestart(localeName);
    }

    private void NoHandler()
    {
        PureGUI.PureForm form = FindForm<FormMessageBoxYesNo>();
        if (form != null)
        {
            CloseForm(form);
        }
    }

    private void FormCloseClickedHandler()
    {
        // Only a SettingsTool parent gets the CloseClicked flag; with any other parent the child
        // tool is simply removed.
        if (ParentTool is SettingsTool)
        {
            (ParentTool as SettingsTool).CloseClicked = true;
        }
        View.ActiveTool.RemoveChildTool(false);
    }

    private void FormBackClickedHandler()
    {
        Destroy();
    }
}
