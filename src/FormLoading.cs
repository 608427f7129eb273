/*
 * Loading overlay whose message is set on each enable; Show and Hide switch the form widget on and
 * off.
 */
using PureGUI;

public class FormLoading : PureForm
{
    public PureFXFLabelWidget LoadingMessage;

    protected override void OnEnable()
    {
        base.OnEnable();

        LoadingMessage.Text = GlobalConstants.DialogStrings.Loading;
    }

    public void Show()
    {
        Widget.Active = true;
    }

    public void Hide()
    {
        Widget.Active = false;
    }
}
