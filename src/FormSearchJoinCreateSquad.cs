/*
 * Handles the squad window of a player with no squad, split into a join sheet and a create sheet
 * chosen by CurrentSheet. The join sheet has two scrolls, suggestions and search results, with
 * SearchSheetMode choosing the visible one; both share one message label. On the create sheet,
 * type and minimum fame live in private fields changed by buttons, while name and description are
 * read straight from their input labels through the NewSquad properties. The owner reads those
 * properties when CreateSquadClicked fires. The one Keyboard is retargeted to whichever label was
 * tapped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PureGUI;
using UnityEngine;

/// <summary>
/// The squad window of a player without a squad. The join sheet lists squads to join, either the
/// random suggestions or the results of a search by name; the create sheet takes the new squad's
/// name, description, type, minimum fame and badge and shows the creation cost.
/// </summary>
public class FormSearchJoinCreateSquad : PureForm
{
    /// <summary>
    /// Which of the two groups and tab check boxes is active.
    /// </summary>
    public enum SheetType
    {
        JoinSquad,
        CreateSquad
    }

    /// <summary>
    /// Which join-sheet scroll is visible.
    /// </summary>
    public enum SearchSquadSheetMode
    {
        FindToJoinResults,
        ContainsSearchResults
    }

    public Callback OnCloseCallback;
    public Callback CreateSquadClicked;
    public CallbackSquad ViewSquadClickedCallback;
    /// <summary>
    /// Receives the trimmed search text, which may be empty.
    /// </summary>
    public CallbackS SearchSheetSearchSquadButtonClickedCallback;

    public PureWidget JoinSquadGroup;
    public PureWidget CreateSquadGroup;
    public PureCheckBox JoinSquadButton;
    public PureCheckBox CreateSquadButton;
    public PureFXFLabelWidget JoinSquadButtonText;
    public PureFXFLabelWidget CreateSquadButtonText;

    public PureScrollList FindToJoinScroll;
    public PureScrollList SearchResultsScroll;
    public PureFXFLabelWidget MessagePanelSearchSquadText;
    public PureFXFLabelWidget SearchLbl;
    public PureFXFLabelWidget SearchButtonText;

    public PureFXFLabelWidget NameLbl;
    public PureFXFLabelWidget DescriptionLbl;
    public PureFXFLabelWidget SquadTypeText;
    public PureFXFLabelWidget MinFameText;
    public BadgeWidget Badge;
    public IconValueCostCounter CreateCostCounter;
    public PureFXFLabelWidget CreateSquadButtonHintText;
    public Keyboard InputKeyboard;

    /// <summary>The change of the minimum fame per press.</summary>
    public int MinFameStep = 100;

    private SheetType _currentSheet = SheetType.JoinSquad;
    private SearchSquadSheetMode _searchSheetMode = SearchSquadSheetMode.FindToJoinResults;
    /// <summary>
    /// Decrease stops at 0; increase has no upper bound.
    /// </summary>
    private int _newSquadMinFame;
    /// <summary>
    /// Starts at the enum's default value. NextSquadType_PureMessage finds its place in the
    /// declared values.
    /// </summary>
    private SquadType _newSquadType;

    public SheetType CurrentSheet
    {
        get { return _currentSheet; }
        set
        {
            // The setter keeps the groups and the tab check boxes in step with the sheet.
            _currentSheet = value;
            JoinSquadGroup.Active = value == SheetType.JoinSquad;
            CreateSquadGroup.Active = value == SheetType.CreateSquad;
            JoinSquadButton.IsChecked = value == SheetType.JoinSquad;
            CreateSquadButton.IsChecked = value == SheetType.CreateSquad;
        }
    }

    public SearchSquadSheetMode SearchSheetMode
    {
        get { return _searchSheetMode; }
        set
        {
            _searchSheetMode = value;
            FindToJoinScroll.Active = value == SearchSquadSheetMode.FindToJoinResults;
            SearchResultsScroll.Active = value == SearchSquadSheetMode.ContainsSearchResults;
        }
    }

    public string NewSquadName
    {
        // An unset label reads as empty, never null.
        get { return NameLbl.Text ?? string.Empty; }
    }

    public string NewSquadDescription
    {
        get { return DescriptionLbl.Text ?? string.Empty; }
    }

    public int NewSquadMinFame
    {
        get { return _newSquadMinFame; }
    }

    public SquadType NewSquadType
    {
        get { return _newSquadType; }
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        JoinSquadButtonText.Text = GlobalConstants.FormSearchJoinCreateSquadConstants.JoinSquadButtonText;
        CreateSquadButtonText.Text = GlobalConstants.FormSearchJoinCreateSquadConstants.CreateSquadButtonText;
        SearchButtonText.Text = GlobalConstants.FormSearchJoinCreateSquadConstants.SearchSquadSearchSheetSearchButtonText;
        // A badge is generated only if none is set, so a re-enable keeps the one chosen earlier.
        if (Badge.Badge == null)
        {
            Badge.InitWithBadge(BadgeGenerator.Instance().GetBadge());
        }
        // Shows the current type and minimum fame, which survive disabling and enabling the form.
        UpdateCreateSheetTexts();
    }

    private void UpdateCreateSheetTexts()
    {
        SquadTypeText.Text = L10N.GetLocalizedEnumTypeValueSquadType(_newSquadType);
        MinFameText.Text = PureTextHelper.ToDigitNumber(_newSquadMinFame);
    }

    public void UpdateCreateSquadButton(CostValueType cost)
    {
        // A null cost hides the counter entirely.
        if (cost != null)
        {
            CreateCostCounter.Setup(cost);
            CreateCostCounter.Show();
        }
        else
        {
            CreateCostCounter.Hide();
        }
    }

    /// <summary>
    /// Null results show only the message.
    /// </summary>
    public void UpdateSearchResults(SyncData.SquadInfo[] results, string message)
    {
        // Switches to the results scroll even when there are no results.
        SearchSheetMode = SearchSquadSheetMode.ContainsSearchResults;
        bool empty = results == null || results.Length == 0;
        MessagePanelSearchSquadText.Active = empty;
        // The text is always written but shown only when the list is empty. Example: zero results
        // with "Nothing found" shows that text over an empty list.
        MessagePanelSearchSquadText.Text = message;
        SearchResultsScroll.Refresh(empty ? new List<IScrollItemData>() : results.Cast<IScrollItemData>().ToList());
    }

    /// <summary>
    /// Null while the suggestions are loading. They are shown only while the join sheet is not
    /// showing search results.
    /// </summary>
    public void UpdateFindToJoinResults(SyncData.SquadInfo[] results)
    {
        bool empty = results == null || results.Length == 0;
        FindToJoinScroll.Refresh(empty ? new List<IScrollItemData>() : results.Cast<IScrollItemData>().ToList());
        // In search results mode the suggestion scroll is refilled but stays hidden.
        if (_searchSheetMode == SearchSquadSheetMode.FindToJoinResults)
        {
            FindToJoinScroll.Active = true;
            // The loading text shows only for null. An empty non-null array leaves an empty list
            // with no message.
            MessagePanelSearchSquadText.Active = results == null;
            MessagePanelSearchSquadText.Text = GlobalConstants.DialogStrings.Loading;
        }
    }

    public void ResetScrollsPositions()
    {
        FindToJoinScroll.ResetScroll();
        SearchResultsScroll.ResetScroll();
    }

    /// <summary>
    /// Hides both lists until new results come.
    /// </summary>
    public void DisableScrolls()
    {
        // _searchSheetMode is untouched, so a later UpdateFindToJoinResults makes the suggestions
        // visible again only in suggestions mode.
        FindToJoinScroll.Active = false;
        SearchResultsScroll.Active = false;
    }

    private void SquadItem_PureMessage(object sender)
    {
        // Finds the row through PureScrollListHelper, not FormUtility as the other row handlers
        // here do.
        var item = PureScrollListHelper.FindScrollItem(sender);
        var squad = item == null ? null : item.ScrollItemData as SyncData.SquadInfo;
        if (squad != null && ViewSquadClickedCallback != null)
        {
            ViewSquadClickedCallback(squad);
        }
    }

    private void JoinSquadSheet_PureMessage(object sender)
    {
        CurrentSheet = SheetType.JoinSquad;
    }

    private void CreateSquadSheet_PureMessage(object sender)
    {
        CurrentSheet = SheetType.CreateSquad;
    }

    /// <summary>
    /// Empties the search and goes back to the suggestions.
    /// </summary>
    private void ClearSearch_PureMessage(object sender)
    {
        SearchLbl.Text = string.Empty;
        // The setter shows the suggestions scroll and hides the results, and the next line hides
        // any results message.
        SearchSheetMode = SearchSquadSheetMode.FindToJoinResults;
        MessagePanelSearchSquadText.Active = false;
    }

    private void SearchInput_PureMessage(object sender)
    {
        InputKeyboard.ResetTarget(SearchLbl);
    }

    private void NameInput_PureMessage(object sender)
    {
        InputKeyboard.ResetTarget(NameLbl);
    }

    private void DescriptionInput_PureMessage(object sender)
    {
        InputKeyboard.ResetTarget(DescriptionLbl);
    }

    private void Search_PureMessage(object sender)
    {
        // Example: "  Wolves " becomes "Wolves". Blank text still reaches the callback but does
        // not switch the mode.
        string text = (SearchLbl.Text ?? string.Empty).Trim();
        // A search switches the join sheet from the suggestions to the search results.
        if (text.Length > 0)
        {
            SearchSheetMode = SearchSquadSheetMode.ContainsSearchResults;
        }
        if (SearchSheetSearchSquadButtonClickedCallback != null)
        {
            SearchSheetSearchSquadButtonClickedCallback(text);
        }
    }

    /// <summary>
    /// Steps through the squad types in their order, wrapping round.
    /// </summary>
    private void NextSquadType_PureMessage(object sender)
    {
        // Example: with three values and the second current, index 1 gives the third; from the
        // third, (2 + 1) % 3 = 0 gives the first. A value missing from the list gives index -1, so
        // the first value is chosen.
        var types = (SquadType[])Enum.GetValues(typeof(SquadType));
        int index = Array.IndexOf(types, _newSquadType);
        _newSquadType = types[(index + 1) % types.Length];
        UpdateCreateSheetTexts();
    }

    private void IncreaseMinFame_PureMessage(object sender)
    {
        _newSquadMinFame += MinFameStep;
        UpdateCreateSheetTexts();
    }

    private void DecreaseMinFame_PureMessage(object sender)
    {
        // Example: 50 with a step of 100 gives 0, not -50.
        _newSquadMinFame = Mathf.Max(0, _newSquadMinFame - MinFameStep);
        UpdateCreateSheetTexts();
    }

    private void NextBadge_PureMessage(object sender)
    {
        // The generator tracks the position, so each press changes the shown badge.
        Badge.InitWithBadge(BadgeGenerator.Instance().GetNextBadge());
    }

    private void PreviousBadge_PureMessage(object sender)
    {
        Badge.InitWithBadge(BadgeGenerator.Instance().GetPreviousBadge());
    }

    private void CreateSquad_PureMessage(object sender)
    {
        // Nothing is checked here; the owner reads NewSquadName, NewSquadDescription, NewSquadType
        // and NewSquadMinFame.
        if (CreateSquadClicked != null)
        {
            CreateSquadClicked();
        }
    }

    private void Close_PureMessage(object sender)
    {
        // The form does not close itself; closing is left to the callback.
        if (OnCloseCallback != null)
        {
            OnCloseCallback();
        }
    }
}
