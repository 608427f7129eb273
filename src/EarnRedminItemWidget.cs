/*
 * Renders one quest row in a scrolling list from a QuestDetails item. Refresh captures the
 * progress bar's full width once, then UpdateAchievement fills the title and fixed labels. It
 * reads a waiting flag and a target time for the quest from LibModel and shows either a countdown
 * or a progress bar. It then decides which controls appear: the claim button, the optional step
 * button or a completed label. ControlRewardValuesAndVisibility then shows a spice or minerals
 * amount. The optional step button can also be hidden by a public bool method of this class, named
 * in the quest data and found by reflection.
 */
using UnityEngine;
using System.Reflection;
using PureGUI;

[AddComponentMenu("PureGUI/Widgets/EarnRedminItemWidgetInspector")]
public class EarnRedminItemWidget : PureScrollItem
{
	public static string                WidgetName                              = string.Empty;

	/// <summary>
	/// RewardCounter is reset to this style on every refresh. TextUnavailableStyle replaces it only
	/// for a minerals reward with no_changes_reward set.
	/// </summary>
	public exSpriteFontStyle            TextAvailableStyle                      = null;
	public exSpriteFontStyle            TextUnavailableStyle                    = null;
	
	public PureWidget                   AchievementItemsGroup                   = null;
    public PureWidget                   AchievementRewardGroup                  = null;
	public PureFXFLabelWidget           AchievementTitle                        = null;
   
	public PureButton                   AchievementClaimRewardButton            = null;
	public PureFXFLabelWidget           AchievementClaimRewardText              = null;
	public PureButton                   AchievementOptionalStepButton           = null;	
	public PureFXFLabelWidget           AchievementOptionalText                 = null;
    public PureWidget                   Repeatable                              = null;
    public PureSprite                   FinishedRepeatebleSprite                = null;
    public PureSprite                   NotFinishedRepeatebleSprite             = null;

	public PureSprite                   AchievementProgress                     = null;
	public PureFXFLabelWidget           AchievementProgressText                 = null;
	public PureFXFLabelWidget           AchievementCompleteText                 = null;
	public PureFXFLabelWidget           AlwaysVisibleCompleteText               = null;
	public PureSprite		            GemsReward 	                            = null;
	public PureFXFLabelWidget		    RewardText   	                        = null;
	public PureFXFLabelWidget		    RefreshText   	                        = null;
	public PureFXFLabelWidget		    RewardCounter                           = null;
	public PureWidget		            Slider	                                = null;
	public PureFXFLabelWidget           CountdownSprite	                        = null;
	public PureWidget                   CountdownGroup	                        = null;
	public PureWidget                   RewardGroup	                            = null;
	public PureWidget                   MineralsReward	                        = null;

	public QuestDetails                 QuestDetailsItem                        = null;
	
	/// <summary>
	/// float.MinValue marks the width as not yet captured. Refresh later overwrites the bar width,
	/// so reading it again would compound: a 200 wide bar at 0.5 becomes 100, and the next refresh
	/// would scale 100.
	/// </summary>
	private float _progressWidth = float.MinValue;

    public override void Refresh(IScrollItemData data)
	{
		// The bar's width is read only on the first Refresh that finds AchievementProgress set,
		// and is kept as the full-bar reference after that.
		if (_progressWidth == float.MinValue && AchievementProgress != null)
		{
			_progressWidth = AchievementProgress.Transform.Width;
		}

        UpdateAchievement(data as QuestDetails);
	}

