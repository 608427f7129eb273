/*
 * Runs the asteroid campaign map mode. It hooks its handlers into the UI forms it owns, reacts to
 * taps on asteroids and to the home, battle-log and scan buttons, and starts a scan for an attack
 * target. AddForm and RemoveAllForms attach and detach the same form handlers, and Initialize and
 * UnsubscribeToEvents do the same for camera and builder-timer events. A scan runs
 * ScanClickedHandler, then ExecuteScanAction, which checks the ScanAction first. Depending on the
 * result it starts the scan, asks to confirm losing a shield, hands a resource shortage to the
 * active tool, or shows an error. Two click flags block repeated clicks until ResetFlags clears
 * them.
 */
using System.Collections.Generic;
using UnityEngine;
public class AsteroidsCampaignTool : ToolBase
{
    /// <summary>
    /// Set when the shield-loss prompt is accepted, so a second Yes is ignored until ResetFlags
    /// clears it.
    /// </summary>
    private bool _approveScanClicked;
    private MapObject _selectedObject;
    /// <summary>
    /// Blocks re-entry into ScanClickedHandler until ExecuteScanAction or OnCancel clears it
    /// through ResetFlags.
    /// </summary>
    private bool _scanClicked;
    /// <summary>
    /// Pending scan created by ScanClickedHandler and run again by OnApproveScan after the user
    /// accepts losing the shield.
    /// </summary>
    private ScanAction _action;
    /// <summary>
    /// Cleared while the battle-log forms load asynchronously so repeated clicks start only one
    /// load; the load callback sets it back.
    /// </summary>
    private bool _clickAllowed = true;
    public AsteroidsCampaignTool(MapView view)
        : base(view, true)
    {
        // Tells the base tool that this class handles the back action itself through BackHandler.
        _supportOwnBackHandler = true;
    }

    /// <summary>
    /// Closes one dialog per back press, in fixed priority: beginners help, message box, yes/no
    /// prompt, buy-for-spice. A form counts only when it exists and its widget is active. When none
    /// is open, back returns to the home city view.
    /// </summary>
    public override void BackHandler()
    {
        var formBeginners = this.FindForm<FormMessageForBeginners>();
        
        if (formBeginners != null && formBeginners.Widget.Active)
        {
            FormBeginnersHelpClose();
            return;
        }
        
        var formMessageBox = this.FindForm<FormMessageBox>();
        if (formMessageBox != null && formMessageBox.Widget.Active)
        {
            CloseMessageBoxHandler(null);
            return;
        }
        var formYesNo = this.FindForm<FormMessageBoxYesNo>();
        if (formYesNo != null && formYesNo.Widget.Active)
        {
            OnCancel();
            return;
        }
        var formBuySpice = this.FindForm<FormBuyForSpice>();
        if (formBuySpice != null && formBuySpice.Widget.Active)
        {
            BuyForSpiceCloseHandler();
            return;
        }
        ReturnHomeHandler();
    }

