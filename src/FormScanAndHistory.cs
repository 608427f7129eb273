/*
 * Shows battle history rows from SyncData.Attack in one scroll, together with a message label, the
 * scan cost and the player's fame. Data reaches the screen in two steps. SetAttacks or
 * SetLoadingMessage update the stored state, and RefreshScroll puts the rows into the scroll, so
 * SetAttacks alone changes no widget. The Defence/Attack tabs only move the checked state and
 * raise callbacks; loading the matching rows is the owner's job. Row buttons find their attack
 * through the parent AttackHistoryItemWidget. The row menu works in two steps through _menuAttack,
 * and almost every handler first hides any open menu.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PureGUI;

/// <summary>
/// The battle history with two sheets, attacks on our base (Defence) and our attacks (Attack), plus
/// the scan button with its cost and the player's fame. Each row offers a replay and, for
/// defences, a revenge; its menu offers visit, view squad and share replay.
/// </summary>
public class FormScanAndHistory : PureForm
{
    /// <summary>
    /// Decides which tab is checked; changing it does not reload the rows.
    /// </summary>
    public enum AttackHistoryMode
    {
        Defence,
        Attack
    }

    /// <summary>
    /// Arguments: attack id, replay day, and whether the attack was ours.
    /// </summary>
    public Action<int, int, bool> ReplayClickedCallback;
    public Callback CloseClickedCallback;
    /// <summary>
    /// Arguments: attack id and replay day.
    /// </summary>
    public Action<int, int> RevengeClickedCallback;
    public Callback ScanCallback;
    public Action<SyncData.Attack> ShareClickedCallback;
    public CallbackSB VisitClickedCallback;
    public CallbackI ViewSquadCallback;
    public Callback DefenceAttacksLogButtonClickedCallback;
    public Callback AttacksByUsLogButtonClickedCallback;

    public PureScrollList Scroll;
    public PureFXFLabelWidget MessageText;
    public PureFXFLabelWidget TitleText;
    public PureFXFLabelWidget ScanButtonText;
    public PureFXFLabelWidget ScanCostLabel;
    public PureFXFLabelWidget ScanCostText;
    public PureFXFLabelWidget FameLabel;
    public PureFXFLabelWidget FameText;
    public PureFXFLabelWidget DefenceLogButtonText;
    public PureFXFLabelWidget AttackLogButtonText;
    public PureCheckBox DefenceLogButton;
    public PureCheckBox AttackLogButton;
    public SquadItemWidgetMenu SelectedItemMenu;

    [UnityEngine.HideInInspector]
    public int ScanCost;
    [UnityEngine.HideInInspector]
    public int Fame;

    private AttackHistoryMode _historyMode = AttackHistoryMode.Defence;
    /// <summary>
    /// Never null, because SetAttacks turns null into an empty array, so Length and Cast are always
    /// available.
    /// </summary>
    private SyncData.Attack[] _attacks = new SyncData.Attack[0];
    /// <summary>
    /// Chooses which "no attacks" text is shown for an empty list.
    /// </summary>
    private bool _attacksByUs;
    /// <summary>
    /// Set by SetLoadingMessage and cleared by SetAttacks. While set, the message shows the loading
    /// text whatever _attacks holds.
    /// </summary>
    private bool _loading;
    private SyncData.Attack _menuAttack;

    /// <summary>
    /// The setter keeps exactly one of the two check boxes checked, matching the mode.
    /// </summary>
    public AttackHistoryMode HistoryMode
    {
        get { return _historyMode; }
        set
        {
            _historyMode = value;
            DefenceLogButton.IsChecked = value == AttackHistoryMode.Defence;
            AttackLogButton.IsChecked = value == AttackHistoryMode.Attack;
        }
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        TitleText.Text = GlobalConstants.FormScanAndHistoryConstants.TitleFrameText;
        ScanButtonText.Text = GlobalConstants.FormScanAndHistoryConstants.ScanButtonText;
        ScanCostLabel.Text = GlobalConstants.FormScanAndHistoryConstants.MatchCostText;
        FameLabel.Text = GlobalConstants.FormScanAndHistoryConstants.YourTrophiesText;
        DefenceLogButtonText.Text = GlobalConstants.FormScanAndHistoryConstants.DefenceLogButtonText;
        AttackLogButtonText.Text = GlobalConstants.FormScanAndHistoryConstants.AttackLogButtonText;
        // Reapplies the stored mode to the check boxes, so a re-enabled form shows the last chosen
        // tab.
        HistoryMode = _historyMode;
        SelectedItemMenu.Hide();
    }

    public override void UpdateWidgets()
    {
        ScanCostText.Text = PureTextHelper.ToDigitNumber(ScanCost);
        FameText.Text = PureTextHelper.ToDigitNumber(Fame);
        // Also refreshes the message label, so an empty list or loading state shows after a cost
        // or fame update.
        UpdateMessage();
    }

    /// <summary>
    /// The rows to show; RefreshScroll puts them into the scroll.
    /// </summary>
    public void SetAttacks(SyncData.Attack[] attacks, bool attacksByUs = false)
    {
        _attacks = attacks ?? new SyncData.Attack[0];
        _attacksByUs = attacksByUs;
        // Leaving the loading state here means the next UpdateMessage shows the empty-list text or
        // no text.
        _loading = false;
    }

    public void SetLoadingMessage()
    {
        _loading = true;
        UpdateMessage();
    }

    public void RefreshScroll()
    {
        // The menu belongs to a row that the refresh may replace, so it is closed first.
        SelectedItemMenu.Hide();
        Scroll.Refresh(_attacks.Cast<IScrollItemData>().ToList());
        UpdateMessage();
    }

    private void UpdateMessage()
    {
        if (_loading)
        {
            MessageText.Active = true;
            MessageText.Text = GlobalConstants.FormScanAndHistoryConstants.LoadingText;
            return;
        }
        // Example: 0 attacks with _attacksByUs false shows NoAttackText; 4 attacks hide the label,
        // though its text is still set.
        MessageText.Active = _attacks.Length == 0;
        MessageText.Text = _attacksByUs
            ? GlobalConstants.FormScanAndHistoryConstants.NoAttackByUsText
            : GlobalConstants.FormScanAndHistoryConstants.NoAttackText;
    }

    private static SyncData.Attack FindAttack(object sender)
    {
        // Returns null when the sender is not inside an attack row or the row holds no attack.
        var item = FormUtility.FindParentWidgetItem<AttackHistoryItemWidget>(sender as PureWidget);
        return item == null ? null : item.ScrollItemData as SyncData.Attack;
    }

    private void Replay_PureMessage(object sender)
    {
        SelectedItemMenu.Hide();
        var attack = FindAttack(sender);
        if (attack != null && ReplayClickedCallback != null)
        {
            ReplayClickedCallback(attack.id, attack.replay_day, attack.attacks_by_us);
        }
    }

    private void Revenge_PureMessage(object sender)
    {
        SelectedItemMenu.Hide();
        var attack = FindAttack(sender);
        if (attack != null && RevengeClickedCallback != null)
        {
            RevengeClickedCallback(attack.id, attack.replay_day);
        }
    }

    private void ScrollRight_PureMessage(object sender)
    {
        // The arrows scroll within a single row; the work is left to the row widget.
        var item = FormUtility.FindParentWidgetItem<AttackHistoryItemWidget>(sender as PureWidget);
        if (item != null)
        {
            item.ScrollRight();
        }
    }

    private void ScrollLeft_PureMessage(object sender)
    {
        var item = FormUtility.FindParentWidgetItem<AttackHistoryItemWidget>(sender as PureWidget);
        if (item != null)
        {
            item.ScrollLeft();
        }
    }

    /// <summary>
    /// Opens the row's menu: visit the other player, view their squad when they have one, share
    /// the replay when it is available.
    /// </summary>
    private void ItemMenu_PureMessage(object sender)
    {
        var item = FormUtility.FindParentWidgetItem<AttackHistoryItemWidget>(sender as PureWidget);
        // Kept for SquadItemMenuButtonClicked_PureMessage. Unlike the chat menu elsewhere, a null
        // result returns without hiding a menu that is already open.
        _menuAttack = item == null ? null : item.ScrollItemData as SyncData.Attack;
        if (_menuAttack == null)
        {
            return;
        }

        var titles = new List<string> { GlobalConstants.SelectedItemMenuConstants.Visit };
        // Example: squad_id 5 with a replay gives Visit, View squad, Share replay; squad_id 0
        // without a replay gives only Visit.
        if (_menuAttack.squad_id > 0)
        {
            titles.Add(GlobalConstants.SelectedItemMenuConstants.ViewSquad);
        }
        if (_menuAttack.replay_available)
        {
            titles.Add(GlobalConstants.SelectedItemMenuConstants.ShareReplay);
        }

        SelectedItemMenu.ShowAt(sender as PureWidget, null, titles.ToArray());
    }

    public void SquadItemMenuButtonClicked_PureMessage(object sender)
    {
        // Hidden on every click, including one that leads to no action.
        SelectedItemMenu.Hide();
        var button = sender as PureButton;
        if (_menuAttack == null || button == null)
        {
            return;
        }

        // The action is matched by the button's shown string, so it must equal the constants used
        // when building the menu.
        string title = button.Content.ContentString;
        if (title == GlobalConstants.SelectedItemMenuConstants.Visit)
        {
            if (VisitClickedCallback != null)
            {
                // The other side of the battle: the attacker of a defence, the defender of our attack.
                VisitClickedCallback(_menuAttack.attacks_by_us ? _menuAttack.defender_uid : _menuAttack.attacker_uid, _menuAttack.is_bot);
            }
        }
        else if (title == GlobalConstants.SelectedItemMenuConstants.ViewSquad)
        {
            if (ViewSquadCallback != null)
            {
                ViewSquadCallback(_menuAttack.squad_id);
            }
        }
        else if (title == GlobalConstants.SelectedItemMenuConstants.ShareReplay)
        {
            if (ShareClickedCallback != null)
            {
                ShareClickedCallback(_menuAttack);
            }
        }
    }

    private void Scan_PureMessage(object sender)
    {
        SelectedItemMenu.Hide();
        if (ScanCallback != null)
        {
            ScanCallback();
        }
    }

    private void DefenceLog_PureMessage(object sender)
    {
        SelectedItemMenu.Hide();
        // The tab switches at once, but the rows stay the old ones until the owner calls
        // SetAttacks and RefreshScroll.
        HistoryMode = AttackHistoryMode.Defence;
        if (DefenceAttacksLogButtonClickedCallback != null)
        {
            DefenceAttacksLogButtonClickedCallback();
        }
    }

    private void AttackLog_PureMessage(object sender)
    {
        SelectedItemMenu.Hide();
        // As with the defence tab, only the checked state changes here; new rows come from the
        // callback's owner.
        HistoryMode = AttackHistoryMode.Attack;
        if (AttacksByUsLogButtonClickedCallback != null)
        {
            AttacksByUsLogButtonClickedCallback();
        }
    }

    private void Close_PureMessage(object sender)
    {
        // An open row menu is hidden so it does not remain after closing.
        SelectedItemMenu.Hide();
        if (CloseClickedCallback != null)
        {
            CloseClickedCallback();
        }
    }
}
