/*
 * Handles a visit to another player's base: it lets the player pick map objects to see their info,
 * shows the visit forms, and returns home. A touch on a map object and a camera raycast hit both
 * lead to AddSelectedTool. A touch sets doNotProcessNext, so the raycast hit that follows it is
 * dropped and one tap is not handled twice. Selection toggles: touching the selected object again,
 * or tapping a spot without one while info is shown, removes the info tool. Return home runs once:
 * it requests the player's world, blurs the screen and destroys the tool.
 */
using UnityEngine;

public class VisitTool : ToolBase
{
    public VisitTool(MapView view)
        : base(view, true)
    { }

    /// <summary>
    /// Guards against a second return-home click starting a second world request.
    /// </summary>
    bool _returnHomeClicked = false;
    /// <summary>
    /// Set when an object was touched, so that the next raycast hit is skipped.
    /// </summary>
    bool doNotProcessNext = false;

    /// <summary>
    /// The mouse-move highlight is subscribed only when that feature is on.
    /// </summary>
    protected override void Initialize()
    {
        SubscribeToHitsEvents();
        GameCamera.instance.raycastControl.OnRaycastHitCallback += OnRaycastHit;

        if (Feature.MapObjectHighlightUnderMouse())
            GameCamera.instance.dragControl.OnMouseMoveCallback += ControlHighlightOnMouseMove;
    }

    /// <summary>
    /// Detaches the camera callbacks only while the game camera still exists. Removing the
    /// highlight callback when it was never added is a no-op in C#.
    /// </summary>
    protected override void UnsubscribeToEvents()
    {
        if (GameCamera.isInstantinated)
        {
            GameCamera.instance.raycastControl.OnRaycastHitCallback -= OnRaycastHit;
            GameCamera.instance.dragControl.OnMouseMoveCallback -= ControlHighlightOnMouseMove;
        }
    }

    /// <summary>
    /// Subscribes only the objects in View.MapObjects at the time of the call.
    /// </summary>
    void SubscribeToHitsEvents()
    {
        foreach (MapObject mo in View.MapObjects.Values)
            mo.ObjTouched += ObjTouchedHandler;
    }

    void UnsubscribeToHitsEvents()
    {
        foreach (MapObject mapObject in View.MapObjects.Values)
            mapObject.ObjTouched -= ObjTouchedHandler;
    }

    /// <summary>
    /// Because &amp;&amp; binds tighter than ||, the first test means either "no object hit while
    /// an info tool is shown" or "the hit object is already selected". Either case closes the info
    /// tool. A different object replaces the tool with a new info-only one, and a miss with no info
    /// tool does nothing.
    /// </summary>
    private void AddSelectedTool(MapObject selectedObject)
    {
        if (selectedObject == null && ChildTool != null && ChildTool is SelectObjectTool
            || CheckSelectedObjectChildTool(selectedObject))
        {
            RemoveChildTool(); // unselect
            return;
        }

        if (selectedObject != null)
        {
            RemoveChildTool();
            SelectObjectTool selectTool = new SelectObjectTool(View, selectedObject, false, null, SelectMode.InfoOnly);
            selectTool.SetupTool();
            AddChildTool(selectTool);
        }
    }

    bool CheckSelectedObjectChildTool(MapObject selectedObject)
    {
        return ChildTool != null && ChildTool is SelectObjectTool  && (ChildTool as SelectObjectTool).SelectedObject == selectedObject;
    }

    /// <summary>
    /// The flag must be set before selecting, so that the raycast hit from the same tap does not
    /// undo the selection.
    /// </summary>
    private void ObjTouchedHandler(MapObject obj)
    {
        doNotProcessNext = true;
        AddSelectedTool(obj);
    }

    #region Forms

