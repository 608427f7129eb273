/*
 * Shows three leaderboard sheets, each with its own scroll list, tab checkbox and loading label,
 * with one sheet active at a time. The form loads no data itself: it raises CurrentSheetChanged on
 * enable and on every tab press, and the owner answers through UpdateTopPlayersData,
 * UpdateTopFriendsScrollData or UpdateSquadInfoData. Setting CurrentSheet only redraws, while
 * ChangeSheet redraws and raises the event. One row menu serves all player rows:
 * PlayerItem_PureMessage keeps the tapped row in _menuPlayer, and
 * SquadItemMenuButtonClicked_PureMessage later reads it and matches the pressed button by its
 * title text. Handlers hide that menu first, so it never outlives a sheet change or another tap.
 */
using System.Collections.Generic;
using System.Linq;
using PureGUI;
using UnityEngine;

/// <summary>
/// The leaderboards: top players, top squads (with the squad challenge countdown) and the player's
/// friends. Switching the sheet raises CurrentSheetChanged so the tool loads that sheet's data.
/// A player row opens a menu (visit, attack, view squad, invite to squad); a squad row opens that
/// squad.
/// </summary>
public class FormTop : PureForm
{
    public enum SheetType
    {
        TopPlayers,
        TopSquads,
        TopFriends
    }

    public Callback OnCloseCallback;
    public CallbackS OnVisitCallback;
    public CallbackS OnAttackCallback;
    public CallbackSquad OnViewSquadCallback;
    public CallbackS InviteToSquadCallback;
    public Callback LeaderBoardCallback;
    public Callback CurrentSheetChanged;
    /// <summary>
    /// Find Me shows no notice of its own; these two callbacks let the owner show one when the
    /// player has no squad or the squad is not in the list.
    /// </summary>
    public Callback NotInSquadMessageCallback;
    public Callback NotInTopSquadsMessageCallback;

    public PureScrollList TopPlayersScroll;
    public PureScrollList TopSquadsScroll;
    public PureScrollList TopFriendsScroll;

    public PureCheckBox TopPlayersButton;
    public PureCheckBox TopSquadsButton;
    public PureCheckBox TopFriendsButton;
    public PureFXFLabelWidget TopPlayersButtonText;
    public PureFXFLabelWidget TopSquadsButtonText;
    public PureFXFLabelWidget TopFriendsButtonText;
    public PureFXFLabelWidget FindMeButtonText;
    public PureFXFLabelWidget LeaderboardButtonText;

    public PureFXFLabelWidget TopPlayersLoadingText;
    public PureFXFLabelWidget TopSquadsLoadingText;
    public PureFXFLabelWidget TopFriendsLoadingText;

    public PureWidget NextChallengeTimerGroup;
    public PureFXFLabelWidget NextChallengeTitleText;
    public PureFXFLabelWidget NextChallengeTimeText;
    public PureSprite NextChallengeProgressBar;
    /// <summary>Width of the progress bar when full.</summary>
    public float NextChallengeProgressBarWidth = 200f;

    public SquadItemWidgetMenu SelectedItemMenu;

    /// <summary>Index of the player's own row in the top players list, -1 when absent.</summary>
    [HideInInspector]
    public int MyIndex = -1;
    /// <summary>Whether the player menu offers an attack.</summary>
    [HideInInspector]
    public bool ShowAttackButton;

    /// <summary>
    /// Set only here and through CurrentSheet; OnEnable does not reset it, so reopening the form
    /// shows the last sheet.
    /// </summary>
    private SheetType _currentSheet = SheetType.TopPlayers;
    /// <summary>
    /// The last squads list received, kept so FindMe can find the player's squad; null until the
    /// first UpdateSquadInfoData.
    /// </summary>
    private SyncData.SquadInfo[] _squads;
    /// <summary>
    /// The row whose menu is open; the menu button handler reads it after the tap that opened the
    /// menu.
    /// </summary>
    private TopPlayersItem _menuPlayer;

