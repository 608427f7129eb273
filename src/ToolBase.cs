/*
 * Provides the abstract base for interaction tools on a MapView. Each tool owns a list of forms,
 * may own one child tool and knows its parent, so tools form a chain whose deepest member is the
 * one in front. SetupTool fills the form list from the server's allowed-forms set, runs the
 * subclass Initialize, and re-filters whenever LibProcessor raises FilterCallback; Destroy tears
 * the chain down from the child upward. Form buttons reach handler methods on the tool by
 * reflection through their names. The rest drives tutorial arrows, map-object lookup and placement
 * checks, and a buy-for-spice flow that keeps a pending action and callback in fields between a
 * failed attempt and the user's confirmation.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using PureGUI;
using UnityEngine;

public abstract class ToolBase
{
    /// <summary>
    /// Map view this tool acts on. ResetView sets it to null, after which every method that reads
    /// View throws a NullReferenceException.
    /// </summary>
    protected MapView View;
    /// <summary>
    /// Forms owned by this tool. AllowForms rebuilds the list through the subclass AddForm or
    /// AddAllForms, and Destroy empties it. Both FindForm overloads search only this list, never a
    /// parent's or child's.
    /// </summary>
    protected List<PureForm> Forms;
    /// <summary>
    /// At most one child per tool. AddChildTool destroys any previous child before linking the new
    /// one, and a destroyed child clears this field on its parent through ClearParentTool.
    /// </summary>
    public ToolBase ChildTool;
    protected ToolBase ParentTool;
    public bool IgnoreAndroidBackButton;
    /// <summary>
    /// When this is set on a direct child, CameraCallbacksCheck on the parent returns false, so the
    /// parent can skip camera handling while that child is attached.
    /// </summary>
    public bool CameraCallbacksHere;

    /// <summary>
    /// Distance, in the arrow form's coordinate space, by which OnArrow moves the simulated tap
    /// toward the side the arrow faces.
    /// </summary>
    const int ARROW_TAP_OFFSET = 35;

    /// <summary>
    /// Set when ShowGUIHandler opens a form-with-params and cleared by CloseFormWithParams.
    /// OkFormWithParamsHandler dispatches only while it is true. ShowGUIHandler compares it with
    /// _lastShowMessageId to choose between queueing params and reopening the form.
    /// </summary>
    private bool _formWithParamsActive;

    /// <summary>
    /// Id from the most recent ShowGUIHandler call. It is -1 when that call had no params or no
    /// "id" entry.
    /// </summary>
    protected int _lastShowMessageId = -1;

    /// <summary>
    /// Guards Destroy against running twice and makes OnArrow do nothing once teardown has started.
    /// This class only ever sets it to true.
    /// </summary>
    protected bool _isDestroying;
    /// <summary>
    /// Cursor-arrow form, fetched lazily from GUIBehaviour by InitMarkerForm. It is null until
    /// first needed and again after CloseMarkerForm or a borrowed use in OnArrow.
    /// </summary>
    protected FormCursorMarker _markerForm;
    /// <summary>
    /// Scroll list locked by EnableHighlight while the arrow points into it. UnlockLockedScroll
    /// releases it and forgets it.
    /// </summary>
    protected PureScrollList _scroll;

    /// <summary>
    /// Highlight keys in the user world data are dot-separated and indexed by the constants below.
    /// Part 0 is the tool class name and part 1 is a form name or "obj". For "obj", part 2 is a map
    /// object id, as in "ToolA.obj.17". Otherwise part 2 is a widget name or "scroll"; a scroll key
    /// then gives the list name, item index and x and y offsets, as in
    /// "ToolA.FormA.scroll.list.3.10.-20".
    /// </summary>
    private const string SCROLL_FLAG = "scroll";
    private const string OBJ_FLAG = "obj";
    private const int OBJ_ID_INDEX = 2;
    private const int TOOL_INDEX = 0;
    private const int FORM_INDEX = 1;
    private const int SCROLL_FLAG_INDEX = 2;
    /// <summary>
    /// Indices 2 for object id, widget name and scroll flag coincide on purpose: parts 1 and 2
    /// decide which reading applies.
    /// </summary>
    private const int WIDGET_INDEX = 2;
    private const int SCROLL_NAME_INDEX = 3;
    private const int SCROLL_ITEM_INDEX = 4;
    private const int SCROLL_X_INDEX = 5;
    private const int SCROLL_Y_INDEX = 6;

    /// <summary>
    /// Two-way pairing of form names that count as the same form. AllowForms adds the partner
    /// whenever one of the pair is allowed, and EnableHighlight accepts a key naming either one for
    /// the given form.
    /// </summary>
    private Dictionary<string, string> SameFormsMapping = new Dictionary<string, string>()
    {
        { typeof(FormInfoAndUpgrade).Name, "FormBuildingUpgrade" },
        { "FormBuildingUpgrade", typeof(FormInfoAndUpgrade).Name}
    };

    /// <summary>
    /// Blocks reentry into OnArrow if the simulated tap leads back into it before it returns.
    /// </summary>
    private bool _onArrowInProgress;

    /// <summary>
    /// Upward lift of 2 units used for object arrows. It is added to the footprint position when
    /// the object has no GameObject, and it is the arrow height when the object's BubbleOffset is
    /// zero.
    /// </summary>
    private Vector3 _defaultHeight = new Vector3(0, 2, 0);

    /// <summary>
    /// Map object currently targeted through an "obj" highlight key. It is cleared at the start of
    /// every EnableHighlight call and by Destroy.
    /// </summary>
    protected MapObject arrowedObject;

    /// <summary>
    /// Exposed read-only through SupportOwnBackHandler; subclasses decide its value.
    /// </summary>
    protected bool _supportOwnBackHandler;

    /// <summary>
    /// Action, callback and callback argument saved by ExecuteActionWithChecksAndPrompts. After the
    /// user buys what was missing, BuyForSpiceHandler retries with them.
    /// ResetAfterBuyForSpiceVariables clears all three together.
    /// </summary>
    protected ActionBase AfterBuyForSpiceAction;
    protected CallbackObject AfterBuyForSpiceCallback;
    protected object AfterBuyForSpiceCallbackParam;

    /// <summary>
    /// Purchase the buy-for-spice dialog runs on confirm. It is null for the plain spice dialog set
    /// up by ShowBuySpiceDialog, which sends confirm to the saved callback instead.
    /// </summary>
    public ActionBase BuyForSpiceAction;

    /// <summary>
    /// Dialog texts kept on the tool so that UpdateFormBuyForSpice can reapply them to
    /// FormBuyForSpice at any time.
    /// </summary>
    public string TitleBuyForSpice = string.Empty;
    public string MessageBuyForSpice = string.Empty;
    public string ButtonBuyForSpice = string.Empty;

    protected bool _showShop;

    /// <summary>
    /// Only stores the view and creates an empty form list. Forms are filled later, when the caller
    /// runs SetupTool.
    /// </summary>
    public ToolBase(MapView view, bool showForms = true)
    {
        fxLog.Debug(this, String.Format("Tool {0} Created", this));
        View = view;
        Forms = new List<PureForm>();
    }

    /// <summary>
    /// Subclass setup. SetupTool runs it after forms are allowed and before the filter
    /// subscription.
    /// </summary>
    protected abstract void Initialize();

    /// <summary>
    /// Subclass event cleanup, run by Destroy after the child tool has been destroyed.
    /// </summary>
    protected abstract void UnsubscribeToEvents();

    /// <summary>
    /// Adds the form for one type name. AllowForms calls it once per allowed name and once more for
    /// that name's SameFormsMapping partner.
    /// </summary>
    public abstract void AddForm(string type);

    public abstract void AddAllForms();

    public abstract void RemoveAllForms();

    public MapView GetToolView()
    {
        return View;
    }

    /// <summary>
    /// Follows ChildTool links to the end of the chain. With the chain A-&gt;B-&gt;C, A and B both
    /// return C, and C returns itself.
    /// </summary>
    public ToolBase GetLatestChildOrOurself()
    {
        ToolBase currentTool = ChildTool;
        if (currentTool == null)
            return this;

        while (currentTool.ChildTool != null)
        {
            currentTool = currentTool.ChildTool;
        }
        return currentTool;
    }

    /// <summary>
    /// Looks only at the direct child, not at deeper descendants.
    /// </summary>
    protected bool CameraCallbacksCheck()
    {
        if (ChildTool != null && ChildTool.CameraCallbacksHere) return false;
        return true;
    }

    /// <summary>
    /// AllowForms must fill Forms before Initialize, which may look forms up. Subscribing last
    /// makes AllowForms run again on every later filter change. Calling SetupTool twice adds the
    /// AllowForms handler twice.
    /// </summary>
    public virtual void SetupTool()
    {
        AllowForms();
        Initialize();
        SubscribeToAllowEvents();
    }

    /// <summary>
    /// Null entries are skipped inside ShowForm.
    /// </summary>
    public void ShowForms()
    {
        foreach (var form in Forms)
        {
            ShowForm(form);
        }
    }

    public void CloseForms()
    {
        foreach (var form in Forms)
        {
            CloseForm(form);
        }
    }

    /// <summary>
    /// Deactivates the widget and, when the singletons exist, reports the close to stats and
    /// notifies the snapshot layer. A null form is ignored, which lets CloseMarkerForm pass a
    /// marker that was never fetched.
    /// </summary>
    protected void CloseForm(PureForm form)
    {
        if (form != null)
        {
            Bugsnag.leaveBreadcrumb("close_form_" + form.GetType().ToString());
            form.Widget.Active = false;

            if (StatUtils.isInstantinated)
                StatUtils.get.sendFormClosed(form.GetType());

            if (PureCamera.IsSnapshotLayerInstantiated)
                PureCamera.SnapshotLayer.NotifySnapshotOnCloseForm(form);
        }
    }

    /// <summary>
    /// Activates the widget and reports the open. Unlike CloseForm, the snapshot layer is not
    /// notified here.
    /// </summary>
    protected void ShowForm(PureForm form)
    {
        if (form != null)
        {
            Bugsnag.leaveBreadcrumb("open_form_" + form.GetType().ToString());
            form.Widget.Active = true;
            if (StatUtils.isInstantinated)
                StatUtils.get.sendFormOpened(form.GetType());
        }
    }

    /// <summary>
    /// RemoveChildTool destroys the old child, and that child's Destroy also unlinks itself from
    /// this tool. Callers such as open_login set up the new tool before linking it.
    /// </summary>
    public virtual void AddChildTool(ToolBase nextTool)
    {
        RemoveChildTool();
        ChildTool = nextTool;
        ChildTool.ParentTool = this;
    }

    /// <summary>
    /// Returns the first form assignable to T, so a form of a subclass of T also matches.
    /// </summary>
    public T FindForm<T>() where T : PureForm
    {
        return Forms.Find(f => f is T) as T;
    }

    /// <summary>
    /// Requires an exact runtime type, so a subclass does not match. A null type matches nothing
    /// and returns null.
    /// </summary>
    public PureForm FindForm(Type type)
    {
        foreach (var form in Forms)
        {
            if (form.GetType() == type)
                return form;
        }
        return null;
    }

    #region Quest

    /// <summary>
    /// Button handler reached by name through InvokeMethod. The "id" entry is required and is
    /// parsed with int.Parse, so non-numeric text throws. The mere presence of "show_blur_screen"
    /// enables the loading blur, and the blur appears only if the quest action succeeded. The form
    /// named in "form" is closed and OnCloseMessage runs whether or not the quest ran.
    /// </summary>
    protected void execute_quest(Dictionary<string, object> params_)
    {
        if (!params_.ContainsKey("id"))
            return;
        int id = int.Parse(params_["id"].ToString());

        bool blurScreen = params_.ContainsKey("show_blur_screen");

        bool executeQuest = ExecuteQuestWithId(id);

        CloseFormWithParams(DictionaryUtils.GetValueOrDefault(params_, "form", string.Empty).ToString());
        OnCloseMessage();

        if (executeQuest && blurScreen)
        {
            App.get.SetBlurScreen(GlobalConstants.LoadingTextStrings.Loading);
        }
    }

    /// <summary>
    /// True only when the action passed its check and was applied. On failure ExecuteAction shows
    /// the error text.
    /// </summary>
    protected bool ExecuteQuestWithId(int id)
    {
        ExecuteQuestAction action = new ExecuteQuestAction(id);

        return ExecuteAction(action);
    }

    /// <summary>
    /// Runs the level check once and returns the action, so the caller can read its errors and
    /// result.
    /// </summary>
    protected ActionBase CheckPVPAvailable()
    {
        CheckCCLvlAction action = new CheckCCLvlAction(ConfigConstants.battle_min_cc_lvl);
        string result = action.Execute();
        return action;
    }

    /// <summary>
    /// Returns false before the tutorial is completed. It also returns false when the user has no
    /// name, and in that case it opens the login tool as a child. True means a name is already set.
    /// </summary>
    public bool OpenLoginCheck()
    {
        if (!LibModel.get.TutorialCompleted())
        {
            return false;
        }

        bool needsToJoinToSquad = String.IsNullOrEmpty(UserInfo.get.userName);
        if (needsToJoinToSquad)
        {
            open_login(null);
        }
        return !needsToJoinToSquad;
    }

    /// <summary>
    /// Accepts null params, as OpenLoginCheck passes, in which case no form is closed. The login
    /// tool is set up before it is attached as the child.
    /// </summary>
    protected void open_login(Dictionary<string, object> params_)
    {
        if (params_ != null)
        {
            CloseFormWithParams(DictionaryUtils.GetValueOrDefault(params_, "form", string.Empty).ToString());
        }
        RemoveChildTool();
        LoginInputTool loginInputTool = new LoginInputTool(View);
        loginInputTool.SetupTool();
        AddChildTool(loginInputTool);
    }

    /// <summary>
    /// Builds a single-button popup from optional "title", "message", "buttonText" and "localized"
    /// entries, with empty text or false for any missing entry. "localized" goes through
    /// Boolean.Parse, so only "true" or "false" in any case is accepted.
    /// </summary>
    protected void open_popup(Dictionary<string, object> params_)
    {
        if (params_ != null)
        {
            CloseFormWithParams(DictionaryUtils.GetValueOrDefault(params_, "form", string.Empty).ToString());
        }
        RemoveChildTool();
        string title = params_.ContainsKey("title") ? params_["title"].ToString() : String.Empty;
        string message = params_.ContainsKey("message") ? params_["message"].ToString() : String.Empty;
        string buttonText = params_.ContainsKey("buttonText") ? params_["buttonText"].ToString() : String.Empty;
        bool localized = params_.ContainsKey("localized") ? Boolean.Parse(params_["localized"].ToString()) : false;
        PopupParameters popupParameters = new PopupParameters()
        {
            title = title,
            description = message,
            buttons = new PopupButton[1] { new PopupButton() { text = buttonText } },
            localized = localized
        };
        PopupInfoTool popupInfoTool = new PopupInfoTool(View, popupParameters);
        popupInfoTool.SetupTool();
        AddChildTool(popupInfoTool);
    }

    /// <summary>
    /// A quest id of 0 or less from LibModel means there is nothing to run. The quest is first
    /// finished at the current server time, and the execute step runs only when that finish call
    /// returned a non-empty answer. The blur is shown only if LibModel also asks for it.
    /// </summary>
    protected void ExecuteQuestOnStart()
    {
        int quest_id = LibModel.get.ShouldExecuteQuest();
        if (quest_id > 0)
        {
            FinishQuestAction fqAction = new FinishQuestAction(quest_id, SyncQueue.get.serverTimeSec);
            string fqAnswer = fqAction.Execute();

            if (!string.IsNullOrEmpty(fqAnswer))
            {
                bool questExecuted = ExecuteQuestWithId(quest_id);
                if (questExecuted && LibModel.get.ShowBlurScreenForExecuteQuestOnStart())
                {
                    App.get.SetBlurScreen(GlobalConstants.LoadingTextStrings.Loading);
                }
            }
        }
    }

    /// <summary>
    /// The reward action shows its own error text on failure. The named form is closed and
    /// OnCloseMessage runs whether the reward succeeded or not.
    /// </summary>
    protected void quest_reward(Dictionary<string, object> params_)
    {
        if (!params_.ContainsKey("id"))
            return;
        int id = int.Parse(params_["id"].ToString());

        GetQuestRewardAction questAction = new GetQuestRewardAction(id);
        ExecuteAction(questAction);

        if(params_ != null)
        {
            CloseFormWithParams(DictionaryUtils.GetValueOrDefault(params_, "form", string.Empty).ToString());
        }
        OnCloseMessage();
    }

    /// <summary>
    /// Resolves the form with Type.GetType, which without an assembly-qualified name only searches
    /// the calling assembly and mscorlib. It applies the next queued params set to that form
    /// without closing it, which is how a series queued by ShowGUIHandler advances.
    /// </summary>
    protected void next_message(Dictionary<string, object> params_)
    {
        var className = Type.GetType(DictionaryUtils.GetValueOrDefault(params_, "form", string.Empty).ToString());
        var form = FindForm(className);
        if (form is FormWithParams)
        {
            (form as FormWithParams).DequeueParamsAndApply();
        }
    }

    /// <summary>
    /// The replay is started before the message form is closed.
    /// </summary>
    protected void start_replay(Dictionary<string, object> params_)
    {
        View.StartReplayManually();
        if (params_ != null)
        {
            CloseFormWithParams(DictionaryUtils.GetValueOrDefault(params_, "form", string.Empty).ToString());
        }
        OnCloseMessage();
    }

    /// <summary>
    /// Unlike the other handlers here, this one does not call OnCloseMessage.
    /// </summary>
    protected void load_replay(Dictionary<string, object> params_)
    {
        if (params_ != null)
        {
            CloseFormWithParams(DictionaryUtils.GetValueOrDefault(params_, "form", string.Empty).ToString());
        }
        LibProcessor.get.LoadTutorialReplay();
    }

    protected void close_message(Dictionary<string, object> params_)
    {
        if (params_ != null)
        {
            CloseFormWithParams(DictionaryUtils.GetValueOrDefault(params_, "form", string.Empty).ToString());
        }
        OnCloseMessage();
    }

    #endregion
    /// <summary>
    /// Does nothing when this tool has no FormCutScene.
    /// </summary>
    public void UpdateCutScene(int delay)
    {
        FormCutScene cutSceneForm = this.FindForm<FormCutScene>();
        if (cutSceneForm != null)
        {
            cutSceneForm.CutScene = delay;
        }
    }

    /// <summary>
    /// Hook run after the quest, reward, replay-start and close handlers have closed their form.
    /// </summary>
    protected virtual void OnCloseMessage()
    {
    }

    /// <summary>
    /// Dispatch happens only while a form-with-params is marked active. Handlers clear that flag
    /// through CloseFormWithParams, so a second press after a handler has closed the form does
    /// nothing.
    /// </summary>
    protected void OkFormWithParamsHandler(string handlerName, Dictionary<string, object> params_)
    {
        if (!string.IsNullOrEmpty(handlerName) && _formWithParamsActive)
        {
            InvokeMethod(handlerName, params_);
        }
    }

    /// <summary>
    /// Looks up an instance method on the runtime type by exact name, public or not, and passes the
    /// dictionary as the only argument. An unknown name is ignored. A method with a different
    /// parameter list makes Invoke throw, and an overloaded name makes GetMethod throw
    /// AmbiguousMatchException. Private methods declared only in a base class are not found; the
    /// handlers in this class are protected and are found.
    /// </summary>
    public void InvokeMethod(string mathodName, Dictionary<string, object> params_)
    {
        MethodInfo mi = this.GetType().GetMethod(mathodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        if (mi != null)
            mi.Invoke(this, new object[] { params_ });
    }

    /// <summary>
    /// The child tool is removed first, so the method runs with this tool in front.
    /// </summary>
    public void InvokeMethodNoParams(string methodName)
    {
        RemoveChildTool();
        MethodInfo mi = this.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        if (mi != null)
            mi.Invoke(this, new object[] { });
    }

    /// <summary>
    /// Removes the child, then simulates a click on the named widget inside this tool's form of
    /// that type. A missing form or widget makes the call do nothing.
    /// </summary>
    public void PushFormWidget(string formName, string widgetName)
    {
        RemoveChildTool();
        var className = Type.GetType(formName);
        var form = FindForm(className);
        if (form != null)
        {
            var widget = PureTransformHelper.FindWidgetByName(form.Transform, widgetName);
            if (widget != null)
            {
                widget.SendClickedMessage();
            }
        }
    }

    #region Form With Params

    /// <summary>
    /// Returns true when the form was opened or reopened, which tells the caller to blur the GUI.
    /// While a form is active, a repeat of the last id only queues the params on it. Any other call
    /// closes the active form, applies the params and shows it unless Delay is positive. Example:
    /// ids 5, 5, 6 open the form, queue the second set, then reopen it, returning true, false,
    /// true.
    /// </summary>
    public virtual bool ShowGUIHandler(string className, Dictionary<string, object> params_)
    {
        var type = Type.GetType(className);
        var form = FindForm(type);
        bool blurGUI = false;

        var id = -1;
        if (params_ != null)
        {
            // A missing "id" entry gives -1; a non-numeric value throws.
            id = int.Parse(DictionaryUtils.GetValueOrDefault(params_, "id", -1).ToString());
        }

        if (form != null)
        {
            var formWithParams = form as FormWithParams;

            if (_formWithParamsActive && id == _lastShowMessageId)
            {
                if (formWithParams != null)
                {
                    formWithParams.EnqueueParams(params_);
                }
            }
            else
            {
                // Closes the form found by this call before its params are replaced.
                if (_formWithParamsActive)
                    CloseForm(form);

                _formWithParamsActive = true;
                
                bool showNow = true;
                if (formWithParams != null)
                {
                    formWithParams.ApplyParams(params_);

                    if (formWithParams.Delay > 0)
                    {
                        showNow = false;
                    }
                }

                if (showNow)
                {
                    ShowForm(form);
                }
                blurGUI = true;
            }
        }
        // The id is remembered even when no form of that type exists in Forms.
        _lastShowMessageId = id;

        return blurGUI;
    }

    /// <summary>
    /// A form with a handler name hands its close to that handler, through OkFormWithParamsHandler,
    /// instead of being closed here. Forms that are not FormWithParams are ignored.
    /// </summary>
    protected void CloseFormWithParamsHandler(PureForm form)
    {
        FormWithParams fwp = form as FormWithParams;

        if (fwp == null)
        {
            return;
        }

        if (!string.IsNullOrEmpty(fwp.HandlerName))
        {
            OkFormWithParamsHandler(fwp.HandlerName, fwp.Params);
        }
        else
        {
            CloseForm(form);
        }
    }

    /// <summary>
    /// Clears the active flag even when no form of that name is found.
    /// </summary>
    void CloseFormWithParams(string className)
    {
        _formWithParamsActive = false;
        var type = Type.GetType(className);
        var form = FindForm(type);

        if (form != null)
        {
            CloseForm(form);
        }
    }

    #endregion

    /// <summary>
    /// Handler for FilterCallback as well as a setup step. It closes the arrow, has the subclass
    /// remove the old forms and closes them, and clears the list. It then adds each key of
    /// "allowed_forms", whose values are ignored, plus its mapped partner. When that entry is
    /// missing, is not a dictionary, or CheckFormsInModel returns false, all forms are added
    /// instead. CheckMarker runs last so a subclass can place an arrow on the new forms.
    /// </summary>
    public void AllowForms()
    {
        var worldUserInfo = ClassSingleton<LibModel>.get.world["user"] as Dictionary<string, object>;
        var allowForms = DictionaryUtils.GetValueOrDefault(worldUserInfo, "allowed_forms", null);

        CloseMarkerForm();

        RemoveAllForms();
        CloseForms();

        Forms.Clear();

        var allowedForms = allowForms as Dictionary<string, object>;
        if (allowedForms != null && CheckFormsInModel())
        {
            foreach (var form in allowedForms.Keys)
            {
                AddForm(form);

                //add same form to the list if mapping exists
                string form2 = DictionaryUtils.GetValueOrDefault(SameFormsMapping, form, string.Empty);
                if (!string.IsNullOrEmpty(form2))
                {
                    AddForm(form2);
                }
            }
        }
        else
        {
            AddAllForms();
        }

        CheckMarker();
    }

    /// <summary>
    /// Subclass hook. Returning false makes AllowForms ignore the allowed list and add every form.
    /// </summary>
    protected virtual bool CheckFormsInModel()
    {
        return true;
    }

    /// <summary>
    /// When LibProcessor does not yet exist, no subscription is made and later filter changes do
    /// not reach this tool.
    /// </summary>
    private void SubscribeToAllowEvents()
    {
        if (ClassSingleton<LibProcessor>.isInstantinated)
        {
            LibProcessor.get.FilterCallback += AllowForms;
        }
    }

    /// <summary>
    /// Removes one AllowForms subscription.
    /// </summary>
    private void UnsubscribeToAllowEvents()
    {
        if (ClassSingleton<LibProcessor>.isInstantinated)
        {
            LibProcessor.get.FilterCallback -= AllowForms;
        }
    }

    /// <summary>
    /// Destroy the specified tool.
    /// </summary>
    /// <param name='stopAllJobs'>
    /// If set to <c>true</c> stop all jobs (all animations from this tool tree will be stoped).
    /// </param>
    public virtual void Destroy(bool stopAllJobs = false)
    {
        // Order of teardown: the child is destroyed first, so a chain is destroyed from its
        // deepest member upward. Then come subclass events, forms and the filter subscription.
        // Last, this tool unlinks from its parent and notifies it. A second call returns at once.
        if (_isDestroying)
        {
            return;
        }
        fxLog.Debug(this, String.Format("Tool {0} is destroying", this));
        _isDestroying = true;
        arrowedObject = null;
        RemoveChildTool(stopAllJobs);
        UnsubscribeToEvents();
        RemoveAllForms();
        CloseForms();
		Forms.Clear();
        UnsubscribeToAllowEvents();
        ClearParentTool();
    }

    public void ResetView()
    {
        View = null;
    }

    /// <summary>
    /// Clears the parent's reference to this tool but leaves this tool's own ParentTool set.
    /// </summary>
    protected void ClearParentTool()
    {
        //Used to stop interaction with game objects from tool tree pieces
        if (ParentTool != null)
        {
            ParentTool.ChildTool = null;
            ParentTool.OnChildRemoved();
        }
    }

    /// <summary>
    /// Hook on the parent, run after its child has unlinked itself during Destroy.
    /// </summary>
    protected virtual void OnChildRemoved()
    {
    }

    /// <summary>
    /// A child's Destroy normally nulls ChildTool itself. Setting it to null here also covers a
    /// child whose Destroy returned early because it was already being destroyed.
    /// </summary>
    public virtual void RemoveChildTool(bool stopAllJobs = false)
    {
        if (ChildTool != null)
        {
            ChildTool.Destroy(stopAllJobs);
        }
        ChildTool = null;
    }

    protected bool CheckSingletons()
    {
        return Config.isInstantinated && LibProcessor.isInstantinated && LibModel.isInstantinated;
    }

    /// <summary>
    /// Two-phase run. The first Execute() returns an error text, empty meaning success, and only
    /// then is Execute(false) called and true returned. On failure the text goes to ShowMessage
    /// unless showMessage is false, and the action keeps its errors for callers such as
    /// HighlightWithDialog. A null action returns false.
    /// </summary>
    protected bool ExecuteAction(ActionBase action, bool showMessage = true)
    {
        if (action == null)
        {
            return false;
        }
        var result = action.Execute();

        if (string.IsNullOrEmpty(result))
        {
            action.Execute(false);
            return true;
        }

        if (showMessage)
        {
            ShowMessage(result);
        }

        return false;
    }

    /// <summary>
    /// Posts to the FormMessages of the view's active tool, which may differ from this tool. It
    /// logs a warning when there is no active tool and drops the message when that tool has no
    /// messages form.
    /// </summary>
    public void ShowMessage(string msg, MessageDetailsType type = MessageDetailsType.Normal)
    {
        var tool = View.ActiveTool;
        if (tool == null)
        {
            fxLog.Warn(this, "We are trying to show " + msg + " and ActiveTool is null");
        }
        else
        {
            var form = tool.FindForm<FormMessages>();
            if (form != null)
            {
                form.AddMessage(msg, type);
            }
        }
    }

    /// <summary>
    /// Clears messages on the view's active tool, which may differ from this tool.
    /// ClearAllMessagesSelf clears this tool's own messages form.
    /// </summary>
    public void ClearAllMessages()
    {
        var tool = View.ActiveTool;
        if (tool == null)
        {
            fxLog.Warn(this, "We are trying to clear messages and ActiveTool is null");
        }
        else
        {
            var formMessages = tool.FindForm<FormMessages>();
            if (formMessages != null)
            {
                formMessages.ClearAllMessages();
            }
        }
    }

    public void ClearAllMessagesSelf()
    {
        var formMessages = this.FindForm<FormMessages>();
        if (formMessages != null)
        {
            formMessages.ClearAllMessages();
        }
    }

    #region direct arrow

    ///<summary>
    ///Directs the arrow by widget.
    ///</summary>
    //targetWidget - place to point on.
    //direction - arrow's direction.
    protected void DirectMarker(PureWidget target, CursorMarkerDirection direction)
    {
        // Each DirectMarker overload fetches the marker lazily, aims it, then makes it visible.
        // Without a GUIBehaviour instance nothing happens.
        InitMarkerForm();

        if (_markerForm != null)
        {
            _markerForm.Direct(target, direction);
            _markerForm.Widget.Active = true;
        }
    }

    /// <summary>
    /// Aims at explicit x and y with the given depth, as EnableHighlight does for a scroll-list
    /// item.
    /// </summary>
    protected void DirectMarker(float x, float y, float zDepth, CursorMarkerDirection direction)
    {
        InitMarkerForm();

        if (_markerForm != null)
        {
            _markerForm.Direct(x, y, zDepth, direction);
            _markerForm.Widget.Active = true;
        }
    }

    ///<summary>
    ///Directs the arrow by position.
    ///</summary>
    //targetPos - pos to point on.
    //direction - arrow's direction.
    protected void DirectMarker(Vector3 targetPos, CursorMarkerDirection direction)
    {
        InitMarkerForm();
        if (_markerForm != null)
        {
            _markerForm.Direct(targetPos, direction);
            _markerForm.Widget.Active = true;
        }
    }

    ///<summary>
    ///Directs the arrow by game object.
    ///</summary>
    //targetPoint - game object where arrow will be placed.
    //direction - arrow's direction.
    //height - how high will be placed the arrow over the target.
    protected void DirectMarker(GameObject target, CursorMarkerDirection direction, Vector3 height)
    {
        InitMarkerForm();
        if (_markerForm != null)
        {
            _markerForm.SetHeight(height);
            _markerForm.Direct(target, direction);
            _markerForm.Widget.Active = true;
        }
    }
    #endregion

    /// <summary>
    /// Caches the arrow form. Once cached, it is not fetched again until CloseMarkerForm or OnArrow
    /// clears it.
    /// </summary>
    protected void InitMarkerForm()
    {
        if (GUIBehaviour.isInstantinated && _markerForm == null)
        {
            _markerForm = GUIBehaviour.get.FindForm<FormCursorMarker>();
        }
    }

    /// <summary>
    /// During the tutorial, also resets the TargetWatcher target. A tool that never fetched the
    /// arrow hands the close up its parent chain, so a child can close an arrow its parent placed.
    /// The tool that holds the arrow unlocks any locked scroll, closes the form and drops its
    /// reference. At the top of the chain with no arrow, only the scroll unlock runs.
    /// </summary>
    public void CloseMarkerForm()
    {
        if (TargetWatcher.isInstantinated && LibModel.isInstantinated && !LibModel.get.TutorialCompleted())
        {
            TargetWatcher.get.ResetTarget();
        }
        if (_markerForm == null && ParentTool != null)
        {
            ParentTool.CloseMarkerForm();
        }
        else
        {
            UnlockLockedScroll();
            CloseForm(_markerForm);
            _markerForm = null;
        }
    }

    /// <summary>
    /// Each call adds OnArrow once more, so calls must be paired with UnsubscribeToOnArrow.
    /// </summary>
    protected void SubscribeToOnArrow()
    {
        InitMarkerForm();
        if (_markerForm != null)
        {
            _markerForm.ArrowClicked += OnArrow;
        }
    }

    /// <summary>
    /// Fetches the arrow only if GUIBehaviour already holds a FormCursorMarker instance. This lets
    /// a tool detach from an arrow it never cached.
    /// </summary>
    protected void UnsubscribeToOnArrow()
    {
        if (_markerForm == null && GUIBehaviour.isInstantinated
            && GUIBehaviour.get.forms_instances.ContainsKey(typeof(FormCursorMarker).Name))
        {
            InitMarkerForm();
        }

        if (_markerForm != null)
        {
            _markerForm.ArrowClicked -= OnArrow;
        }
    }

    /// <summary>
    /// True while this tool's cached arrow is visible; EnableHighlight refuses to re-aim in that
    /// case.
    /// </summary>
    bool IsMarkerFormBusy()
    {
        return _markerForm != null && _markerForm.Widget.Active;
    }

    /// <summary>
    /// Subclass hook run at the end of AllowForms, once the new forms are in place.
    /// </summary>
    public virtual void CheckMarker()
    {
    }

    protected void UnlockLockedScroll()
    {
        if (_scroll != null)
        {
            _scroll.Locked = false;
        }
        _scroll = null;
    }

    private string GetFormMapping(string name)
    {
        return DictionaryUtils.GetValueOrDefault(SameFormsMapping, name, string.Empty);
    }

    /// <summary>
    /// Turns an arrow click into a simulated touch on whatever the arrow points at. It reads the
    /// arrow root's position, flips Y, shifts 35 units toward the side the arrow faces, projects
    /// the point to the screen and passes it to TouchControl. Example: a North arrow at (100, 200)
    /// becomes (100, -200 + 35 = -165) before projection.
    /// </summary>
    public void OnArrow()
    {
        if (_onArrowInProgress)
        {
            return;
        }
        _onArrowInProgress = true;
        //called by evens
        if (!_isDestroying && TouchControl.isInstantinated)
        {
            // True when this tool had no cached arrow; such a tool borrows the arrow only for this
            // call.
            bool seftMarker = _markerForm == null;

            if (seftMarker)
            {
                InitMarkerForm();
            }

            CursorMarkerDirection direction = _markerForm.Direction;
            float tapOffsetX = 0f;
            float tapOffsetY = 0f;
            if (direction == CursorMarkerDirection.North)
            {
                tapOffsetY = ARROW_TAP_OFFSET;
            }
            else if (direction == CursorMarkerDirection.South)
            {
                tapOffsetY = -ARROW_TAP_OFFSET;
            }
            else if (direction == CursorMarkerDirection.East)
            {
                tapOffsetX = ARROW_TAP_OFFSET;
            }
            else if (direction == CursorMarkerDirection.West)
            {
                tapOffsetX = -ARROW_TAP_OFFSET;
            }

            var arrowWorldCoords = _markerForm.RootWidget.Transform.PositionXYZ;
            // The borrowed arrow is dropped again, so this tool's cached state stays as it was
            // before the click.
            if (seftMarker)
            {
                _markerForm = null;
            }

            arrowWorldCoords.y = -arrowWorldCoords.y;//после преобразования к мировым координатам отображение по Y происходит вверх
            arrowWorldCoords.x += tapOffsetX;
            arrowWorldCoords.y += tapOffsetY;
            arrowWorldCoords = PureCamera.get.camera.WorldToScreenPoint(arrowWorldCoords);

            TouchControl.get.SetTouch(arrowWorldCoords);
        }
        _onArrowInProgress = false;
    }

    /// <summary>
    /// Works only after the tutorial. It looks up this tool's class name in
    /// View.HighlightFormsWidgets, whose entry names a form, a widget in it and an optional
    /// orientation. The form is matched by object name within this tool's Forms. Returns true only
    /// when an arrow was placed on a widget that is active in the hierarchy.
    /// </summary>
    public virtual bool HighlightWidgets()
    {
        if (View.HighlightFormsWidgets == null || View.HighlightFormsWidgets.Count == 0
            || !LibModel.get.TutorialCompleted())
        {
            return false;
        }

        var data = DictionaryUtils.GetValueOrDefault(View.HighlightFormsWidgets,
                                                         this.GetType().Name, null) as Dictionary<string, object>;

        if (data == null)
        {
            return false;
        }

        string formName = DictionaryUtils.GetValueOrDefault(data, "form", string.Empty).ToString();
        if (string.IsNullOrEmpty(formName))
        {
            return false;
        }

        string widgetName = DictionaryUtils.GetValueOrDefault(data, "widget", string.Empty).ToString();
        if (string.IsNullOrEmpty(widgetName))
        {
            return false;
        }

        CursorMarkerDirection direction;
        // A missing orientation falls back to South.
        EnumUtils.TryParse(DictionaryUtils.GetValueOrDefault(data, "orientation", CursorMarkerDirection.South.ToString()).ToString(), out direction);

        PureForm form = Forms.Find(f => f.name == formName);
        if (form == null)
        {
            return false;
        }

        var widget = PureTransformHelper.FindWidgetByName(form.Transform, widgetName);
        if (widget == null || !widget.gameObject.activeInHierarchy)
        {
            return false;
        }

        DirectMarker(widget, direction);

        return true;
    }

    /// <summary>
    /// Acts only when the active tool is a MainBuilderTool and an object is given. Setting
    /// FormMessageForBeginnersShowed keeps SetupHelpMessageBox from opening the beginners dialog
    /// over this highlight. The builder then rechecks the highlight after the camera has moved.
    /// </summary>
    public void HighlightObject(int classId, string action, GameObject objectToHighlight, MapObject mapObjectToHighlight)
    {
        MainBuilderTool builderTool = View.ActiveTool as MainBuilderTool;
        if (objectToHighlight != null && builderTool != null)
        {
            builderTool.RemoveChildTool();
            View.ResetHighlightObject();
            View.SetHighlightClassAndAction(classId, action);
            View.FormMessageForBeginnersShowed = true;
            View.SetHighlightObj(objectToHighlight, mapObjectToHighlight);
            View.MoveCameraToBeginnersHelpObject();
            builderTool.CheckBeginnersHelpHighlight();
        }
    }

    /// <summary>
    /// Aims the arrow from the user world entry "highlight". Its keys follow the layout at
    /// SCROLL_FLAG and its values name a CursorMarkerDirection. Keys for other tools, or for forms
    /// other than the given one or its partner, are skipped, and the first key that resolves wins.
    /// The return value is "obj", a scroll list name, a widget name, or empty when nothing was
    /// placed. With a null form, only "obj" keys can match, and only when checkMap is true.
    /// </summary>
    protected string EnableHighlight(PureForm form, bool checkMap = false)
    {
        arrowedObject = null;

        // The && binds before ||, so a visible arrow blocks the call whatever the other arguments
        // are.
        if (form == null && !checkMap || IsMarkerFormBusy())
        {
            return string.Empty;
        }

        var worldUserInfo = ClassSingleton<LibModel>.get.world["user"] as Dictionary<string, object>;
        var highlight = DictionaryUtils.GetValueOrDefault(worldUserInfo, "highlight", null);

        if (highlight == null)
        {
            return string.Empty;
        }

        var highlights = highlight as Dictionary<string, object>;

        if (highlights == null)
        {
            return string.Empty;
        }

        foreach (var item in highlights)
        {
            string[] key = item.Key.Split('.');
            if (key[TOOL_INDEX] != this.GetType().Name)
            {
                continue;
            }

            string form2 = string.Empty;

            if (form != null)
            {
                form2 = GetFormMapping(form.name);
            }

            if (form != null && key[FORM_INDEX] != form.name && key[FORM_INDEX] != form2)
            {
                continue;
            }
            // Enum.Parse throws when the value is not a direction name.
            CursorMarkerDirection direction = (CursorMarkerDirection)Enum.Parse(typeof(CursorMarkerDirection),
                                                                                item.Value.ToString());

            if (key[FORM_INDEX] == OBJ_FLAG)
            {
                int objId;
                if (int.TryParse(key[OBJ_ID_INDEX], out objId))
                {
                    MapObject obj = DictionaryUtils.GetValueOrDefault(View.MapObjects, objId, null);
                    if (obj != null)
                    {
                        arrowedObject = obj;
                        // The object's BubbleOffset is used when it is non-zero; otherwise the
                        // lift of 2 units applies.
                        Vector3 height = _defaultHeight;

                        if (obj.BubbleOffset != Vector3.zero)
                        {
                            height = obj.BubbleOffset;
                        }

                        // Without a GameObject, the arrow aims at the footprint position plus the
                        // lift. During the tutorial, TargetWatcher follows that fixed point
                        // instead of a transform.
                        if (obj.GameObject == null)
                        {
                            Vector3 fixedPosition = MapObject.GetFixedPosition(obj.Position, obj.Width, obj.Height) + _defaultHeight;

                            DirectMarker(fixedPosition, direction);
                            if (!LibModel.get.TutorialCompleted())
                            {
                                TargetWatcher.get.SetTarget(fixedPosition);
                            }
                        }
                        else
                        {
                            DirectMarker(obj.GameObject, direction, height);
                            if (!LibModel.get.TutorialCompleted())
                            {
                                TargetWatcher.get.SetTarget(obj.GameObject.transform);
                            }
                        }
                        return OBJ_FLAG;
                    }
                }
            }
            else
            {
                // Form keys need at least three parts, and scroll keys seven, or the indexing
                // throws. A scroll list that cannot be found makes the loop try the next key.
                if (key[SCROLL_FLAG_INDEX] == SCROLL_FLAG && form != null)
                {
                    _scroll = (PureScrollList)PureTransformHelper.FindWidgetByName(form.Transform, key[SCROLL_NAME_INDEX]);
                    if (_scroll == null)
                    {
                        continue;
                    }
                    int index = int.Parse(key[SCROLL_ITEM_INDEX]);
                    _scroll.ScrollTo(index, false);
                    _scroll.Locked = true;//locks only item selection
                    // Offsets are added to the list's own position. Example: a list at (50, 120)
                    // with offsets 10 and -20 aims at (60, 100).
                    float x = _scroll.Transform.X + int.Parse(key[SCROLL_X_INDEX]);
                    float y = _scroll.Transform.Y + int.Parse(key[SCROLL_Y_INDEX]);
                    DirectMarker(x, y, _scroll.transform.position.z, direction);
                    return key[SCROLL_NAME_INDEX];
                }
                else if (form != null)
                {
                    // Hidden or inactive widgets are skipped, so a later key can still match.
                    PureWidget widget = PureTransformHelper.FindWidgetByName(form.Transform, key[WIDGET_INDEX]);
                    if (widget == null || !widget.Active || !widget.gameObject.activeInHierarchy)
                    {
                        continue;
                    }
                    DirectMarker(widget, direction);
                    return key[WIDGET_INDEX];
                }
            }
        }
        return string.Empty;
    }

    /// <summary>
    /// Runs only up to that user level, after the tutorial, and with an error. It copies the
    /// error's class and action to the view highlight. For a negative class id, "res" selects a
    /// fixed class code per resource and keeps the action just set; other resources keep the
    /// negative id. "class_id_to_fix" is unboxed with a direct cast, so it must be stored as an
    /// int.
    /// </summary>
    protected void SetHighlightForBeginners(Dictionary<string, object> error)
    {
        if (UserInfo.get.level <= 999 && LibModel.get.TutorialCompleted()
            && error != null)
        {
            var classIdToFix = (int)DictionaryUtils.GetValueOrDefault(error, "class_id_to_fix", -1);
            var actionToFix = DictionaryUtils.GetValueOrDefault(error, "action_to_fix", string.Empty).ToString();

            if (!String.IsNullOrEmpty(actionToFix))
            {
                View.SetHighlightClassAndAction(classIdToFix, actionToFix);

                if (classIdToFix < 0)
                {
                    var res = DictionaryUtils.GetValueOrDefault(error, "res", ResourceType.none).ToString();
                    if (res == ResourceType.minerals.ToString())
                    {
                        View.SetHighlightClassAndAction(30400, View.HighlightAction);
                    }
                    else if (res == ResourceType.uranium.ToString())
                    {
                        View.SetHighlightClassAndAction(30200, View.HighlightAction);
                    }
                    else if (res == ResourceType.gold_ore.ToString())
                    {
                        View.SetHighlightClassAndAction(30600, View.HighlightAction);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Acts only on an action with errors. It fills the view's highlight data from the action's
    /// error. When that yields a class id and an action and the feature allows it, it removes the
    /// active tool's child, refills the data if the message is still empty, and clears messages.
    /// With showArrow false, it drops the highlighted object so only the dialog remains.
    /// </summary>
    protected void HighlightWithDialog(ActionBase action, string title = "", bool showArrow = true)
    {
        if (action != null && action.errors != null && action.errors.Count > 0)
        {
            UpdateHighlightData(action, title);

            if (View.HighlightClassId >= 0 && !string.IsNullOrEmpty(View.HighlightAction)
                && Feature.BeginnersHelpLimitMessage())
            {
                ToolBase currentTool = View.ActiveTool;
                currentTool.RemoveChildTool();

                if (string.IsNullOrEmpty(currentTool.GetToolView().HighlightMessage))
                {
                    UpdateHighlightData(action, title);
                }

                ClearAllMessages();

                if (!showArrow)
                {
                    currentTool.GetToolView().SetHighlightObj(null, null);
                }
            }
        }
    }

    /// <summary>
    /// Uses the error the action picks. An empty title becomes the default help title. The view
    /// then searches for the object to highlight.
    /// </summary>
    private void UpdateHighlightData(ActionBase action, string title)
    {
        var error = action.GetFirstNonInsufficientResourceErrorOrFirst();
        if (error == null)
        {
            return;
        }
        View.HighlightMessage = L10N.FormatActionErrorMessage(error);
        View.HighlightTitle = string.IsNullOrEmpty(title) ? GlobalConstants.DialogStrings.Help : title;

        SetHighlightForBeginners(error);
        View.SearchObjectToHighlight(false);
    }

    /// <summary>
    /// Reads an upgrade code from the user's upgrades under a fixed key and returns the config item
    /// for that code.
    /// </summary>
    public System.Collections.Generic.Dictionary<string, object> GetCurrentCommandCenterConfig()
    {
        int ccCode = ClassSingleton<LibModel>.get.Get("user", "upgrades", 40100.ToString()); 
        return LibProcessor.GetConfigItemByCode(ccCode);
    }

    /// <summary>
    /// Subclass hook. Returning true makes ViewHighlightUpdate reset the highlighted object before
    /// highlighting again.
    /// </summary>
    protected virtual bool CanBuildMoreHighlightObjects()
    {
        return false;
    }

    /// <summary>
    /// A class id of 0 or more means a pending highlight, which is refreshed. Otherwise any
    /// leftover action without a class is cleared.
    /// </summary>
    public void CheckBeginnersHelpHighlight()
    {
        if (View.HighlightClassId >= 0)
        {
            ViewHighlightUpdate();
        }
        else if (!string.IsNullOrEmpty(View.HighlightAction))
        {
            View.ResetHighlightClassAndAction();
        }
    }

    /// <summary>
    /// Sets up the beginners dialog first. If that dialog is missing or now visible, nothing else
    /// happens, so arrows only appear while the dialog is closed. Widget highlights take
    /// precedence; otherwise the view highlights a map object, resetting the previous one first
    /// when CanBuildMoreHighlightObjects is true.
    /// </summary>
    protected void ViewHighlightUpdate()
    {
        if (_markerForm == null)
        {
            InitMarkerForm();
        }
        SetupHelpMessageBox();

        FormMessageForBeginners formMessageForBeginners = this.FindForm<FormMessageForBeginners>();
        if (formMessageForBeginners == null || formMessageForBeginners.Widget.Active)
        {
            return;
        }
        
        if (!HighlightWidgets()) // CampaignTool would not be affected by this condition and the building part will be highlighted with the first condition.
        {
            if (CanBuildMoreHighlightObjects())
            {
                View.ResetHighlightObject();
                View.Highlight(_markerForm, null, formMessageForBeginners, true);
            }
            else
            {
                View.Highlight(_markerForm, null, formMessageForBeginners);
            }
        }
    }

    /// <summary>
    /// Shows the dialog once until FormMessageForBeginnersShowed is reset. The flag is set even
    /// when this tool has no such form. The button reads Show when the view has a target object,
    /// otherwise Ok.
    /// </summary>
    protected void SetupHelpMessageBox()
    {
        if (!Feature.BeginnersHelpLimitMessage())
        {
            return;
        }

        if (View.HighlightClassId >= 0 && !string.IsNullOrEmpty(View.HighlightAction)
            && !View.FormMessageForBeginnersShowed)
        {
            View.FormMessageForBeginnersShowed = true;
            FormMessageForBeginners formMessageForBeginners = this.FindForm<FormMessageForBeginners>();
            if (formMessageForBeginners != null)
            {
                ClearAllMessagesSelf();
                formMessageForBeginners.SetupForm(View.HighlightTitle, View.HighlightMessage,
                                                  View.TargetObj != null ? GlobalConstants.DialogStrings.Show :
                                                  GlobalConstants.DialogStrings.Ok);
                ShowForm(formMessageForBeginners);
            }
        }
    }

    /// <summary>
    /// A collector is collected silently and its actions sent before the upgrade. A factory
    /// upgrades its research center instead of itself. The prompt flow runs only when the active
    /// tool is a MainBuilderTool; CheckActionWithHighlight then inspects the action's errors either
    /// way.
    /// </summary>
    protected void UpgradeObject(MapObject obj, CallbackObject AfterUpgradeCallback, object afterUpgradeCbParam = null)
    {
        if (Array.IndexOf(obj.Classes, "collector") != -1)
        {
            CollectAction action = new CollectAction(obj.Code, obj.State, obj.ObjectId);
            ExecuteAction(action, false);
            View.SendActions(true);
        }

        ActionBase upgradeAction = null;
        if (obj is FactoryBuilderMapObject)
        {
            FactoryBuilderMapObject factory = obj as FactoryBuilderMapObject;
            upgradeAction = new UpgradeAction(factory.ResearchCenter.Code, factory.ResearchCenter.State, factory.ResearchCenter.ObjectId);
        }
        else
        {
            upgradeAction = new UpgradeAction(obj.Code, obj.State, obj.ObjectId);
        }

        if (View.ActiveTool is MainBuilderTool)
        {
            (View.ActiveTool as MainBuilderTool).ExecuteActionWithChecksAndPrompts(upgradeAction, AfterUpgradeCallback, afterUpgradeCbParam);
        }

        CheckActionWithHighlight(upgradeAction);
    }

    /// <summary>
    /// Uses the builder's prompt flow when the active tool is a MainBuilderTool. Errors left on the
    /// action open the highlight dialog; without errors, the view highlight is reset.
    /// </summary>
    protected void UpgradeUnitOrPerk(MapObject laboratory, int classId, CallbackObject AfterUpgradeCallback, object afterUpgradeCbParam)
    {
        UpgradeUnitAction action = new UpgradeUnitAction(laboratory.Code, laboratory.State, laboratory.ObjectId, classId);
        if (View.ActiveTool is MainBuilderTool)
        {
            (View.ActiveTool as MainBuilderTool).ExecuteActionWithChecksAndPrompts(action, AfterUpgradeCallback, afterUpgradeCbParam);
        }

        if (action != null)
        {
            if (action.errors != null && action.errors.Count > 0)
            {
                HighlightWithDialog(action);
            }
            else
            {
                View.ResetHighlightClassAndAction();
            }
        }
    }

    /// <summary>
    /// Skipped while this tool has a child. On errors, messages are cleared; the exact
    /// level-availability text shows the builder's experience help, and any other error opens the
    /// highlight dialog. On success the highlight is reset, and during the tutorial the active
    /// tool's child is removed.
    /// </summary>
    protected void CheckActionWithHighlight(ActionBase action)
    {
        if (action != null && ChildTool == null)
        {
            if (action.errors != null && action.errors.Count > 0)
            {
                ClearAllMessages();
                if (action.ErrorCode(action.GetFirstError()) == "building is not available on this level")
                {
                    ToolBase currentTool = View.ActiveTool;
                    currentTool.RemoveChildTool();

                    MainBuilderTool builderTool = currentTool as MainBuilderTool;
                    if (builderTool != null)
                    {
                        builderTool.ShowExperienceHelpMessage();
                    }
                }
                else
                {
                    HighlightWithDialog(action);
                }
            }
            else
            {
                View.ResetHighlightClassAndAction();
                if (!LibModel.get.TutorialCompleted())
                {
                    View.ActiveTool.RemoveChildTool();
                }
            }
        }
    }

    /// <summary>
    /// On a miss, except with the desktop UI, checks the 3x3 block around the hit and keeps the
    /// nearest object by squared distance. Ties keep the first found in dx-then-dy order. Example:
    /// with (10,10) empty and objects at (9,10) and (11,11), the distances are 1 and 2, so (9,10)
    /// wins.
    /// </summary>
    public MapObject FindObjectForPosition(Int2 hitPos)
    {
        MapObject obj = View.FindObjectForPosition(hitPos);
        if (obj == null && !Feature.DesktopUI())
        {
            int distanceToCenter = int.MaxValue;
            Int2 pos = new Int2();
            MapObject currentObj = null;
            for (int dx = -1; dx < 2; dx++)
            {
                for (int dy = -1; dy < 2; dy++)
                {
                    pos.x = hitPos.x + dx;
                    pos.y = hitPos.y + dy;
                    currentObj = View.FindObjectForPosition(pos);
                    if (currentObj != null)
                    {
                        int curDist = dx * dx + dy * dy;
                        if (curDist < distanceToCenter)
                        {
                            distanceToCenter = curDist;
                            obj = currentObj;
                        }
                    }
                }
            }
        }
        return obj;
    }

    /// <summary>
    /// Returns the flag of the deepest tool in the chain, because each child's value overwrites the
    /// one before.
    /// </summary>
    public bool CheckIgnoreAndroidBackButton()
    {
        bool f = IgnoreAndroidBackButton;
        for (ToolBase tool = ChildTool; tool != null ; tool = tool.ChildTool)
        {
            f = tool.IgnoreAndroidBackButton;
        }
        return f;
    }

    public bool SupportOwnBackHandler { get { return _supportOwnBackHandler; } }
    public virtual void BackHandler()
    {
    }

    /// <summary>
    /// CampaignTool.CampaignClicked is cleared only when the quest actually ran.
    /// </summary>
    protected void ExecuteCampaign(int questId)
    {
        if (ExecuteQuestWithBlurScreenAndHighlight(questId))
        {
            CampaignTool.CampaignClicked = false;
        }
    }

    /// <summary>
    /// On success, shows the loading blur and destroys this tool, including its children. On
    /// failure, opens the highlight dialog for the action's errors.
    /// </summary>
    protected bool ExecuteQuestWithBlurScreenAndHighlight(int questId)
    {
        ExecuteQuestAction action = new ExecuteQuestAction(questId);
        if (ExecuteAction(action))
        {
            App.get.SetBlurScreen(GlobalConstants.LoadingTextStrings.Loading, false);
            Destroy();
            return true;
        }

        HighlightWithDialog(action);
        return false;
    }

    /// <summary>
    /// Starts a view preview for the config item. It returns false, after removing the active
    /// tool's child, when the view produced none. With a GameObject, it shows grid visuals and sets
    /// the "NoZOrder" layer. If asked, it places the object at a valid spot near the screen centre,
    /// lifted by 2 units, and shows its name and level. During the tutorial only accept is offered.
    /// </summary>
    protected bool PreviewObject(int objCode, bool setupPreviewObject = true)
    {
        Dictionary<string, object> configItem = LibProcessor.GetConfigItemByCode(objCode);

        View.BeginPreview(configItem);
        if (View.PreviewObject == null)
        {
            fxLog.Debug(this, string.Format("Preview Object is Null. Code {0}", objCode));
            View.ActiveTool.RemoveChildTool();
            return false;
        }

        if (View.PreviewObject.GameObject != null)
        {
            SceneRenderMgr.instance.GetChessViewController().ShowChess(true);

            if (View.PreviewObject.IsDroneBay())
                SelectRepairPlateRenderMgr.instance.Show(true);

            View.PreviewObject.SetLayer("NoZOrder");
            if (setupPreviewObject)
            {
                // "Height", "Width" and "level" are unboxed with direct casts, so they must be
                // stored as ints; missing values give 0.
                int height = (int)DictionaryUtils.GetValueOrDefault(configItem, "Height", 0);
                int width = (int)DictionaryUtils.GetValueOrDefault(configItem, "Width", 0);
                Int2 position = GetBuildingPositionForWidthHeightFromCenter(height, width);
                View.PreviewObject.GameObject.transform.position = MapObject.GetFixedPosition(position, width, height);
                Vector3 offset = new Vector3(0, 2, 0);
                if (View.PreviewObject.ObjectTransform != null)
                {
                    View.PreviewObject.ObjectTransform.position += offset;
                }
                View.PreviewObject.Position = position;
                View.PreviewObject.DestinationY = offset;
                FormSelectedObject formSelectedObject = this.FindForm<FormSelectedObject>();
                if (formSelectedObject != null)
                {
                    int level = (int)DictionaryUtils.GetValueOrDefault(configItem, "level", 0);
                    // A level of 0 adds no suffix to the name.
                    string levelStr = level > 0 ? (" " + string.Format(GlobalConstants.ShopStrings.LevelFormat, level)) : string.Empty;

                    // An empty localized name falls back to the config "Name" entry.
                    string name = L10N.GetLocalizedL10NInfoClassIdOrCode(View.PreviewObject.ClassId.ToString(), View.PreviewObject.Code.ToString(), "shop_item_");

                    formSelectedObject.SetTextForSelectedObject(
                        ((string.IsNullOrEmpty(name) ? DictionaryUtils.GetValueOrDefault(configItem, "Name", string.Empty).ToString() : name) + levelStr));
                    ShowForm(formSelectedObject);

                    if (!LibModel.get.TutorialCompleted())
                    {
                        formSelectedObject.AvailableActions = GlobalConstants.AcceptAction;
                    }
                    else
                    {
                        formSelectedObject.AvailableActions = GlobalConstants.AcceptRefuseActions;
                    }
                    UpdateFormPosition();
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Converts the screen-centre cell to a world footprint position and lets the view pick a valid
    /// building cell from its x and z.
    /// </summary>
    protected Int2 GetBuildingPositionForWidthHeightFromCenter(int height, int width)
    {
        Int2 worldSnappedPos = GetCenterPosition();
        Vector3 startingPosition = MapObject.GetFixedPosition(worldSnappedPos, width, height);
        Int2 validBuildingPos = View.GetBuildingPosition(new Int2(startingPosition.x,
                                                          startingPosition.z), width, height);
        return validBuildingPos;
    }

    public Int2 GetCenterPosition()
    {
        Vector3 worldPos = GameCamera.get.raycastControl.GetRaycastFromCenter();

        Int2 centerPosition = new Int2(worldPos.x, worldPos.z, true);
        return centerPosition;
    }

    /// <summary>
    /// True when either corner lies outside the buildable area, or when the rectangle overlaps
    /// anything other than obj itself. Example: overlaps [] or [obj] give false, and [obj, other]
    /// gives true.
    /// </summary>
    public bool ObjectCanNotBePlacedOnPosition(MapObject obj, Int2 pos)
    {
        Int2 topLeftCorner;
        Int2 bottomRightCorner;

        obj.GetRect(pos, out topLeftCorner, out bottomRightCorner);

        if (!MapView.IsInBuildableArea( topLeftCorner.x, topLeftCorner.y ) || !MapView.IsInBuildableArea( bottomRightCorner.x, bottomRightCorner.y ) )
        {
            return true;
        }

        var overlappingObjects = View.FindObjectsForRect(topLeftCorner, bottomRightCorner);
        return overlappingObjects.Count > 0 && !(overlappingObjects.Count == 1 && overlappingObjects[0] == obj);
    }

    /// <summary>
    /// Only discards the selected-object form's rotation script; it does nothing when this tool has
    /// no such form.
    /// </summary>
    protected void UpdateFormPosition()
    {
        FormSelectedObject formSelectedObject = this.FindForm<FormSelectedObject>();
        if (formSelectedObject == null)
        {
            return;
        }

        formSelectedObject.DiscardRotationScript();
    }

    /// <summary>
    /// The rectangle counts as inside the map when both of its corners are.
    /// </summary>
    protected bool CheckBounds(Int2 pos, int width, int height,
                               out Int2 topLeftCorner, out Int2 bottomRightCorner)
    {
        MapObject.GetRect(pos, out topLeftCorner, out bottomRightCorner, width, height);
        return View.PositionIsInsideMap(topLeftCorner) && View.PositionIsInsideMap(bottomRightCorner);
    }

    /// <summary>
    /// Subclass hook run after a storage-limit or level error has been shown to a beginner.
    /// </summary>
    protected virtual void BuilderTimerHandler()
    {
    }

    #region Buy For Spice Handling

    /// <summary>
    /// Clears the dialog texts and purchase and closes the dialog. The saved action and callback
    /// stay.
    /// </summary>
    public void CloseBuyForSpiceHandler()
    {
        BuyForSpiceAction = null;
        TitleBuyForSpice = string.Empty;
        MessageBuyForSpice = string.Empty;
        ButtonBuyForSpice = string.Empty;
        CloseBuyForSpiceForm();
    }

    protected void ResetAfterBuyForSpiceVariables()
    {
        AfterBuyForSpiceAction = null;
        AfterBuyForSpiceCallback = null;
        AfterBuyForSpiceCallbackParam = null;
    }

    /// <summary>
    /// Confirm handler of the buy dialog. On a successful purchase it sends actions, closes the
    /// dialog and retries the saved action. A purchase short of a resource goes through the prompt
    /// flow again. Anything else shows the error, clears the dialog and runs the saved callback.
    /// With a null purchase, as from ShowBuySpiceDialog, the last branch runs OpenBuySpice.
    /// </summary>
    public void BuyForSpiceHandler()
    {
        if (ExecuteAction(BuyForSpiceAction, false))
        {
            View.SendActions(true);
            CloseBuyForSpiceForm();
            ExecuteActionWithChecksAndPrompts(AfterBuyForSpiceAction, AfterBuyForSpiceCallback,
                                              AfterBuyForSpiceCallbackParam);
        }
        else {
            CostValueType buyForSpiceType = null;
            if (BuyForSpiceAction != null) {
                buyForSpiceType = BuyForSpiceAction.GetInsufficientResource(BuyForSpiceAction.GetFirstError());
            }
            
            if (buyForSpiceType != null) {
                ExecuteActionWithChecksAndPrompts(BuyForSpiceAction, AfterBuyForSpiceCallback,
                                                AfterBuyForSpiceCallbackParam);
            }
            else {
                if (BuyForSpiceAction != null) {
                    ShowMessage(BuyForSpiceAction.Result);
                }
                CloseBuyForSpiceHandler();
                ExecuteAfterBuyForSpiceCallback();
            }
        }
    }

    public void UpdateFormBuyForSpice()
    {
        FormBuyForSpice formBuyForSpice = this.FindForm<FormBuyForSpice>();
        if (formBuyForSpice != null)
        {
            formBuyForSpice.Title = TitleBuyForSpice;
            formBuyForSpice.Message = MessageBuyForSpice;
            formBuyForSpice.ButtonText = ButtonBuyForSpice;
            formBuyForSpice.UpdateWidgets();
        }
    }

    /// <summary>
    /// Returns false after handling a storage-or-collector-limit error or a command-center level
    /// mismatch. Beginners after the tutorial get the highlight dialog, a reset of the saved buy
    /// state and the builder timer hook; other users get a plain message. Any other result,
    /// including success, returns true.
    /// </summary>
    private bool CheckStoragesLimitAndCCLevelWithHighligh(ActionBase action) {
        if (!string.IsNullOrEmpty(action.Result)) {
            if (action.ErrorCode(action.GetFirstError()) == "storage or collector limit reached" ||
                action.ErrorCode(action.GetFirstError()) == "command center upgrade level mismatch") {
                if (UserInfo.get.level <= 999 && LibModel.get.TutorialCompleted())
                {
                    View.ResetHighlightClassAndAction();
                    HighlightWithDialog(action);
                    ResetAfterBuyForSpiceVariables();
                    BuilderTimerHandler();
                }
                else {
                    ShowMessage(action.Result);
                }
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Saves the action and callback, calls UpdateAtParameter, and tries the action silently;
    /// success runs the callback. On failure: limit errors stop here, missing spice opens the spice
    /// dialog, and another missing resource other than builders offers a purchase. Missing builders
    /// offer to finish the nearest building, and anything else shows the error and clears the saved
    /// state. A null action only runs the saved callback.
    /// </summary>
    public void ExecuteActionWithChecksAndPrompts(ActionBase action, CallbackObject cb = null, object param = null) {
        if (action == null) {
            ExecuteAfterBuyForSpiceCallback();
            return;
        }
        AfterBuyForSpiceAction = action;
        AfterBuyForSpiceCallback = cb;
        AfterBuyForSpiceCallbackParam = param;
        action.UpdateAtParameter();

        if (!ExecuteAction(action, false))
        {
            CostValueType insufficientResourceType = action.GetInsufficientResource(action.GetFirstError());

            if (insufficientResourceType == null && !CheckStoragesLimitAndCCLevelWithHighligh(action))
            {
                return;
            }
            
            if (insufficientResourceType != null && insufficientResourceType.Type == ResourceType.spice) {
                ShowBuySpiceDialog(insufficientResourceType);
            }
            else if (insufficientResourceType != null && insufficientResourceType.Type != ResourceType.builders)
            {
                // The purchase is run here before the dialog, whose button shows its SpiceNeeded;
                // the limit check then decides whether the offer is shown.
                BuyResourceForSpiceAction getResAction = new BuyResourceForSpiceAction(insufficientResourceType.Type, insufficientResourceType.Value);
                string answer = getResAction.Execute();

                if (CheckStoragesLimitAndCCLevelWithHighligh(getResAction))
                {
                    FillBuyForSpiceFormAndShow(
                            string.Format(GlobalConstants.DialogStrings.NotEnoughFormat,
                                          L10N.GetPluralOfResorceTypeEnum(int.MaxValue, insufficientResourceType.Type, true)),
                            string.Format(GlobalConstants.DialogStrings.WantToBuyResourceQuestionFormatR7,
                                          L10N.GetPluralOfResorceTypeEnum(insufficientResourceType.Value, insufficientResourceType.Type)),
                            getResAction.SpiceNeeded.ToString(),
                            getResAction, insufficientResourceType.Type);
                }
            }
            else if (insufficientResourceType != null && insufficientResourceType.Type == ResourceType.builders)
            {
                // Without FormBuyForSpice in this tool, nothing happens and the saved state stays.
                FormBuyForSpice formBuyForSpice = this.FindForm<FormBuyForSpice>();
                if (formBuyForSpice != null)
                {
                    //find building sutable for finishing
                    int minTimeLeft = int.MaxValue;
                    MapObject objToFinish = null;
                    foreach (MapObject obj in View.MapObjects.Values)
                    {
                        bool needBuilder = ((int)DictionaryUtils.GetValueOrDefault(obj.Properties, "need_builder", 0) != 0);
                        MapObjectType objType = obj.GetObjectType();
                        if ((obj.ObjState is BuildingProcessState && needBuilder)
                            //Now WorkingProcessState of Heroplace returns OFF state only if there is no free builders
                            || ((objType == MapObjectType.Obstacle && obj.ObjState is WorkingProcessState)
                            || (objType == MapObjectType.Heroplace && obj.ObjState is WorkingProcessState)))
                        {
                            // Keeps the candidate with the least time left. Example: at server
                            // time 900, At values of 1000 and 1300 leave 100 and 400, so the first
                            // one is chosen.
                            if (minTimeLeft > obj.At - SyncQueue.get.serverTimeSec)
                            {
                                minTimeLeft = obj.At - SyncQueue.get.serverTimeSec;
                                objToFinish = obj;
                            }
                        }
                    }

                    // No candidate means nothing to offer, so the saved state is cleared.
                    if (objToFinish == null)
                    {
                        ResetAfterBuyForSpiceVariables();
                        return;
                    }

                    FinishNowAction getResAction = new FinishNowAction(objToFinish.Code,
                                                                    objToFinish.State, objToFinish.ObjectId);
                    string answer = getResAction.Execute();

                    FillBuyForSpiceFormAndShow(
                            GlobalConstants.DialogStrings.AllBuildersAreBusy,
                            GlobalConstants.DialogStrings.WantFinishBuildingForSpiceQuestion,
                            getResAction.SpiceNeeded.ToString(),
                            getResAction);
                }
            }
            else
            {
                ShowMessage(action.Result);
                ResetAfterBuyForSpiceVariables();
            }
        }
        else
        {
            ExecuteAfterBuyForSpiceCallback();
        }
    }

    protected virtual void OpenBuySpice(object obj) {}

    /// <summary>
    /// Replaces the saved callback with OpenBuySpice but keeps the saved argument. The purchase is
    /// null, so confirming opens the spice purchase through BuyForSpiceHandler.
    /// </summary>
    public void ShowBuySpiceDialog(CostValueType res) {
        // Open buy because of spice
        AfterBuyForSpiceCallback = OpenBuySpice;
        FillBuyForSpiceFormAndShow(
                    string.Format(GlobalConstants.DialogStrings.NotEnoughFormat,
                                  L10N.GetPluralOfResorceTypeEnum(res.Value, ResourceType.spice, false, true)),
                    string.Format(GlobalConstants.DialogStrings.WantToBuyResourceQuestionFormatR7,
                                  L10N.GetPluralOfResorceTypeEnum(res.Value, ResourceType.spice)),
                    GlobalConstants.DialogStrings.EnterShop,
                    null, ResourceType.spice);
    }

    /// <summary>
    /// A callback that exists is invoked without clearing the saved state here; the state is
    /// cleared only when no callback is set.
    /// </summary>
    private void ExecuteAfterBuyForSpiceCallback()
    {
        if (AfterBuyForSpiceCallback != null)
        {
            AfterBuyForSpiceCallback.Invoke(AfterBuyForSpiceCallbackParam);
        }
        else
        {
            ResetAfterBuyForSpiceVariables();
        }
    }

    /// <summary>
    /// Looks in the active tool's forms, while FillBuyForSpiceFormAndShow uses this tool's own
    /// forms.
    /// </summary>
    protected void CloseBuyForSpiceForm()
    {
        var formBuyForSpice = View.ActiveTool.FindForm<FormBuyForSpice>();
        if (formBuyForSpice != null)
        {
            CloseForm(formBuyForSpice);
        }
    }

    /// <summary>
    /// Does nothing without the form. Otherwise it stores the texts and purchase, resets the view
    /// highlight and refreshes arrows before showing the dialog.
    /// </summary>
    protected void FillBuyForSpiceFormAndShow(string title, string message, string button, ActionBase action,
                                            ResourceType resourceType = ResourceType.spice)
    {
        FormBuyForSpice formBuyForSpice = this.FindForm<FormBuyForSpice>();
        if (formBuyForSpice != null)
        {
            TitleBuyForSpice = title;
            MessageBuyForSpice = message;
            ButtonBuyForSpice = button;
            BuyForSpiceAction = action;
            formBuyForSpice.ResourceWeAreBuying = resourceType;
            UpdateFormBuyForSpice();

            View.ResetHighlightClassAndAction();
            ViewHighlightUpdate();
            ShowForm(formBuyForSpice);
        }
    }
    #endregion

    #region Squad Base

    public void WaitForSquadBaseMessage()
    {
        SetupMessageBox(GlobalConstants.FormSearchJoinCreateSquadConstants.SquadInformation,
                                         GlobalConstants.FormSquadControlConstants.NoSquad,
                                         GlobalConstants.DialogStrings.Ok);
        ShowMessageBoxWithButtons();
    }

    /// <summary>
    /// SetupMessageBox hides the buttons, so this must run after it for the buttons to appear.
    /// </summary>
    protected void ShowMessageBoxWithButtons()
    {
        FormMessageBox formMessageBox = this.FindForm<FormMessageBox>();
        if (formMessageBox != null)
        {
            formMessageBox.ShowButtons();
            ShowForm(formMessageBox);
        }
    }

    protected void SetupMessageBox(string title, string message, string button)
    {
        FormMessageBox formMessageBox = this.FindForm<FormMessageBox>();
        if (formMessageBox != null)
        {
            formMessageBox.SetupForm(title, message, button);
            formMessageBox.HideButtons();
        }
    }

    /// <summary>
    /// Sets the highlight to a fixed class with the "build" action. It marks the beginners dialog
    /// as shown so that only this message box appears, then sets _showShop.
    /// </summary>
    public void BuildSquadBaseMessage()
    {
        View.ResetHighlightClassAndAction();
        View.SetHighlightClassAndAction(45200, "build");
        View.FormMessageForBeginnersShowed = true;

        SetupMessageBox(GlobalConstants.FormSearchJoinCreateSquadConstants.SquadInformation, GlobalConstants.FormSquadControlConstants.NoSquad,
            GlobalConstants.DialogStrings.Show);
        ShowMessageBoxWithButtons();

        _showShop = true;
    }

    /// <summary>
    /// Keeps at most one map object hover-highlighted. Moving onto a new object removes the old
    /// highlight before starting the new one. An object without a GameObject, or one that ignores
    /// highlighting, clears the current highlight.
    /// </summary>
    protected void ControlHighlightOnMouseMove(Vector3 hit)
    {
        Int2 pos = new Int2(hit.x, hit.z, true);

        MapObject obj = FindObjectForPosition(pos);
        if (obj != null && !obj.IgnoreHighlight() && (obj.GameObject != null))
        {
            if (obj != _higlightObject)
            {
                RemoveHighlight(_higlightObject);
                _higlightObject = obj;
                _higlightObject.StartHighlight();
            }
        }
        else
        {
            RemoveHighlight(_higlightObject);
            _higlightObject = null;
        }
    }

    #endregion

    /// <summary>
    /// Object currently hover-highlighted by ControlHighlightOnMouseMove; null when none.
    /// </summary>
    private MapObject _higlightObject;

    /// <summary>
    /// A null object is ignored, so callers can pass the current highlight without checking it.
    /// </summary>
    private void RemoveHighlight(MapObject obj)
    {
        if (obj != null)
        {
            obj.RemoveHighlight();
        }
    }
}