    /// <summary>
    /// Maps a form type name to the instance GUIBehaviour finds, registers it in Forms and attaches
    /// this tool's handlers. The message box, buy, yes/no and beginners forms are registered
    /// without being shown; ShowForm displays them later. Names that match no branch are ignored.
    /// </summary>
    public override void AddForm(string type)
    {
        if (type == typeof(FormMessages).Name)
        {
            var oportunityScreen = GUIBehaviour.get.FindForm<FormMessages>();
            Forms.Add(oportunityScreen);
            ShowForm(oportunityScreen);
        }
        else if (type == typeof(FormWebSettingsButton).Name)
        {
            var settingsScreen = GUIBehaviour.get.FindForm<FormWebSettingsButton>();
            if (settingsScreen != null)
            {
                Forms.Add(settingsScreen);
                settingsScreen.FullScreenButtonClickedCallback += FullScreenHandler;
                settingsScreen.OnSoundControlButtonClickedCallback += OnSoundControlButtonClickedHandler;
                ShowForm(settingsScreen);
            }
        }
        else if (type == typeof(FormCampaignAsteroidsButtons).Name)
        {
            var buttonScreen = GUIBehaviour.get.FindForm<FormCampaignAsteroidsButtons>();
            if (buttonScreen != null)
            {
                Forms.Add(buttonScreen);
                buttonScreen.HomeClickedCallback += ReturnHomeHandler;
                buttonScreen.BattleLogClickedCallback += BattleLogClickedHandler;
                buttonScreen.FightClickedCallback += ScanClickedHandler;
                ShowForm(buttonScreen);
                // Refreshes the new button form at once so its gray state, scan cost and
                // unseen-attack badge match the current model.
                UpdateBattleLogAndScanButton();
                UpdateAttacksCounter();
            }
        }
        else if (type == typeof(FormMessageBox).Name)
        {
            var msgScreen = GUIBehaviour.get.FindForm<FormMessageBox>();
            msgScreen.OnClose += CloseMessageBoxHandler;
            msgScreen.OnOk += OkMessageBoxHandler;
            Forms.Add(msgScreen);
        }
        else if (type == typeof(FormBuyForSpice).Name)
        {
            var buyScreen = GUIBehaviour.get.FindForm<FormBuyForSpice>();
            buyScreen.OnCloseClickedCallback += CloseBuyForSpiceHandler;
            buyScreen.OnBuySpiceCallback += BuyForSpiceHandler;
            Forms.Add(buyScreen);
        }
        else if (type == typeof(FormMessageBoxYesNo).Name)
        {
            var msgScreenYesNo =  GUIBehaviour.get.FindForm<FormMessageBoxYesNo>();
            msgScreenYesNo.YesCallback += YesHandler;
            msgScreenYesNo.NoCallback += OnCancel;
            Forms.Add(msgScreenYesNo);
        }
        else if (type == typeof(FormMessageForBeginners).Name)
        {
            // The beginners help form is registered only when this feature check passes; otherwise
            // it stays out of Forms.
            if (!Feature.BeginnersHelpLimitMessage())
            {
                return;
            }
            var msgScreenBeginners =  GUIBehaviour.get.FindForm<FormMessageForBeginners>();
            msgScreenBeginners.OnClose += FormBeginnersHelpClose;
            msgScreenBeginners.OnOk += FormBeginnersHelpOk;
            Forms.Add(msgScreenBeginners);
        }
    }

    /// <summary>
    /// Adds every form this tool uses except FormWebSettingsButton, which is added only by a direct
    /// AddForm call with its name.
    /// </summary>
    public override void AddAllForms()
    {
        AddForm(typeof(FormMessages).Name);
        AddForm(typeof(FormCampaignAsteroidsButtons).Name);
        AddForm(typeof(FormMessageBox).Name);
        AddForm(typeof(FormBuyForSpice).Name);
        AddForm(typeof(FormMessageBoxYesNo).Name);
        AddForm(typeof(FormMessageForBeginners).Name);
    }

    /// <summary>
    /// Detaches the handlers that AddForm attached, so a form that stays alive stops calling into
    /// this tool. Forms that are not found are skipped, and FormMessages needs nothing because
    /// AddForm attached no handlers to it.
    /// </summary>
    public override void RemoveAllForms()
    {
        var formWebSettings = this.FindForm<FormWebSettingsButton>();
        if (formWebSettings != null)
        {
            formWebSettings.FullScreenButtonClickedCallback -= FullScreenHandler;
            formWebSettings.OnSoundControlButtonClickedCallback -= OnSoundControlButtonClickedHandler;
        }

        var formCampaignButtons = this.FindForm<FormCampaignAsteroidsButtons>();
        if (formCampaignButtons != null)
        {
            formCampaignButtons.HomeClickedCallback -= ReturnHomeHandler;
            formCampaignButtons.BattleLogClickedCallback -= BattleLogClickedHandler;
            formCampaignButtons.FightClickedCallback -= ScanClickedHandler;
        }

        var formMessageBox = this.FindForm<FormMessageBox>();
        if (formMessageBox != null)
        {
            formMessageBox.OnOk -= OkMessageBoxHandler;
            formMessageBox.OnClose -= CloseMessageBoxHandler;
        }

        var buyScreen = this.FindForm<FormBuyForSpice>();
        if (buyScreen != null)
        {
            buyScreen.OnCloseClickedCallback -= CloseBuyForSpiceHandler;
            buyScreen.OnBuySpiceCallback -= BuyForSpiceHandler;
        }

        var formMessageBoxYesNo = this.FindForm<FormMessageBoxYesNo>();
        if (formMessageBoxYesNo != null)
        {
            formMessageBoxYesNo.YesCallback -= YesHandler;
            formMessageBoxYesNo.NoCallback -= OnCancel;
        }

        var msgScreenBeginners =  this.FindForm<FormMessageForBeginners>();
        if (msgScreenBeginners != null)
        {
            msgScreenBeginners.OnClose -= FormBeginnersHelpClose;
            msgScreenBeginners.OnOk -= FormBeginnersHelpOk;
        }
    }