	private void UpdateAchievement(QuestDetails item)
	{
		//-------------------------------------------------------------------------------------------
		// description
		AchievementTitle.Text = (string.IsNullOrEmpty(item.Name) ? string.Empty : item.Name) + (string.IsNullOrEmpty(item.Description) ? string.Empty : ("\n" + item.Description));
		AchievementClaimRewardText.Text = GlobalConstants.FormEarnRedminsConstants.ClaimButtonText;
		AchievementCompleteText.Text = GlobalConstants.FormEarnRedminsConstants.AchievementCompleted;
		AlwaysVisibleCompleteText.Text = GlobalConstants.FormEarnRedminsConstants.Completed;

		RewardText.Text = GlobalConstants.FormEarnRedminsConstants.Rewards;
		RefreshText.Text = GlobalConstants.FormEarnRedminsConstants.RefreshIn;

		// The quest counts as waiting when the LibModel value for quests, this id, "waiting" is
		// above zero.
		var wait = ClassSingleton<LibModel>.Get.Get("quests", item.Id.ToString(), "waiting") > 0;
		// A repeatable quest shows the finished sprite while it is waiting as well as when it is
		// finished. A non-repeatable quest shows it only when finished.
		ControlAchievementCompletedCheckboxVisibility(true,  item.Repeatable ? (wait || item.Status == QuestStatus.Finished): item.Status == QuestStatus.Finished);
        float progress = 0.0f;

		// The slider needs has_progress and is hidden only while a countdown is actually running,
		// meaning countdown and wait are both true.
		Slider.Active = (!item.countdown || !wait) && item.has_progress;

        // countdown	
		if (item.countdown && wait)
		{
			// The remaining time is the stored "at" value minus the server time in seconds. With
			// at 1000 and server time 940 it is 60. A negative result hides the group and is
			// clamped to 0 for the text.
			var remainSec = ClassSingleton<LibModel>.Get.Get("quests", item.Id.ToString(), "at") - MonoSingleton<SyncQueue>.Get.serverTimeSec;
            CountdownGroup.Active = remainSec > 0;
			CountdownSprite.Text = FormUtility.FormatSecondsWithoutZeros(Mathf.Clamp(remainSec, 0, int.MaxValue));
		}
		else
		{
			AchievementProgressText.Active = true;
			CountdownGroup.Active = false;
            AchievementProgressText.Text = PureTextHelper.ToDigitNumber(item.value_progress) + "/" + PureTextHelper.ToDigitNumber(item.value_target);

			// progress stays 0 for no progress. With value_progress 3 and value_target 10 it
			// becomes 0.3, and the bar is drawn at 0.3 of the captured width.
			if (item.value_progress > 0)
			{
				progress = (float)item.value_progress / item.value_target;
			}
		}

		// In the countdown branch progress is still 0, so the bar is drawn empty.
		AchievementProgress.Transform.Width = _progressWidth * progress;
        AchievementProgress.Transform.UpdateTransform();

        // These defaults are set before the branches so values from an earlier Refresh do not
        // carry over. The branches below only switch on what they need.
        AchievementRewardGroup.Active      = true;
		AchievementCompleteText.Active     = false;
		AlwaysVisibleCompleteText.Active   = false;

		// if the achieve has only first step: subscribe step 
		if (item.always_visible && !item.Repeatable && item.Status == QuestStatus.Finished && item.Rewarded)
		{
			AchievementOptionalStepButton.Active    = item.optional_step;
			AchievementOptionalStepButton.Enabled   = item.optional_step;
			AchievementOptionalText.Active          = item.optional_step;
			AchievementOptionalText.Text 			= item.button_name;
			// The quest id is stored on the button content so a press can be tied to this quest.
			AchievementOptionalStepButton.Content.ContentString = item.Id.ToString();

			AchievementClaimRewardButton.Active     = false;
			AchievementClaimRewardButton.Enabled    = false;
			AlwaysVisibleCompleteText.Active        = true;
			RewardGroup.Active                      = false;
			return;
		}
		else
		{
			// make claim button visible
			if (item.Status == QuestStatus.Finished && !(item.Rewarded))
			{
				AchievementClaimRewardButton.Active = true;
				AchievementClaimRewardButton.Enabled = true;
				AchievementClaimRewardButton.Content.ContentString = item.Id.ToString();
			}
			// hide claim button, if its rewarded;
			else if (item.Status == QuestStatus.Finished && item.Rewarded)
			{
				AchievementRewardGroup.Active       = false;
				AchievementCompleteText.Active      = true;
				AchievementClaimRewardButton.Active = false;
				AchievementClaimRewardButton.Enabled = false;
			}
			else
			{
				AchievementClaimRewardButton.Active = false;
				AchievementClaimRewardButton.Enabled = false;
			}

			//if not finished ---> show optional button
			if (item.Status != QuestStatus.Finished && !wait)
			{
				AchievementOptionalStepButton.Active    = item.optional_step;
				AchievementOptionalStepButton.Enabled   = item.optional_step;
				AchievementOptionalText.Active          = item.optional_step;
				AchievementOptionalText.Text			= item.button_name;
	            AchievementOptionalStepButton.Content.ContentString = item.Id.ToString();

                if (item.optional_step && !string.IsNullOrEmpty(item.optional_btn_check_method))
                {
                    // GetMethod finds only public methods of the runtime type by name. The method
                    // is invoked with no arguments and its result is cast to bool, so it must
                    // return bool. If it returns true, the button is hidden. If no method matches,
                    // visibility stays as optional_step set it.
                    MethodInfo info = this.GetType().GetMethod(item.optional_btn_check_method);
                    if (info != null)
                    {
                        AchievementOptionalStepButton.Active = !(bool)info.Invoke(this, null);
                    }
                }
			}
			else
			{
				AchievementOptionalStepButton.Active 	= false;
				AchievementOptionalText.Active 		= false;

                // In this branch the reward group stays visible only for a finished quest that is
                // not rewarded and not waiting. The completed text covers every other case.
                AchievementRewardGroup.Active   = !wait && !(item.Status == QuestStatus.Finished && item.Rewarded);
				AchievementCompleteText.Active  = wait || (item.Status == QuestStatus.Finished && item.Rewarded);
			}
		}

        ControlRewardValuesAndVisibility(item);
    }

