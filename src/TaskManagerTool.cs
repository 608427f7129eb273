/*
 * Drives the task manager form over a shared quest list. When the form is added, its callbacks are
 * hooked up and the update picks a finished, unrewarded quest, locks scrolling and scrolls that
 * quest into view. When the scroll ends, ScrolledToCb marks the quest seen and starts its star
 * animation. StarsAnimationCompleted may then find a completed next quest in the same achievement
 * chain and claim its reward automatically. GetQuestRewardHandler claims rewards, updates the list
 * and runs the update again, while _updatingIsInProcess blocks refreshes until the scroll and
 * animation finish.
 */
using System;
using System.Collections.Generic;
using PureGUI;

public class TaskManagerTool : ToolBase
{
	/// <summary>
	/// The caller's list, changed in place: entries are marked seen or rewarded, and plain quests
	/// are removed once their reward is claimed.
	/// </summary>
	private List<QuestDetails> _quests;

	/// <summary>
	/// Id of the quest being scrolled to, or -1 when there is none; ScrolledToCb reads it once
	/// scrolling finishes.
	/// </summary>
	private int _scrollToId = -1;

	private bool _closeTasksFormClicked = false;

	/// <summary>
	/// Stays false until SetupTool runs; while false, an update with nothing to highlight scrolls
	/// the list back to its first item.
	/// </summary>
	private bool _inited = false;

	/// <summary>
	/// Set only during the tutorial, once the form reports its scroll list is ready; it lets
	/// CheckMarker switch off the highlight.
	/// </summary>
	private bool _scrollInited = false;

	/// <summary>
	/// True from the start of a highlight scroll until the scroll or the star animation ends;
	/// RefreshForm and UpdateFormTaskmanager return early while it is set.
	/// </summary>
	private bool _updatingIsInProcess = false;

	/// <summary>
	/// Quest name that the next update should prefer; it is set after an achievement reward is
	/// claimed or when a chain successor is already complete.
	/// </summary>
	private string _autoClaimName = string.Empty;

	public static Type[] ToolForms = {
		typeof(FormTaskManager)
	};
	
	public TaskManagerTool(MapView view, List<QuestDetails> quests)
		: base(view, true)
	{
		_quests = quests;
	}

	public override void SetupTool()
	{
		base.SetupTool();

		_inited = true;
	}

	/// <summary>
	/// Switches off the form highlight once the tutorial is completed or the scroll list has been
	/// initialized.
	/// </summary>
	public override void CheckMarker()
	{
		if(_isDestroying)
			return;

		if (ClassSingleton<LibModel>.get.TutorialCompleted() || _scrollInited)
			EnableHighlight(FindForm<FormTaskManager>(), false);
	}

	public override void AddChildTool(ToolBase nextTool)
	{
		base.AddChildTool(nextTool);

		CloseMarkerForm();
		nextTool.CheckMarker();
	}

	protected override void OnChildRemoved()
	{
		CheckMarker();

		base.OnChildRemoved();
	}

	/// <summary>
	/// Asks an active MainBuilderTool to check unrewarded achievements before teardown; a repeated
	/// call during destruction returns at once.
	/// </summary>
	public override void Destroy(bool stopAllJobs = false)
	{
		if (_isDestroying) return;

		MainBuilderTool mainBuilderTool = View.ActiveTool as MainBuilderTool;
		if (mainBuilderTool != null)
		{
			mainBuilderTool.CheckUnrewardedAchievements();
		}
	
		CloseMarkerForm();

		base.Destroy();
	}

	public void RefreshForm()
	{
		if (_updatingIsInProcess)
		{
			return;
		}

		FormTaskManager form = FindForm<FormTaskManager>();
		if (form != null)
		{
			form.Refresh(_quests);
		}
	}

	public void UpdateFormTaskmanager()
	{
		if (_updatingIsInProcess)
		{
			return;
		}

		// Clears any earlier target so a stale id is not reused.
		_scrollToId = -1;

		FormTaskManager form = FindForm<FormTaskManager>();
		if (form != null)
		{
			MonoSingleton<SocialAPI>.get.ReportProgress();
			form.Refresh(_quests);
			int qi = -1;

			// With a pending name, only an unseen, finished, unrewarded quest of that name
			// qualifies; otherwise a seen one is preferred over an unseen one. Example: with [A
			// finished unseen, B finished seen], B at index 1 is picked.
			if (!string.IsNullOrEmpty(_autoClaimName))
			{
				qi = _quests.FindIndex(a => a.Name == _autoClaimName && a.Status == QuestStatus.Finished && !a.Rewarded && !a.Seen);
			}
			else
			{
				qi = _quests.FindIndex(a => a.Status == QuestStatus.Finished && !a.Rewarded && a.Seen);
				if (qi == -1)
				{
					qi = _quests.FindIndex(a => a.Status == QuestStatus.Finished && !a.Rewarded && !a.Seen);
				}
			}

			// If no quest matches the pending name, the name is dropped and any unseen, finished,
			// unrewarded quest is used instead.
			if (!string.IsNullOrEmpty(_autoClaimName) && qi == -1)
			{
				_autoClaimName = string.Empty;
				qi = _quests.FindIndex(a => a.Status == QuestStatus.Finished && !a.Rewarded && !a.Seen);
			}

			if (qi == -1)
			{
				form.UnlockScroll();
				if (!_inited)
					form.ScrollToAchievement(0);
			}
			else
			{
				_scrollToId = _quests[qi].Id;
				_updatingIsInProcess = true;

				form.LockScroll();
				// Scrolls a few items above the target so it lands near the middle: with 7 visible
				// items the offset is 2, so index 5 scrolls to 3, and index 1 is clamped to 0.
				int offset = form.AllQuestsScrollList.VisibleItems / 2 - 1;
				qi = Math.Max(qi - offset, 0);
				form.ScrollToAchievement(qi, ScrolledToCb);
			}
		}
	}