    /// <summary>
    /// Counts attacks whose seen flag is false and shows that number on the battle-log button. For
    /// example, three attacks with one seen give 2. A null attack list gives 0.
    /// </summary>
    void UpdateAttacksCounter()
    {
        var campaignButtons = this.FindForm<FormCampaignAsteroidsButtons>();
        if (campaignButtons == null)
        {
            return;
        }
        var newCounter = 0;
        if (LibModel.get.Attacks != null)
        {
            for (var i = 0; i < LibModel.get.Attacks.Length; i++)
            {
                if (!LibModel.get.Attacks[i].seen)
                {
                    newCounter++;
                }
            }
        }
        campaignButtons.SetNumberOfNewAttacks(newCounter);
    }

    public void UpdateBattleLogAndScanButton()
    {
        var campaignButtons = this.FindForm<FormCampaignAsteroidsButtons>();
        if (campaignButtons == null)
        {
            return;
        }
        var pvpCheckResultAction = CheckPVPAvailable();
        // Any non-empty result text means PvP is unavailable right now, so the scan cost and
        // battle-log button are both drawn gray.
        var gray = !string.IsNullOrEmpty(pvpCheckResultAction.Result);
        UpdateScanCost(gray);
        campaignButtons.SetBattleLogButtonGray(gray);
    }

    /// <summary>
    /// Ok resets only the form and widget highlights. FormBeginnersHelpClose also closes the marker
    /// form and resets the highlighted class and action.
    /// </summary>
    void FormBeginnersHelpOk()
    {
        var formMessageForBeginners = this.FindForm<FormMessageForBeginners>();
        if (formMessageForBeginners != null)
        {
            View.ResetHighglightFormsAndWidgets();
            CloseForm(formMessageForBeginners);
        }
    }

    void FormBeginnersHelpClose()
    {
        CloseMarkerForm();
        View.ResetHighlightClassAndAction();
        CloseForm(this.FindForm<FormMessageForBeginners>());
    }

    /// <summary>
    /// Builds a throwaway ScanAction and calls Execute(true), the same check call ExecuteScanAction
    /// makes before the real run, only to read ScanCost. The label keeps its old cost when none
    /// comes back.
    /// </summary>
    void UpdateScanCost(bool gray)
    {
        var campaignButtons = this.FindForm<FormCampaignAsteroidsButtons>();
        if (campaignButtons != null)
        {
            var action = new ScanAction(CampaignActionType.asteroids, null, MapType.attack);
            action.Execute(true);
            var cost = action.ScanCost;
            if (cost != null)
            {
                campaignButtons.SetScanCost(cost, gray);
            }
        }
    }

    /// <summary>
    /// Ignored while a child tool is open. Values are compared by their string form. ApproveScan
    /// continues the pending scan. Any other value connects to Facebook without a dialog and closes
    /// the prompt.
    /// </summary>
    void YesHandler(object param)
    {
        if (ChildTool != null)
        {
            return;
        }
        if (param.ToString() == ScanYesParam.ApproveScan.ToString())
        {
            OnApproveScan();
        }
        else
        { 
            SocialConnectionHelper.get.ConnectToFacebookWithoutDialog();
            CloseMessageBoxForm();
        }
    }