    public SheetType CurrentSheet
    {
        get { return _currentSheet; }
        // Redraws but does not raise CurrentSheetChanged; ChangeSheet does both when the new
        // sheet's data must be requested.
        set
        {
            _currentSheet = value;
            ShowSheet();
        }
    }

    /// <summary>The player's own squad id, 0 when not in a squad.</summary>
    public int PlayerSquadId
    {
        get { return ClassSingleton<LibModel>.get.squadId; }
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        TopPlayersButtonText.Text = GlobalConstants.FormTopConstants.ButtonTopPlayersText;
        TopSquadsButtonText.Text = GlobalConstants.FormTopConstants.ButtonTopSquadsText;
        TopFriendsButtonText.Text = GlobalConstants.FormTopConstants.ButtonTopFriendsText;
        NextChallengeTitleText.Text = GlobalConstants.FormTopConstants.EndsIn;

        // Each opening shows the current sheet and asks the tool for its data.
        ShowSheet();
        if (CurrentSheetChanged != null)
        {
            CurrentSheetChanged();
        }
    }

    /// <summary>
    /// The leaderboard button asks to sign in while the player is not connected to the game
    /// service.
    /// </summary>
    public override void UpdateWidgets()
    {
        LeaderboardButtonText.Text = MonoSingleton<SocialAPI>.get.SocialUser.has_gc()
            ? GlobalConstants.FormTopConstants.LeaderboardButtonText
            : GlobalConstants.FormTopConstants.SingInButtonText;
    }

    private void ShowSheet()
    {
        // An open row menu belongs to the old sheet's rows, so it is hidden first.
        SelectedItemMenu.Hide();
        TopPlayersScroll.Active = _currentSheet == SheetType.TopPlayers;
        TopSquadsScroll.Active = _currentSheet == SheetType.TopSquads;
        TopFriendsScroll.Active = _currentSheet == SheetType.TopFriends;
        // All loading labels are hidden here; only UpdateTopPlayersData shows one again, when its
        // data is null.
        TopPlayersLoadingText.Active = false;
        TopSquadsLoadingText.Active = false;
        TopFriendsLoadingText.Active = false;
        TopPlayersButton.IsChecked = _currentSheet == SheetType.TopPlayers;
        TopSquadsButton.IsChecked = _currentSheet == SheetType.TopSquads;
        TopFriendsButton.IsChecked = _currentSheet == SheetType.TopFriends;
        FindMeButtonText.Text = _currentSheet == SheetType.TopSquads
            ? GlobalConstants.FormTopConstants.FindMySquadButtonText
            : GlobalConstants.FormTopConstants.FindMeButtonText;
        // The challenge timer is only hidden here, never shown; ShowNextChallangeTimerProgress
        // must be called for the squads sheet.
        if (_currentSheet != SheetType.TopSquads)
        {
            HideNextChallangeTimerProgress();
        }
    }

    /// <summary>
    /// Null means the data did not come; the list is emptied and a notice shown.
    /// </summary>
    public void UpdateTopPlayersData(List<TopPlayersItem> data)
    {
        TopPlayersLoadingText.Active = data == null;
        if (data == null)
        {
            TopPlayersLoadingText.Text = GlobalConstants.FormTopConstants.DataNotReceivedLoadingText;
            // An empty refresh keeps rows from an earlier load from staying under the notice.
            TopPlayersScroll.Refresh(new List<IScrollItemData>());
            return;
        }
        TopPlayersScroll.Refresh(data.Cast<IScrollItemData>().ToList());
        // MyIndex must be set before this call; the range check skips scrolling when it is -1 or
        // past the end, e.g. MyIndex 120 with 100 rows.
        if (MyIndex >= 0 && MyIndex < data.Count)
        {
            TopPlayersScroll.ScrollTo(MyIndex, false);
        }
    }

