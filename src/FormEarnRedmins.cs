/*
 * Shows a scrollable list of quests with a loading label that stays visible until the scroll list
 * reports it has initialized. Refresh hides both, and for a non-empty list it subscribes to the
 * scroll's initialized callback, shows both and feeds the quests in as scroll items. The callback
 * then unsubscribes itself and hides the label. Button messages carry a numeric index in the
 * button's content string, which is parsed and forwarded to the reward or optional-step callback.
 */
using System.Collections.Generic;
using System.Linq;
using PureGUI;

public class FormEarnRedmins : PureForm
{
    public CallbackI GetRewardCallback;
    public CallbackI OptionalStepCallback;
    public Callback OnCloseClickedCallback;

    public PureFXFLabelWidget TitleSprite;

    public PureScrollList AllQuestsScrollList;
    public PureFXFLabelWidget AllQuestsScrollLoadingText;
    public PureClippingSetup ClippingSetup;

    public CounterSpriteAnimation RewardAnimationPrefab;

    /// <summary>
    /// Guards against attaching the initialized handler twice when Refresh runs again before the
    /// list has initialized; OnDisable clears it together with the subscription.
    /// </summary>
    private bool _allQuestsScrollListSubscribedToInitialized;

    protected override void OnEnable()
    {
        base.OnEnable();

        TitleSprite.Text = GlobalConstants.FormEarnRedminsConstants.Title;
        AllQuestsScrollLoadingText.Text = GlobalConstants.FormEarnRedminsConstants.LoadingText;
    }

    protected override void OnDisable()
    {
        base.OnDisable();

        UnsubscribeFromAllQuestsScrollListInitialized();
    }

    private void SubscribeToAllQuestsScrollListInitialized()
    {
        if (_allQuestsScrollListSubscribedToInitialized)
            return;

        AllQuestsScrollList.ScrollInitializedCallback += AllQuestsScrollListInitizalized;
        _allQuestsScrollListSubscribedToInitialized = true;
    }

    private void UnsubscribeFromAllQuestsScrollListInitialized()
    {
        AllQuestsScrollList.ScrollInitializedCallback -= AllQuestsScrollListInitizalized;
        _allQuestsScrollListSubscribedToInitialized = false;
    }

    private void AllQuestsScrollListInitizalized(object obj)
    {
        // Unsubscribing first makes the handler react once per Refresh.
        UnsubscribeFromAllQuestsScrollListInitialized();
        AllQuestsScrollLoadingText.Active = false;
    }

    public void Refresh(List<QuestDetails> _quests)
    {
        // With a null or empty quest list both widgets stay hidden, so the loading text is never
        // left showing with nothing to load.
        AllQuestsScrollList.Active = false;
        AllQuestsScrollLoadingText.Active = false;

        if (_quests != null && _quests.Count > 0)
        {
            SubscribeToAllQuestsScrollListInitialized();

            AllQuestsScrollList.Active = true;
            AllQuestsScrollLoadingText.Active = true;

            List<IScrollItemData> list = _quests.Cast<IScrollItemData>().ToList();
            AllQuestsScrollList.Refresh(list);
        }
    }

    public void RefreshVisibleScrollItemsWithTimeCounter()
    {
        // Only items currently in use are refreshed, and only those whose quest has a countdown,
        // so running timers update without rebuilding the whole list.
        HashSet<PureScrollItem> usedItems = AllQuestsScrollList.GetUsedElementItems();
        foreach (PureScrollItem usedItem in usedItems)
        {
            QuestDetails questItemData = usedItem.ScrollItemData as QuestDetails;
            if (questItemData.countdown)
            {
                usedItem.Refresh(usedItem.ScrollItemData);
            }
        }
    }

    public void ScrollAllQuestsTo(int index)
    {
        AllQuestsScrollList.ScrollTo(index, true);
    }

    private void Close_PureMessage()
    {
        if (OnCloseClickedCallback != null)
            OnCloseClickedCallback();
    }

    private void OptionalStep_PureMessage(object sender)
    {
        var button = sender as PureButton;

        int index;
        // A button whose content is "3" calls OptionalStepCallback(3); content that is not an
        // integer calls nothing.
        if (OptionalStepCallback != null && int.TryParse(button.Content.ContentString, out index))
            OptionalStepCallback(index);
    }

    private void GetReward_PureMessage(object sender)
    {
        var button = sender as PureButton;

        int index;
        // Uses the same index parsing as the optional step, so a non-numeric button content is
        // ignored.
        if (GetRewardCallback != null && int.TryParse(button.Content.ContentString, out index))
            GetRewardCallback(index);
    }

    private void ShowAchievements_PureMessage(object sender)
    {
        MonoSingleton<SocialAPI>.get.showAchievementGUI();
    }
}