    /// <summary>
    /// Fits the reflection lookup in UpdateAchievement: public, no parameters, returns bool, so
    /// optional_btn_check_method can name it.
    /// </summary>
    public bool has_messenger()
    {
        return MonoSingleton<SocialAPI>.Get.CanPresentMessageDialog();
    } 

    /// <summary>
    /// Reward keys are the ResourceType names as strings. Spice is checked first, so if both keys
    /// are present spice wins and minerals are not shown.
    /// </summary>
    private void ControlRewardValuesAndVisibility(QuestDetails item)
    {
        RewardCounter.FontStyle = TextAvailableStyle;

        if (item.reward.ContainsKey(ResourceType.spice.ToString()))
        {
            RewardGroup.Active = true;

            int reward = item.reward[ResourceType.spice.ToString()];
            RewardCounter.Active = true;
            RewardCounter.Text = FormUtility.FormatedDigitsToSeparatoredText(reward);
            GemsReward.Active = true;
            MineralsReward.Active = false;
        }
        else if (item.reward.ContainsKey(ResourceType.minerals.ToString()))
        {
            // no_changes_reward only restyles the counter. The amount is still shown.
            if (item.no_changes_reward)
            {
                RewardCounter.FontStyle = TextUnavailableStyle;
            }

            RewardGroup.Active = true;
            int reward = item.reward[ResourceType.minerals.ToString()];
            RewardCounter.Active = true;
            RewardCounter.Text = FormUtility.FormatedDigitsToSeparatoredText(reward);
            GemsReward.Active = false;
            MineralsReward.Active = true;
        }
        else
        {
            // With neither key, the whole reward group is hidden and the counter is left as it
            // was.
            RewardGroup.Active = false;
        }
    }

    /// <summary>
    /// Returns the atlas element name of the reward icon, or an empty string for a null item or for
    /// a sprite, state, atlas or element list that is missing or has index -1. Any item without a
    /// spice key resolves to MineralsReward.
    /// </summary>
    public string GetRewardSpriteIconId(QuestDetails item)
    {
        if (item == null)
        {
            return string.Empty;
        }
        
        PureWidget rewardSprite = item.reward.ContainsKey(ResourceType.spice.ToString()) ? GemsReward : MineralsReward;

        if (rewardSprite == null || rewardSprite.NormalState == null || rewardSprite.NormalState.Sprite == null)
        {
            return string.Empty;
        }

        var servicingSprite = rewardSprite.NormalState.Sprite;

        if (servicingSprite.atlas == null || servicingSprite.index == -1 || servicingSprite.atlas.elements == null)
        {
            return string.Empty;
        }

        return servicingSprite.atlas.elements[servicingSprite.index].name;
    }

	/// <summary>
	/// Repeatable is set from the first argument. Exactly one of the finished and unfinished
	/// sprites is active.
	/// </summary>
	private void ControlAchievementCompletedCheckboxVisibility(bool repeatable,  bool finished)
	{
		Repeatable.Active = repeatable;
		FinishedRepeatebleSprite.Active = finished;
		NotFinishedRepeatebleSprite.Active = !finished;
	}

} // end EarnRedminItemWidget