	/// <summary>
	/// Runs when the highlight scroll ends. If the target is still unseen, it is marked seen and a
	/// SeeQuestAction runs; if its widget is found, the star animation starts and the method
	/// returns with _updatingIsInProcess still true.
	/// </summary>
	void ScrolledToCb()
	{
		FormTaskManager form = FindForm<FormTaskManager>();
		if(form != null)
		form.AllQuestsScrollList.ResetScrollToCallback();

		int qi = -1;
		qi = _quests.FindIndex(a => a.Id == _scrollToId);

		if (qi != -1)
		{
			_scrollToId = -1;
			if(!_quests[qi].Seen)
			{
				_quests[qi].Seen = true;

				SeeQuestAction action = new SeeQuestAction(_quests[qi].Id);
				ExecuteAction(action, false);

				if (form != null && form.AllQuestsScrollList.ItemsData != null)
				{
					TaskItemWidget item = form.AllQuestsScrollList.GetUsedElementItem(form.AllQuestsScrollList.ItemsData.Find(i => i == _quests[qi])) as TaskItemWidget;
					if (item != null)
					{
						item.AnimateStars(_quests[qi], StarsAnimationCompleted, _quests[qi].Id);
						return;
					}
				}
			}
		}

		// Reached when no animation started: scrolling is unlocked after the tutorial, or the
		// marker is rechecked during it, and then the update ends.
		if (ClassSingleton<LibModel>.get.TutorialCompleted())
		{
			if (form != null)
				form.UnlockScroll();
		}
		else
		{
			CloseMarkerForm();
			CheckMarker();
		}

		_updatingIsInProcess = false;
	}

	/// <summary>
	/// For a quest that is not recommended, looks in the builder's achievement group for the quest
	/// that starts after it. If that quest's progress has already reached its target, the reward
	/// for the finished quest is claimed automatically.
	/// </summary>
	void StarsAnimationCompleted(int questId)
	{
		_autoClaimName = string.Empty;

		_updatingIsInProcess = false;

		bool autoClaim = false;
		FormTaskManager form = FindForm<FormTaskManager>();

		if (form != null)
		{
			int qi = _quests.FindIndex(a => a.Id == questId);
			if (qi != -1)
			{
				QuestDetails quest = _quests[qi];
				MainBuilderTool builderTool = View.ActiveTool as MainBuilderTool;
				if (!quest.IsRecommended && builderTool != null)
				{
					List<QuestDetails> chain = builderTool.GetAchievementGroup(quest);
					if (chain != null)
					{
						// A successor must name this quest in StartAfter (0 never matches) and
						// either share its SortId or not be recommended.
						QuestDetails nextQuest = chain.Find(a => a.StartAfter != 0 && a.StartAfter == questId && (a.SortId == quest.SortId || !a.IsRecommended));
						if (nextQuest != null)
						{
							builderTool.SetProgress(nextQuest);
							if (nextQuest.value_progress == nextQuest.value_target)
							{
								autoClaim = true;
								_autoClaimName = _quests[qi].Name;
							}
						}
					}
				}

                TaskItemWidget item = form.AllQuestsScrollList.GetUsedElementItem(form.AllQuestsScrollList.ItemsData.Find(i => i == quest)) as TaskItemWidget;
                if (item != null)
                {
                    item.Refresh(item.ScrollItemData);
                }
            }

			if (ClassSingleton<LibModel>.get.TutorialCompleted())
			{
				form.UnlockScroll();
			}

			if (autoClaim)
			{
				GetQuestRewardHandler(questId);
			}
		}

		if (!ClassSingleton<LibModel>.get.TutorialCompleted())
		{
			CloseMarkerForm();
			CheckMarker();
		}
	}

	/// <summary>
	/// Subscribes all five form callbacks before showing the form; RemoveAllForms removes the same
	/// five.
	/// </summary>
	public override void AddForm(string type)
	{
		if (type == typeof(FormTaskManager).Name)
		{
			FormTaskManager form = MonoSingleton<GUIBehaviour>.get.FindForm<FormTaskManager>();
			form.OnCloseClickedCallback += OnCloseTasksForm;
			form.GetRewardCallback += GetQuestRewardHandler;
			form.OfferChallengeCallback += OfferChallengeHandler;
			form.OptionalStepCallback += OptionalStepHandler;
			form.OnAllQuestsScrollListInitializedCallback += ScrollInitedHandler;
			Forms.Add(form);
			ShowForm(form);

			if (_quests != null)
			{
				UpdateFormTaskmanager();
			}
		}
	}