    public void UpdateTopFriendsScrollData(List<TopPlayersItem> data)
    {
        TopFriendsLoadingText.Active = false;
        // data must not be null here, since Cast is called on it directly.
        TopFriendsScroll.Refresh(data.Cast<IScrollItemData>().ToList());
    }

    public void UpdateSquadInfoData(SyncData.SquadInfo[] squads)
    {
        // Stored for FindMe's lookup; null gives an empty list.
        _squads = squads;
        TopSquadsLoadingText.Active = false;
        TopSquadsScroll.Refresh(squads == null ? new List<IScrollItemData>() : squads.Cast<IScrollItemData>().ToList());
    }

    /// <summary>
    /// secondsLeft until the squad challenge ends, progress 0..1 of its time gone.
    /// </summary>
    public void SetProgress(int secondsLeft, float progress)
    {
        NextChallengeTimeText.Text = FormUtility.FormatSeconds(secondsLeft, false, true);
        // Clamp01 keeps the bar between zero and full width: with width 200, progress 0.25 gives
        // 50 and 1.3 gives 200.
        NextChallengeProgressBar.Transform.Width = NextChallengeProgressBarWidth * Mathf.Clamp01(progress);
        NextChallengeProgressBar.Transform.UpdateTransform();
    }

    public void ShowNextChallangeTimerProgress()
    {
        NextChallengeTimerGroup.Active = true;
    }

    public void HideNextChallangeTimerProgress()
    {
        NextChallengeTimerGroup.Active = false;
    }

    private void ChangeSheet(SheetType sheet)
    {
        // The setter redraws the sheet; then the owner is told, so it can load that sheet's data.
        CurrentSheet = sheet;
        if (CurrentSheetChanged != null)
        {
            CurrentSheetChanged();
        }
    }

    private void TopPlayers_PureMessage(object sender)
    {
        ChangeSheet(SheetType.TopPlayers);
    }

    private void TopSquads_PureMessage(object sender)
    {
        ChangeSheet(SheetType.TopSquads);
    }

    private void TopFriends_PureMessage(object sender)
    {
        ChangeSheet(SheetType.TopFriends);
    }

    /// <summary>
    /// On the players sheet scrolls to the player's row; on the squads sheet to the player's squad,
    /// with a notice when the player has no squad or it is not in the top.
    /// </summary>
    private void FindMe_PureMessage(object sender)
    {
        SelectedItemMenu.Hide();
        if (_currentSheet == SheetType.TopPlayers)
        {
            // Scrolls only when the player's row index is known; otherwise the press does nothing.
            if (MyIndex >= 0)
            {
                TopPlayersScroll.ScrollTo(MyIndex, true);
            }
            return;
        }
        // The friends sheet has no find action.
        if (_currentSheet != SheetType.TopSquads)
        {
            return;
        }

        if (PlayerSquadId == 0)
        {
            if (NotInSquadMessageCallback != null)
            {
                NotInSquadMessageCallback();
            }
            return;
        }
        // The index in the stored array is also the row index, since the list was built from that
        // array in its order.
        int index = _squads == null ? -1 : System.Array.FindIndex(_squads, s => s.id == PlayerSquadId);
        if (index < 0)
        {
            if (NotInTopSquadsMessageCallback != null)
            {
                NotInTopSquadsMessageCallback();
            }
            return;
        }
        TopSquadsScroll.ScrollTo(index, true);
    }

    private void MySquad_PureMessage(object sender)
    {
        SelectedItemMenu.Hide();
        if (OnViewSquadCallback != null)
        {
            // Passes null, not a squad; what null opens is up to the owner's handler.
            OnViewSquadCallback(null);
        }
    }

    private void SquadItem_PureMessage(object sender)
    {
        SelectedItemMenu.Hide();
        var item = PureScrollListHelper.FindScrollItem(sender);
        var squad = item == null ? null : item.ScrollItemData as SyncData.SquadInfo;
        if (squad != null && OnViewSquadCallback != null)
        {
            OnViewSquadCallback(squad);
        }
    }

