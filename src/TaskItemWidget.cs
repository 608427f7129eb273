/*
 * Fills one scroll-list row from a QuestDetails item, showing either a campaign mission or an
 * achievement-style quest. Refresh first sets the localized static labels and, on its first call,
 * records the full progress-bar width; then it dispatches by quest type to UpdateCampaign or
 * UpdateAchievement. The achievement path reads quest state from LibModel, lays out the progress,
 * reward and claim widgets, and uses ActivateStars for the static star display. AnimateStars
 * separately hands star counts and a completion callback to an optional StarsAnimator on the same
 * object, and OnDisable unhooks that callback. Buttons carry the quest id, or StartAfter, as their
 * content string.
 */
using System.Collections.Generic;
using PureGUI;
using UnityEngine;

[AddComponentMenu("PureGUI/Widgets/TaskItemWidget")]
public class TaskItemWidget : PureScrollItem
{
    public PureWidget DescriptionBox;
    public PureWidget CampaignItemsGroup;
    public PureFXFLabelWidget CampaignMissionId;
    public PureFXFLabelWidget CampaignMissionName;
    public PureFXFLabelWidget CampaignMissionDescription;
    public PureButton CampaignStartButton;
    public SmoothTextCounter AvailableLootMinerals;
    public SmoothTextCounter AvailableLootUranium;
    public IconValueCostCounter AvailableLootCrystal;
    public PureFXFLabelWidget TextCampaignTitleSprite;
    public PureFXFLabelWidget ButtonStartTextSprite;
    public PureFXFLabelWidget RecommendedAchievementTextSprite;
    public PureFXFLabelWidget AchievementsTextSprite;
    public PureWidget AchievementItemsGroup;
    public PureWidget AchievementRewardGroup;
    public PureWidget RecommendedAchievementTextGroup;
    public PureWidget AchievementStar1;
    public PureWidget AchievementStar2;
    public PureWidget AchievementStar3;
    public PureWidget AchievementStar4;
    public PureWidget AchievementStar5;
    public PureWidget AchievementStar1Inactive;
    public PureWidget AchievementStar2Inactive;
    public PureWidget AchievementStar3Inactive;
    public PureWidget AchievementStar4Inactive;
    public PureWidget AchievementStar5Inactive;
    public PureFXFLabelWidget AchievementDescription;
    public PureFXFLabelWidget AchievementTitle;
    public PureButton AchievementClaimRewardButton;
    public PureButton ButtonOfferChallenge;
    public PureFXFLabelWidget AchievementClaimRewardText;
    public PureFXFLabelWidget OfferChallengeButtonText;
    public PureButton AchievementOptionalStepButton;
    public PureFXFLabelWidget AchievementOptionalText;
    public PureWidget Repeatable;
    public PureSprite FinishedRepeatebleSprite;
    public PureSprite NotFinishedRepeatebleSprite;
    public PureSprite AchievementProgress;
    public PureFXFLabelWidget AchievementProgressText;
    public PureFXFLabelWidget AchievementCompleteText;
    public PureFXFLabelWidget AchievementReward;
    public PureSprite AchievementRewardIcon;
    public PureFXFLabelWidget RewardsLabelText;
    public PureWidget RewardsCounterSpriteGroup;
    public int LabelTextOffset;
    public PureWidget StarsGroup;
    private List<PureWidget> _achievementStars;
    private List<PureWidget> _achievementStarsInactive;
    public QuestDetails QuestDetailsItem;
    /// <summary>
    /// Full width of the progress bar; float.MinValue means it has not been measured yet. Refresh
    /// captures it once, before any progress scaling changes the bar.
    /// </summary>
    private float _progressWidth = float.MinValue;
    /// <summary>
    /// Reused cost object for the crystal loot counter; UpdateCampaign rewrites its Cost and Type
    /// on each call.
    /// </summary>
    private CrystalCost _availableLootCrystalCost = new CrystalCost(1, CrystalType.none);

    public static string WidgetName = string.Empty;