    void OnApproveScan()
    {
        CloseMessageBoxForm();

        // Ignores a repeated confirmation; ExecuteScanAction clears the flag again when it runs.
        if (_approveScanClicked)
        {
            return;
        }
        _approveScanClicked = true;

        if (_action == null)
        {
            this.Destroy();
        }
        _action.SetCheckShield(MapType.neighbour);
        ExecuteScanAction();
    }

    /// <summary>
    /// Ignored while a child tool is open. Otherwise it closes the yes/no prompt and clears both
    /// click flags so the scan button works again.
    /// </summary>
    void OnCancel()
    {
        if (ChildTool != null)
        {
            return;
        }
        CloseMessageBoxForm();
        ResetFlags();
    }

    void CloseMessageBoxForm()
    {
        var messageBoxYesNo = this.FindForm<FormMessageBoxYesNo>();
        CloseForm(messageBoxYesNo);
    }

    /// <summary>
    /// Subscribes to asteroid touches and bubble clicks, to mouse-move highlighting when that
    /// feature is on, and to the builder timer. UnsubscribeToEvents undoes the camera and timer
    /// parts, and Destroy undoes the asteroid part.
    /// </summary>
    protected override void Initialize()
    {
        SubscribeToHitsEvents();
        if (Feature.MapObjectHighlightUnderMouse())
        {
            GameCamera.get.dragControl.OnMouseMoveCallback += ControlHighlightOnMouseMove;
        }
        (View as BuilderMapView).BuilderTimer += BuilderTimerHandler;
    }
    
    protected override void UnsubscribeToEvents()
    {
        // Detaches from the camera only when its singleton exists at unsubscribe time.
        if (GameCamera.isInstantinated)
        {
            GameCamera.get.dragControl.OnMouseMoveCallback -= ControlHighlightOnMouseMove;
        }
        (View as BuilderMapView).BuilderTimer -= BuilderTimerHandler;
    }

    protected override void BuilderTimerHandler()
    {
        // The beginners help highlight is checked only after the tutorial is complete and while
        // the user level is at most 999.
        if (LibModel.get.TutorialCompleted() && UserInfo.get.level <= 999)
        {
            CheckBeginnersHelpHighlight();
        }
    }

    public override void AddChildTool(ToolBase nextTool)
    {
        // Closes the beginners help before another tool opens on top of this one.
        CloseForm(this.FindForm<FormMessageForBeginners>());
        base.AddChildTool(nextTool);
    }

    private void SubscribeToHitsEvents()
    {
        Asteroid asteroid =  null;
        // Every object in View.Asteroids gets the touch handler; only those that are an Asteroid
        // also get the bubble-click handler.
        foreach (var obj in View.Asteroids)
        {
            obj.ObjTouched += ObjTouchedHandler;
            asteroid = obj as Asteroid;
            if (asteroid !=  null)
            {
                asteroid.OnAsteroidBubbleClickedCallback += AsteroidOnClickHandler;
            }
        }
    }


    private void UnsubscribeToHitsEvents()
    {
        Asteroid asteroid = null;
        foreach (var obj in View.Asteroids)
        {
            obj.ObjTouched -= ObjTouchedHandler;
            asteroid = obj as Asteroid;
            if (asteroid != null)
            {
                asteroid.OnAsteroidBubbleClickedCallback -= AsteroidOnClickHandler;
            }
        }
    }

    /// <summary>
    /// Moves the selection. It clears the previous object's Selected flag, points the camera at the
    /// touched object when it has a GameObject, then marks and remembers the new object.
    /// </summary>
    private void ObjTouchedHandler(MapObject obj)
    {
        DeselectLastSelectedObject();
        if (obj.GameObject != null)
        {
            TargetWatcher.get.SetTarget(obj.GameObject.transform, true, false, 0.75f);
        }
        obj.Selected = true;
        _selectedObject = obj;
    }

    /// <summary>
    /// The reference is kept; only its Selected flag is cleared.
    /// </summary>
    private void DeselectLastSelectedObject()
    {
        if (_selectedObject == null)
        {
            return;
        }
        _selectedObject.Selected = false;
    }