    /// <summary>
    /// Opens the menu for a player row; the player's own row has no menu.
    /// </summary>
    private void PlayerItem_PureMessage(object sender)
    {
        var item = PureScrollListHelper.FindScrollItem(sender);
        // Set before the checks, so a tap on a rejected row still replaces the previously stored
        // row.
        _menuPlayer = item == null ? null : item.ScrollItemData as TopPlayersItem;
        if (_menuPlayer == null || _menuPlayer.IsSeparator || _menuPlayer.Uid == MonoSingleton<UserInfo>.get.uniqueIdentifier)
        {
            SelectedItemMenu.Hide();
            return;
        }

        // Visit is always first; Attack follows only when ShowAttackButton is set; ViewSquad is
        // added for a player in a squad, otherwise InviteToSquad when the viewer is in a squad.
        // E.g. a squadless player, seen by a squad member with attack off, gets Visit and
        // InviteToSquad.
        var titles = new List<string> { GlobalConstants.SelectedItemMenuConstants.Visit };
        if (ShowAttackButton)
        {
            titles.Add(GlobalConstants.SelectedItemMenuConstants.Attack);
        }
        if (_menuPlayer.SquadId > 0)
        {
            titles.Add(GlobalConstants.SelectedItemMenuConstants.ViewSquad);
        }
        else if (ClassSingleton<LibModel>.get.IsInSquad)
        {
            titles.Add(GlobalConstants.SelectedItemMenuConstants.InviteToSquad);
        }

        // Applies only to the InviteToSquad button, keyed by its title; its first argument is
        // whether this player was already invited this session.
        var buttonSetupInfo = new SquadItemWidgetMenu.ButtonSetupInfo(InviteToSquadHelper.IsInvited(_menuPlayer.Uid), string.Empty, true);
        SelectedItemMenu.ShowAt(sender as PureWidget,
            new Dictionary<string, SquadItemWidgetMenu.ButtonSetupInfo> { { GlobalConstants.SelectedItemMenuConstants.InviteToSquad, buttonSetupInfo } },
            titles.ToArray());
    }

    /// <summary>
    /// Unlike the other handlers this one is public.
    /// </summary>
    public void SquadItemMenuButtonClicked_PureMessage(object sender)
    {
        SelectedItemMenu.Hide();
        var button = sender as PureButton;
        if (_menuPlayer == null || button == null)
        {
            return;
        }

        // The pressed button is recognised by its displayed text, so the menu titles and these
        // constants must match exactly; an unmatched title does nothing.
        string title = button.Content.ContentString;
        if (title == GlobalConstants.SelectedItemMenuConstants.Visit)
        {
            if (OnVisitCallback != null)
            {
                OnVisitCallback(_menuPlayer.Uid);
            }
        }
        else if (title == GlobalConstants.SelectedItemMenuConstants.Attack)
        {
            if (OnAttackCallback != null)
            {
                OnAttackCallback(_menuPlayer.Uid);
            }
        }
        else if (title == GlobalConstants.SelectedItemMenuConstants.ViewSquad)
        {
            if (OnViewSquadCallback != null)
            {
                // The row gives only the squad id, so a SquadInfo is built with just that id and
                // its other fields at their defaults.
                OnViewSquadCallback(new SyncData.SquadInfo { id = _menuPlayer.SquadId });
            }
        }
        else if (title == GlobalConstants.SelectedItemMenuConstants.InviteToSquad)
        {
            if (InviteToSquadCallback != null)
            {
                InviteToSquadCallback(_menuPlayer.Uid);
            }
        }
    }

    private void LeaderBoard_PureMessage(object sender)
    {
        // The row menu is hidden before leaving for the leaderboard.
        SelectedItemMenu.Hide();
        if (LeaderBoardCallback != null)
        {
            LeaderBoardCallback();
        }
    }

    private void Close_PureMessage(object sender)
    {
        SelectedItemMenu.Hide();
        if (OnCloseCallback != null)
        {
            OnCloseCallback();
        }
    }
}