    protected override void Awake()
    {
        base.Awake();
        // The lists are built only once and map star indices 0 to 4 to the five star widgets.
        if (_achievementStars == null)
        {
            _achievementStars = new List<PureWidget>
            {
                AchievementStar1, AchievementStar2, AchievementStar3, AchievementStar4, AchievementStar5
            };
        }
        if (_achievementStarsInactive == null)
        {
            _achievementStarsInactive = new List<PureWidget>
            {
                AchievementStar1Inactive, AchievementStar2Inactive, AchievementStar3Inactive, AchievementStar4Inactive, AchievementStar5Inactive
            };
        }
    }

    /// <summary>
    /// Clears the completion callback set by AnimateStars, so the animator no longer holds it after
    /// the row is disabled.
    /// </summary>
    protected override void OnDisable()
    {
        StarsAnimator starsAnimator = GetStarsAnimatorComponent();
        if (starsAnimator != null)
        {
            starsAnimator.OnAnimationCompleted = null;
        }
        base.OnDisable();
    }

    /// <summary>
    /// Each label is optional: null fields are skipped, and the others get their text from
    /// GlobalConstants.
    /// </summary>
    private void LocalizeLocalizableTextSprites()
    {
        if (AchievementCompleteText != null)
        {
            AchievementCompleteText.Text = GlobalConstants.FormEarnRedminsConstants.AchievementCompleted;
        }
        if (AchievementsTextSprite != null)
        {
            AchievementsTextSprite.Text = GlobalConstants.FormTaskManagerConstants.AchievementsText;
        }
        if (RecommendedAchievementTextSprite != null)
        {
            RecommendedAchievementTextSprite.Text = GlobalConstants.FormTaskManagerConstants.RecommendedAchievementText;
        }
        if (RewardsLabelText != null)
        {
            RewardsLabelText.Text = GlobalConstants.FormTaskManagerConstants.RewardsLabelText;
        }
        if (AchievementClaimRewardText != null)
        {
            AchievementClaimRewardText.Text = GlobalConstants.FormEarnRedminsConstants.ClaimButtonText;
        }
        if (AchievementOptionalText != null)
        {
            AchievementOptionalText.Text = GlobalConstants.FormTaskManagerConstants.OptionalButtonText;
        }
        if (TextCampaignTitleSprite != null)
        {
            TextCampaignTitleSprite.Text = GlobalConstants.FormTaskManagerConstants.CampaignLabelText;
        }
        if (ButtonStartTextSprite != null)
        {
            ButtonStartTextSprite.Text = GlobalConstants.FormTaskManagerConstants.StartButtonText;
        }
        if (OfferChallengeButtonText != null)
        {
            OfferChallengeButtonText.Text = GlobalConstants.FormTaskManagerConstants.OfferChallengeButtonText;
        }
    }

    public override void Refresh(IScrollItemData data)
    {
        LocalizeLocalizableTextSprites();
        if (_progressWidth == float.MinValue && AchievementProgress != null)
        {
            _progressWidth = AchievementProgress.Transform.Width;
        }
        // The data must be a QuestDetails. Types other than campaign, earn_redmin and achievement
        // leave the row unchanged apart from the labels.
        QuestDetailsItem = data as QuestDetails;
        switch (QuestDetailsItem.Type)
        {
            case QuestType.campaign:
                UpdateCampaign(QuestDetailsItem);
                break;
            case QuestType.earn_redmin:
            case QuestType.achievement:
                UpdateAchievement(QuestDetailsItem);
                break;
        }
    }

