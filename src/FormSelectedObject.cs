using System.Collections.Generic;
using PureGUI;
using UnityEngine;

/// <summary>
/// The panel under a selected map object: its name and a row of action buttons (collect, move,
/// info, upgrade, boost, ...). Each shown button carries its action code as content; a click hands
/// that code to OnButtonClickedCallback. The tools set the texts, costs, timers and states of the
/// buttons by action code; an action that is not shown is ignored.
/// </summary>
public class FormSelectedObject : PureForm
{
    public CallbackObject OnButtonClickedCallback;

    public PureFXFLabelWidget TitleText;

    /// <summary>The action buttons in display order, with their label, cost and icon at the same index.</summary>
    public List<PureButton> Buttons = new List<PureButton>();
    public List<PureFXFLabelWidget> ButtonTexts = new List<PureFXFLabelWidget>();
    public List<IconValueCostCounter> ButtonCostCounters = new List<IconValueCostCounter>();
    public List<PureSprite> ButtonIcons = new List<PureSprite>();

    /// <summary>Fill bar of the reload button and its width when full.</summary>
    public PureSprite ReloadFillSprite;
    public float ReloadFillWidth = 60f;

    private List<string> _availableActions = new List<string>();
    private readonly Dictionary<string, int> _actionIndex = new Dictionary<string, int>();
    private bool _requestCostVisible;

    public List<string> AvailableActions
    {
        get { return _availableActions; }
        set
        {
            _availableActions = value ?? new List<string>();
            SetupButtons();
        }
    }

    /// <summary>
    /// Gives the first buttons the actions in order, each with its default label and no cost, and
    /// hides the rest.
    /// </summary>
    private void SetupButtons()
    {
        _actionIndex.Clear();
        for (int i = 0; i < Buttons.Count; i++)
        {
            PureButton button = Buttons[i];
            if (i >= _availableActions.Count)
            {
                button.Active = false;
                continue;
            }

            string action = _availableActions[i];
            _actionIndex[action] = i;
            button.Active = true;
            if (button.Content == null)
            {
                button.gameObject.AddComponent<PureContent>();
            }
            button.Content.ContentString = action;
            button.Enabled = true;
            button.SetGrayscalesValueForStates(false);

            PureFXFLabelWidget label = GetText(action);
            if (label != null)
            {
                label.Text = GetDefaultText(action);
            }
            IconValueCostCounter counter = GetCostCounter(action);
            if (counter != null)
            {
                counter.Hide();
            }
        }
        if (ReloadFillSprite != null)
        {
            ReloadFillSprite.Active = _actionIndex.ContainsKey(GlobalConstants.ActionNames.Reload);
        }
    }

    private static string GetDefaultText(string action)
    {
        switch (action)
        {
            case GlobalConstants.ActionNames.Collect: return GlobalConstants.FormSelectedObjectConstants.ButtonTextCollect;
            case GlobalConstants.ActionNames.Order: return GlobalConstants.FormSelectedObjectConstants.ButtonTextOrder;
            case GlobalConstants.ActionNames.Upgrade: return GlobalConstants.FormSelectedObjectConstants.ButtonTextUpgrade;
            case GlobalConstants.ActionNames.UpgradeNow: return GlobalConstants.FormSelectedObjectConstants.ButtonTextUpgradeNow;
            case GlobalConstants.ActionNames.Move: return GlobalConstants.FormSelectedObjectConstants.ButtonTextMove;
            case GlobalConstants.ActionNames.Cancel: return GlobalConstants.FormSelectedObjectConstants.ButtonTextCancel;
            case GlobalConstants.ActionNames.Sell: return GlobalConstants.FormSelectedObjectConstants.ButtonTextSell;
            case GlobalConstants.ActionNames.FinishNow: return GlobalConstants.FormSelectedObjectConstants.ButtonTextFinishNow;
            case GlobalConstants.ActionNames.Gather: return GlobalConstants.FormSelectedObjectConstants.ButtonTextGather;
            case GlobalConstants.ActionNames.Repair: return GlobalConstants.FormSelectedObjectConstants.ButtonTextRepair;
            case GlobalConstants.ActionNames.Rearm: return GlobalConstants.FormSelectedObjectConstants.ButtonTextRearm;
            case GlobalConstants.ActionNames.RearmAll: return GlobalConstants.FormSelectedObjectConstants.ButtonTextRearmAll;
            case GlobalConstants.ActionNames.Boost: return GlobalConstants.FormSelectedObjectConstants.ButtonTextBurst;
            case GlobalConstants.ActionNames.Research: return GlobalConstants.FormSelectedObjectConstants.ButtonTextResearch;
            case GlobalConstants.ActionNames.Recharge: return GlobalConstants.FormSelectedObjectConstants.ButtonTextRecharge;
            case GlobalConstants.ActionNames.RechargeAll: return GlobalConstants.FormSelectedObjectConstants.ButtonTextRechargeAll;
            case GlobalConstants.ActionNames.Reload: return GlobalConstants.FormSelectedObjectConstants.ButtonTextReload;
            case GlobalConstants.ActionNames.Create: return GlobalConstants.FormSelectedObjectConstants.ButtonTextCreate;
            case GlobalConstants.ActionNames.StatueReclaim: return GlobalConstants.FormSelectedObjectConstants.ButtonTextReclaim;
            case GlobalConstants.ActionNames.StatueBoost: return GlobalConstants.FormSelectedObjectConstants.ButtonTextStatueBoost;
            case GlobalConstants.ActionNames.Accept: return GlobalConstants.FormSelectedObjectConstants.ButtonTextAccept;
            case GlobalConstants.ActionNames.Refuse: return GlobalConstants.FormSelectedObjectConstants.ButtonTextRefuse;
            case GlobalConstants.ActionNames.SelectRow: return GlobalConstants.FormSelectedObjectConstants.ButtonTextSelectRow;
            case GlobalConstants.ActionNames.RotateRow: return GlobalConstants.FormSelectedObjectConstants.ButtonTextRotateRow;
            case GlobalConstants.ActionNames.Info: return GlobalConstants.FormSelectedObjectConstants.ButtonTextInfo;
            case GlobalConstants.ActionNames.Squad: return GlobalConstants.FormSelectedObjectConstants.ButtonTextSquad;
            case GlobalConstants.ActionNames.Request: return GlobalConstants.FormSelectedObjectConstants.ButtonRequest;
            case GlobalConstants.ActionNames.Reinforce: return GlobalConstants.FormSelectedObjectConstants.ButtonTextReinforce;
            case GlobalConstants.ActionNames.EditBase: return GlobalConstants.FormSelectedObjectConstants.EditBase;
            case GlobalConstants.ActionNames.Delete: return GlobalConstants.FormSelectedObjectConstants.Delete;
            default: return action;
        }
    }

