using System.Collections.Generic;
using PureGUI;

/// <summary>
/// Choice between the accounts linked to this device's social login. Clicking a row selects that
/// account: its uid goes into the scroll's content string, which the rows read to mark themselves
/// and which the tool reads when Change is pressed.
/// </summary>
public class FormAccountSelect : PureForm
{
    public PureScrollList Scroll;
    public List<IScrollItemData> ScrollItemData;

    public PureButton CloseButton;
    public PureFXFLabelWidget TitleText;
    public PureFXFLabelWidget ChangeButtonText;

    public Callback CloseCallback;
    public Callback ChangeCallback;

    protected override void OnEnable()
    {
        base.OnEnable();
        TitleText.Text = GlobalConstants.FormAccountSelectConstants.TitleText;
        ChangeButtonText.Text = GlobalConstants.FormAccountSelectConstants.ChangeText;
    }

    public override void UpdateWidgets()
    {
        if (ScrollItemData != null)
        {
            Scroll.Refresh(ScrollItemData);
        }
    }

    public void HideCloseButton()
    {
        CloseButton.Active = false;
    }

    public void ShowCloseButton()
    {
        CloseButton.Active = true;
    }

    private void AccountItem_PureMessage(object sender)
    {
        var item = FormUtility.FindParentWidgetItem<AccountItemWidget>(sender as PureWidget);
        if (item == null)
        {
            return;
        }
        var userData = item.ScrollItemData as SocialAPI.SendSocialStatusResponse.UserData;
        if (userData == null)
        {
            return;
        }

        // The scroll's content holds the chosen uid; a scroll made without one gets it here.
        if (Scroll.Content == null)
        {
            Scroll.gameObject.AddComponent<PureContent>();
        }
        Scroll.Content.ContentString = userData.uid;
        UpdateWidgets();
    }

    private void Change_PureMessage(object sender)
    {
        if (ChangeCallback != null)
        {
            ChangeCallback();
        }
    }

    private void Close_PureMessage(object sender)
    {
        if (CloseCallback != null)
        {
            CloseCallback();
        }
    }
}