    /// <summary>
    /// Each form type is checked on its own, and only the web settings button form is null-checked.
    /// For the player form, exp and fame are read inside the visited world, and the level
    /// thresholds come from config for the visited level and the level below it. For example, level
    /// 5 uses the exp of levels 5 and 4. A missing config entry gives 0.
    /// </summary>
    public override void AddForm(string type)
    {
        if (type == typeof(FormVisit).Name)
        {
            var formVisit = GUIBehaviour.Instance.FindForm<FormVisit>();
            formVisit.ReturnHomeCallback += ReturnHomeHandler;
            Forms.Add(formVisit);
            formVisit.UpdateWidgets();
            ShowForm(formVisit);
        }

        if (type == typeof(FormMessages).Name)
        {
            var formMessages = GUIBehaviour.Instance.FindForm<FormMessages>();
            Forms.Add(formMessages);
            ShowForm(formMessages);
        }

        if (type == typeof(FormPlayer).Name)
        {
            var formPlayer = GUIBehaviour.Instance.FindForm<FormPlayer>();
            Forms.Add(formPlayer);
            int level = UserInfo.instance.visitUserLevel;
            int experience = 0;
            int fame = 0;
            ClassSingleton<LibModel>.instance.ExecuteOnWorld(ClassSingleton<LibModel>.instance.visit_world, delegate {
                experience = ClassSingleton<LibModel>.instance.Get("user", "stats", "exp");
                fame = ClassSingleton<LibModel>.instance.Get("user", "stats", "fame");
            });
            var levelsMine = LibProcessor.GetConfigLevelsByCode(level);
            var levelsHisLow = LibProcessor.GetConfigLevelsByCode(level - 1);
            int levelAll = 0;
            int levelAllLow = 0;
            if (levelsHisLow != null)
                levelAllLow = (int)levelsHisLow["exp"];
            if (levelsMine != null)
                levelAll = (int)levelsMine["exp"];
            formPlayer.Reset();
            formPlayer.SetupFormValues(FormPlayer.Mode.Normal, levelAll, levelAllLow, experience, level, fame, UserInfo.instance.visitUserName);
            formPlayer.UpdateWidgets();
            ShowForm(formPlayer);
        }
        if (type == typeof(FormWebSettingsButton).Name)
        {
            var form = GUIBehaviour.Instance.FindForm<FormWebSettingsButton>();
            if (form != null)
            {
                Forms.Add(form);
                form.FullScreenButtonClickedCallback += FullScreenHandler;
                form.OnSoundControlButtonClickedCallback += OnSoundControlButtonClickedHandler;
                ShowForm(form);
            }
        }
    }

    void FullScreenHandler()
    {
        FullScreenManager.instance.ToggleFullscreen();
    }

    void OnSoundControlButtonClickedHandler(bool soundOn)
    {
        WebSoundController.SoundOn = soundOn;
    }

    /// <summary>
    /// The web settings button form is not included, so it is shown only when AddForm asks for it
    /// by name.
    /// </summary>
    public override void AddAllForms()
    {
        AddForm(typeof(FormVisit).Name);
        AddForm(typeof(FormMessages).Name);
        AddForm(typeof(FormPlayer).Name);
    }

    /// <summary>
    /// Detaches the callbacks that AddForm attached to the visit and settings forms.
    /// </summary>
    public override void RemoveAllForms()
    {
        FormVisit visitForm = FindForm<FormVisit>();
        if (visitForm != null)
            visitForm.ReturnHomeCallback -= ReturnHomeHandler;

        FormWebSettingsButton formSettings = this.FindForm<FormWebSettingsButton>();
        if (formSettings != null)
        {
            formSettings.FullScreenButtonClickedCallback -= FullScreenHandler;
            formSettings.OnSoundControlButtonClickedCallback -= OnSoundControlButtonClickedHandler;
        }
    }

    #endregion

    #region Destroy

    /// <summary>
    /// A second call made while the tool is already being destroyed returns at once. The social
    /// connection helper is reset, and the object touch handlers are removed, before the base
    /// cleanup runs.
    /// </summary>
    public override void Destroy(bool stopAllJobs = false)
    {
        if (_isDestroying)
            return;

        if (SocialConnectionHelper.isInstantinated)
            SocialConnectionHelper.instance.Reset();
        UnsubscribeToHitsEvents();
        ClearAllMessagesSelf();
        base.Destroy(stopAllJobs);
    }

    #endregion

    /// <summary>
    /// A hit that comes right after an object touch only clears the flag. Other hits are rounded to
    /// grid cells, and whatever object occupies that cell is selected.
    /// </summary>
    void OnRaycastHit(Vector3 hit)
    {
        if (doNotProcessNext)
        {
            doNotProcessNext = false;
            return;
        }

        if (!CameraCallbacksCheck())
            return;

        Int2 point = new Int2(hit.x, hit.z, true); // round position

        MapObject selectedObject = FindObjectForPosition(point);

        AddSelectedTool(selectedObject);
    }

    /// <summary>
    /// Requests the player's own world and shows the returning-home blur before the tool destroys
    /// itself.
    /// </summary>
    void ReturnHomeHandler()
    {
        if (_returnHomeClicked)
            return;
        _returnHomeClicked = true;

        App.instance.SendNeedWorldRequest();
        App.instance.SetBlurScreen(GlobalConstants.LoadingTextStrings.ReturningHome);

        Destroy();
    }
}