    private PureButton GetButton(string action)
    {
        int index;
        return _actionIndex.TryGetValue(action, out index) ? Buttons[index] : null;
    }

    private PureFXFLabelWidget GetText(string action)
    {
        int index;
        return _actionIndex.TryGetValue(action, out index) && index < ButtonTexts.Count ? ButtonTexts[index] : null;
    }

    private IconValueCostCounter GetCostCounter(string action)
    {
        int index;
        return _actionIndex.TryGetValue(action, out index) && index < ButtonCostCounters.Count ? ButtonCostCounters[index] : null;
    }

    private PureSprite GetIcon(string action)
    {
        int index;
        return _actionIndex.TryGetValue(action, out index) && index < ButtonIcons.Count ? ButtonIcons[index] : null;
    }

    private void SetText(string action, string text)
    {
        PureFXFLabelWidget label = GetText(action);
        if (label != null)
        {
            label.Text = text;
        }
    }

    private void SetIcon(string action, string iconName)
    {
        PureSprite icon = GetIcon(action);
        if (icon != null && !string.IsNullOrEmpty(iconName))
        {
            MonoSingleton<App>.get.AtlasesList.SetupImage(iconName, icon.NormalState.Sprite);
        }
    }

    public void SetTextForSelectedObject(string text)
    {
        TitleText.Text = text;
    }

    /// <summary>
    /// A disabled button is grey and takes no clicks.
    /// </summary>
    public void SetButtonState(bool enable, string action)
    {
        PureButton button = GetButton(action);
        if (button == null)
        {
            return;
        }
        button.Enabled = enable;
        button.SetGrayscalesValueForStates(!enable);
    }

    public void EnableButton(string action)
    {
        SetButtonState(true, action);
    }

    public void DisableButton(string action)
    {
        SetButtonState(false, action);
    }

    /// <summary>
    /// Shows the cost (or the amount gained) of an action on its button; nothing of type none is
    /// shown. A free reinforcement request shows no cost either.
    /// </summary>
    public void SetResourcesForAction(string action, int value, ResourceType type)
    {
        IconValueCostCounter counter = GetCostCounter(action);
        if (counter == null)
        {
            return;
        }
        if (type == ResourceType.none || (action == GlobalConstants.ActionNames.Request && !_requestCostVisible))
        {
            counter.Hide();
            return;
        }
        counter.Setup(value.ToString(), type);
        counter.Show();
    }

    public void SetupFormYPosition(float y)
    {
        Transform.Y = y;
        Transform.UpdateTransform();
    }

    /// <summary>
    /// Stops the form from following the object on screen, so it keeps its own place.
    /// </summary>
    public void DiscardRotationScript()
    {
        var rotation = GetComponent<BubblesRotationForm>();
        if (rotation != null)
        {
            rotation.enabled = false;
        }
    }

    public void UpdateSwitchButton(string text, bool isSwitchedOn, string iconName)
    {
        SetText(GlobalConstants.ActionNames.Switch, text);
        SetIcon(GlobalConstants.ActionNames.Switch, iconName);
    }

