/*
 * Runs a quest list window. Refresh sets the list's position and height from whether the first
 * quest is recommended, marks the first non-recommended quest, shows a loading label and passes
 * the quests to the scroll list. When the scroll list reports that it has initialized, the label
 * is hidden and the owner's callback runs. Button messages read an integer id from the pressed
 * button's content string and pass it to the matching callback. The owner can also scroll the list
 * to an index and lock or unlock it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PureGUI;
using UnityEngine;

public class FormTaskManager : PureForm
{
	#region Callbacks
	public CallbackI GetRewardCallback;
	public CallbackI OptionalStepCallback;
	public CallbackI OfferChallengeCallback;
	public Callback OnCloseClickedCallback;
	public Callback OnAllQuestsScrollListInitializedCallback;
	#endregion

	#region PureGUI references
	public PureScrollList AllQuestsScrollList;
	public PureWidget QuestsGroup;
	public PureWidget ScrollButtonsGroup;
	public PureFXFLabelWidget AllQuestsScrollLoadingTextSprite;
	public PureFXFLabelWidget TitleTextSprite;
	public PureClippingSetup ClippingSetup;
	#endregion

	public CounterSpriteAnimation RewardAnimationPrefab;

	// Back up properties. Needed for controlling ScrollList Y position and height when there's no recommended achievement in List.
	public float AllQuestsScrollListDefaultY;
	public float AllQuestsScrollListDefaultHeight;

	protected override void OnEnable()
	{
		base.OnEnable();
		TitleTextSprite.Text = GlobalConstants.FormTaskManagerConstants.TitleText;
		AllQuestsScrollLoadingTextSprite.Text = GlobalConstants.FormTaskManagerConstants.LoadingText;
		// Added here and removed in OnDisable, so repeated enable/disable cycles keep at most one
		// handler attached.
		AllQuestsScrollList.ScrollInitializedCallback += AllQuestsScrollListInitizalized;
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		AllQuestsScrollList.ScrollInitializedCallback -= AllQuestsScrollListInitizalized;
	}

	private void AllQuestsScrollListInitizalized(object obj)
	{
		// Hides the label that Refresh showed while the list was being rebuilt.
		AllQuestsScrollLoadingTextSprite.Active = false;
		if (OnAllQuestsScrollListInitializedCallback != null)
		{
			OnAllQuestsScrollListInitializedCallback();
		}
	}

	public void Refresh(List<QuestDetails> quests)
	{
		// Both helpers write to the same QuestDetails objects before those objects are passed to
		// the scroll list.
		ControlAllQuestsScrollListParametersByRecommendedAchievementExistance(quests);
		ControlFirstNotRecommendedAchievement(quests);

		AllQuestsScrollLoadingTextSprite.Active = true;
		// The two helpers return early on null, but Cast throws ArgumentNullException here when
		// quests is null.
		var castedAchievements = quests.Cast<IScrollItemData>().ToList<IScrollItemData>();
		AllQuestsScrollList.Refresh(castedAchievements);
	}

	/// <summary>
	/// Only the first quest sets the layout. For example, with default Y 100 and height 400, a
	/// non-recommended first quest gives Y 85 and height 430. A null or empty list leaves the
	/// transform as it is.
	/// </summary>
	private void ControlAllQuestsScrollListParametersByRecommendedAchievementExistance(List<QuestDetails> quests)
	{
		if (quests == null || quests.Count == 0)
		{
			return;
		}

		var achievement = quests[0];
		if (!achievement.IsRecommended)
		{
			//move list a little bit down
			AllQuestsScrollList.Transform.Y = AllQuestsScrollListDefaultY - 15f;
			AllQuestsScrollList.Transform.Height = AllQuestsScrollListDefaultHeight + 30f;
		}
		else
		{
			AllQuestsScrollList.Transform.Y = AllQuestsScrollListDefaultY;
			AllQuestsScrollList.Transform.Height = AllQuestsScrollListDefaultHeight;
		}

		// Applies the Y and height set in either branch.
		AllQuestsScrollList.Transform.UpdateTransform();
	}

	/// <summary>
	/// Every quest's flag is written, so flags left from an earlier Refresh are cleared. For
	/// example, [recommended, not, not] becomes [false, true, false], and a list with no
	/// non-recommended quest ends with all flags false.
	/// </summary>
	private void ControlFirstNotRecommendedAchievement(List<QuestDetails> quests)
	{
		if (quests == null)
		{
			return;
		}

		QuestDetails achievement;
		bool make_other_false = false;

		for (int i = 0; i < quests.Count; i++)
		{
			achievement = quests[i];
			if (!achievement.IsRecommended && !make_other_false)
			{
				achievement.first_not_recommended_achievement = true;
				make_other_false = true;
			}
			else
			{
				achievement.first_not_recommended_achievement = false;
			}
		}
	}

	#region messages

	private void Close_PureMessage()
	{
		if (OnCloseClickedCallback != null)
		{
			OnCloseClickedCallback();
		}
	}

	private void GetReward_PureMessage(object sender)
	{
		var button = sender as PureButton;
		int achievementId;

		// Nothing is sent when no callback is set or when the button's content string is not an
		// integer.
		if (GetRewardCallback != null && int.TryParse(button.Content.ContentString, out achievementId))
		{
			GetRewardCallback(achievementId);
		}
	}

	private void OptionalStep_PureMessage(object sender)
	{
		var button = sender as PureButton;
		int achievementId;

		if (OptionalStepCallback != null && int.TryParse(button.Content.ContentString, out achievementId))
		{
			OptionalStepCallback(achievementId);
		}
	}

	private void OfferChallenge_PureMessage(object sender)
	{
		var button = sender as PureButton;
		int challengeId;

		// Reads the challenge id from the button content in the same way as the reward and
		// optional-step handlers.
		if (OfferChallengeCallback != null && int.TryParse(button.Content.ContentString, out challengeId))
		{
			OfferChallengeCallback(challengeId);
		}
	}

	private void ShowAchievements_PureMessage(object sender)
	{
		// Opens the achievement screen through the SocialAPI singleton and passes nothing back to
		// the owner.
		MonoSingleton<SocialAPI>.get.showAchievementGUI();
	}
	#endregion

	public void ScrollToAchievement(int achievementToClaimIndex, Action scrolledCb = null)
	{
		// Passes true as the second argument and forwards the optional callback, which may be
		// null, unchanged.
		AllQuestsScrollList.ScrollTo(achievementToClaimIndex,true ,scrolledCb);
	}

	public void UnlockScroll()
	{
		AllQuestsScrollList.Locked = false;
	}

	public void LockScroll()
	{
		AllQuestsScrollList.Locked = true;
	}
}
