/*
 * Shows the campaign mission list and the details of one selected mission. RefreshCampaign reduces
 * Campaign to campaign-type quests and sorts them by Id. It then flags positions on the quest
 * objects, fills the scroll list and scrolls to the active mission, but only on the first refresh
 * after each enable. SelectMission shows a quest in the detail widget and then refreshes the list.
 * While the form is enabled, scroll offset changes move a background space map at a reduced rate.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using PureGUI;

public class FormCampaign : PureForm
{
    public Callback OnCloseClickedCallback;
    public CallbackI AttackCallback;
    public PureScrollList CampaignScrollList;
    public PureFXFLabelWidget TitleTextSprite;

    public PureWidget CampaignGroup;

    public PureResourceSprite SpaceMapItem;
    public PureWidget SpaceMapGroup;
    public TaskItemWidget SelectedMission;
    public PureFXFLabelWidget SelectedMissionCampaignNameSprite;

	public PureClippingSetup ClippingSetup;

    public PureWidget TotalLoot;

    public PureFXFLabelWidget TotalLootText;
    public PureFXFLabelWidget TotalMineralsCounter;
    public PureFXFLabelWidget TotalUraniumsCounter;
    public PureFXFLabelWidget TotalCrystalsCounter;

    public PureFXFLabelWidget AvailableLootText;
	public PureFXFLabelWidget CampaignLabelText;

    string _campaignName = string.Empty;
    /// <summary>
    /// Keyed by quest Id and cleared then refilled on every RefreshCampaign, so a duplicate Id
    /// within Campaign makes Dictionary.Add throw.
    /// </summary>
    Dictionary<int, QuestDetails> _sortedMissions = new Dictionary<int, QuestDetails>();
    /// <summary>
    /// False until the first RefreshCampaign after enabling; OnDisable resets it so the list
    /// scrolls to the active mission again each time the form opens.
    /// </summary>
    bool _firstOpen = false;

    public List<QuestDetails> Campaign;

    public string CampaignName
    {
        get
        {
            return _campaignName;
        }
        set
        {
            _campaignName = value;
            SelectedMissionCampaignNameSprite.Text = _campaignName;
        }
    }

	[HideInInspector]
	public int SelectedQuestId = -1;

	protected override void OnEnable()
    {
        base.OnEnable();
        LocalizeLocalizableSpritesTexts();

        CampaignScrollList.OnOffsetChanged += new PureCallback(UpdateSpaceMapOffset);
    }

    protected override void OnDisable()
    {
        base.OnDisable();

        _firstOpen = false;
        // Delegate removal matches by target and method, so this new instance removes the one
        // added in OnEnable.
        CampaignScrollList.OnOffsetChanged -= new PureCallback(UpdateSpaceMapOffset);
    }

    void LocalizeLocalizableSpritesTexts()
    {
        CampaignName = GlobalConstants.QuestsTitles.CampaignName;
        TitleTextSprite.Text = GlobalConstants.FormCampaignConstants.TitleText;
		CampaignLabelText.Text = GlobalConstants.FormCampaignConstants.CampaignText;
        AvailableLootText.Text = GlobalConstants.FormCampaignConstants.AvailableLootText;
        TotalLootText.Text = GlobalConstants.FormCampaignConstants.TotalAvailableLootText;
        // Places the campaign name right after the label's rendered text, so it must run after the
        // label text is set above; a different localized label changes this width.
        SelectedMissionCampaignNameSprite.Transform.X = CampaignLabelText.Transform.X + CampaignLabelText.GetTextWidth() + SelectedMission.LabelTextOffset;
        SelectedMissionCampaignNameSprite.Transform.UpdateTransform();

    }

    void Close_PureMessage()
    {
        if (OnCloseClickedCallback != null)
        {
            OnCloseClickedCallback();
        }
    }

    void Attack_PureMessage(object sender)
    {
        PureButton content = sender as PureButton;

        if (AttackCallback != null)
        {
            // The sender must be a PureButton whose content string holds the quest Id as an
            // integer; int.Parse throws otherwise.
            AttackCallback.Invoke(int.Parse(content.Content.ContentString));
        }
    }


    void SelectMissionClicked_PureMessage(object sender)
    {
        // Mission selection is ignored entirely until the tutorial is completed.
        if (ClassSingleton<LibModel>.get.TutorialCompleted() == false)
        {
            return;
        }

        PureButton content = sender as PureButton;

		SelectMission(int.Parse(content.Content.ContentString));
    }

    public void RefreshCampaign()
    {
        if (Campaign == null)
        {
            return;
        }

        _sortedMissions.Clear();

        for (int i = 0; i < Campaign.Count; ++i)
        {
            QuestDetails quest_details = Campaign[i];

            if (quest_details.Type != QuestType.campaign)
            {
                continue;
            }

            _sortedMissions.Add(quest_details.Id, quest_details);
        }

        List<KeyValuePair<int, QuestDetails>> ordered_missions = _sortedMissions.OrderBy(el => el.Key).ToList();

        List<IScrollItemData> missions = new List<IScrollItemData>();
        QuestDetails last_finished_mission = null;

        int index = 0;
        int missionActiveIndex = 0;
        foreach (KeyValuePair<int, QuestDetails> mission in ordered_missions)
        {
            // last_finished_mission is simply the previous mission in Id order; when a mission is
            // Started, that previous one is flagged and the Started mission's position becomes the
            // scroll target, so with several Started missions the last one wins.
            if (mission.Value.Status == QuestStatus.Started && last_finished_mission != null)
            {
                last_finished_mission.last_finished_item = true;
                missionActiveIndex = index;
            }

            index++;

            missions.Add(mission.Value);
            last_finished_mission = mission.Value;
        }
        if (missionActiveIndex == 0 && last_finished_mission != null)
        { // no started mission found: fall back to the last mission in the list
            missionActiveIndex = Mathf.Clamp(index - 1, 0, _sortedMissions.Count - 1);
        }
        // startIndex is 2 for 5 visible items and 1 for 4 or 3; an active mission at position 5
        // with 5 visible gives a scroll target of 5 - 2 = 3, while targets at or before startIndex
        // scroll to 0.
        int startIndex = CampaignScrollList.VisibleItems % 2 != 0 ? CampaignScrollList.VisibleItems / 2 : CampaignScrollList.VisibleItems / 2 - 1;
        if (missionActiveIndex > startIndex)
        {
            missionActiveIndex = Mathf.Clamp(missionActiveIndex - startIndex, 0, int.MaxValue);
        }
        else
        {
            missionActiveIndex = 0;
        }

        if (last_finished_mission != null)
        {
            last_finished_mission.last_item = true;
        }
        
        CampaignScrollList.Refresh(missions);
        if (!_firstOpen)
        {
            // Only the first refresh per enable scrolls, so later refreshes, such as those from
            // SelectMission, keep the current scroll position.
            CampaignScrollList.ScrollTo(missionActiveIndex, false);
            _firstOpen = true;
        }
    }

    void UpdateSpaceMapOffset(object obj)
    {
        float universeScale = 0.05f;
        float offset = 0.0f;

        // The offset arrives as an untyped object and is read through its string form; if it
        // doesn't parse, the map stays where it is.
        if (float.TryParse(obj.ToString(), out offset))
        {
            float spaceMapWidth = SpaceMapItem.Transform.Width;
            float item_call_offset = offset;
            if (CampaignScrollList.OverScroll != 0)
            {
                item_call_offset -= CampaignScrollList.OverScroll / CampaignScrollList.Transform.Width;
            }
            // The map moves opposite to the list by the width it overhangs, scaled by
            // universeScale: map 2000, list 1000, offset 4 gives -(1000) * 4 * 0.05 = -200.
            float actualOffset = -(spaceMapWidth - CampaignScrollList.Transform.Width) * item_call_offset * universeScale;

            SpaceMapItem.Transform.X = actualOffset;
        }
    }

    public void SelectMission(int id)
    {
        if (Campaign == null)
        {
            return;
        }

        if (SelectedMission == null)
        {
            return;
        }

        QuestDetails new_selected_quest = null;

        // Only campaign-type quests can be selected, matching the filter in RefreshCampaign; the
        // first match with the Id is used.
        foreach (QuestDetails mission in Campaign)
        {
            if (mission.Type != QuestType.campaign)
            {
                continue;
            }

            if (mission.Id != id)
            {
                continue;
            }

            new_selected_quest = mission;
            break;
        }

        if (new_selected_quest == null)
        {
            return;
        }

        SelectedMission.Refresh(new_selected_quest);
        SelectedQuestId = new_selected_quest.Id;

		// Rebuilds the list; it scrolls only if this is the first refresh since the form was
		// enabled.
		RefreshCampaign();
    }
}