	public override void AddAllForms()
	{
		AddForm(typeof(FormTaskManager).Name);
	}

	public override void RemoveAllForms()
	{
		FormTaskManager form = FindForm<FormTaskManager>();
		if (form != null)
		{
			form.OnCloseClickedCallback -= OnCloseTasksForm;
			form.GetRewardCallback -= GetQuestRewardHandler;
			form.OptionalStepCallback -= OptionalStepHandler;
			form.OfferChallengeCallback -= OfferChallengeHandler;
			form.OnAllQuestsScrollListInitializedCallback -= ScrollInitedHandler;

			form.AllQuestsScrollList.ResetScrollToCallback();
		}
	}

	/// <summary>
	/// During the tutorial, if an update is pending when the list finishes initializing, the
	/// scroll-finished step is run directly.
	/// </summary>
	void ScrollInitedHandler()
	{
		if(!ClassSingleton<LibModel>.get.TutorialCompleted())
		{
			_scrollInited = true;
			if (_updatingIsInProcess)
				ScrolledToCb();
		}
	
	}

	protected override void Initialize()
	{
	}

	protected override void UnsubscribeToEvents()
	{
	}

	/// <summary>
	/// Stops repeated close clicks from destroying the tool more than once.
	/// </summary>
	void OnCloseTasksForm()
	{
		if (_closeTasksFormClicked)
			return;

		_closeTasksFormClicked = true;

		Destroy();
	}

	void OptionalStepHandler(int questId)
	{
		ExecuteQuestAction eqa = new ExecuteQuestAction(questId);
		eqa.Execute(false, true, true, true);
	}

	/// <summary>
	/// Sends the challenge to the names of friends that have a non-empty gc_id.
	/// </summary>
	void OfferChallengeHandler(int questId)
	{
		fxLog.Debug(this, "Offer challenge, id=" + questId);
	
        
		List<string> friends = new List<string>();

		foreach (var friend in MonoSingleton<SocialAPI>.get.friends)
		{
			if (!string.IsNullOrEmpty(friend.gc_id))
			{
				friends.Add(friend.name);
			}
		}

		MonoSingleton<SocialAPI>.get.IssueAchievementChallenge(questId.ToString(), friends.ToArray(), GlobalConstants.FormTaskManagerConstants.OfferChallengeText);
	}

    /// <summary>
    /// The local list is updated, the actions are sent and the selection is run again only if the
    /// action succeeds and the form is open.
    /// </summary>
    void GetQuestRewardHandler(int questId)
    {
        GetQuestRewardAction action = new GetQuestRewardAction(questId);
        if (ExecuteAction(action, true))
		{
			FormTaskManager form = FindForm<FormTaskManager>();

			if (form != null)
			{
				for (int i = _quests.Count - 1; i > -1; i--)
				{
					if (_quests[i].Id == questId)
					{
						_quests[i].Rewarded = true;
						_quests[i].IsRecommended = false;
						_quests[i].RecommendedId = 16769023 + questId;
						// Plain quests leave the list. Achievements and undefined types stay, play
						// the reward animation and set the auto-claim name.
						if (_quests[i].Type == QuestType.quest)
						{
							_quests.RemoveAt(i);
						}
						else if (_quests[i].Type == QuestType.achievement || _quests[i].Type == QuestType.undefined)
						{
							StartAnimation(_quests[i]);
							_autoClaimName = _quests[i].Name;

							if (ParentTool is MainBuilderTool)
							{
								(ParentTool as MainBuilderTool).UpdateAchievementAfterReward(_quests[i]);
							}
						}

						break;
					}
				}

				View.SendActions(true);
				// Cleared first so the guard in UpdateFormTaskmanager does not skip this update.
				_updatingIsInProcess = false;
				UpdateFormTaskmanager();
			}
		}
    }

    /// <summary>
    /// Does nothing if the form is closed or the quest has no widget in use.
    /// </summary>
    void StartAnimation(QuestDetails quest)
    {
	    FormTaskManager form = FindForm<FormTaskManager>();
	    if (form == null)
	    {
		    return;
	    }

	    TaskItemWidget item = form.AllQuestsScrollList.GetUsedElementItem(form.AllQuestsScrollList.ItemsData.Find(i => i == quest)) as TaskItemWidget;
	    if (item == null)
	    {
		    return;
	    }
	    MapView.PlaySound2D(quest.GetRewardSound());
	    MonoSingleton<CounterSpriteAnimationController>.get.SetupAndStart(form.RewardAnimationPrefab, item.RewardsCounterSpriteGroup.transform.position, null,
		    string.Format("+{0}", quest.GetRewardString()), null, null, null);
    }
}
