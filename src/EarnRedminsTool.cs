/*
 * Runs the quest-reward screen. It keeps the quest list it is given, shows it in FormEarnRedmins,
 * and turns the form's reward and optional-step clicks into actions sent through the view. Quest
 * rewards are reset through the active MainBuilderTool when the tool is built and on every model
 * change. A builder timer refreshes only the time counters of the visible items. Closing the form
 * destroys the tool once, and destruction first asks the main tool to check unrewarded social
 * achievements.
 */
using System.Collections.Generic;

public class EarnRedminsTool : ToolBase
{

    private List<QuestDetails> _quests;

    private bool _closeEarnRedminsFormClicked = false;

    public EarnRedminsTool(MapView view, List<QuestDetails> quests) : base(view)
    {
        // The list is stored, not copied, so the edits made in GetQuestRewardHandler also change
        // the caller's list.
        _quests = quests;
        var mainTool = View.ActiveTool as MainBuilderTool;
        if (mainTool != null)
        {
            mainTool.ResetQuestRewards(_quests);
        }
    }

    public static System.Type[] ToolForms = new System.Type[] { 
        typeof(FormEarnRedmins)
    };

    private void UpdateFormEarnRedmine()
    {
        // With no quest list, nothing is reported and the form is not shown.
        if (_quests == null)
            return;

        SocialAPI.get.ReportProgress();

        var eFrom = FindForm<FormEarnRedmins>();
        if (eFrom != null)
        {
            ShowForm(eFrom);
            eFrom.Refresh(_quests);
        }
    }

    public override void AddForm(string type)
    {
        if (type == typeof(FormEarnRedmins).Name)
        {
            // The three subscriptions made here are removed again in RemoveAllForms, so the two
            // lists must be kept in step.
            FormEarnRedmins eForm = GUIBehaviour.get.FindForm<FormEarnRedmins>();
            eForm.OnCloseClickedCallback += OnCloseEarnRedminsForm;
            eForm.OptionalStepCallback += OptionalStepHandler;
            eForm.GetRewardCallback += GetQuestRewardHandler;
            Forms.Add(eForm);
            UpdateFormEarnRedmine();
        }
    }

    public override void AddAllForms()
    {
        AddForm(typeof(FormEarnRedmins).Name);
    }

    public override void RemoveAllForms()
    {
        var form = FindForm<FormEarnRedmins>();
        if (form != null)
        {
            form.OnCloseClickedCallback -= OnCloseEarnRedminsForm;
            form.OptionalStepCallback -= OptionalStepHandler;
            form.GetRewardCallback -= GetQuestRewardHandler;
        }
    }

	void UpdateItemsOnly()
	{
		FormEarnRedmins formeEarnRedmins = FindForm<FormEarnRedmins>();
		if (formeEarnRedmins != null)
		{
			formeEarnRedmins.RefreshVisibleScrollItemsWithTimeCounter();
		}
	}

    /// <summary>
    /// This needs View to be a BuilderMapView; UnsubscribeToEvents removes the same two handlers.
    /// </summary>
    protected override void Initialize()
    {
		(View as BuilderMapView).BuilderTimer += UpdateItemsOnly;
        LibModel.get.ModelChangedCallback += OnModelChanged;
    }

    protected override void UnsubscribeToEvents()
    {
		(View as BuilderMapView).BuilderTimer -= UpdateItemsOnly;
        LibModel.get.ModelChangedCallback -= OnModelChanged;
    }

    void OnCloseEarnRedminsForm()
    {
        // Repeated close clicks reach Destroy only once.
        if (_closeEarnRedminsFormClicked)
            return;

        _closeEarnRedminsFormClicked = true;
        Destroy();
    }

    void OptionalStepHandler(int questId)
    {
        if (ExecuteQuestWithId(questId))
        {
            View.SendActions();
            SocialConnectionHelper.get.ShowConnectionDialogIfNeeded();
        }
    }

    void GetQuestRewardHandler(int questId)
    {
        // This becomes true when UpdateAchievementAfterReward returns true, and then the list is
        // not scrolled back to the top.
        bool sortWithResetAchievement = false;
        GetQuestRewardAction action = new GetQuestRewardAction(questId);
        if (ExecuteAction(action))
        {
            var formEarnRedmins = FindForm<FormEarnRedmins>();
            if (formEarnRedmins != null)
            {
                // Walking backwards lets RemoveAt drop the match without shifting any index still
                // to be visited, and the loop stops at the first quest with this id. For example,
                // claiming a plain quest removes it, while a daily quest stays in the list, marked
                // Rewarded and no longer recommended.
                for (int i = _quests.Count - 1; i > -1; --i)
                {
                    if (_quests[i].Id == questId)
                    {
                        _quests[i].Rewarded = true;
                        _quests[i].IsRecommended = false;
                        _quests[i].RecommendedId = 16769023 + questId;
                        if (_quests[i].Type == QuestType.quest)
                        {
                            _quests.RemoveAt(i);
                        }
                        else if (_quests[i].Type == QuestType.daily || _quests[i].Type == QuestType.achievement)
                        {
                            StartAnimation(_quests[i]);

                            if (ParentTool is MainBuilderTool)
                                sortWithResetAchievement = (ParentTool as MainBuilderTool).UpdateAchievementAfterReward(_quests[i]);
                        }
                        break;
                    }
                }

                // Actions are sent and the form is refreshed only when the reward action ran and
                // the form is open.
                View.SendActions();

                formEarnRedmins.Refresh(_quests);
                if (_quests.Count > 0 && !sortWithResetAchievement)
                    formEarnRedmins.ScrollAllQuestsTo(0);
            }
        }
    }

    void OnModelChanged(Changes chs)
    {
        var mainTool = View.ActiveTool as MainBuilderTool;
        if (mainTool != null)
        {
            mainTool.ResetQuestRewards(_quests);
        }
    }

    public override void Destroy(bool stopAllJobs = false)
    {
        // A second Destroy call returns here, so the social achievement check runs only once.
        if (_isDestroying)
            return;

        var mainTool = View.ActiveTool as MainBuilderTool;
        if (mainTool != null)
        {
            mainTool.CheckUnrewardedSocialAchievements();
        }

        base.Destroy(stopAllJobs);
    }

    void StartAnimation(QuestDetails quest)
    {
        var formEarnRedmins = FindForm<FormEarnRedmins>();
        if (formEarnRedmins == null)
            return;

        // This finds the widget bound to this exact quest object; if the quest's row has no
        // widget, no sound or animation plays.
        var widget = formEarnRedmins.AllQuestsScrollList.GetUsedElementItem(formEarnRedmins.AllQuestsScrollList.ItemsData.Find(i => i == quest)) as EarnRedminItemWidget;
        if (widget == null)
            return;

        MapView.PlaySound2D(quest.GetRewardSound());
        CounterSpriteAnimationController.get.SetupAndStart(
               formEarnRedmins.RewardAnimationPrefab,
               widget.RewardGroup.transform.position,
               null,
			   string.Format("+{0}", quest.GetRewardString()),
               widget.GetRewardSpriteIconId(quest));
    }
}