    /// <summary>
    /// seconds is the boost time left while boosting, otherwise the length of a new boost.
    /// </summary>
    public void UpdateBoostButton(bool boosting, int seconds)
    {
        SetText(GlobalConstants.ActionNames.Boost, string.Format("{0} {1}",
            boosting ? GlobalConstants.FormSelectedObjectConstants.ButtonTextBoostLeft : GlobalConstants.FormSelectedObjectConstants.ButtonTextBurst,
            FormUtility.FormatSecondsTwoMaxNoZeros(seconds, false)));
        SetButtonState(!boosting, GlobalConstants.ActionNames.Boost);
    }

    public void UpdateStatueBoostButton(bool boosting, int seconds, bool enabled)
    {
        SetText(GlobalConstants.ActionNames.StatueBoost, string.Format("{0} {1}",
            boosting ? GlobalConstants.FormSelectedObjectConstants.ButtonTextBoostLeft : GlobalConstants.FormSelectedObjectConstants.ButtonTextStatueBoost,
            FormUtility.FormatSecondsTwoMaxNoZeros(seconds, false)));
        SetButtonState(enabled && !boosting, GlobalConstants.ActionNames.StatueBoost);
    }

    /// <summary>
    /// requestNow is a paid request made while one is running; only then is the cost shown.
    /// </summary>
    public void UpdateRequestButton(string text, bool requestNow)
    {
        _requestCostVisible = requestNow;
        SetText(GlobalConstants.ActionNames.Request, text);
        if (!requestNow)
        {
            IconValueCostCounter counter = GetCostCounter(GlobalConstants.ActionNames.Request);
            if (counter != null)
            {
                counter.Hide();
            }
        }
    }

    /// <summary>
    /// While a request is being formed the button shows the time left instead of a cost.
    /// </summary>
    public void ShowRequestReinforcementTimer(int seconds)
    {
        SetText(GlobalConstants.ActionNames.Request, FormUtility.FormatSeconds(Mathf.Max(0, seconds), false, true));
        IconValueCostCounter counter = GetCostCounter(GlobalConstants.ActionNames.Request);
        if (counter != null)
        {
            counter.Hide();
        }
    }

    /// <summary>
    /// Brings the cost back when the request is a paid one.
    /// </summary>
    public void HideRequestReinforcementTimer()
    {
        IconValueCostCounter counter = GetCostCounter(GlobalConstants.ActionNames.Request);
        if (counter != null && _requestCostVisible)
        {
            counter.Show();
        }
    }

    public void UpdateCreateButton(string text)
    {
        SetText(GlobalConstants.ActionNames.Create, text);
    }

    public void UpdateUpgradeButton(string text)
    {
        SetText(GlobalConstants.ActionNames.Upgrade, text);
    }

    /// <summary>
    /// Without text and icon the button keeps the finish-now look; a broken heroplace passes the
    /// heal text and icon.
    /// </summary>
    public void SetupFinishNowButton(int spiceNeeded, string iconName, string text, bool heal)
    {
        SetText(GlobalConstants.ActionNames.FinishNow, string.IsNullOrEmpty(text) ? GlobalConstants.FormSelectedObjectConstants.ButtonTextFinishNow : text);
        SetIcon(GlobalConstants.ActionNames.FinishNow, iconName);
        SetResourcesForAction(GlobalConstants.ActionNames.FinishNow, spiceNeeded, ResourceType.spice);
    }

    /// <summary>
    /// fillLevel is 0..1 of the tower's shots; a full tower shows no cost.
    /// </summary>
    public void SetupReloadButton(int cost, ResourceType resource, float fillLevel, bool isFull)
    {
        SetText(GlobalConstants.ActionNames.Reload, isFull ? GlobalConstants.FormSelectedObjectConstants.ButtonTextFullyLoaded : GlobalConstants.FormSelectedObjectConstants.ButtonTextReload);
        SetResourcesForAction(GlobalConstants.ActionNames.Reload, cost, isFull ? ResourceType.none : resource);
        if (ReloadFillSprite != null)
        {
            ReloadFillSprite.Transform.Width = ReloadFillWidth * Mathf.Clamp01(fillLevel);
            ReloadFillSprite.Transform.UpdateTransform();
        }
    }

    public void SetupRechargeAllEnergyButton(int energy)
    {
        SetText(GlobalConstants.ActionNames.RechargeAll, string.Format("{0} +{1}", GlobalConstants.FormSelectedObjectConstants.ButtonTextRechargeAll, energy));
    }

    public void SetupRechargeEnergyButton(int energy)
    {
        SetText(GlobalConstants.ActionNames.Recharge, string.Format("{0} +{1}", GlobalConstants.FormSelectedObjectConstants.ButtonTextRecharge, energy));
    }

    private void ActionButton_PureMessage(object sender)
    {
        var button = sender as PureButton;
        if (button == null || button.Content == null)
        {
            return;
        }
        if (OnButtonClickedCallback != null)
        {
            OnButtonClickedCallback(button.Content.ContentString);
        }
    }
}
