/*
 * Shows one squad's details in a form whose visible parts follow two separate settings:
 * CurrentMode picks the title and whether Join or Save shows, and CurrentContentType picks the
 * members list, the description or the edit panel. Both are read only inside UpdateSquadInfoData,
 * so they must be set before it is called. That method stores the squad, copies its type and
 * minimum fame into private working values and redraws everything; null shows only the loading
 * text. The edit handlers change only the working values and the edit badge, and saving passes the
 * stored squad unchanged, so the owner reads the edits through SquadType, SquadMinFame and
 * GetSquadDescription. Button presses arrive as the *_PureMessage methods and go to the callback
 * fields, each skipped when unset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PureGUI;
using UnityEngine;

/// <summary>
/// A squad's card: name, badge, type, required fame, total fame and either its members (View) or
/// its description, read-only (ViewDescription) or editable with type, minimum fame and badge for
/// the squad's commander (EditDescription). Offers joining, visiting a member and saving the edits.
/// </summary>
public class FormSquadInfo : PureForm
{
    /// <summary>
    /// Read only in UpdateSquadInfoData, where it picks the title and which of Join and Save is
    /// active; it is set apart from CurrentContentType.
    /// </summary>
    public enum Mode
    {
        View,
        ViewDescription,
        EditDescription
    }

    /// <summary>
    /// Picks which one of the three content groups is active; GetSquadDescription also reads it to
    /// decide where the text comes from.
    /// </summary>
    public enum ContentType
    {
        Members,
        Description,
        DescriptionEdit
    }

    public Callback OnCloseCallback;
    public Callback OnBackCallback;
    public CallbackSquad OnJoinSquadCallback;
    public CallbackS OnVisitCallback;
    public CallbackSquad OnSaveSquadEditChangesCallback;

    public PureFXFLabelWidget FormTitleSprite;
    public PureFXFLabelWidget LoadingSprite;
    public PureWidget ContentGroup;

    public PureFXFLabelWidget SquadNameText;
    public PureFXFLabelWidget MembersCountText;
    public PureFXFLabelWidget TotalFameText;
    public PureFXFLabelWidget RequiredFameText;
    public PureFXFLabelWidget SquadTypeText;
    public BadgeWidget Badge;

    public PureWidget MembersGroup;
    public PureScrollList MembersScroll;

    public PureWidget DescriptionGroup;
    public PureFXFLabelWidget DescriptionText;

    public PureWidget DescriptionEditGroup;
    public PureFXFLabelWidget DescriptionEditLbl;
    public PureFXFLabelWidget SquadTypeEditText;
    public PureFXFLabelWidget MinFameEditText;
    public BadgeWidget BadgeEdit;
    public Keyboard InputKeyboard;
    /// <summary>The change of the minimum fame per press.</summary>
    public int MinFameStep = 100;

    public PureButton JoinButton;
    public PureFXFLabelWidget JoinButtonTextSprite;
    public PureButton SaveButton;
    public PureFXFLabelWidget SaveButtonText;
    public PureFXFLabelWidget BackButtonText;

    [HideInInspector]
    public Mode CurrentMode = Mode.View;
    [HideInInspector]
    public ContentType CurrentContentType = ContentType.Members;

    private SyncData.SquadInfo _squad;
    /// <summary>
    /// Working copies of the squad's minimum fame and type: reset from the squad on each
    /// UpdateSquadInfoData, then changed by the edit buttons without touching _squad.
    /// </summary>
    private int _squadMinFame;
    private SquadType _squadType;

    public int SquadMinFame
    {
        get { return _squadMinFame; }
    }

    public SquadType SquadType
    {
        get { return _squadType; }
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        SaveButtonText.Text = GlobalConstants.FormSquadControlConstants.SaveChangesButtonText;
        BackButtonText.Text = GlobalConstants.FormSquadControlConstants.SquadInfoBackButton;
    }

    public string GetSquadName()
    {
        return _squad == null ? string.Empty : _squad.name;
    }

    public string GetSquadDescription()
    {
        // In the edit panel the text comes from the label the keyboard writes into; otherwise it
        // comes from the squad as loaded, empty when none is loaded.
        return CurrentContentType == ContentType.DescriptionEdit
            ? DescriptionEditLbl.Text ?? string.Empty
            : (_squad == null ? string.Empty : _squad.description);
    }

    /// <summary>
    /// Null while the squad is loading: only the loading text shows.
    /// </summary>
    public void UpdateSquadInfoData(SyncData.SquadInfo squad)
    {
        _squad = squad;
        // The loading text and the content are shown one at a time; on null the other widgets keep
        // what the previous squad left in them.
        LoadingSprite.Active = squad == null;
        ContentGroup.Active = squad != null;
        if (squad == null)
        {
            LoadingSprite.Text = GlobalConstants.FormSquadControlConstants.LoadingSquadInfo;
            return;
        }

        FormTitleSprite.Text = CurrentMode == Mode.EditDescription
            ? GlobalConstants.FormSquadControlConstants.EditSquadTitle
            : GlobalConstants.FormSquadControlConstants.ViewSquadTitle;
        SquadNameText.Text = squad.name;
        MembersCountText.Text = string.Format("{0}/{1}", squad.members_count, ConfigConstants.squad_max_members);
        TotalFameText.Text = PureTextHelper.ToDigitNumber(squad.total_fame);
        RequiredFameText.Text = PureTextHelper.ToDigitNumber(squad.min_fame);
        // A second call while editing resets type and minimum fame to the squad's values, dropping
        // edits not yet saved.
        _squadType = (SquadType)squad.type;
        _squadMinFame = squad.min_fame;
        SquadTypeText.Text = L10N.GetLocalizedEnumTypeValueSquadType(_squadType);
        // Without a badge, both badge widgets keep the one shown before.
        if (squad.badge != null)
        {
            Badge.InitWithBadge(squad.badge);
            BadgeEdit.InitWithBadge(squad.badge);
        }

        MembersGroup.Active = CurrentContentType == ContentType.Members;
        DescriptionGroup.Active = CurrentContentType == ContentType.Description;
        DescriptionEditGroup.Active = CurrentContentType == ContentType.DescriptionEdit;
        JoinButton.Active = CurrentMode == Mode.View;
        SaveButton.Active = CurrentMode == Mode.EditDescription;

        // Both labels are refilled from the squad, so a refresh also drops an unsaved description.
        DescriptionText.Text = squad.description ?? string.Empty;
        DescriptionEditLbl.Text = squad.description ?? string.Empty;
        UpdateEditTexts();

        if (CurrentContentType == ContentType.Members)
        {
            MembersScroll.Active = true;
            // Only the members content fills the list; a null members array shows an empty list
            // rather than the rows of an earlier squad.
            MembersScroll.Refresh(squad.members == null ? new List<IScrollItemData>() : squad.members.Cast<IScrollItemData>().ToList());
        }
    }

    private void UpdateEditTexts()
    {
        SquadTypeEditText.Text = L10N.GetLocalizedEnumTypeValueSquadType(_squadType);
        MinFameEditText.Text = PureTextHelper.ToDigitNumber(_squadMinFame);
    }

    public void SetJoinButtonEnabled(bool enabled)
    {
        JoinButton.Enabled = enabled;
        // A disabled Join button is also drawn in grayscale.
        JoinButton.SetGrayscalesValueForStates(!enabled);
    }

    /// <summary>
    /// Hides the members list until the squad's data comes.
    /// </summary>
    public void DisableScroll()
    {
        MembersScroll.Active = false;
    }

    /// <summary>
    /// The click can come from a child widget of a row, so the parents are climbed until a
    /// PureScrollItem is found; rows with separator_text set are skipped.
    /// </summary>
    private void MemberItem_PureMessage(object sender)
    {
        var widget = sender as PureWidget;
        PureTransform t = widget == null ? null : widget.Transform;
        while (t != null && !(t.Widget is PureScrollItem))
        {
            t = t.Parent;
        }
        var member = t == null ? null : (t.Widget as PureScrollItem).ScrollItemData as SyncData.SquadMember;
        if (member != null && member.separator_text == null && OnVisitCallback != null)
        {
            OnVisitCallback(member.uid);
        }
    }

    private void DescriptionInput_PureMessage(object sender)
    {
        InputKeyboard.ResetTarget(DescriptionEditLbl);
    }

    private void NextSquadType_PureMessage(object sender)
    {
        // Steps through the enum's values in declaration order and wraps: with three values, index
        // 2 gives (2 + 1) % 3 = 0. A type not found gives index -1, which moves to the first
        // value.
        var types = (SquadType[])Enum.GetValues(typeof(SquadType));
        int index = Array.IndexOf(types, _squadType);
        _squadType = types[(index + 1) % types.Length];
        UpdateEditTexts();
    }

    private void IncreaseMinFame_PureMessage(object sender)
    {
        // No upper limit is applied here.
        _squadMinFame += MinFameStep;
        UpdateEditTexts();
    }

    private void DecreaseMinFame_PureMessage(object sender)
    {
        // Clamped at zero: with a step of 100, a minimum of 50 becomes 0, not -50.
        _squadMinFame = Mathf.Max(0, _squadMinFame - MinFameStep);
        UpdateEditTexts();
    }

    private void NextBadge_PureMessage(object sender)
    {
        // The badge comes from BadgeGenerator's own sequence; GetNextBadge and GetPreviousBadge
        // take nothing from the squad or from BadgeEdit.
        BadgeEdit.InitWithBadge(BadgeGenerator.Instance().GetNextBadge());
    }

    private void PreviousBadge_PureMessage(object sender)
    {
        BadgeEdit.InitWithBadge(BadgeGenerator.Instance().GetPreviousBadge());
    }

    private void Join_PureMessage(object sender)
    {
        if (OnJoinSquadCallback != null)
        {
            // Passes the stored squad, which is null when none has been loaded.
            OnJoinSquadCallback(_squad);
        }
    }

    private void Save_PureMessage(object sender)
    {
        if (OnSaveSquadEditChangesCallback != null)
        {
            // Passes the squad as loaded; the edited type, minimum fame and description are read
            // through the properties and GetSquadDescription.
            OnSaveSquadEditChangesCallback(_squad);
        }
    }

    private void Back_PureMessage(object sender)
    {
        if (OnBackCallback != null)
        {
            OnBackCallback();
        }
    }

    private void Close_PureMessage(object sender)
    {
        if (OnCloseCallback != null)
        {
            OnCloseCallback();
        }
    }
}