    void FullScreenHandler()
    {
        FullScreenManager.get.ToggleFullscreen();
    }

    void OnSoundControlButtonClickedHandler(bool soundOn)
    {
        WebSoundController.SoundOn = soundOn;
    }

    void ReturnHomeHandler()
    {
        // Does nothing when the App singleton or its city map view is unavailable.
        if (!App.isInstantinated || App.get.CityMapView == null)
        {
            return;
        }
        App.get.CityMapView.BackToMainBuilderMode();
    }

    /// <summary>
    /// Checks run in order: GUI exists, PvP is available, login check passes, no load is pending.
    /// The ScanAndHistoryTool forms then load asynchronously. When loading finishes, clicks are
    /// re-enabled, the new-attack badge is turned off, and any current child tool is replaced by a
    /// new ScanAndHistoryTool.
    /// </summary>
    void BattleLogClickedHandler()
    {
        if (!GUIBehaviour.isInstantinated)
        {
            return;
        }
        if (!CheckPVP())
        {
            return;
        }
        if (!OpenLoginCheck())
        {
            return;
        }
        if (!_clickAllowed)
        {
            return;
        }
        _clickAllowed = false;
        GUIBehaviour.get.FindFormsAsync(ScanAndHistoryTool.ToolForms, () =>
                                             {
            _clickAllowed = true;
            var campaignButtons = this.FindForm<FormCampaignAsteroidsButtons>();
            if (campaignButtons != null)
            {
                campaignButtons.DisableBattleLogCounter();
            }
            
            RemoveChildTool(false);
            var tool = new ScanAndHistoryTool(View, false);
            tool.SetupTool();
            AddChildTool(tool);
        });
    }

    /// <summary>
    /// Returns true when PvP is available. Otherwise it shows the reason in a highlight dialog with
    /// the multiplayer title. It then calls BuilderTimerHandler at once so the beginners highlight
    /// updates without waiting for the timer.
    /// </summary>
    bool CheckPVP()
    {
        CloseMarkerForm();
        var pvpCheckResultAction = CheckPVPAvailable();
        if (!string.IsNullOrEmpty(pvpCheckResultAction.Result))
        {
            View.ResetHighlightClassAndAction();
            HighlightWithDialog(pvpCheckResultAction, GlobalConstants.DialogStrings.MultiplayerTitle, false);
            BuilderTimerHandler();
            return false;
        }
        return true;
    }

    /// <summary>
    /// PvP and login are checked before the click guard, so a failed check leaves _scanClicked
    /// false. Each accepted click creates a new ScanAction.
    /// </summary>
    void ScanClickedHandler()
    {
        if (!CheckPVP())
        {
            return;
        }
        if (!OpenLoginCheck())
        {
            return;
        }
        
        if (_scanClicked)
        {
            return;
        }
        
        _scanClicked = true;
        _action = new ScanAction(CampaignActionType.asteroids, null, MapType.attack);
        ExecuteScanAction();
    }

    void ResetFlags()
    {
        _scanClicked = false;
        _approveScanClicked = false;
    }

