/*
 * Renders one row of an account-selection scroll list from a social status user record: the
 * display name, fame, level, at most one network icon with its label, and a selected or deselected
 * look. Refresh first puts the row into its deselected state with every network icon off, then
 * turns on one icon through the Set…IconsAndTextEnabled helpers. Last, it climbs the widget tree
 * to the owning scroll list and compares that list's content string with the record's uid to
 * decide whether to highlight the row.
 */
using UnityEngine;
using PureGUI;
using System;

[System.Serializable, AddComponentMenu("PureGUI/Widgets/AccountItemWidget")]
public class AccountItemWidget : PureScrollItem
{
    public PureFXFLabelWidget PlayerName;
    public PureFXFLabelWidget PlayerFame;
    public PureFXFLabelWidget PlayerLevel;

    public PureSprite SelectRect;
    public PureSprite SelectedBkg;
    public PureSprite DeselectedBkg;

    public PureSprite AccountFacebook;
    public PureSprite AccountGC;
    public PureSprite AccountGPS;
    public PureSprite AccountGuest;
    public PureSprite AccountAmazon;

    public PureFXFLabelWidget NetworkName;

    public exSpriteFontStyle BlueTextStyle;
    public exSpriteFontStyle WhiteTextStyle;
	
	public bool PlayerFameToDigitNumber = true;
	public bool PlayerLevelToDigitNumber = true;

    private PureWidget _scroll;

    /// <summary>
    /// Starts at the given widget's own transform and climbs parents until it reaches a
    /// PureScrollList widget or the root. If no scroll list is found above, the root's widget is
    /// returned, so the caller gets a non-list widget rather than null.
    /// </summary>
    private PureWidget FindOwnerScroll(PureWidget child)
    {
        var parent = child.Transform;
        if (parent != null)
        {
            while (parent.Parent != null && !(parent.Widget is PureScrollList))
            {
                parent = parent.Parent;
            }
        }
        return (parent.Widget);
    }

    public override void Refresh(IScrollItemData data)
    {
        var userdata = data as SocialAPI.SendSocialStatusResponse.UserData;
        // A fake_name record shows the generic player text even when name is set; otherwise a null
        // or empty name falls back to the N/A placeholder.
        if (userdata.fake_name)
        {
            PlayerName.Text = GlobalConstants.FormAccountSelectConstants.PlayerText;
        }
        else
        {
            PlayerName.Text = string.IsNullOrEmpty(userdata.name) ? GlobalConstants.FormSquadControlConstants.NATextSquadItemWidget : userdata.name;
        }

		FormUtility.ControlFormatedDigitsText(PlayerFame, userdata.fame.ToString (), PlayerFameToDigitNumber);
		FormUtility.ControlFormatedDigitsText(PlayerLevel, userdata.level.ToString (), PlayerLevelToDigitNumber);

        // Each refresh starts from the deselected look with all icons off and blue network text,
        // because the row may have shown a different record before; the selection check at the end
        // overrides this.
        SelectRect.Active = false;
        SelectedBkg.Active = false;
        DeselectedBkg.Active = true;

        
        AccountFacebook.Active = false;
        AccountGC.Active = false;
        AccountGPS.Active = false;
        AccountGuest.Active = false;
        AccountAmazon.Active = false;
        NetworkName.FontStyle = BlueTextStyle;

        // Network priority: a Facebook id wins over a gc_id, and a record with neither is shown as
        // a guest.
        if (!String.IsNullOrEmpty(userdata.fb_id))
        {
            SetFacebookIconsAndTextEnabled();
        }
        else
        {
            if (!String.IsNullOrEmpty(userdata.gc_id))
            {
                // A gc_id maps to Google Play, Game Center or GameCircle by the running platform;
                // any other platform value matches no case, so no network icon is turned on.
                switch (PlatformHelper.currentPlatform())
                {
                    case Platforms.android:
                        SetGooglePlusIconsAndTextEnabled();
                        break;
                    case Platforms.iphone:
                        SetOSIconsAndTextEnabled();
                        break;
                    case Platforms.amazon:
                        SetAmazonIconsAndTextEnabled();
                        break;
                }
            }
            else
            {
                SetGuestIconsAndTextEnabled();
            }
        }
        _scroll = FindOwnerScroll(Transform.Widget);
        if (_scroll != null)
        {
            // The row is selected when the list's content string equals this uid, or, when that
            // string is empty, when this uid is the local user's unique identifier, so the current
            // account is marked by default.
            if (_scroll.Content.ContentString == userdata.uid || (string.IsNullOrEmpty(_scroll.Content.ContentString) && MonoSingleton<UserInfo>.get.uniqueIdentifier == userdata.uid))
            {
                SelectRect.Active = true;
                SelectedBkg.Active = true;
                DeselectedBkg.Active = false;
                NetworkName.FontStyle = WhiteTextStyle;
            }
        }
    }

    private void SetFacebookIconsAndTextEnabled()
    {
        AccountFacebook.Active = true;
        NetworkName.Text = GlobalConstants.FormAccountSelectConstants.FacebookText;
    }

    private void SetGuestIconsAndTextEnabled()
    {
        AccountGuest.Active = true;
        NetworkName.Text = GlobalConstants.FormAccountSelectConstants.GuestText;
    }

    private void SetOSIconsAndTextEnabled()
    {
        AccountGC.Active = true;
        NetworkName.Text = GlobalConstants.FormAccountSelectConstants.GameCenterText;
    }

    private void SetAmazonIconsAndTextEnabled()
    {
        AccountAmazon.Active = true;
        NetworkName.Text = GlobalConstants.FormAccountSelectConstants.GameCircleText;
    }

    private void SetGooglePlusIconsAndTextEnabled()
    {
        AccountGPS.Active = true;
        NetworkName.Text = GlobalConstants.FormAccountSelectConstants.GooglePlusText;
    }

   
}
