/*
 * A friends list form that feeds ScrollItemData into a scroll list, where each row is a
 * FriendsWidget holding up to two friends. When the rows change, it collects their distinct
 * picture URLs and hands them to the texture download manager's StopAllUnless. Clicking a friend's
 * menu button finds the row by walking up the transform tree and remembers that friend in
 * _lastClickedFriend. It then positions and fills SelectedItemMenu, and a menu button routes to
 * the matching callback by its content string. Scrolling, closing and the other buttons hide that
 * menu. The invite button labels depend on the user's Facebook and Google sign-in state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PureGUI;
using UnityEngine;

public class FormFriends : PureForm
{
    public Callback CloseCallback;
    public Callback AchievmentsCallback;

    public CallbackI ViewSquadCallback;

    public PureScrollList Scroll;
    public List<IScrollItemData> ScrollItemData;

    public Action<SocialAPI.Friend> VisitClickedCallback;
    public Action<SocialAPI.Friend> VisitCorpClickedCallback;
    public Action<SocialAPI.Friend> InviteClickedCallback;

    public PureWidget FBInviteGroup;
    public PureWidget GPlusInviteGroup;

    public PureFXFLabelWidget TitleText;
    public PureFXFLabelWidget FBButtonText;
    public PureFXFLabelWidget GPlusButtonText;

    /// <summary>
    /// Written by FriendMenuClicked and read by SquadItemMenuButtonClicked_PureMessage; it is reset
    /// to null on each menu click, so clicking an empty slot cannot act on the previously chosen
    /// friend.
    /// </summary>
    private SocialAPI.Friend _lastClickedFriend;

    public PureWidget IOS;
    public PureFXFLabelWidget IOSText;

    public PureWidget Android;
    public PureFXFLabelWidget AndroidText;

    public PureWidget Amazon;
    public PureFXFLabelWidget AmazonText;

    public SquadItemWidgetMenu SelectedItemMenu;
    public exSpriteFontStyle GrayButtonStyle;
    public exSpriteFontStyle BlueButtonStyle;

    public PureClippingSetup ClippingSetup;

    public PureWidget OverclipArea;

    public PureFXFLabelWidget DebugText;

    private bool _buttonTextSubscribed;

    public Callback FBInviteCallback;
    public Callback GPlusInviteCallback;

    private float _initialGPlusX = int.MinValue;

    private void Awake()
    {
        Scroll.OnScrollActived += ScrollMovedHandler;
        Scroll.OnItemsUpdated += ItemsUpdatedHandler;

        if (!_buttonTextSubscribed)
        {
            Scroll.OnScrollActived += ScrollMovedHandler;
            Scroll.OnItemsUpdated += ItemsUpdatedHandler;
            _buttonTextSubscribed = true;
        }

        // At most one platform group is active, chosen by the current platform; on any other
        // platform all three stay hidden.
        Android.Active = PlatformHelper.currentPlatform() == Platforms.android;
        IOS.Active = PlatformHelper.currentPlatform() == Platforms.iphone;
        Amazon.Active = PlatformHelper.currentPlatform() == Platforms.amazon;
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        TitleText.Text = GlobalConstants.FormFriendsStrings.TitleText;
        AndroidText.Text = GlobalConstants.FormFriendsStrings.AndroidText;
        IOSText.Text = GlobalConstants.FormFriendsStrings.IosText;
    }

    public override void UpdateWidgets()
    {
        UpdateFBStatus();
        UpdateGoogleStatus();
    }

	private void UpdateGoogleStatus() {
		// A user for whom has_gc() is true gets the invite label; otherwise the button offers
		// Google sign-in.
		GPlusButtonText.Text = MonoSingleton<SocialAPI>.get.SocialUser.has_gc() ?
			GlobalConstants.FormFriendsStrings.InviteFriendsButtonText :
			GlobalConstants.FormSettingsConstants.SignInWithGoogleButtonText;
	}

	private void UpdateFBStatus() {
		// Uses the same choice as the Google button: the invite label when has_fb() is true,
		// otherwise the connect-to-Facebook label.
		FBButtonText.Text = MonoSingleton<SocialAPI>.get.SocialUser.has_fb() ?
			GlobalConstants.FormFriendsStrings.InviteFriendsButtonText :
			GlobalConstants.FormSettingsConstants.ConnectToFacebookButtonText;
	}

    protected void OnDestroy()
    {
        Scroll.OnScrollActived -= ScrollMovedHandler;
        base.OnDestroy();
    }

    private void ScrollMovedHandler(object obj)
    {
        SelectedItemMenu.Hide();
    }

    /// <summary>
    /// Прячем меню появляющиеся при клике на кнопку аватара или названия
    /// </summary>
    public void HideMenuButtons()
    {
        SelectedItemMenu.Hide();
    }

    private void ItemsUpdatedHandler(object obj)
    {
        // The event argument must be a List<PureScrollItem>; anything else is logged and ignored.
        var scrollItems = obj as List<PureScrollItem>;
        if (scrollItems == null)
        {
            fxLog.Error(this, "obj != List<PureScrollItem>");
            return;
        }

        // Every item must be a FriendsWidget, since Cast throws an InvalidCastException on any
        // other type.
        var items = scrollItems.Cast<FriendsWidget>().ToList();
        if (items == null) return;

        // Null or empty URLs are skipped, and Distinct collapses repeats, so two rows showing the
        // same picture put one URL in the list.
        var toDownload = new List<string>();
        foreach (var friendsWidget in items)
        {
            if (friendsWidget.current_friend1 != null)
                if (!string.IsNullOrEmpty(friendsWidget.current_friend1.pic_url))
                     toDownload.Add(friendsWidget.current_friend1.pic_url);

            if (friendsWidget.current_friend2 != null)
                if (!string.IsNullOrEmpty(friendsWidget.current_friend2.pic_url))
                    toDownload.Add(friendsWidget.current_friend2.pic_url);
        }

        MonoSingleton<TextureDownloadManager>.get.StopAllUnless(toDownload.Distinct().ToList());
    }

    private void Close_PureMessage()
    {
        HideMenuButtons();
        if (CloseCallback != null)
            CloseCallback();
    }

    private void FBInviteClicked_PureMessage()
    {
        HideMenuButtons();
        if (FBInviteCallback != null)
            FBInviteCallback();
    }

    private void OnGooglePlusClicked_PureMessage()
    {
        HideMenuButtons();
        if (GPlusInviteCallback != null)
            GPlusInviteCallback();
    }

    public void UpdateScroll()
    {
        Scroll.Refresh(ScrollItemData);
    }

    private void Achievments_PureMessage()
    {
        HideMenuButtons();
        if (AchievmentsCallback != null)
            AchievmentsCallback();
    }

    /// <summary>
    /// Walks up until it reaches a transform whose widget is a FriendsWidget, or the root if there
    /// is none; it returns null only when the sender has no transform.
    /// </summary>
    PureTransform FindParentScrollItem(PureWidget senderAsWidget)
    {
        PureTransform t = senderAsWidget.Transform;

        if (t != null)
            while (t.Parent != null && !(t.Widget is FriendsWidget))
                t = t.Parent;

        return t;
    }

    /// <summary>
    /// Returns the first ancestor named "Friend1" or "Friend2", or the root transform when no such
    /// ancestor exists.
    /// </summary>
    PureTransform FindFriendWidgetByName(PureWidget sender)
    {
        PureTransform t = sender.Transform;
        while (t.Parent != null)
        {
            if (t.Parent.name == "Friend1" || t.Parent.name == "Friend2")
                return t.Parent;
            t = t.Parent;
        }
        return t;
    }

    private void FriendMenuClicked(object sender, int friend)
    {
        _lastClickedFriend = null;
        var w = sender as PureWidget;
        var scrollItem = FindParentScrollItem(w);
        var scrollItemWidget = scrollItem.Widget as FriendsWidget;
        PureWidget friendWidget = null;
        // friend is 1 or 2; if that slot holds no friend, friendWidget stays null and the method
        // returns before showing the menu.
        if (friend == 1 && scrollItemWidget.current_friend1 != null)
        {
            _lastClickedFriend = scrollItemWidget.current_friend1;
            friendWidget = scrollItemWidget.Friend1Group;
        }
        else if (friend == 2 && scrollItemWidget.current_friend2 != null)
        {
            _lastClickedFriend = scrollItemWidget.current_friend2;
            friendWidget = scrollItemWidget.Friend2Group;
        }

        PureSprite menuButton;
        // Any value other than 1 selects the second menu button.
        if (friend == 1)
            menuButton = scrollItemWidget.MenuButton1;
        else
            menuButton = scrollItemWidget.MenuButton2;

        // The world-space y is negated before it is used as the menu's Transform.Y.
        Vector3 pos = new Vector3(menuButton.transform.position.x, -menuButton.transform.position.y, menuButton.transform.position.z);

        if (SelectedItemMenu == null || friendWidget == null) return;
        // A button at x 400 with width 60 and a menu of width 200 give 400 - 30 - 100 = 270,
        // placing the menu to the left of the button.
        SelectedItemMenu.Transform.X = pos.x  - menuButton.Transform.Width / 2 - SelectedItemMenu.Transform.Width / 2;
        SelectedItemMenu.Transform.Y = pos.y;
        SelectedItemMenu.Transform.UpdateTransform();
        var listStrings = new List<string>();
        listStrings.Add(GlobalConstants.SelectedItemMenuConstants.Visit);
        // A friend with a positive squad_id is offered a View squad entry.
        if (_lastClickedFriend.squad_id > 0)
            listStrings.Add(GlobalConstants.SelectedItemMenuConstants.ViewSquad);

        // Invite is listed only when the player is in a squad.
        if (ClassSingleton<LibModel>.get.IsInSquad)
            listStrings.Add(GlobalConstants.SelectedItemMenuConstants.InviteToSquad);

        // The setup for the Invite entry depends on whether this friend's uid was already invited.
        var buttonSetupInfo = new SquadItemWidgetMenu.ButtonSetupInfo(InviteToSquadHelper.IsInvited(_lastClickedFriend.uid), string.Empty, true);

        SelectedItemMenu.SetupButtonsCustomButtonsSetup(
            SquadItemWidgetMenu.VerticalAlingmentMode.Top,
            scrollItemWidget,
            Scroll,
            new Dictionary<string, SquadItemWidgetMenu.ButtonSetupInfo>{{GlobalConstants.SelectedItemMenuConstants.InviteToSquad, buttonSetupInfo}},
            listStrings.ToArray());

        SelectedItemMenu.Show();
    }

    public void SquadItemMenuButtonClicked_PureMessage(object sender)
    {
        // The menu closes on any button press, including presses that are ignored below.
        SelectedItemMenu.Hide();

        if (_lastClickedFriend == null) return;

        var button = sender as PureButton;
        if (button == null) return;

        var buttonTitleContent = button.Content.ContentString;
        // Routing compares the button's content string with the same constants used to build the
        // menu, so the labels must stay identical. Invite is checked on its own; Visit and View
        // squad form a separate if/else chain.
        if (buttonTitleContent == GlobalConstants.SelectedItemMenuConstants.InviteToSquad)
        {
            if (InviteClickedCallback != null)
                InviteClickedCallback(_lastClickedFriend);
        }

        if (buttonTitleContent == GlobalConstants.SelectedItemMenuConstants.Visit)
        {
            VisitClickedCallback(_lastClickedFriend);
        }
        else if (buttonTitleContent == GlobalConstants.SelectedItemMenuConstants.ViewSquad
            && ViewSquadCallback != null)
        {
            ViewSquadCallback(_lastClickedFriend.squad_id);
        }
    }

    private void Friend1MenuClicked_PureMessage(object sender)
    {
        FriendMenuClicked(sender, 1);
    }

    private void Friend2MenuClicked_PureMessage(object sender)
    {
        FriendMenuClicked(sender, 2);
    }

    private void OnApplicationPause(bool pause)
    {
    }
}