    private void UpdateCampaign(QuestDetails item)
    {
        CampaignItemsGroup.Active = true;
        AchievementItemsGroup.Active = false;
        // The start button carries the quest id as its content string.
        CampaignStartButton.Content.ContentString = item.Id.ToString();
        CampaignMissionId.Text = string.Format(GlobalConstants.TaskNames.MissionIdFormat, item.MissionIdx);
        CampaignMissionName.Text = item.Name;
        CampaignMissionDescription.TextWithColor = item.Description;
        AvailableLootMinerals.CounterValue = item.available_loot_minerals;
        AvailableLootUranium.CounterValue = item.available_loot_uranium;
        AvailableLootCrystal.Active = false;
        // The crystal counter shows cost 1 for an unearned crystal, and 0 when the pve record for
        // this mission has crystal_earned above zero. Cost is reset to 1 first because the same
        // object is reused on every call.
        if (item.available_loot_crystal != CrystalType.none)
        {
            AvailableLootCrystal.Active = true;
            _availableLootCrystalCost.Cost = 1;
            if (ClassSingleton<LibModel>.@get.GetFromOurWorldNoDry("pve", item.Id.ToString(), "crystal_earned") > 0)
            {
                _availableLootCrystalCost.Cost = 0;
            }
            _availableLootCrystalCost.Type = item.available_loot_crystal;
            AvailableLootCrystal.Setup(TextAnchor.MiddleLeft, _availableLootCrystalCost, 1f, default(exSpriteFontStyle), true);
        }
        // Places the mission name just after the id label. For example, an id label at X 10 that
        // is 40 wide, with offset 6, puts the name at 56.
        CampaignMissionName.Transform.X = CampaignMissionId.Transform.X + CampaignMissionId.GetTextWidth() + LabelTextOffset;
        CampaignMissionName.Transform.UpdateTransform();
    }

    private void UpdateAchievement(QuestDetails item)
    {
        ResetStarsZoomAndAlpha();
        if (StarsGroup != null)
        {
            // Stars are hidden for earn_redmin quests and shown for achievements.
            StarsGroup.Active = QuestDetailsItem.Type != QuestType.earn_redmin;
        }
        CampaignItemsGroup.Active = false;
        AchievementItemsGroup.Active = true;
        ButtonOfferChallenge.Active = false;
        AchievementTitle.Text = item.Name;
        AchievementDescription.Text = item.Description;
        RecommendedAchievementTextSprite.Active = item.IsRecommended;
        AchievementsTextSprite.Active = item.first_not_recommended_achievement;
        // Recommended quests shift the achievement group by −30 on Y; the others sit at 0.
        AchievementItemsGroup.Transform.Y = item.IsRecommended ? -30f : 0f;
        AchievementItemsGroup.Transform.UpdateTransform();

        // A quest whose waiting value in the LibModel quests data is above zero shows the finished
        // repeatable sprite instead of the unfinished one.
        bool waiting = ClassSingleton<LibModel>.@get.Get("quests", item.Id.ToString(), "waiting") > 0;
        SetRepeatableValue(item.Repeatable, waiting);
        ActivateStars(item);

        // Progress stays 0 when value_progress is 0 or less, so no division happens. For example,
        // 30 of 120 on a 200-wide bar gives a width of 50.
        float progress = 0f;
        if (item.value_progress > 0)
        {
            progress = item.value_progress / (float)item.value_target;
        }
        AchievementProgress.Transform.Width = _progressWidth * progress;
        AchievementProgress.Transform.UpdateTransform();
        AchievementProgressText.Text = string.Format("{0}/{1}",
            PureTextHelper.ToDigitNumber(item.value_progress),
            PureTextHelper.ToDigitNumber(item.value_target));

        // Defaults are set before the status branches so that values from an earlier Refresh of
        // this row don't carry over.
        AchievementRewardGroup.Active = true;
        AchievementCompleteText.Active = false;
        AchievementClaimRewardButton.Active = false;
        AchievementClaimRewardButton.Enabled = false;
        // Finished but unclaimed: the claim button is enabled and holds the quest id, but it stays
        // hidden for achievement quests that are not yet Seen.
        if (item.Status == QuestStatus.Finished && !item.Rewarded)
        {
            AchievementClaimRewardButton.Active = true;
            if (item.Type == QuestType.achievement && !item.Seen)
            {
                AchievementClaimRewardButton.Active = false;
            }
            AchievementClaimRewardButton.Enabled = true;
            AchievementClaimRewardButton.Content.ContentString = item.Id.ToString();
        }
        else if (item.Status == QuestStatus.Finished && item.Rewarded)
        {
            // Finished and claimed: the reward group is replaced by the completed text.
            AchievementRewardGroup.Active = false;
            AchievementCompleteText.Active = true;
        }
        else if (PlatformHelper.currentPlatform() == Platforms.iphone
                 && MonoSingleton<SocialAPI>.@get.SocialUser.has_gc()
                 && item.Type == QuestType.achievement
                 && item.offer_challenge
                 && item.StartAfter != 0)
        {
            // On iPhone, when the social user's has_gc() is true, an achievement with
            // offer_challenge set and a nonzero StartAfter shows the challenge button, which
            // carries StartAfter.
            ButtonOfferChallenge.Active = true;
            ButtonOfferChallenge.Content.ContentString = item.StartAfter.ToString();
        }

        // The optional step button appears only for unfinished quests whose Type is the enum's
        // default value; otherwise the button and its label are hidden.
        if (item.Status != QuestStatus.Finished && item.Type == default(QuestType))
        {
            AchievementOptionalStepButton.Active = true;
            AchievementOptionalStepButton.Enabled = true;
            AchievementOptionalText.Active = true;
            AchievementOptionalText.Text = GlobalConstants.FormTaskManagerConstants.OptionalButtonText;
            AchievementOptionalStepButton.Content.ContentString = item.Id.ToString();
        }
        else
        {
            AchievementOptionalStepButton.Active = false;
            AchievementOptionalText.Active = false;
        }

        // Only a spice reward is displayed. The lookup key is the enum name as a string, and other
        // reward keys are ignored.
        if (item.reward.ContainsKey(ResourceType.spice.ToString()))
        {
            int spice = item.reward[ResourceType.spice.ToString()];
            AchievementReward.Active = true;
            AchievementReward.Text = PureTextHelper.ToDigitNumber(spice);
        }
        else
        {
            AchievementReward.Active = false;
        }
    }

