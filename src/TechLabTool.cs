/*
 * Runs the tech lab screen and the placement of a finished statue on the map. It binds the tech
 * lab form, a selected-object form and a yes/no dialog, and fills the tech lab form according to
 * the lab's state: working, full or otherwise a start screen. Lab state changes and builder timer
 * ticks refresh the form. The deploy button runs a dry deploy and, if that passes, starts a
 * preview that touch, drag and raycast callbacks move across the grid, with bounds checks and
 * occupancy colouring. Accept runs the deploy once as a dry run and then for real. The preview
 * flags and the grab offset are shared by all the input handlers, and timer ticks do nothing until
 * SetupTool has run.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

public class TechLabTool : ToolBase
{
    /// <summary>
    /// Form types tied to this tool; AddAllForms also adds a yes/no message box that is not listed
    /// here.
    /// </summary>
    public static Type[] ToolForms = 
    {
        typeof(FormTechLab),
        typeof(FormSelectedObject)
    };

    /// <summary>
    /// Assigned with an "as" cast, so it is null when the constructor receives some other
    /// MapObject; UnsubscribeToEvents checks for that case.
    /// </summary>
    private TechLabBuilderMapObject _techLab;

    /// <summary>
    /// Set only in SetupTool; until then TimerHandler returns without touching the form.
    /// </summary>
    private bool _initialized;

    /// <summary>
    /// Pooled grid plane under the previewed statue; requested in BeginPreviewStatue, returned to
    /// the pool and nulled in EndPreviewObject.
    /// </summary>
    private GameObject _objectSelectionPlanePrefab;

    /// <summary>
    /// Vector from the touched cell to the preview's destination cell, so a drag keeps the object
    /// at the same point under the finger; zero when the touch started outside the object.
    /// </summary>
    private Vector3 _distanceToCenterOfObject = Vector3.zero;
    /// <summary>
    /// Decides whether a drag moves the statue (true) or the camera (false); set on every touch
    /// down.
    /// </summary>
    private bool _firstHitInsideObject;
    /// <summary>
    /// Reset on touch down and set by OnDragHandler; OnRaycastHit applies the grab offset only when
    /// a drag has happened since the last touch.
    /// </summary>
    private bool _dragHappened;

    /// <summary>
    /// True from BeginPreviewStatue until EndPreviewObject; every input handler and the
    /// accept/refuse buttons check it first.
    /// </summary>
    private bool _preview;

    private bool _finishNowClicked;

    /// <summary>
    /// Reused on each timer tick; only its Value is overwritten with the spice needed to finish
    /// now.
    /// </summary>
    private CostValueType _finishNowCost = new CostValueType(0, ResourceType.spice);

    /// <summary>
    /// Cached lazily by UpdateAcceptButton on first use.
    /// </summary>
    private FormSelectedObject _formSelectedObject;

    public TechLabTool(MapView view, MapObject techLab) : base(view, true)
    {
        _techLab = techLab as TechLabBuilderMapObject;
    }

    /// <summary>
    /// Runs base setup first, then marks the tool initialized so timer ticks are processed, then
    /// fills the form.
    /// </summary>
    public override void SetupTool()
    {
        base.SetupTool();
        _initialized = true;
        InitForm();
    }

    /// <summary>
    /// Each subscription here has a matching removal in UnsubscribeToEvents; adding one without the
    /// other leaves handlers attached.
    /// </summary>
    protected override void Initialize()
    {
        _techLab.StateChanged += StateChangedHandler;
        (View as BuilderMapView).BuilderTimer += TimerHandler;

        GameCamera.get.raycastControl.OnRaycastHitCallback += OnRaycastHit;
        GameCamera.get.raycastControl.OnDragCallback += OnDragHandler;
        GameCamera.get.raycastControl.OnTouchDownCallback += OnTouchDownHandler;
    }

    protected override void UnsubscribeToEvents()
    {
        if (_techLab != null)
        {
            _techLab.StateChanged -= StateChangedHandler;
        }

        (View as BuilderMapView).BuilderTimer -= TimerHandler;

        // The camera may already be gone when the tool is torn down, so its callbacks are removed
        // only if it still exists.
        if (GameCamera.isInstantinated)
        {
            GameCamera.get.raycastControl.OnRaycastHitCallback -= OnRaycastHit;
            GameCamera.get.raycastControl.OnDragCallback -= OnDragHandler;
            GameCamera.get.raycastControl.OnTouchDownCallback -= OnTouchDownHandler;
        }
    }

    /// <summary>
    /// Finds the grid rectangle the preview would cover at pos and treats any object found there as
    /// a conflict. It moves and colours the selection plane and sets the accept button to match.
    /// Returns true when the area is free, and false when there is no preview.
    /// </summary>
    private bool UpdateObjectPlaneSelection(Vector3 position, Int2 pos)
    {
        if (View.PreviewObject == null)
        {
            return false;
        }

        Int2 ltUnit, rbUnit;
        CheckBounds(pos, View.PreviewObject.Width, View.PreviewObject.Height, out ltUnit, out rbUnit);
        var units = View.FindObjectsForRect(ltUnit, rbUnit);
        var incorrect = units.Count != 0;

        // Update object selection plane
        if (_objectSelectionPlanePrefab != null && View.PreviewObject != null)
        {
            // Lifted 0.01 above the destination, the same offset used when the plane is first
            // requested.
            _objectSelectionPlanePrefab.transform.position = position + new Vector3(0, 0.01f, 0);
            SelectObjectTool.SetupColorForSelectionGridPrefab(_objectSelectionPlanePrefab, incorrect);
            UpdateAcceptButton(!incorrect);
        }

        return !incorrect;
    }

    /// <summary>
    /// Does nothing when the lab has no current statue. Otherwise it closes the forms and previews
    /// the statue's item, then fetches the grid plane. The plane must exist before
    /// UpdateObjectPlaneSelection runs, because that method only moves and colours it when it is
    /// non-null.
    /// </summary>
    private void BeginPreviewStatue()
    {
        var currentStatue = _techLab.GetCurrentStatue();
        if (currentStatue == null)
        {
            return;
        }

        CloseForms();
        PreviewObject(currentStatue.ItemCode, true);

        // Get selection grid
        var correction = new Vector3(0, 0.01f, 0);
        _objectSelectionPlanePrefab = ObjectsPool.instance.request_obj_instance("999992",
            "1", View.PreviewObject.DestinationXZ + correction, Quaternion.identity, ObjectPrefabType.Bubble);

        UpdateObjectPlaneSelection(View.PreviewObject.DestinationXZ, View.PreviewObject.Position);

        SelectObjectTool.SetupGridSelectionScale(_objectSelectionPlanePrefab, View.PreviewObject.Width,
            View.PreviewObject.Height, true);
        SelectObjectTool.SetupColorForSelectionGridPrefab(_objectSelectionPlanePrefab, false);

        // Setting both flags routes the camera's touch, drag and raycast callbacks into this
        // tool's preview logic.
        _preview = true;
        CameraCallbacksHere = true;
    }

    /// <summary>
    /// Safe to call with no preview active: each step either checks for null or only resets flags.
    /// It turns camera drag back on, which OnDragHandler may have turned off.
    /// </summary>
    public void EndPreviewObject(bool stopAllJobs = false, bool hideChess = true)
    {
        if (hideChess)
        {
            SceneRenderMgr.instance.GetChessViewController().HideChess(true);
            SelectRepairPlateRenderMgr.instance.Hide(true);
        }

        if (_objectSelectionPlanePrefab != null)
        {
            // Returned under the same pool key and prefab type used to request it in
            // BeginPreviewStatue.
            ObjectsPool.instance.disable_obj(_objectSelectionPlanePrefab, "999992",
                "1", ObjectPrefabType.Bubble, false);
            _objectSelectionPlanePrefab = null;
        }

        View.EndPreview();

        _preview = false;
        CameraCallbacksHere = false;
        if (GameCamera.isInstantinated)
            GameCamera.get.dragControl.CameraDrag = true;
    }

    /// <summary>
    /// Runs at the start of each gesture and snaps both the touch and the preview destination to
    /// grid cells. If the touched cell lies inside the preview's footprint, it records the offset
    /// back to the destination cell; for example, a touch one cell to the right of the destination
    /// stores an offset of one cell to the left.
    /// </summary>
    private void OnTouchDownHandler(Vector3 hit)
    {
        if (!_preview || View.PreviewObject == null || View.PreviewObject.GameObject == null)
        {
            return;
        }

        var newUnit = new Int2(hit.x, hit.z, true);
        var oldUnit = new Int2(View.PreviewObject.DestinationXZ.x, View.PreviewObject.DestinationXZ.z, true);

        _dragHappened = false;

        // First touch when object previewed -> should be drag or not?		
        if (MapObject.CoordIsInsideObject(oldUnit, newUnit, View.PreviewObject.Width, View.PreviewObject.Height, false))
        {
            _firstHitInsideObject = true;
            _distanceToCenterOfObject = oldUnit.ToVector3_XZ() - newUnit.ToVector3_XZ();
        }
        else
        {
            _firstHitInsideObject = false;
            _distanceToCenterOfObject = Vector3.zero;
        }
    }

    /// <summary>
    /// Moves the preview only when the gesture began inside it; otherwise the camera drags as
    /// usual.
    /// </summary>
    private void OnDragHandler(Vector3 hit)
    {
        if (!CameraCallbacksCheck())
        {
            return;
        }

        // Drag statue preview
        if (_preview && _firstHitInsideObject && View.PreviewObject != null && View.PreviewObject.GameObject != null)
        {
            _dragHappened = true;

            // Integer half-sizes and remainders of the footprint: width 3 gives half 1 and
            // remainder 1, and width 4 gives half 2 and remainder 0.
            var widthHalf = View.PreviewObject.Width / 2;
            var widthReminder = View.PreviewObject.Width % 2;
            var heightHalf = View.PreviewObject.Height / 2;
            var heightReminder = View.PreviewObject.Height % 2;

            // The grabbed destination point (hit plus offset) is clamped so that the footprint
            // stays within the map limits, and the offset is then removed again. With width 3, the
            // destination stays at least 1 unit above the left limit and 2 units below the right
            // limit.
            hit.x = Mathf.Clamp(hit.x + _distanceToCenterOfObject.x,
                MapView.LeftOuterBorder + MapView.MapOffset + widthHalf,
                MapView.MapSize - MapView.RightOuterBorder + MapView.MapOffset - widthHalf - widthReminder) -
                _distanceToCenterOfObject.x;
            hit.z = Mathf.Clamp(hit.z + _distanceToCenterOfObject.z,
                MapView.LeftOuterBorder + MapView.MapOffset + heightHalf,
                MapView.MapSize - MapView.RightOuterBorder + MapView.MapOffset - heightHalf - heightReminder) -
                _distanceToCenterOfObject.z;

            // Snaps the clamped hit to a cell and adds the offset back, giving the destination
            // cell that the bounds check and placement use.
            var newUnit = new Int2(hit.x, hit.z, true);
            Vector3 correctedHit = newUnit.ToVector3_XZ() + _distanceToCenterOfObject;
            var newCorrectedUnit = new Int2(correctedHit.x, correctedHit.z, true);

            // check correctedHit
            Int2 ltUnit, rbUnit;
            var inBounds = CheckBounds(newCorrectedUnit, View.PreviewObject.Width, View.PreviewObject.Height, out ltUnit, out rbUnit);
            // Out-of-bounds positions are ignored, so the preview stays at its last valid place.
            if (inBounds)
            {
                Vector3 destinationXZ = MapObject.GetFixedPosition(newCorrectedUnit, View.PreviewObject.Width,
                    View.PreviewObject.Height);
                View.PreviewObject.SetDestinationXZ(destinationXZ);

                UpdateObjectPlaneSelection(destinationXZ, newCorrectedUnit);
            }
        }

        // Camera panning is turned off while the statue is being dragged, so the map does not move
        // under it; otherwise it is left on.
        if (GameCamera.isInstantinated)
            GameCamera.get.dragControl.CameraDrag = !(_preview && _firstHitInsideObject && View.PreviewObject != null && View.PreviewObject.GameObject != null);
    }

    /// <summary>
    /// Moves the preview to the hit cell when that cell differs from the current destination. It
    /// checks bounds twice: once for the raw cell and once for the cell after any drag offset is
    /// applied. Either failure posts an out-of-bounds message and leaves the preview where it is.
    /// </summary>
    private void OnRaycastHit(Vector3 hit)
    {
        if (!CameraCallbacksCheck())
        {
            return;
        }

        // PREVIEW OBJECT
        if (_preview && View.PreviewObject != null && View.PreviewObject.GameObject != null)
        {
            var newUnit = new Int2(hit.x, hit.z, true);
            var oldUnit = new Int2(View.PreviewObject.DestinationXZ.x, View.PreviewObject.DestinationXZ.z, true);

            // check new
            Int2 ltUnitNew, rbUnitNew;
            var inBoundsNew = CheckBounds(newUnit, View.PreviewObject.Width, View.PreviewObject.Height, out ltUnitNew,
                out rbUnitNew);
            if (!inBoundsNew)
            {
                // show message
                var formMessage = View.ActiveTool.FindForm<FormMessages>();
                if (formMessage != null)
                {
                    formMessage.AddMessage(GlobalConstants.ObjectsManipulationStrings.OutOfBounds, MessageDetailsType.Normal);
                }
                return;
            }

            // if position is new
            if (!oldUnit.Equals(newUnit))
            {
                Vector3 hitVector = newUnit.ToVector3_XZ();
                // After a drag, the same grab offset used in OnDragHandler is applied, so the
                // release position agrees with where the drag left the statue.
                if (_dragHappened)
                {
                    hitVector = newUnit.ToVector3_XZ() + _distanceToCenterOfObject;
                }
                var newCorrectedUnit = new Int2(hitVector.x, hitVector.z, true);
                // check corrected
                Int2 ltUnit, rbUnit;
                var inBounds = CheckBounds(newCorrectedUnit, View.PreviewObject.Width, View.PreviewObject.Height,
                    out ltUnit, out rbUnit);
                if (!inBounds)
                {
                    // show message
                    var formMessage = View.ActiveTool.FindForm<FormMessages>();
                    if (formMessage != null)
                    {
                        formMessage.AddMessage(GlobalConstants.ObjectsManipulationStrings.OutOfBounds, MessageDetailsType.Normal);
                    }
                    return;
                }

                Vector3 destinationXZ = MapObject.GetFixedPosition(newCorrectedUnit, View.PreviewObject.Width,
                    View.PreviewObject.Height);
                View.PreviewObject.SetDestinationXZ(destinationXZ);

                UpdateObjectPlaneSelection(destinationXZ, newCorrectedUnit);
            }
        }
    }

    /// <summary>
    /// Only acts while the lab is working. It shows the time remaining, clamped at 0 once the
    /// server time has passed At. It also dry-runs a finish-now action (first argument true, as in
    /// the dry deploy below) to get the current spice price for the finish button.
    /// </summary>
    private void TimerHandler()
    {
        if (!_initialized)
        {
            return;
        }

        if (_techLab.ObjState is WorkingProcessState)
        {
            var timeLeft = _techLab.At - SyncQueue.get.serverTimeSec;
            if (timeLeft < 0)
            {
                timeLeft = 0;
            }
            var formTechLab = this.FindForm<FormTechLab>();
            if (formTechLab != null)
            {
                formTechLab.UpdateStatueBuildingTimeCounter(timeLeft);

                var action = new FinishNowAction(_techLab.Code, _techLab.State, _techLab.ObjectId);
                action.Execute(true, true, true, true);
                _finishNowCost.Value = action.SpiceNeeded;
                formTechLab.UpdateFinishNowButton(_finishNowCost);
            }
        }
    }

    /// <summary>
    /// Closes any open buy-for-spice prompt on the main tool and clears the lab's build-eligibility
    /// value and the statue cache, then rebuilds the form from the new state.
    /// </summary>
    private void StateChangedHandler()
    {
        var mainTool = View.ActiveTool as MainBuilderTool;
        if (mainTool != null)
        {
            mainTool.ResetAndCloseFormBuyForSpice();
        }

        _techLab.ResetCanBuildValue();
        AllStatues.Reset();
        InitForm();
    }

    /// <summary>
    /// Picks the form state from the lab state. Working shows progress and the timer. Full shows
    /// bonuses and enables deploy only if a dry deploy reports no error. Any other state shows the
    /// start screen and the statue list.
    /// </summary>
    private void InitForm()
    {
        var formTechLab = this.FindForm<FormTechLab>();
        if (formTechLab != null)
        {
            formTechLab.UpdateCrystallCounters();
            formTechLab.SetEnableToDeployButton(true);

            if (_techLab.ObjState is WorkingProcessState)
            {
                formTechLab.SelectedStatueItem = _techLab.GetCurrentStatue();
                formTechLab.FormState = FormTechLab.State.InProcess;
                TimerHandler();
            }
            else if (_techLab.ObjState is FullState)
            {
                formTechLab.SelectedStatueItem = _techLab.GetCurrentStatue();
                formTechLab.FormState = FormTechLab.State.Finished;
                formTechLab.UpdateReclaimToReceiveBonusCounter(formTechLab.SelectedStatueItem.ReclaimCrystal);
                formTechLab.UpdateDeployToGetBonusCounter(formTechLab.SelectedStatueItem.BuffText);

                // A dry deploy at cell (0,0) is used only for its error text; a null or empty
                // string means deploying is currently allowed.
                var errorString = DryDeploy();
                var errorStringNotEmpty = !string.IsNullOrEmpty(errorString);

                if (errorStringNotEmpty)
                {
                    formTechLab.UpdateErrorTextCounter(errorString);
                }

                formTechLab.SetEnableToDeployButton(!errorStringNotEmpty);
            }
            else
            {
                formTechLab.FormState = FormTechLab.State.Start;
                var statues = AllStatues.GetAllStatues(_techLab);
                // Int32.MaxValue serves as a "none found" marker for the lowest class id among
                // unlocked statues. For example, unlocked classes 3 and 1 select 1; if every
                // statue is locked, the current content type is kept.
                var classStart = Int32.MaxValue;
                foreach (var classHolder in statues.Values)
                {
                    for (var i = 0; i < classHolder.Count; i++)
                    {
                        if (classHolder[i].Locked)
                        {
                            continue;
                        }
                        if (classHolder[i].ClassId < classStart)
                        {
                            classStart = classHolder[i].ClassId;
                        }
                    }
                }
                if (classStart != Int32.MaxValue)
                {
                    StatueType enumStart;
                    // The class id is applied only when it parses to a StatueType value.
                    if (EnumUtils.TryParse<StatueType>(classStart, out enumStart))
                        formTechLab.SelectedContentType = enumStart;
                }
                // Update scroll
                formTechLab.UpdateStatueScroll(AllStatues.GetAllStatuesByType(formTechLab.SelectedContentType, _techLab));
            }
            formTechLab.UpdateStatuePlacedCounters(TechLabBuilderMapObject.GetStatuesCount(), _techLab.GetMaxStatues());
        }
    }

    #region ToolAbstracts

    /// <summary>
    /// The tech lab form is subscribed, registered, shown and filled at once. The selected-object
    /// form and yes/no box are only subscribed and registered here, and are shown later. Unknown
    /// type names are ignored. RemoveAllForms removes every handler added here.
    /// </summary>
    public override void AddForm(string type)
    {
        if (type == typeof (FormTechLab).Name)
        {
            var techLabForm = GUIBehaviour.get.FindForm<FormTechLab>();
            {
                techLabForm.OnCloseCallback += CloseClickedHandler;
                techLabForm.OnStatueItemClicked += StatueItemClickedHandler;
                techLabForm.OnStartStateContentTypeChanged += ContentChangedHandler;
                techLabForm.CreateStatueButtonClicked += CreateStatueHandler;
                techLabForm.FinishStatueButtonClicked += FinishStatueHandler;
                techLabForm.DeployStatueButtonClicked += DeployStatueHandler;
                techLabForm.ReclaimStatueButtonClicked += ReclaimHandler;
            }
            Forms.Add(techLabForm);
            ShowForm(techLabForm);
            InitForm();
        }
        else if (type == typeof (FormSelectedObject).Name)
        {
            var selectedObjectForm = GUIBehaviour.get.FindForm<FormSelectedObject>();
            selectedObjectForm.OnButtonClickedCallback += OnSelectedObjectButtonClicked;
            Forms.Add(selectedObjectForm);
        }
        else if (type == typeof (FormMessageBoxYesNo).Name)
        {
            var yesno = GUIBehaviour.get.FindForm<FormMessageBoxYesNo>();
            yesno.YesCallback += YesHandler;
            yesno.NoCallback += NoHanlder;
            Forms.Add(yesno);
        }
    }

    public override void AddAllForms()
    {
        AddForm(typeof (FormTechLab).Name);
        AddForm(typeof (FormSelectedObject).Name);
        AddForm(typeof (FormMessageBoxYesNo).Name);
    }

    public override void RemoveAllForms()
    {
        var techLabForm = this.FindForm<FormTechLab>();
        if (techLabForm != null)
        {
            techLabForm.OnCloseCallback -= CloseClickedHandler;
            techLabForm.OnStatueItemClicked -= StatueItemClickedHandler;
            techLabForm.OnStartStateContentTypeChanged -= ContentChangedHandler;
            techLabForm.CreateStatueButtonClicked -= CreateStatueHandler;
            techLabForm.FinishStatueButtonClicked -= FinishStatueHandler;
            techLabForm.DeployStatueButtonClicked -= DeployStatueHandler;
            techLabForm.ReclaimStatueButtonClicked -= ReclaimHandler;
        }

        var selectedObjectForm = this.FindForm<FormSelectedObject>();
        if (selectedObjectForm != null)
        {
            selectedObjectForm.OnButtonClickedCallback -= OnSelectedObjectButtonClicked;
        }

        var yesno = this.FindForm<FormMessageBoxYesNo>();
        if (yesno != null)
        {
            yesno.YesCallback -= YesHandler;
            yesno.NoCallback -= NoHanlder;
        }
    }

    /// <summary>
    /// Finish-now runs only when the active tool is the main builder tool, which handles the price
    /// prompt; pending actions are sent afterwards.
    /// </summary>
    private void FinishStatueHandler()
    {
        if (View.ActiveTool is MainBuilderTool)
        {
            (View.ActiveTool as MainBuilderTool).ExecuteFinishNowWithPrompt(new FinishNowAction(_techLab.Code, _techLab.State,
                _techLab.ObjectId), null, null);
            View.SendActions(true);
        }
    }

    private void NoHanlder()
    {
        CloseForm(this.FindForm<FormMessageBoxYesNo>());
    }

    /// <summary>
    /// Only the "statue_reclaim" tag set by ReclaimHandler triggers a reclaim, and actions are sent
    /// only when ExecuteAction succeeds. The dialog is closed whether or not anything ran.
    /// </summary>
    private void YesHandler(object obj)
    {
        var id = obj.ToString();
        if (id == "statue_reclaim")
        {
            var action = new ReclaimAction(_techLab.Code, _techLab.State, _techLab.ObjectId);
            if (ExecuteAction(action, true))
            {
                View.SendActions(true);
            }
        }
        NoHanlder();
    }

    /// <summary>
    /// Needs the dialog form and a current statue. It fills the dialog with the statue's reclaim
    /// crystal amount and tags it so YesHandler knows which confirmation it is handling.
    /// </summary>
    private void ReclaimHandler()
    {
        var yesno = this.FindForm<FormMessageBoxYesNo>();
        if (yesno != null)
        {
            var statue = _techLab.GetCurrentStatue();
            if (statue == null)
            {
                return;
            }

            yesno.SetMessageWithIconCostValue<CrystalCost>(GlobalConstants.DialogStrings.ReclaimTitle,
                string.Format(GlobalConstants.DialogStrings.ReclaimMessageFormat,
                    L10N.GetPluralOfCrystalTypeEnum(statue.ReclaimCrystal.Cost, statue.ReclaimCrystal.Type, false, false)),
                "statue_reclaim", statue.ReclaimCrystal, null, false);
            ShowForm(yesno);
        }
    }

    private void DeployStatueHandler()
    {
        var errorString = DryDeploy();
        if (String.IsNullOrEmpty(errorString))
        {
            BeginPreviewStatue();
        }
        else
        {
            ShowMessage(errorString, MessageDetailsType.Normal);
        }
    }

    /// <summary>
    /// Runs a deploy action as a dry run and returns its error text. The next object id is passed
    /// but LastObjectId is not advanced here.
    /// </summary>
    private string DryDeploy()
    {
        var action = new DeployAction(_techLab.Code, _techLab.State, _techLab.ObjectId, 0, 0, View.LastObjectId + 1);
        var errorString = action.Execute(true, true, true, true);
        return errorString;
    }

    /// <summary>
    /// Accept re-checks bounds and occupancy at the current destination, dry-runs the deploy there,
    /// and only then ends the preview and runs the real deploy. Refuse removes the child tool
    /// without deploying.
    /// </summary>
    private void OnSelectedObjectButtonClicked(object obj)
    {
        if (!_preview || View.PreviewObject == null || View.PreviewObject.GameObject == null)
        {
            return;
        }

        var fuu = obj.ToString();
        if (fuu == "accept")
        {
            Int2 ltUnit, rbUnit;
            var newDestinationUnit = new Int2(View.PreviewObject.DestinationXZ.x, View.PreviewObject.DestinationXZ.z, true);
            var inBounds = CheckBounds(newDestinationUnit, View.PreviewObject.Width, View.PreviewObject.Height, out ltUnit,
                out rbUnit);
            if (!inBounds)
            {
                // show message
                var formMessage = View.ActiveTool.FindForm<FormMessages>();
                if (formMessage != null)
                {
                    formMessage.AddMessage(GlobalConstants.ObjectsManipulationStrings.OutOfBounds, MessageDetailsType.Normal);
                }
                return;
            }

            var units = View.FindObjectsForRect(ltUnit, rbUnit);
            if (units.Count != 0)
            {
                // show message
                var formMessage = View.ActiveTool.FindForm<FormMessages>();
                if (formMessage != null)
                {
                    formMessage.AddMessage(GlobalConstants.ObjectsManipulationStrings.CanNotBuildHere, MessageDetailsType.Normal);
                }
            }
            else
            {
                // dry
                var action = new DeployAction(_techLab.Code, _techLab.State, _techLab.ObjectId, newDestinationUnit.x,
                    newDestinationUnit.y, View.LastObjectId + 1);
                var errorString = action.Execute(true, true, true, true);

                if (String.IsNullOrEmpty(errorString))
                {
                    // end preview
                    EndPreviewObject();
                    // real
                    View.LastObjectId++;
                    action.Execute(false, true, true, true);

                    var tool = View.ActiveTool;
                    // The real deploy is followed by removing the child tool and sending the
                    // queued actions through the remaining tool's view.
                    tool.RemoveChildTool(false);
                    tool.GetToolView().SendActions(true);
                }
                else
                {
                    ShowMessage(errorString, MessageDetailsType.Normal);
                }
            }
        }
        else if (fuu == "refuse")
        {
            View.ActiveTool.RemoveChildTool(false);
        }
    }

    /// <summary>
    /// Queues creation of the chosen statue and sends actions only when the local execution
    /// succeeds.
    /// </summary>
    private void CreateStatueHandler(StatueItemData data)
    {
        var action = new CreateAction(_techLab.Code, _techLab.State, _techLab.ObjectId, data.ItemCode);
        if (ExecuteAction(action, true))
        {
            View.SendActions(true);
        }
    }

    private void ContentChangedHandler()
    {
        var formTechLab = this.FindForm<FormTechLab>();
        if (formTechLab != null)
        {
            // Update scroll
            formTechLab.UpdateStatueScroll(AllStatues.GetAllStatuesByType(formTechLab.SelectedContentType, _techLab));
        }
    }

    /// <summary>
    /// Shows the clicked statue's build time and sets up the create/finish button from its cost and
    /// locked flag.
    /// </summary>
    private void StatueItemClickedHandler(StatueItemData data)
    {
        var formTechLab = this.FindForm<FormTechLab>();
        if (formTechLab != null)
        {
            formTechLab.UpdateStatueBuildingTimeCounter(data.BuildTime);
            formTechLab.UpdateCreateFinishButton(data.Cost, data.Locked);
        }
    }

    #endregion

    /// <summary>
    /// Looks up the selected-object form once and reuses it; if the form is absent, the button is
    /// left untouched.
    /// </summary>
    private void UpdateAcceptButton(bool enable)
    {
        if (_formSelectedObject == null)
        {
            _formSelectedObject = this.FindForm<FormSelectedObject>();
        }
        if (_formSelectedObject != null)
        {
            _formSelectedObject.SetButtonState(enable, "accept");
        }
    }

    private void CloseClickedHandler()
    {
        Destroy();
    }

    /// <summary>
    /// The _isDestroying guard stops repeated teardown. The preview is ended before base
    /// destruction so the pooled plane is returned and camera drag is turned back on.
    /// </summary>
    public override void Destroy(bool stopAllJobs = false)
    {
        if (_isDestroying)
        {
            return;
        }
        EndPreviewObject();
        base.Destroy(stopAllJobs);
    }

}