    /// <summary>
    /// ResetFlags runs first, so scan and approve clicks are allowed again whatever the outcome.
    /// Execute(true) is the check, and its non-empty result is the error text.
    /// </summary>
    void ExecuteScanAction()
    {
        if (_action == null)
        {
            return;
        }
        ResetFlags();
        var result = _action.Execute(true);
        if (string.IsNullOrEmpty(result))
        {
            // An empty check result means the scan may go ahead: it runs for real with
            // Execute(false), then ScanStarted runs.
            _action.Execute(false);
            ScanStarted(null);
        }
        else if (_action.ErrorCode(_action.GetFirstError()) == "you have active shield")
        {
            // Shield error: the prompt carries ScanYesParam.ApproveScan, so Yes leads through
            // YesHandler to OnApproveScan.
            var formMessageBoxYesNo = this.FindForm<FormMessageBoxYesNo>();
            if (formMessageBoxYesNo != null)
            {
                formMessageBoxYesNo.SetMessage(GlobalConstants.DialogStrings.AreYouSure,
                                             GlobalConstants.DialogStrings.LoseActiveShield,
                                             ScanYesParam.ApproveScan);
                ShowForm(formMessageBoxYesNo);
            }
        }
        else if (_action.ErrorCode(_action.GetFirstError()) == "insufficient_resource"
            && View.ActiveTool != null)
        {
            // A resource shortage is passed to the active tool, which runs its checks and prompts
            // and calls ScanStarted when the action goes through.
            View.ActiveTool.ExecuteActionWithChecksAndPrompts(_action, ScanStarted);
        }
        else
        {
            // Any other error goes to a highlight dialog. The plain message is also shown when no
            // highlight target was set (negative class id or empty action) or the beginners
            // message feature is off.
            HighlightWithDialog(_action, string.Empty, true);
            if (View.HighlightClassId < 0 || string.IsNullOrEmpty(View.HighlightAction)
                || !Feature.BeginnersHelpLimitMessage())
            {
                ShowMessage(result, MessageDetailsType.Normal);
            }
        }
    }

    void ScanStarted(object param)
    {
        // Records the scan statistic, switches to scan music and shows the blur screen with the
        // scanning text.
        StatUtils.get.scanStarted();
        MusicManager.get.StartScanMusic();
        App.get.SetBlurScreen(GlobalConstants.LoadingTextStrings.Scanning, false, true, true);
    }

    void BuyForSpiceCloseHandler()
    {
        CloseForm(this.FindForm<FormBuyForSpice>());
    }

    void OkMessageBoxHandler(object obj)
    {
        // With _showShop set, Ok leaves a request for the main builder tool to open the army shop
        // category after a 0.5 delay, then returns home. Otherwise it just closes the message box.
        if (_showShop)
        {
            _showShop = false;
            MainBuilderTool.Data = new ExecuteData("OpenArmyShopCategory", new Dictionary<string, object> { { "delay", 0.5f } });
            ReturnHomeHandler();
        }
        else
        {
            CloseMessageBoxHandler(null);
        }
    }

    public void CloseMessageBoxHandler(object obj)
    {
        // Clearing _showShop here stops a later Ok from opening the shop.
        _showShop = false;
        CloseForm(this.FindForm<FormMessageBox>());
    }

    public override void Destroy(bool stopAllJobs = false)
    {
        // Returns at once when _isDestroying is already set. Otherwise it stops the camera target
        // watcher, detaches the asteroid events, clears messages and deselects before the base
        // teardown.
        if (_isDestroying)
        {
            return;
        }
        if (TargetWatcher.isInstantinated)
        {
            TargetWatcher.get.Stop();
        }
        UnsubscribeToHitsEvents();
        ClearAllMessagesSelf();
        DeselectLastSelectedObject();
        base.Destroy(stopAllJobs);
    }

    /// <summary>
    /// Runs the asteroid's own click action. When ExecuteAction reports success, the action's
    /// "show_blurscreen" parameter, defaulting to false, decides whether to show the loading blur
    /// screen. bool.Parse throws for any text other than true or false.
    /// </summary>
    public void AsteroidOnClickHandler(MapObject obj)
    {
        var asteroid = obj as Asteroid;
        if (asteroid == null)
        {
            return;
        }
        var action = asteroid.GetAsteroidOnClickAction();
        if (ExecuteAction(action, true))
        {
            var showBlackScreen = bool.Parse(action.Parameters.GetValueOrDefault("show_blurscreen", bool.FalseString).ToString());
            if (showBlackScreen)
            {
                App.get.SetBlurScreen(GlobalConstants.LoadingTextStrings.Loading,
                    true,
                    true,
                    false);
            }
        }
    }

    protected override void OpenBuySpice(object obj)
    {
        // Like the shop path in OkMessageBoxHandler: leaves a request for the main builder tool to
        // run BuySpiceHandlerWithParams after a 0.5 delay, then returns home.
        MainBuilderTool.Data = new ExecuteData("BuySpiceHandlerWithParams", new Dictionary<string, object> { { "delay", 0.5f } });
        ReturnHomeHandler();
    }
}