    /// <summary>
    /// Hides all stars, shows MaxStars outlines, then fills PreviousStars of them, or Stars once
    /// the quest is finished and either rewarded or seen. For example, with MaxStars 3,
    /// PreviousStars 1 and Stars 2, the row shows three outlines with one filled until the quest is
    /// seen, then two filled. All three counts must be at most five, the size of the star lists.
    /// </summary>
    private void ActivateStars(QuestDetails item)
    {
        ResetStarsZoomAndAlpha();
        for (int i = 0; i < _achievementStarsInactive.Count; i++)
        {
            _achievementStarsInactive[i].Active = false;
        }
        for (int i = 0; i < _achievementStars.Count; i++)
        {
            _achievementStars[i].Active = false;
        }
        for (int i = 0; i < item.MaxStars; i++)
        {
            _achievementStarsInactive[i].Active = true;
        }
        int starsToShow = item.PreviousStars;
        if (item.Status == QuestStatus.Finished && (item.Rewarded || item.Seen))
        {
            starsToShow = item.Stars;
        }
        for (int i = 0; i < starsToShow; i++)
        {
            _achievementStars[i].Active = true;
        }
    }

    /// <summary>
    /// The second parameter receives the quest's waiting flag and picks which of the two repeatable
    /// sprites is visible.
    /// </summary>
    private void SetRepeatableValue(bool repeatable, bool finished)
    {
        Repeatable.Active = repeatable;
        FinishedRepeatebleSprite.Active = finished;
        NotFinishedRepeatebleSprite.Active = !finished;
    }

    /// <summary>
    /// Returns null when no StarsAnimator is attached, and every caller then does nothing.
    /// </summary>
    private StarsAnimator GetStarsAnimatorComponent()
    {
        return GetComponent<StarsAnimator>();
    }

    private void ResetStarsZoomAndAlpha()
    {
        StarsAnimator starsAnimator = GetStarsAnimatorComponent();
        if (starsAnimator == null)
        {
            return;
        }
        starsAnimator.ReInit();
    }

    /// <summary>
    /// Passes the previous and current star counts to the animator, and stores the callback as
    /// OnAnimationCompleted with cbParam as AnimationCompletedParam. Without an animator, nothing
    /// is set and the callback is not stored.
    /// </summary>
    public void AnimateStars(QuestDetails questDetails, System.Action<int> starsAnimationCompletedCb, int cbParam)
    {
        StarsAnimator starsAnimator = GetStarsAnimatorComponent();
        if (starsAnimator == null)
        {
            return;
        }
        starsAnimator.SetLastStars(questDetails.PreviousStars);
        starsAnimator.UpdateStars(questDetails.Stars);
        starsAnimator.OnAnimationCompleted = starsAnimationCompletedCb;
        starsAnimator.AnimationCompletedParam = cbParam;
    }
}
