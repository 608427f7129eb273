/*
 * Manages one selected map object in the builder view. It shows a tinted footprint plane and an
 * optional animated range ring, fills the FormSelectedObject with the object's actions and their
 * costs, and turns button clicks into game actions, dialogs or child tools. Setup runs as a
 * coroutine job started from SetupTool, which subscribes to camera and object events before
 * setting _initialized, so handlers that check that flag do nothing earlier. The IsMoving property
 * switches between plain selection and a move mode, in which touch, drag and raycast handlers
 * shift the object's destination until accept commits it or refuse reverts it. The public static
 * helpers for ring animation, grid tint and grid scale can be called without an instance, and
 * their static counter and flags are shared by every caller.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PureGUI;
using UnityEngine;
using System;

public class SelectObjectTool : ToolBase
{
    #region CONSTANTS

    /// <summary>
    /// Margin added to the selection border in SetupGridSelectionScale. With proportional scaling
    /// the border gets width * 0.05 extra, so a 4-wide object gets 4.2. Without it the border gets
    /// a flat 0.05, giving 4.05.
    /// </summary>
    private const float SELECTION_BORDER_SCALE_ADD_MULTIPLIER = 0.05f;

    /// <summary>
    /// Pooled footprint plane drawn under the object. It is tinted red or green by placement
    /// validity and follows the destination while moving. It goes back to the pool through
    /// DestroySelection.
    /// </summary>
    private GameObject _objectSelectionPlanePrefab;
    /// <summary>
    /// Pooled range ring, requested only when the object reports ShowRadius. RunRadiusDeselect
    /// hands it to a deselect job and nulls this field, which also stops UpdateRadiusSelection from
    /// moving it afterwards.
    /// </summary>
    private GameObject _radiusPrefab;
    private bool _currentRadiusType;

    /// <summary>
    /// True when the current touch began inside the object's footprint, or when InitRoutine started
    /// moving from a hit position. OnDragHandler moves the object and blocks camera panning only
    /// while this is set.
    /// </summary>
    private bool _firstHitInsideObject;
    /// <summary>
    /// Cleared at touch down and set by OnDragHandler. OnRaycastHit uses it to tell the end of a
    /// drag, where the stored grab offset applies, from a tap, where the object jumps under the
    /// finger.
    /// </summary>
    private bool _dragHappened;
    /// <summary>
    /// State seen on the previous StateChangedHandler run, seeded in the constructor. Keeping it
    /// lets the handler react when the object leaves BuildingProcessState as well as when it enters
    /// it.
    /// </summary>
    private GameObjectState _previousState;

    public MapObject SelectedObject { get; private set; }
    /// <summary>
    /// Both dialogs are bound in AddForm and unbound in RemoveAllForms. The Open* methods fill them
    /// with an action code, which YesHandler or OnOkMessageBoxHandler later dispatches on.
    /// </summary>
    private FormMessageBoxYesNo _yesNoDialog;
    private FormMessageBox _messageBoxDialog;
    /// <summary>
    /// Lazily cached form used by UpdateAcceptButton. RemoveAllForms clears it so a form that was
    /// removed is looked up again.
    /// </summary>
    private FormSelectedObject _formSelectedObject;

    #endregion

    #region Members

    /// <summary>
    /// Backing field of IsMoving. Write through the property so the visual, form and hero side
    /// effects run.
    /// </summary>
    private bool _isMoving;
    /// <summary>
    /// Becomes true at the end of InitRoutine, after all subscriptions are made. Timer, resource
    /// and request handlers return early until then.
    /// </summary>
    private bool _initialized;
    private SelectMode _mode;
    /// <summary>
    /// Constructor arguments kept until SetupTool starts the init job, which receives them as
    /// parameters.
    /// </summary>
    private bool _isMovingParam;
    private Int2 _hitPosParam;
    /// <summary>
    /// Vector from the touched point to the object's center. Adding it back to later touch points
    /// keeps the grabbed spot under the finger while dragging; it is zero when the touch began
    /// outside the object.
    /// </summary>
    private Vector3 _distanceToCenterOfObject = Vector3.zero;
    /// <summary>
    /// Action codes the object currently offers. UpdateAvailableActions rebuilds it and
    /// CheckWallActionsAvailability patches it. While moving, the form shows accept and refuse
    /// instead, and leaving move mode puts this list back on the form.
    /// </summary>
    private List<string> _availableActions = new List<string>();
    /// <summary>
    /// Cleared when an asynchronous form load for a child tool starts and set again in its
    /// completion callback. A second tap while forms are loading therefore does not open a second
    /// tool.
    /// </summary>
    private bool _clickAllowed = true;

    /// <summary>
    /// Only stores its arguments. Visuals, subscriptions and the initial move state are applied
    /// later in InitRoutine, once SetupTool has run.
    /// </summary>
    public SelectObjectTool(MapView view, MapObject selectedObject, bool isMoving = false, Int2 hitPos = null, SelectMode mode = SelectMode.Full)
        : base(view, true)
    {
        _isMovingParam = isMoving;
        _hitPosParam = hitPos;
        _mode = mode;
        // In EditBase mode the first raycast after entering move mode is processed. Otherwise the
        // field starts true and OnRaycastHit skips that first hit.
        if (_mode == SelectMode.EditBase)
        {
            _firstRaycastInMovingState = false;
        }
        SelectedObject = selectedObject;
        _previousState = SelectedObject.ObjState;
    }

    /// <summary>
    /// Enters or leaves move mode. Entering lifts the object, shows the chess grid (outside
    /// EditBase), puts accept and refuse on the form and places plane and ring at the destination.
    /// Leaving reverses each of these and restores the saved action list. Both directions update
    /// drone-bay repair plates and, outside EditBase, the marker, the wall row action and the
    /// linked hero.
    /// </summary>
    private bool IsMoving
    {
        get { return _isMoving; }
        set
        {
            // Assigning the current value returns at once, so repeated assignments do not replay
            // the lift sounds, layer changes or form updates.
            if (_isMoving == value)
            {
                return;
            }
            _isMoving = value;
            // Camera callbacks are routed to this tool exactly while it is moving.
            CameraCallbacksHere = _isMoving;

            var formSelectedObject = FindForm<FormSelectedObject>();
            var isDroneBay = SelectedObject.IsDroneBay();

            // _isMoving is already updated here, so CheckHighlight sees the move state and closes
            // the marker form instead of highlighting a button.
            if (_isMoving)
            {
                if (_mode != SelectMode.EditBase)
                {
                    SubsystemMgrBase<SceneRenderMgr>.instance.GetChessViewController().ShowChess(true);
                }
                CheckHighlight(formSelectedObject);
                if (formSelectedObject != null && _mode != SelectMode.EditBase)
                {
                    // Only the form's list is swapped. _availableActions is left intact and goes
                    // back on the form when move mode ends.
                    formSelectedObject.AvailableActions = GlobalConstants.AcceptRefuseActions;
                }

                // Plane and ring follow DestinationXZ, the spot the object is being moved to,
                // rather than the committed Position.
                var pos = new Int2(SelectedObject.DestinationXZ.x, SelectedObject.DestinationXZ.z);
                var fixedPosition = MapObject.GetFixedPosition(pos, SelectedObject.Width, SelectedObject.Height);

                UpdateObjectSelectionPlane(fixedPosition, pos);
                UpdateRadiusSelection(fixedPosition);

                // While moving, the object is raised and drawn on the "NoZOrder" layer. The else
                // branch lowers it and restores the default layer.
                SelectedObject.LiftUpWithSound();
                SelectedObject.SetLayer("NoZOrder");

                if (isDroneBay)
                {
                    // A moved drone bay refreshes the buffs it gives other objects while it is
                    // lifted.
                    View.RefreshDroneBaysBuffs(true, SelectedObject);
                }

                // A moving object leaves the repair plate renderer. It is registered again on
                // leaving move mode if it is still under a drone bay buff.
                SubsystemMgrBase<SelectRepairPlateRenderMgr>.instance.UnegisterMapObject(SelectedObject);
            }
            else
            {
                if (_mode != SelectMode.EditBase)
                {
                    SubsystemMgrBase<SceneRenderMgr>.instance.GetChessViewController().HideChess(true);
                }

                // A drone bay recomputes its wave center and the buffs it gives, using the objects
                // by position and the map borders and offset at its new spot. Any other object
                // just hides the repair plates.
                if (isDroneBay)
                {
                    SubsystemMgrBase<SelectRepairPlateRenderMgr>.instance.UpdateWaveCenterPos(SelectedObject, true);
                    SelectedObject.RefreshBuff(View.MapObjectsByPosition, MapView.GetLowBorder(), MapView.GetHighBorder(), MapView.MapOffset);
                }
                else
                {
                    SubsystemMgrBase<SelectRepairPlateRenderMgr>.instance.Hide(true);
                }

                if (SelectedObject.UnderDroneBayBuff)
                {
                    SubsystemMgrBase<SelectRepairPlateRenderMgr>.instance.RegisterMapObject(SelectedObject);
                }

                if (formSelectedObject != null && _mode != SelectMode.EditBase)
                {
                    formSelectedObject.AvailableActions = _availableActions;
                }
                SelectedObject.LiftDownWithSound();
                SelectedObject.SetDefaultLayer();
            }
            
            // In EditBase mode the marker, the wall row action and the hero roaming are not
            // refreshed.
            if (_mode != SelectMode.EditBase)
            {
                CheckMarker();
                CheckWallActionsAvailability(true);
                UpdateHeroState();
            }
        }
    }

    /// <summary>
    /// Keeps a heroplace's linked hero in step with move mode. While moving, a hero standing
    /// exactly at the heroplace Position is sent to roam to a cell shifted down in y. Leaving move
    /// mode restores the hero through SetHeroState. It returns early for other objects and while
    /// the builder view is being destroyed.
    /// </summary>
    private void UpdateHeroState()
    {
        var builderMapView = View as BuilderMapView;
        if (builderMapView.Destroying)
        {
            return;
        }

        var heroplace = SelectedObject as HeroplaceBuilderMapObject;
        if (heroplace == null)
        {
            return;
        }

        if (IsMoving)
        {
            var hero = heroplace.LinkedHero as Hero;
            if (hero == null || SelectedObject.Position != hero.Position)
            {
                return;
            }
            var pos = new Int2(SelectedObject.Position);
            // The shift is Height/2 + Height%2 - 1. Height 3 gives 1 + 1 - 1 = 1, height 4 gives 2
            // + 0 - 1 = 1, and heights 1 and 2 give 0, so the target moves only for objects at
            // least 3 tall.
            pos.y -= SelectedObject.Height / 2 + SelectedObject.Height % 2 - 1;
            hero.SetRoamingToPosition(pos);
        }
        else
        {
            heroplace.SetHeroState();
        }
    }

    /// <summary>
    /// Offers "select_row" for a wall only after the tutorial is complete and only when the wall
    /// belongs to a row of more than one wall. A null row or a single wall removes it. Buttons
    /// refresh only when the list actually changed and updateButtons is true.
    /// UpdateAvailableActions passes false because it refreshes the buttons itself afterwards.
    /// </summary>
    private void CheckWallActionsAvailability(bool updateButtons)
    {
        if (SelectedObject.GetObjectType() == MapObjectType.Wall && LibModel.Instance.TutorialCompleted())
        {
            var row = View.GetRowOfWalls(SelectedObject);
            var containsSelectRowAction = _availableActions.Contains("select_row");
            if (row == null || row.Count == 1)
            {
                if (containsSelectRowAction)
                {
                    _availableActions.Remove("select_row");
                    if (updateButtons)
                    {
                        UpdateButtons();
                    }
                }
            }
            else if (row != null && row.Count > 1)
            {
                if (!containsSelectRowAction)
                {
                    _availableActions.Add("select_row");
                    if (updateButtons)
                    {
                        UpdateButtons();
                    }
                }
            }
        }
    }

    private void CheckUpgradeNowAvailability()
    {
    }

    #endregion

    /// <summary>
    /// Enables or disables the form's "accept" button. The form is looked up once and cached.
    /// Nothing happens if no FormSelectedObject is present.
    /// </summary>
    private void UpdateAcceptButton(bool enable)
    {
        if (_formSelectedObject == null)
        {
            _formSelectedObject = FindForm<FormSelectedObject>();
        }
        if (_formSelectedObject != null)
        {
            _formSelectedObject.SetButtonState(enable, "accept");
        }
    }

    /// <summary>
    /// The ring sits 0.012 above the given center, just above the plane's 0.01, so the ring is
    /// drawn over the grid.
    /// </summary>
    private void UpdateRadiusSelection(Vector3 position)
    {
        if (_radiusPrefab != null)
        {
            _radiusPrefab.transform.position = position + new Vector3(0, 0.012f, 0);
        }
    }

    /// <summary>
    /// Moves the plane to the given center and tints it red when ObjectCanNotBePlacedOnPosition
    /// rejects cell pos. Accept is enabled only for a green zone. Without a plane, neither the tint
    /// nor the accept button changes.
    /// </summary>
    private void UpdateObjectSelectionPlane(Vector3 position, Int2 pos)
    {
        if (_objectSelectionPlanePrefab != null)
        {
            _objectSelectionPlanePrefab.transform.position = position + new Vector3(0, 0.01f, 0);

            var zoneIsRed = ObjectCanNotBePlacedOnPosition(SelectedObject, pos);
            SetupColorForSelectionGridPrefab(_objectSelectionPlanePrefab, zoneIsRed);
            
            UpdateAcceptButton(!zoneIsRed);
        }
    }

    /// <summary>
    /// Base setup runs first, then the init job begins the deferred selection setup.
    /// </summary>
    public override void SetupTool()
    {
        base.SetupTool();

        CreateInitJob(_isMovingParam, _hitPosParam);

    }

    private Job _initJob;

    /// <summary>
    /// Kills any earlier init job before starting a new one, so a second SetupTool call replaces
    /// the first routine rather than running beside it.
    /// </summary>
    private void CreateInitJob(bool isMoving, Int2 hitPos)
    {
        JobHelper.kill_job(_initJob);
        _initJob = new Job(InitRoutine(isMoving, hitPos));
    }

    /// <summary>
    /// Deferred setup. After one frame it marks the object selected and builds the plane, the ring
    /// and the drone-bay plates. After a second frame it subscribes input and object events by
    /// mode, marks the tool initialized, shows the form and chooses the initial move state. It ends
    /// by refreshing timers and the marker.
    /// </summary>
    private IEnumerator InitRoutine(bool isMoving, Int2 hitPos)
    {
        yield return null;

        SelectedObject.Selected = true;

        CreateSelection();
        // The plane starts green. The first UpdateObjectSelectionPlane call recolors it for the
        // actual position.
        SetupColorForSelectionGridPrefab(_objectSelectionPlanePrefab, false);

        if (SelectedObject.ShowRadius())
        {
            RunRadiusSelect();
        }

        if (SelectedObject.IsDroneBay())
        {
            SubsystemMgrBase<SelectRepairPlateRenderMgr>.instance.Show(true);
            SubsystemMgrBase<SelectRepairPlateRenderMgr>.instance.UpdateWaveCenterPos(SelectedObject, true);
        }

        yield return null;

        // InfoOnly gets no camera input callbacks, so taps, drags and long presses cannot move the
        // object in that mode.
        if (_mode != SelectMode.InfoOnly)
        {
            var raycastControl = GameCamera.Instance.raycastControl;
            raycastControl.OnRaycastHitCallback += OnRaycastHit;
            raycastControl.OnDragCallback += OnDragHandler;
            raycastControl.OnStationaryCallback += OnStationaryHandler;
            raycastControl.OnTouchDownCallback += OnTouchDownHandler;
        }
        
        // Object event subscriptions are made only in Full mode. UnsubscribeToEvents removes them
        // unconditionally, and in C# removing a handler that was never added leaves the event
        // unchanged.
        if (_mode == SelectMode.Full)
        {
            SelectedObject.BuildsiteStateChanged += UpdateAvailableActions;
            if (SelectedObject is SquadBuilderMapObject)
            {
                ((SquadBuilderMapObject) SelectedObject).RequestExpiredCallback += RequestExpiredHandler;
            }
            SelectedObject.StateChanged += StateChangedHandler;
            if (SelectedObject is MilitaryBaseBuilderMapObject || SelectedObject is FactoryBuilderMapObject)
            {
                SelectedObject.GOChanged += UpdateSelectionForFactoryOrSpaceport;
            }
            SelectedObject.AtChanged += AtChangedHandler;
        }

        // Must come before ShowFormAndUpdate, which returns without work while this flag is false.
        _initialized = true;

        ShowFormAndUpdate();

        // EditBase always starts in move mode. Other modes honor the requested isMoving only when
        // the object offers "move", and otherwise start idle.
        if (_mode == SelectMode.EditBase)
        {
            IsMoving = true;
        }
        else if (_availableActions.Contains("move"))
        {
            IsMoving = isMoving;
        }
        else
        {
            IsMoving = false;
        }

        // When moving starts from a touch, the offset from the hit to the object's center is
        // recorded and the touch counts as inside the object. The first drag then carries the
        // object with the grab point kept. For example, a center at (10.5, 0, 8.5) and a hit at
        // (9, 0, 8) give an offset of (1.5, 0, 0.5).
        if (IsMoving && hitPos != null)
        {
            _distanceToCenterOfObject = MapObject.GetFixedPosition(SelectedObject.Position, SelectedObject.Width, SelectedObject.Height) - hitPos.ToVector3_XZ();
            _firstHitInsideObject = true;
        }

        BuilderTimerHandler();
        CheckMarker();
    }

    /// <summary>
    /// Shows the selected-object form, positions it and rebuilds the actions. A call from AddForm
    /// before initialization returns early, and InitRoutine makes the effective call later.
    /// </summary>
    private void ShowFormAndUpdate()
    {
        if (!_initialized)
        {
            return;
        }

        ShowForm(FindForm<FormSelectedObject>());
        UpdateFormPosition();
        UpdateAvailableActions();
    }

    /// <summary>
    /// Rebuilds the footprint plane. It releases the old one, requests a new one at the object's
    /// center lifted by 0.01 plus any SelectionWidthHeight offset, then scales it. A
    /// SelectionWidthHeight override sets the size and uses the flat 0.05 border margin; otherwise
    /// the object's own width and height are used with the proportional margin.
    /// </summary>
    private void CreateSelection()
    {
        DestroySelection();
        var fixedPosition = MapObject.GetFixedPosition(SelectedObject.Position, SelectedObject.Width, SelectedObject.Height) + new Vector3(0, 0.01f, 0);
        var selectionWidthHeight = SelectedObject.SelectionWidthHeight;
        if (selectionWidthHeight != null)
        {
            fixedPosition += selectionWidthHeight.Offset;
        }
        // For the two listed class ids no new plane is requested.
        if (SelectedObject.ClassId != 90100 && SelectedObject.ClassId != 90200)
        {
            _objectSelectionPlanePrefab = ObjectsPool.instance.request_obj_instance("999992", "1", fixedPosition, Quaternion.identity, ObjectPrefabType.Bubble);
        }
        if (selectionWidthHeight != null)
        {
            SetupGridSelectionScale(_objectSelectionPlanePrefab, selectionWidthHeight.Width, selectionWidthHeight.Height, false);
        }
        else
        {
            SetupGridSelectionScale(_objectSelectionPlanePrefab, SelectedObject.Width, SelectedObject.Height);
        }
    }

    /// <summary>
    /// Binds a form by its type name: yes/no dialog callbacks, the selected-object button callback,
    /// or the message box OK and close callbacks. Binding the selected-object form also tries
    /// ShowFormAndUpdate, which has no effect before initialization.
    /// </summary>
    public override void AddForm(string type)
    {
        if (type == typeof (FormMessageBoxYesNo).Name)
        {
            _yesNoDialog = GUIBehaviour.Instance.FindForm<FormMessageBoxYesNo>();
            _yesNoDialog.YesCallback += YesHandler;
            _yesNoDialog.NoCallback += NoHandler;
        }
        else if (type == typeof (FormSelectedObject).Name)
        {
            var form = GUIBehaviour.Instance.FindForm<FormSelectedObject>();
            form.OnButtonClickedCallback += ActionClickedHandler;
            Forms.Add(form);
            ShowFormAndUpdate();
        }
        else if (type == typeof(FormMessageBox).Name)
        {
            _messageBoxDialog = GUIBehaviour.Instance.FindForm<FormMessageBox>();
            _messageBoxDialog.OnClose += CloseMessageBoxHandler;
            _messageBoxDialog.OnOk += OnOkMessageBoxHandler;
            Forms.Add(_messageBoxDialog);
        }

    }

    /// <summary>
    /// Binds the yes/no dialog, the selected-object form and the message box, in that order.
    /// </summary>
    public override void AddAllForms()
    {
        AddForm(typeof (FormMessageBoxYesNo).Name);
        AddForm(typeof(FormSelectedObject).Name);
        AddForm(typeof(FormMessageBox).Name);
    }

    /// <summary>
    /// Detaches every handler AddForm attached and drops the cached form. The dialog fields
    /// themselves are kept.
    /// </summary>
    public override void RemoveAllForms()
    {
        _formSelectedObject = null;
        var form = FindForm<FormSelectedObject>();
        if (form != null)
        {
            form.OnButtonClickedCallback -= ActionClickedHandler;
        }

        if (_yesNoDialog != null)
        {
            _yesNoDialog.YesCallback -= YesHandler;
            _yesNoDialog.NoCallback -= NoHandler;
        }

        if (_messageBoxDialog != null)
        {
            _messageBoxDialog.OnOk -= OnOkMessageBoxHandler;
            _messageBoxDialog.OnClose -= CloseMessageBoxHandler;
        }
    }

    /// <summary>
    /// Greys out the request button, if the form is present.
    /// </summary>
    public void DisableRequestButton()
    {
        var form = FindForm<FormSelectedObject>();
        if (form != null)
        {
            form.SetButtonState(false, "request");
        }
    }

    /// <summary>
    /// Greys out both recharge buttons, if the form is present.
    /// </summary>
    public void DisableRechargeButtons()
    {
        var form = FindForm<FormSelectedObject>();
        if (form != null)
        {
            form.SetButtonState(false, "recharge");
            form.SetButtonState(false, "recharge_all");
        }
    }

    /// <summary>
    /// Timer, resource, donation and unit-received subscriptions are made only in the Builder app
    /// state. The unit callback is attached only when the active tool is a MainBuilderTool.
    /// </summary>
    protected override void Initialize()
    {
        if (App.Instance.AppState == AppState.Builder)
        {
            (View as BuilderMapView).BuilderTimer += BuilderTimerHandler;
            (View as BuilderMapView).ResourcesChanged += ResourcesChangedHandler;
            SmartFoxManager.onDonateRequest += DonateRequestHandler;
            var tool = View.ActiveTool as MainBuilderTool;
            if (tool != null)
            {
                tool.UnitReceivedCallback += UnitReceivedHandler;
            }
        }
    }

    /// <summary>
    /// Removes the subscriptions made in InitRoutine and Initialize. Camera and SmartFox removals
    /// first check that those singletons still exist, so teardown still works after they are gone.
    /// </summary>
    protected override void UnsubscribeToEvents()
    {
        if (GameCamera.isInstantinated)
        {
            GameCamera.Instance.raycastControl.OnRaycastHitCallback -= OnRaycastHit;
            GameCamera.Instance.raycastControl.OnDragCallback -= OnDragHandler;
            GameCamera.Instance.raycastControl.OnStationaryCallback -= OnStationaryHandler;
            GameCamera.Instance.raycastControl.OnTouchDownCallback -= OnTouchDownHandler;
        }

        SelectedObject.StateChanged -= StateChangedHandler;
        SelectedObject.GOChanged -= UpdateSelectionForFactoryOrSpaceport;
        SelectedObject.AtChanged -= AtChangedHandler;
        SelectedObject.BuildsiteStateChanged -= UpdateAvailableActions;
        if (SelectedObject is SquadBuilderMapObject)
        {
            ((SelectedObject as SquadBuilderMapObject)).RequestExpiredCallback -= RequestExpiredHandler;
        }
        (View as BuilderMapView).BuilderTimer -= BuilderTimerHandler;
        (View as BuilderMapView).ResourcesChanged -= ResourcesChangedHandler;
        if (SmartFoxManager.isInstantinated)
        {
            SmartFoxManager.onDonateRequest -= DonateRequestHandler;
        }

        var tool = View.ActiveTool as MainBuilderTool;
        if (tool != null)
        {
            tool.UnitReceivedCallback -= UnitReceivedHandler;
        }
    }

    /// <summary>
    /// A resource change can alter what the player can afford, so all cost and enable states are
    /// recomputed.
    /// </summary>
    private void ResourcesChangedHandler()
    {
        if (!_initialized)
        {
            return;
        }
        UpdateButtonsInfos();
    }


    /// <summary>
    /// On request expiry, any buy-for-spice prompt on the main builder tool is closed before the
    /// request button is refreshed.
    /// </summary>
    private void RequestExpiredHandler()
    {
        var builderTool = View.ActiveTool as MainBuilderTool;
        if (builderTool != null)
        {
            builderTool.CloseBuyForSpiceHandler();
        }
        UpdateRequestNowAction("request");
    }

    /// <summary>
    /// A received unit can change whether the squad is full, so the request button is refreshed.
    /// </summary>
    private void UnitReceivedHandler()
    {
        if (!_initialized)
        {
            return;
        }

        UpdateRequestNowAction("request");
    }

    /// <summary>
    /// Only donation messages that concern our own request refresh the request button.
    /// </summary>
    private void DonateRequestHandler(SyncData.ChatMessage msg)
    {
        if (!_initialized)
        {
            return;
        }
        if (msg.IsItOurs())
        {
            UpdateRequestNowAction("request");
        }
    }

    /// <summary>
    /// Tints the grid and border of a selection prefab pure red or pure green, keeping each
    /// material's original alpha. It also activates the no-move grid. A null prefab or a missing
    /// ObjectPropertiesCommon does nothing.
    /// </summary>
    public static void SetupColorForSelectionGridPrefab(GameObject prefab, bool red)
    {
        if (prefab == null)
        {
            return;
        }

        var properties = prefab.GetComponent<ObjectPropertiesCommon>();
        if (properties == null)
        {
            return;
        }

        if (properties.NoMoveGridTransform != null)
        {
            properties.NoMoveGridTransform.gameObject.SetActive(true);
            var origalAlpha = properties.NoMoveGridTransform.renderer.material.color.a;
            properties.NoMoveGridTransform.renderer.material.color = red ? new Color(1, 0, 0, origalAlpha) : new Color(0, 1, 0, origalAlpha);
        }
        if (properties.SelectionBorderTransform != null)
        {
            var origalAlpha = properties.SelectionBorderTransform.renderer.material.color.a;
            properties.SelectionBorderTransform.renderer.material.color = red ? new Color(1, 0, 0, origalAlpha) : new Color(0, 1, 0, origalAlpha);
        }
    }

    /// <summary>
    /// Number of ring animations opened by a forward AnimateRadiusSelect and not yet closed by a
    /// finished reverse animation or an immediate deselect. It is shared by all instances; a value
    /// above 1 means another ring is already active.
    /// </summary>
    private static int _radiusJobsCounter = 0;

    /// <summary>
    /// Job returned by SetupRadiusSelect for this tool's ring. RunRadiusDeselect passes it to
    /// SetupRadiusScaleDeselect so the closing animation can be chained after the opening one.
    /// </summary>
    private Job _animateRadiusJob;
    /// <summary>
    /// One-frame pulse flag. A starting forward animation sets it so that every other running ring
    /// loop breaks out. KillLastDeselectJob also sets it, and in this class only the forward path
    /// sets it back to false.
    /// </summary>
    public static bool StopOtherJobs = false;

    /// <summary>
    /// Coroutine that grows (in_forward) or shrinks a ring's inner and outer circles along their
    /// animation curves, scaling by diameter and lerping color. The reverse run takes its diameters
    /// from the controller. At its end it deactivates all elements, returns the prefab to the pool
    /// and decrements the shared counter.
    /// </summary>
    public static IEnumerator AnimateRadiusSelect(ObjectSelectionViewController properties, GameObject radiusPrefab, float minDiameter, float maxDiameter, bool in_forward)
    {
        // In reverse the 0 diameters passed in are replaced with those SetupRadiusSelect stored on
        // the controller.
        if (!in_forward)
        {
            minDiameter = properties.MinDiameter;
            maxDiameter = properties.MaxDiameter;
        }

        // A diameter at or below float.Epsilon disables that circle and makes its curve length 0,
        // so the loop does not wait on it.
        var minRadiusEnable = minDiameter > float.Epsilon;
        var maxRadiusEnable = maxDiameter > float.Epsilon;
        // The animation length is the time of the curve's last key.
        var minCurveLength = minRadiusEnable
                                 ? properties.MinRadiusCurve[properties.MinRadiusCurve.length - 1].time
                                 : 0;
        var maxCurveLength = maxRadiusEnable
                                 ? properties.MaxRadiusCurve[properties.MaxRadiusCurve.length - 1].time
                                 : 0;

        // The outer circle's color lerp uses a ring type chosen by the controller's IsRepair flag.
        // The inner circle always uses the INEAR type.
        var maxRadiusType = (ObjectSelectionViewController.RING_TYPE_ENUM)(properties.IsRepair ? 2 : 1);

        // Forward runs take a slot in the shared counter. If another ring is already active, the
        // run waits the longer of the two curve lengths in real time. For example, curves of 0.4 s
        // and 0.6 s give a 0.6 s wait.
        if (in_forward)
        {
            _radiusJobsCounter++;

            if (_radiusJobsCounter > 1)
            {
                var interval = Mathf.Max(minCurveLength, maxCurveLength);
                var startedAt = Time.realtimeSinceStartup;
                while ((Time.realtimeSinceStartup < interval + startedAt))
                {
                    yield return null;
                }
            }

            // The one-frame pulse stops every other ring loop, including deselect loops. Those
            // loops still run their cleanup after breaking.
            StopOtherJobs = true;
            yield return null;
            StopOtherJobs = false;

            // Each circle is shown only if its diameter is enabled.
            properties.SetActive(minRadiusEnable, ObjectSelectionViewController.RING_TYPE_ENUM.INEAR);
            properties.SetActive(maxRadiusEnable, ObjectSelectionViewController.RING_TYPE_ENUM.OUTER);
        }

        bool maxRadiusScalingCompleted = false;
        bool minRadiusScalingCompleted = false;
        float minRadiusScalingTime = 0f;
        float maxRadiusScalingTime = 0f;

        // Runs until each enabled circle finishes its curve, or until a pulse from another forward
        // run breaks the loop.
        while ((!minRadiusScalingCompleted && minRadiusEnable) || (!maxRadiusScalingCompleted && maxRadiusEnable))
        {
            if (StopOtherJobs)
            {
                break;
            }

            if (minRadiusEnable)
            {
                // Clamp lands the time exactly on the curve length, so completion is detected on
                // the next iteration. For example, with length 0.5 and frame steps of 0.2, the
                // times are 0.2, 0.4, 0.5, and the following check finishes.
                minRadiusScalingCompleted = Mathf.Abs(minRadiusScalingTime - minCurveLength) <= float.Epsilon;

                if (!minRadiusScalingCompleted)
                {
                    minRadiusScalingTime = Mathf.Clamp(minRadiusScalingTime + Time.smoothDeltaTime, 0, minCurveLength);
                    // Reverse reads the curve from its end back to its start, so the ring shrinks
                    // along the same shape it grew with.
                    var currentRadiusAnimationTime = in_forward ? minRadiusScalingTime : minCurveLength - minRadiusScalingTime;
                    var scale = minDiameter * properties.MinRadiusCurve.Evaluate(currentRadiusAnimationTime);

                    properties.SetScale(scale, ObjectSelectionViewController.RING_TYPE_ENUM.INEAR);
                    // The color lerp parameter runs from 0 to 1 forward and from 1 to 0 in
                    // reverse.
                    properties.SetLerpColor(currentRadiusAnimationTime / minCurveLength, ObjectSelectionViewController.RING_TYPE_ENUM.INEAR);
                }
            }

            if (maxRadiusEnable)
            {
                maxRadiusScalingCompleted = Mathf.Abs(maxRadiusScalingTime - maxCurveLength) <= float.Epsilon;

                if (!maxRadiusScalingCompleted)
                {
                    maxRadiusScalingTime = Mathf.Clamp(maxRadiusScalingTime + Time.smoothDeltaTime, 0, maxCurveLength);
                    var currentRadiusAnimationTime = in_forward ? maxRadiusScalingTime : maxCurveLength - maxRadiusScalingTime;
                    var scale = maxDiameter * properties.MaxRadiusCurve.Evaluate(currentRadiusAnimationTime);

                    properties.SetScale(scale, ObjectSelectionViewController.RING_TYPE_ENUM.OUTER);
                    properties.SetLerpColor(currentRadiusAnimationTime / maxCurveLength, maxRadiusType);
                }
            }

            yield return null;
        }

        // This cleanup also runs when the loop ended through the StopOtherJobs pulse, so the
        // reverse path releases the prefab and the counter slot either way.
        if (!in_forward)
        {
            properties.SetActiveForAllElements(false);

            if (radiusPrefab != null)
            {
                ObjectsPool.instance.disable_obj(radiusPrefab, "999999", "1", ObjectPrefabType.Bubble, false);
            }

            _radiusJobsCounter--;
        }
    }

    /// <summary>
    /// Most recent deselect job created or chained by SetupRadiusScaleDeselect.
    /// </summary>
    public static Job LastDeselectJob = null;

    /// <summary>
    /// Raises the stop pulse so running ring loops break, and forgets the last deselect job.
    /// </summary>
    public static void KillLastDeselectJob()
    {
        StopOtherJobs = true;
        LastDeselectJob = null;
    }

    /// <summary>
    /// Closes a ring. With no prefab it kills a running select job and returns null. Without a
    /// controller it returns the prefab to the pool at once. With doNotAnimate it kills the job,
    /// releases the prefab and frees the counter slot immediately. Otherwise the reverse animation
    /// is either chained as a child of a still-running select job or started as a new job.
    /// </summary>
    public static Job SetupRadiusScaleDeselect(Job radiusScaleJob, GameObject radiusPrefab, bool doNotAnimate, bool in_isRepair = false)
    {
        if (radiusPrefab == null)
        {
            if (radiusScaleJob != null && radiusScaleJob.running)
            {
                radiusScaleJob.kill();
            }
            return null;
        }

        var properties = radiusPrefab.GetComponent<ObjectSelectionViewController>();

        if (properties == null)
        {
            ObjectsPool.instance.disable_obj(radiusPrefab, "999999", "1", ObjectPrefabType.Bubble, false);
            if (radiusScaleJob != null && radiusScaleJob.running)
            {
                radiusScaleJob.kill();
            }
            return null;
        }

        properties.TryInit();

        // The immediate path decrements the counter itself, because no reverse coroutine will run
        // to do it.
        if (doNotAnimate)
        {
            if (radiusScaleJob != null)
            {
                radiusScaleJob.kill();
            }
            ObjectsPool.instance.disable_obj(radiusPrefab, "999999", "1", ObjectPrefabType.Bubble, false);
            _radiusJobsCounter--;
            return null;
        }

        // While the opening animation is still running, the closing one is appended as its child
        // job, and the existing job is returned.
        if (radiusScaleJob != null && radiusScaleJob.running)
        {
            radiusScaleJob.createAndAddChildJob(AnimateRadiusSelect(properties, radiusPrefab, 0, 0, false));
            LastDeselectJob = radiusScaleJob;
            return radiusScaleJob;
        }

        var deselectJob = new Job(AnimateRadiusSelect(properties, radiusPrefab, 0, 0, false));
        LastDeselectJob = deselectJob;

        return deselectJob;
    }

    /// <summary>
    /// Opens a ring on a pooled prefab. It stores the repair flag and both diameters on the
    /// controller for the later reverse run, then returns a job running the forward animation. A
    /// null prefab or a missing controller returns null and starts nothing.
    /// </summary>
    public static Job SetupRadiusSelect(GameObject radiusPrefab, float maxDiameter, float minDiameter, bool in_isRepair)
    {
        if (radiusPrefab == null)
        {
            return null;
        }

        var properties = radiusPrefab.GetComponent<ObjectSelectionViewController>();

        if (properties == null)
        {
            return null;
        }

        properties.TryInit();

        properties.IsRepair = in_isRepair;
        properties.MinDiameter = minDiameter;
        properties.MaxDiameter = maxDiameter;

        return new Job(AnimateRadiusSelect(properties, radiusPrefab, minDiameter, maxDiameter, true));
    }

    /// <summary>
    /// Sizes a selection prefab to a footprint. The border gets the margin described at
    /// SELECTION_BORDER_SCALE_ADD_MULTIPLIER. The no-move grid is activated, scaled to exactly
    /// width by height, and its texture tiled once per cell. A null prefab or a missing
    /// ObjectPropertiesCommon does nothing.
    /// </summary>
    public static void SetupGridSelectionScale(GameObject selectionPrefab, float width, float height, bool useScaleMultiplyer = true)
    {
        if (selectionPrefab == null)
        {
            return;
        }

        var properties = selectionPrefab.GetComponent<ObjectPropertiesCommon>();
        if (properties == null)
        {
            return;
        }

        if (properties.SelectionBorderTransform != null)
        {
            // A 3 by 2 footprint with proportional scaling gives a border of 3.15 by 2.1; without
            // it the border is 3.05 by 2.05. The y scale stays 0.01.
            properties.SelectionBorderTransform.localScale = new Vector3(width + (useScaleMultiplyer ? width * SELECTION_BORDER_SCALE_ADD_MULTIPLIER : SELECTION_BORDER_SCALE_ADD_MULTIPLIER), 0.01f, height + (useScaleMultiplyer ? height * SELECTION_BORDER_SCALE_ADD_MULTIPLIER : SELECTION_BORDER_SCALE_ADD_MULTIPLIER));
        }
        if (properties.NoMoveGridTransform != null)
        {
            properties.NoMoveGridTransform.gameObject.SetActive(true);
            properties.NoMoveGridTransform.localScale = new Vector3(width, 0.01f, height);
            // Tiling equals the cell count, so a 3 by 2 grid repeats its texture three times
            // across and twice down.
            properties.NoMoveGridTransform.renderer.material.mainTextureScale = new Vector2(width, height);
        }
    }

    /// <summary>
    /// A change of the object's "At" value refreshes the time-dependent buttons through the builder
    /// timer path.
    /// </summary>
    private void AtChangedHandler()
    {
        BuilderTimerHandler();
    }
    #region Actions

    /// <summary>
    /// Costs and resource types filled by the Update* methods and read later by the confirmation
    /// dialogs. Each dialog therefore shows what the last refresh computed.
    /// </summary>
    private ResourceType _upgradeRes;

    private int _upgradeCost;
    /// <summary>
    /// Static, so once one upgrade-now confirmation is accepted, later upgrade-now clicks in any
    /// instance skip the dialog.
    /// </summary>
    private static bool _upgradeNowAndDoNotAsk;
    private int _reloadCost;
    private int _rechargeAllCost;
    private int _rechargeCost;
    private int _energyRecharge;
    private int _requestCost;
    private int _boostTime;
    private int _boostSpeed;
    private int _statueBoostTime;
    private CrystalCost _statueBoostResource;
    private int _rearmCost;
    private int _rearmAllCost;

    /// <summary>
    /// Defaults used until an Update* method overwrites them.
    /// </summary>
    private ResourceType _reloadRes = ResourceType.uranium;
    private ResourceType _rechargeRes = ResourceType.minerals;
    private ResourceType _boostResource = ResourceType.minerals;
    private ResourceType _rearmRes = ResourceType.minerals;
    private ResourceType _rearmAllResource = ResourceType.minerals;

    /// <summary>
    /// Form button matching the view's highlight action. It is cached on first match and reused by
    /// later CheckHighlight calls.
    /// </summary>
    private PureButton _buttonToHighlight;
    /// <summary>
    /// True while the yes/no dialog asks whether to load a saved base-edit state. NoHandler then
    /// discards the saved state. It is cleared on yes, on adding a child tool and on child removal.
    /// </summary>
    private bool _hasSavedStateDialog;

    /// <summary>
    /// Rebuilds the action list for the current mode, then refreshes button labels and costs.
    /// InfoOnly adds "info" when the object allows it. EditBase adds accept, refuse (unless the
    /// object is marked deleted) and delete, plus row selection for undeleted walls. Full takes the
    /// object's own list and filters it through the Check* methods.
    /// </summary>
    public void UpdateAvailableActions()
    {
        if (_mode == SelectMode.InfoOnly)
        {
            if (SelectedObject.InfoActionAvailable() && !_availableActions.Contains("info"))
            {
                _availableActions.Add("info");
            }
        }
        else if (_mode == SelectMode.EditBase)
        {
            AddAction("accept");
            if (!SelectedObject.Deleted)
            {
                AddAction("refuse");
            }
            AddAction("delete");

            // additional actions for walls
            if (SelectedObject.GetObjectType() == MapObjectType.Wall && !SelectedObject.Deleted)
            {
                AddAction("select_row");
                CheckWallActionsAvailability(false);
            }
        }
        else
        {


            // Full mode replaces the list with the object's own list. The checks below then remove
            // or add entries.
            _availableActions = SelectedObject.GetAvailableActions();

            // remove 'move' action for objects without a real build site no matter which state they're in
            if (_availableActions.Contains("move"))
            {
                // "move" is dropped when the object has no GameObject and is not instantiating, or
                // while its build site is deploying.
                if ((SelectedObject.GameObject == null && !SelectedObject.Instantiating) || SelectedObject.BuildsiteIsDeployngNow)
                {
                    _availableActions.Remove("move");
                }
            }
            CheckAndRemoveRepairAction();
            CheckAndRemoveRechargeAction();
            CheckAndRemoveReinforceAction();
            CheckWallActionsAvailability(false);
            CheckStatueBoostAvailability();
            CheckUpgradeNowAvailability();
            CheckUpgradeAvailability();

            // A laboratory in WorkingProcessState gets "upgrade_unit", which opens the research
            // tool.
            if (SelectedObject is LaboratoryBuilderMapObject && ((SelectedObject.ObjState as WorkingProcessState) != null))
            {
                _availableActions.Add("upgrade_unit");
            }

            // A tech lab gets "create" while working or full. UpdateCreateAction labels it deploy
            // when full and create otherwise.
            if (SelectedObject is TechLabBuilderMapObject)
            {
                if ((SelectedObject.ObjState is WorkingProcessState) || (SelectedObject.ObjState is FullState))
                {
                    _availableActions.Add("create");
                }
            }
        }
        UpdateButtons();
        UpdateButtonsInfos();
    }

    /// <summary>
    /// Appends an action code only if it is not already listed, so repeated EditBase refreshes do
    /// not duplicate buttons.
    /// </summary>
    private void AddAction(string action)
    {
        if (!_availableActions.Contains(action))
        {
            _availableActions.Add(action);
        }
    }

    /// <summary>
    /// A heroplace loses "upgrade" when it has no linked hero, or when the hero's UpgradeTo
    /// property is missing or 0.
    /// </summary>
    private void CheckUpgradeAvailability()
    {
        var heroplace = SelectedObject as HeroplaceBuilderMapObject;
        if (heroplace != null && _availableActions.Contains("upgrade"))
        {
            if (heroplace.LinkedHero == null || (int)DictionaryUtils.GetValueOrDefault(heroplace.LinkedHero.Properties, "UpgradeTo", 0) == 0)
            {
                _availableActions.Remove("upgrade");
            }
        }
    }

    /// <summary>
    /// A statue in WorkingProcessState gets "statue_boost" if it is not listed yet.
    /// </summary>
    private void CheckStatueBoostAvailability()
    {
        var statue = SelectedObject as Statue;
        if (statue != null && (statue.ObjState is WorkingProcessState) && !_availableActions.Contains("statue_boost"))
        {
            _availableActions.Add("statue_boost");           
        }
    }

    /// <summary>
    /// "reinforce" stays only for a factory, or a military base through its Factory, whose
    /// GetReinforceCostAndTime yields a cost. Every other object type loses it.
    /// </summary>
    private void CheckAndRemoveReinforceAction()
    {
        FactoryBuilderMapObject factory = SelectedObject as FactoryBuilderMapObject;
        if (factory == null)
        {
            var militaryBase = SelectedObject as MilitaryBaseBuilderMapObject;
            if (militaryBase != null)
            {
                factory = militaryBase.Factory;
            }
            else
            {
                _availableActions.Remove("reinforce");
                return;
            }
        }

        var rc = factory.GetReinforceCostAndTime();
        if (rc.ReinforceCost == null)
        {
            _availableActions.Remove("reinforce");
        }
    }

    /// <summary>
    /// For a ship, at most one of "recharge" and "recharge_all" survives. A full ship, or one
    /// already fully recharging, loses "recharge". A zero-energy single recharge also loses
    /// "recharge". Otherwise an error-free recharge-all keeps "recharge_all" and hides "recharge",
    /// and a failing one hides "recharge_all".
    /// </summary>
    private void CheckAndRemoveRechargeAction()
    {
        ShipBuilderMapObject carrier = SelectedObject as ShipBuilderMapObject;
        if (carrier != null)
        {
            if (carrier.FullOrFullRechargeInProgress())
            {
                _availableActions.Remove("recharge");
            }
            else
            {
                var action = new RechargeAction(SelectedObject.Code, SelectedObject.State, SelectedObject.ObjectId);
                string errors = action.Execute();
                if (action.Energy == 0)
                {
                    _availableActions.Remove("recharge");
                }
                else
                {
                    var rechargeAllAction = new RechargeAllAction(SelectedObject.Code, SelectedObject.State, SelectedObject.ObjectId);
                    errors = rechargeAllAction.Execute();
                    if (string.IsNullOrEmpty(errors))
                    {
                        _availableActions.Remove("recharge");
                    }
                    else
                    {
                        _availableActions.Remove("recharge_all");
                    }
                }
            }
        }
    }

    /// <summary>
    /// "repair" is removed for the class id checked below. For other objects it is removed when the
    /// repair action reports an error other than "insufficient_resource"; an insufficient-resource
    /// error alone keeps the button.
    /// </summary>
    private void CheckAndRemoveRepairAction()
    {
        if (_availableActions.Contains("repair"))
        {
            if (SelectedObject.ClassId == 90200)
            {
                _availableActions.Remove("repair");
            }
            else
            {
                var repairAction = new RepairAction(
                    SelectedObject.Code, 
                    SelectedObject.State,
                    SelectedObject.ObjectId,
                    (int)DictionaryUtils.GetValueOrDefault(SelectedObject.Properties, "UpgradeTo", 0));
                string errors = repairAction.Execute();
                if (!string.IsNullOrEmpty(errors) && repairAction.ErrorCode(repairAction.GetFirstError()) != "insufficient_resource")
                {
                    _availableActions.Remove("repair");
                }
            }
        }
    }

    /// <summary>
    /// Pushes the action list to the form unless moving, where the accept and refuse set stays. It
    /// then writes the title: the localized shop name, or the config "Name", followed by the level
    /// string. An empty list clears the title.
    /// </summary>
    private void UpdateButtons()
    {
        var form = FindForm<FormSelectedObject>();
        if (form != null)
        {
            if (!IsMoving)
            {
                form.AvailableActions = _availableActions;
            }

            if (_availableActions.Count > 0)
            {
                var upgradeFrom = SelectedObject.Properties;
                // For an upgrade under construction, the fallback name comes from the config item
                // the object upgrades from.
                if ((SelectedObject.ObjState is BuildingProcessState) && SelectedObject.UpgradeOrUpgShipClass())
                {
                    upgradeFrom = LibProcessor.GetConfigItemByCode((int)DictionaryUtils.GetValueOrDefault(SelectedObject.Properties, "UpgradeFrom", 0));
                }
                var level = SelectedObject.GetStringLevel();
                var objName = L10N.GetLocalizedL10NInfoClassIdOrCode(SelectedObject.ClassId.ToString(), SelectedObject.Code.ToString(), "shop_item_");
                form.SetTextForSelectedObject(string.Format("{0}{1}", !string.IsNullOrEmpty(objName) ? objName : DictionaryUtils.GetValueOrDefault(upgradeFrom, "Name", string.Empty).ToString(), level));
            }
            else
            {
                form.SetTextForSelectedObject(string.Empty);
            }
        }
    }

    /// <summary>
    /// Each listed action passes through every updater, and each updater acts only when the code
    /// matches its own, so exactly the buttons present get cost and state data.
    /// </summary>
    private void UpdateButtonsInfos()
    {
        foreach (var action in _availableActions)
        {
            UpdateGatherAction(action);
            UpdateRepairAction(action);
            UpdateRearmAction(action);
            UpdateRechargeAction(action);
            UpdateRechargeAllAction(action);
            UpdateRearmAllAction(action);
            UpdateSellAction(action);
            UpdateUpgradeCost(action);
            UpdateBoostAction(action);
            UpdateStatueBoostAction(action);
            UpdateRequestNowAction(action);
            UpdateReloadAction(action);
            UpdateSwitchAction(action);
            UpdateCreateAction(action);
        }
    }

    /// <summary>
    /// Sets the switch button's text, state and icon from the object's current mode: defend state
    /// for a heroplace, attack-all for an ion cannon, attack-air for a trap, multitargeting for a
    /// prismatic ray.
    /// </summary>
    private void UpdateSwitchAction(string action)
    {
        if (action == "switch")
        {
            if (SelectedObject is HeroplaceBuilderMapObject)
            {
                var heroplace = SelectedObject as HeroplaceBuilderMapObject;
                var form = FindForm<FormSelectedObject>();
                if (form != null)
                {
                    var isSwitchedOn = heroplace.IsDefendState();
                    form.UpdateSwitchButton(isSwitchedOn ? GlobalConstants.FormSelectedObjectConstants.SwitchOff : GlobalConstants.FormSelectedObjectConstants.SwitchOn,
                                            isSwitchedOn,
                                            isSwitchedOn ? "bbl_heroes_defence" : "bbl_heroes_sleep");
                }
            }
            else if (SelectedObject is IonCannon)
            {
                var ionCannon = SelectedObject as IonCannon;
                var form = FindForm<FormSelectedObject>();
                if (form != null)
                {
                    var isSwitchedOn = ionCannon.CanAttackAll();
                    form.UpdateSwitchButton(isSwitchedOn ? GlobalConstants.FormSelectedObjectConstants.CanAttackAll : GlobalConstants.FormSelectedObjectConstants.CanAttackGround,
                                            isSwitchedOn,
                                            isSwitchedOn ? "bbl_air_ground" : "bbl_air_ground");
                }
            }
            else if (SelectedObject is TrapWithUnitsBattleMapObject)
            {
                var trap = SelectedObject as TrapWithUnitsBattleMapObject;
                var form = FindForm<FormSelectedObject>();
                if (form != null)
                {
                    var isSwitchedOn = trap.CanAttackAir();
                    form.UpdateSwitchButton(isSwitchedOn ? GlobalConstants.FormSelectedObjectConstants.CanAttackAir : GlobalConstants.FormSelectedObjectConstants.CanAttackGround,
                                            isSwitchedOn,
                                            isSwitchedOn ? "bbl_air_ground" : "bbl_air_ground");
                }
            }
            else if (SelectedObject is PrismaticRay)
            {
                var ray = SelectedObject as PrismaticRay;
                var form = FindForm<FormSelectedObject>();
                if (form != null)
                {
                    var isSwitchedOn = ray.IsMultitargetingEnabled();
                    form.UpdateSwitchButton(isSwitchedOn ? GlobalConstants.FormSelectedObjectConstants.Multitarget : GlobalConstants.FormSelectedObjectConstants.SingleTarget,
                                            isSwitchedOn,
                                            isSwitchedOn ? "bbl_prismatic_massive_attack" : "bbl_prismatic_attack");
                }
            }
        }
    }

    /// <summary>
    /// Labels the create button: deploy when the tech lab is full, create otherwise.
    /// </summary>
    private void UpdateCreateAction(string action)
    {
        if (action == "create")
        {
            var form = FindForm<FormSelectedObject>();
            if (form != null)
            {
                var obj = SelectedObject as TechLabBuilderMapObject;
                form.UpdateCreateButton(obj != null && obj.ObjState is FullState ? GlobalConstants.FormSelectedObjectConstants.ButtonTextDeploy : GlobalConstants.FormSelectedObjectConstants.ButtonTextCreate);
            }
        }
    }

    /// <summary>
    /// For a tower with limited shots, runs the reload action to get its cost and reads the
    /// resource from "reload_res", defaulting to uranium when it does not parse. The button shows
    /// cost, resource and fill level. It is enabled when the tower is not full and there is no
    /// error, or only an "insufficient_resource" one.
    /// </summary>
    private void UpdateReloadAction(string action)
    {
        if (action == "reload")
        {
            var towerWSh = SelectedObject as TowerWithLimitedShots;
            if (towerWSh == null)
            {
                return;
            }

            var reloadAction = new ReloadAction(SelectedObject.Code, SelectedObject.State, SelectedObject.ObjectId);
            var errors = reloadAction.Execute();

            _reloadCost = reloadAction.ResourceNeeded;

            var form = FindForm<FormSelectedObject>();
            if (form != null)
            {
                if (!EnumUtils.TryParse(DictionaryUtils.GetValueOrDefault(SelectedObject.Properties, "reload_res", ResourceType.uranium), out _reloadRes))
                {
                    _reloadRes = ResourceType.uranium;
                }

                var fillLevel = towerWSh.GetFillLevel();
                var isFull = towerWSh.Full();
                form.SetupReloadButton(_reloadCost, _reloadRes, fillLevel, isFull);

                bool enableButton = !isFull && (string.IsNullOrEmpty(errors) || reloadAction.ErrorCode(reloadAction.GetFirstError()) == "insufficient_resource");
                form.SetButtonState(enableButton, action);
            }
        }
    }

    /// <summary>
    /// For a ship, runs recharge-all to get its cost. The resource is parsed from the
    /// "recharge_res" property, which must be present. The button is disabled while the ship is
    /// full or fully recharging.
    /// </summary>
    private void UpdateRechargeAllAction(string action)
    {
        if (action == "recharge_all")
        {
            var carrier = SelectedObject as ShipBuilderMapObject;
            if (carrier != null)
            {
                var rechAllAction = new RechargeAllAction(SelectedObject.Code, SelectedObject.State, SelectedObject.ObjectId);
                rechAllAction.Execute();
                _rechargeAllCost = rechAllAction.Cost;
                _rechargeRes = (ResourceType)System.Enum.Parse(typeof (ResourceType), SelectedObject.Properties["recharge_res"].ToString());
                var form = FindForm<FormSelectedObject>();
                if (form != null)
                {
                    form.SetResourcesForAction("recharge_all", _rechargeAllCost, _rechargeRes);
                    form.SetupRechargeAllEnergyButton(carrier.EnergyToLimit());
                    form.SetButtonState(!carrier.FullOrFullRechargeInProgress(), action);
                }
            }
        }
    }

    /// <summary>
    /// For a ship, takes cost, resource and energy from the recharge action. When it yields no
    /// cost, it falls back to the "recharge_cost" and "recharge_res" properties with zero energy.
    /// Enable state follows the same full-or-recharging rule as recharge-all.
    /// </summary>
    private void UpdateRechargeAction(string action)
    {
        if (action == "recharge")
        {
            var carrier = SelectedObject as ShipBuilderMapObject;
            if (carrier != null)
            {
                var rechAction = new RechargeAction(SelectedObject.Code, SelectedObject.State, SelectedObject.ObjectId);
                rechAction.Execute();
                if (rechAction.RechargeCost != null)
                {
                    _rechargeCost = rechAction.RechargeCost.Value;
                    _rechargeRes = rechAction.RechargeCost.Type;
                    _energyRecharge = rechAction.Energy;
                }
                else
                {
                    _rechargeCost = (int)SelectedObject.Properties["recharge_cost"];
                    _rechargeRes = (ResourceType)System.Enum.Parse(typeof(ResourceType), SelectedObject.Properties["recharge_res"].ToString());
                    _energyRecharge = 0;
                }

                var form = FindForm<FormSelectedObject>();
                if (form != null)
                {
                    form.SetResourcesForAction("recharge", _rechargeCost, _rechargeRes);
                    form.SetupRechargeEnergyButton(_energyRecharge);
                    form.SetButtonState(!carrier.FullOrFullRechargeInProgress(), action);
                }
            }

        }
    }

    /// <summary>
    /// Zeroes the cached request cost, which UpdateRequestNowAction otherwise keeps when the action
    /// yields no cost.
    /// </summary>
    public void ResetRequestCost()
    {
        _requestCost = 0;
    }

    /// <summary>
    /// Refreshes the request button of a squad object. Text is Full when full, RequestNow when a
    /// last request time exists, and Request otherwise. It is enabled when the squad is not full
    /// and a squad id is set. The spice cost shown is the action's cost, or the previous cached
    /// value when the action gives none.
    /// </summary>
    public void UpdateRequestNowAction(string action)
    {
        if (action == "request")
        {
            var paladinFactory = SelectedObject as SquadBuilderMapObject;
            if (paladinFactory != null)
            {
                var fulled = paladinFactory.Full();
                var lastRequestTime = paladinFactory.GetLastRequestTime();
                var requestAction = new RequestNowAction(SelectedObject.Code, SelectedObject.State, SelectedObject.ObjectId);

                requestAction.Execute();
                if (requestAction.RequestCost != null)
                {
                    _requestCost = requestAction.RequestCost.Value;
                }

                var form = FindForm<FormSelectedObject>();
                if (form != null)
                {
                    bool lastRequestTimeGtZero = lastRequestTime > 0;
                    string text = fulled
                                      ? GlobalConstants.FormSelectedObjectConstants.ButtonFull
                                      : (lastRequestTimeGtZero ? GlobalConstants.FormSelectedObjectConstants.ButtonRequestNow : GlobalConstants.FormSelectedObjectConstants.ButtonRequest);
                    form.UpdateRequestButton(text, lastRequestTimeGtZero && !fulled);
                    form.SetButtonState(!fulled && LibModel.Instance.squadId != 0, "request");
                    form.SetResourcesForAction("request", _requestCost, ResourceType.spice);
                }

            }
        }
    }

    /// <summary>
    /// Shows the reinforcement countdown while the squad has an active request in normal state and
    /// is not full. Otherwise it hides the timer and sets the button text by the same rules as
    /// UpdateRequestNowAction.
    /// </summary>
    public void UpdateRequestReinforcementTimeCounter()
    {
        var paladinFactory = SelectedObject as SquadBuilderMapObject;
        if (paladinFactory == null)
        {
            return;
        }

        var form = FindForm<FormSelectedObject>();
        if (form != null)
        {
            var fulled = paladinFactory.Full();
            var lastRequestTime = paladinFactory.GetLastRequestTime();
            if (paladinFactory.HasActiveRequestAndNormalState() && !fulled)
            {
                form.ShowRequestReinforcementTimer(lastRequestTime);
            }
            else
            {
                bool lastRequestTimeGtZero = lastRequestTime > 0;
                string text = fulled ? GlobalConstants.FormSelectedObjectConstants.ButtonFull : (lastRequestTimeGtZero ? GlobalConstants.FormSelectedObjectConstants.ButtonRequestNow : GlobalConstants.FormSelectedObjectConstants.ButtonRequest);
                form.UpdateRequestButton(text, lastRequestTimeGtZero && !fulled);
                form.HideRequestReinforcementTimer();
            }
        }
    }

    /// <summary>
    /// Reads boost period and buffed "boost_amp" speed for the boost dialog. For collectors, the
    /// boost resource comes from the "Resource" property; values other than minerals, uranium or
    /// gold ore leave the previous resource. The button shows the remaining BoostTill when a boost
    /// is running, otherwise the period.
    /// </summary>
    private void UpdateBoostAction(string action)
    {
        if (action == "boost")
        {
            var boostAction = new BoostAction(SelectedObject.Code, SelectedObject.State, SelectedObject.ObjectId);
            boostAction.Execute();

            _boostTime = boostAction.BoostPeriod;
            _boostSpeed = SelectedObject.GetBuffedProperty("boost_amp", 0);

            if (Array.IndexOf(SelectedObject.Classes, "collector") != -1)
            {
                var wh = DictionaryUtils.GetValueOrDefault(SelectedObject.Properties, "Resource", ResourceType.none).ToString();
                if (wh == ResourceType.minerals.ToString())
                {
                    _boostResource = ResourceType.minerals;
                }
                else if (wh == ResourceType.uranium.ToString())
                {
                    _boostResource = ResourceType.uranium;
                }
                else if (wh == ResourceType.gold_ore.ToString())
                {
                    _boostResource = ResourceType.gold_ore;
                }
            }

            var form = FindForm<FormSelectedObject>();
            if (form != null)
            {
                var boostTill = SelectedObject.BoostTill;
                form.UpdateBoostButton(boostTill > 0, boostTill > 0 ? boostTill : _boostTime);
            }

        }
    }

    /// <summary>
    /// Caches statue boost period and crystal cost for OpenStatueBoost. A null cost becomes a zero
    /// cost of type none, so the dialog never gets null. The button is enabled only when the action
    /// reports no errors.
    /// </summary>
    private void UpdateStatueBoostAction(string action)
    {
        if (action == "statue_boost")
        {
            var boostAction = new StatueBoostAction(SelectedObject.Code, SelectedObject.State, SelectedObject.ObjectId);
            var errors = boostAction.Execute();

            _statueBoostTime = boostAction.BoostPeriod;
            _statueBoostResource = boostAction.BoostCost;
            if (_statueBoostResource == null)
            {
                _statueBoostResource = new CrystalCost(0, CrystalType.none);
            }

            var form = FindForm<FormSelectedObject>();
            if (form != null)
            {
                var boostTill = SelectedObject.BoostTill;
                form.UpdateStatueBoostButton(boostTill > 0, boostTill > 0 ? boostTill : _statueBoostTime, string.IsNullOrEmpty(errors));
            }

        }
    }

    /// <summary>
    /// Rearm cost and resource come from the action, or from the "RearmCost" and "BuildResource"
    /// properties when it yields no cost.
    /// </summary>
    private void UpdateRearmAction(string action)
    {
        if (action == "rearm")
        {
            var rearmAction = new RearmAction(SelectedObject.Code, SelectedObject.State, SelectedObject.ObjectId);
            rearmAction.Execute();

            if (rearmAction.RearmCost != null)
            {
                _rearmCost = rearmAction.RearmCost.Value;
                _rearmRes = rearmAction.RearmCost.Type;
            }
            else
            {
                _rearmCost = (int)SelectedObject.Properties["RearmCost"];
                _rearmRes = (ResourceType)System.Enum.Parse(typeof(ResourceType), SelectedObject.Properties["BuildResource"].ToString());
            }

            var form = FindForm<FormSelectedObject>();
            if (form != null)
            {
                form.SetResourcesForAction("rearm", _rearmCost, _rearmRes);
            }

        }
    }

    /// <summary>
    /// Sums the rearm costs of every bomb in the view that has the "bomb_new" class. Bombs whose
    /// rearm fails with an error other than "insufficient_resource" are skipped. The resource shown
    /// is that of the last bomb counted. For example, two counted bombs costing 100 and 150 give
    /// 250; with none counted the cost is 0 and the type none.
    /// </summary>
    private void UpdateRearmAllAction(string action)
    {
        if (action == "rearm_all")
        {

            _rearmAllCost = 0;
            _rearmAllResource = ResourceType.none;

            foreach (var obj in View.Bombs)
            {
                if (Array.IndexOf(obj.Classes, "bomb_new") == -1)
                {
                    continue;
                }

                var rearmAction = new RearmAction(obj.Code, obj.State, obj.ObjectId);
                var errors = rearmAction.Execute();

                if (!string.IsNullOrEmpty(errors) && rearmAction.ErrorCode(rearmAction.GetFirstError()) != "insufficient_resource")
                {
                    continue;
                }

                if (rearmAction.RearmCost != null)
                {
                    _rearmAllCost += rearmAction.RearmCost.Value;
                    _rearmAllResource = rearmAction.RearmCost.Type;
                }
                else
                {
                    _rearmAllCost += (int)obj.Properties["RearmCost"];
                    _rearmAllResource = (ResourceType)System.Enum.Parse(typeof(ResourceType), obj.Properties["BuildResource"].ToString());
                }
            }

            var form = FindForm<FormSelectedObject>();
            if (form != null)
            {
                form.SetResourcesForAction("rearm_all", _rearmAllCost, _rearmAllResource);
            }

        }
    }

    /// <summary>
    /// Upgrade cost comes from the action. When it yields none, the cost is read from the config
    /// item named by "UpgradeTo", or from the object's own properties when no such item exists. A
    /// units lab that is not yet upgraded shows Build instead of Upgrade.
    /// </summary>
    private void UpdateUpgradeCost(string action)
    {
        if (action == "upgrade")
        {
            var updAction = new UpgradeAction(SelectedObject.Code, SelectedObject.State, SelectedObject.ObjectId);
            updAction.Execute();
            var upgradeCost = updAction.UpgradeCost;
            if (upgradeCost != null)
            {
                _upgradeCost = upgradeCost.Value;
                _upgradeRes = upgradeCost.Type;
            }
            else
            {
                var upgradeTo = LibProcessor.GetConfigItemByCode((int)SelectedObject.Properties["UpgradeTo"]);
                if (upgradeTo == null)
                {
                    upgradeTo = SelectedObject.Properties;
                }
                _upgradeCost = (int)upgradeTo["BuildCost"];
                _upgradeRes = (ResourceType) System.Enum.Parse(typeof (ResourceType), upgradeTo["BuildResource"].ToString());
            }

            var form = FindForm<FormSelectedObject>();
            if (form != null)
            {
                var upgradeText = GlobalConstants.FormSelectedObjectConstants.ButtonTextUpgrade;
                var unitsLabBuilderMapObject = SelectedObject as UnitsLabBuilderMapObject;
                if (unitsLabBuilderMapObject != null)
                {
                    if (!unitsLabBuilderMapObject.IsUpgraded())
                    {
                        upgradeText = GlobalConstants.FormSelectedObjectConstants.ButtonTextBuild;
                    }
                }
                form.UpdateUpgradeButton(upgradeText);

                form.SetResourcesForAction("upgrade", _upgradeCost, _upgradeRes);
            }

        }
    }

    /// <summary>
    /// Sell value comes from the action. The fallback is half of "sell_cost" with integer division,
    /// so 301 gives 150, in the "sell_res" resource.
    /// </summary>
    private void UpdateSellAction(string action)
    {
        if (action == "sell")
        {
            var sellAction = new SellAction(SelectedObject.Code, SelectedObject.State, SelectedObject.ObjectId);
            sellAction.Execute();

            int value = 0;
            ResourceType type = ResourceType.none;
            if (sellAction.SellCost != null)
            {
                value = sellAction.SellCost.Value;
                type = sellAction.SellCost.Type;
            }
            else
            {
                value = (int)DictionaryUtils.GetValueOrDefault(SelectedObject.Properties, "sell_cost", 0) / 2;
                type = (ResourceType)System.Enum.Parse(typeof(ResourceType), DictionaryUtils.GetValueOrDefault(SelectedObject.Properties, "sell_res", 0).ToString());
            }

            var form = FindForm<FormSelectedObject>();
            if (form != null)
            {
                form.SetResourcesForAction("sell", value, type);
            }

        }
    }

    /// <summary>
    /// Repair cost comes from the action, built with the object's UpgradeTo code, or falls back to
    /// "BuildCost" and "BuildResource".
    /// </summary>
    private void UpdateRepairAction(string action)
    {
        if (action == "repair")
        {
            var repairAction = new RepairAction(
                SelectedObject.Code, 
                SelectedObject.State, 
                SelectedObject.ObjectId,
                (int)DictionaryUtils.GetValueOrDefault(SelectedObject.Properties, "UpgradeTo", 0));
            repairAction.Execute();

            int value = 0;
            ResourceType type = ResourceType.none;
            if (repairAction.RepairCost != null)
            {
                value = repairAction.RepairCost.Value;
                type = repairAction.RepairCost.Type;
            }
            else
            {
                value = (int)SelectedObject.Properties["BuildCost"];
                type = (ResourceType)System.Enum.Parse(typeof(ResourceType), SelectedObject.Properties["BuildResource"].ToString());
            }

            var form = FindForm<FormSelectedObject>();
            if (form != null)
            {
                form.SetResourcesForAction("repair", value, type);
            }

        }
    }

    /// <summary>
    /// Gather cost comes from the action, or falls back to the "gather_cost" and "gather_res"
    /// properties.
    /// </summary>
    private void UpdateGatherAction(string action)
    {
        if (action == "gather")
        {
            var gatherAction = new GatherAction(SelectedObject.Code, SelectedObject.State, SelectedObject.ObjectId);
            gatherAction.Execute();

            int value = 0;
            ResourceType type = ResourceType.none;
            if (gatherAction.GatherCost != null)
            {
                value = gatherAction.GatherCost.Value;
                type = gatherAction.GatherCost.Type;
            }
            else
            {
                value = (int)SelectedObject.Properties["gather_cost"];
                type = (ResourceType)System.Enum.Parse(typeof(ResourceType), SelectedObject.Properties["gather_res"].ToString());
            }

            var form = FindForm<FormSelectedObject>();
            if (form != null)
            {
                form.SetResourcesForAction("gather", value, type);
            }

        }
    }
    #region Dialog

    /// <summary>
    /// Closes the yes/no dialog. If it was the saved-edit-state question, the saved state is
    /// discarded and edit mode opens without it.
    /// </summary>
    private void NoHandler()
    {
        CloseForm(_yesNoDialog);

        if (_hasSavedStateDialog)
        {
            BaseEditorHelper.ResetSavedState();
            (View as BuilderMapView).EnterEditMode(false);
        }
        _hasSavedStateDialog = false;
    }

    /// <summary>
    /// Cancels building or research and destroys this tool on success. For a factory, the cancel
    /// targets its research center rather than the factory itself.
    /// </summary>
    private void ProcessCancel()
    {
        CancelAction cancelAction;
        if (SelectedObject is FactoryBuilderMapObject)
        {
            var fact = SelectedObject as FactoryBuilderMapObject;
            cancelAction = new CancelAction(fact.ResearchCenter.Code, fact.ResearchCenter.State, fact.ResearchCenter.ObjectId);
        }
        else
        {
            cancelAction = new CancelAction(SelectedObject.Code, SelectedObject.State, SelectedObject.ObjectId);
        }
        if (ExecuteAction(cancelAction))
        {
            Destroy();
        }
    }

    /// <summary>
    /// Sells the object and destroys this tool on success.
    /// </summary>
    private void ProcessSell()
    {
        var sellAction = new SellAction(SelectedObject.Code, SelectedObject.State, SelectedObject.ObjectId);
        if (ExecuteAction(sellAction))
        {
            Destroy();
        }
    }

    /// <summary>
    /// Reclaims the statue and destroys this tool on success.
    /// </summary>
    private void ProcessReclaim()
    {
        var reclaimAction = new StatueReclaimAction(SelectedObject.Code, SelectedObject.State, SelectedObject.ObjectId);
        if (ExecuteAction(reclaimAction))
        {
            Destroy();
        }
    }


    /// <summary>
    /// Dispatches a yes answer by the action code stored when the dialog was set up. It does
    /// nothing while a child tool is open or when no code was given, and in that case the dialog
    /// stays open.
    /// </summary>
    private void YesHandler(object param)
    {
        _hasSavedStateDialog = false;
        if (ChildTool != null || param == null)
        {
            return;
        }

        CloseForm(_yesNoDialog);

        var actionCode = param.ToString();
        if (actionCode == "cancel")
        {
            ProcessCancel();
        }
        else if (actionCode == "sell")
        {
            ProcessSell();
        }
        else if (actionCode == "edit_base")
        {
            OpenEditMode();
        }
        else if (actionCode == "has_saved_state")
        {
            (View as BuilderMapView).EnterEditMode(true);
        }
        else if (actionCode == "statue_reclaim")
        {
            ProcessReclaim();
        }
        else if (actionCode == "switch")
        {
            ProcessSwitch();
        }
    }

    /// <summary>
    /// Flips the object's switch mode. On success it sends actions and refreshes the switch button.
    /// An ion cannon that shows a radius gets its ring closed and reopened before being notified. A
    /// prismatic ray or a trap is just notified.
    /// </summary>
    private void ProcessSwitch()
    {
        var switchAction = new SwitchAction(SelectedObject.Code, SelectedObject.State, SelectedObject.ObjectId);
        if (ExecuteAction(switchAction))
        {
            View.SendActions();
            UpdateSwitchAction("switch");
            if (SelectedObject is IonCannon && SelectedObject.ShowRadius())
            {
                RunRadiusDeselect();
                RunRadiusSelect();
                (SelectedObject as IonCannon).OnSwitchAttackType();
            }
            else if (SelectedObject is PrismaticRay)
            {
                (SelectedObject as PrismaticRay).OnSwitchAttackType();
            }
            else if (SelectedObject is TrapWithUnitsBattleMapObject)
            {
                (SelectedObject as TrapWithUnitsBattleMapObject).OnSwitchAttackType();
            }
        }
    }

    /// <summary>
    /// Hands the ring to a closing animation and forgets it, so this tool no longer moves or
    /// releases it.
    /// </summary>
    private void RunRadiusDeselect()
    {
        if (_radiusPrefab != null)
        {
            SetupRadiusScaleDeselect(_animateRadiusJob, _radiusPrefab, false);
            _radiusPrefab = null;
        }
    }

    /// <summary>
    /// Requests a ring from the pool at the object's center, lifted 0.022 in total, and starts its
    /// opening animation. Drone bays use the repair flag.
    /// </summary>
    private void RunRadiusSelect()
    {
        var fixedPosition = MapObject.GetFixedPosition(SelectedObject.Position, SelectedObject.Width, SelectedObject.Height) + new Vector3(0, 0.01f, 0);
        _radiusPrefab = ObjectsPool.instance.request_obj_instance("999999", "1", fixedPosition + new Vector3(0, 0.012f, 0), Quaternion.identity, ObjectPrefabType.Bubble);

        var maxDiameter = SelectedObject.GetMaxDiameter();
        var minDiameter = SelectedObject.GetMinDiameter();
        _animateRadiusJob = SetupRadiusSelect(_radiusPrefab, maxDiameter, minDiameter, SelectedObject.IsDroneBay());
    }

    /// <summary>
    /// After a recharge completes, actions are sent and costs refreshed.
    /// </summary>
    private void RechargedCallback(object obj)
    {
        View.SendActions();
        UpdateButtonsInfos();
    }

        /// <summary>
        /// Shows the collectable amount. A null value counts as 0 of type none, and a zero amount
        /// disables the collect button.
        /// </summary>
        private void UpdateCollect(FormSelectedObject form)
        {
            var collectAction = new CollectAction(SelectedObject.Code, SelectedObject.State, SelectedObject.ObjectId);
            collectAction.Execute();
            var collectCost = collectAction.CollectValue ?? new CostValueType(0, ResourceType.none);
            form.SetResourcesForAction("collect", collectCost.Value, collectCost.Type);
            if (collectCost.Value == 0)
            {
                form.DisableButton("collect");
            }
            else
            {
                form.EnableButton("collect");
            }

        }

    /// <summary>
    /// Sets the finish-now spice price, using the factory's research center for factories. A broken
    /// heroplace gets a heal variant with its own icon and text. When the main builder tool has a
    /// finish-now buy-for-spice prompt pending and no child tool is open, that prompt's price is
    /// updated too.
    /// </summary>
    private void UpdateFinishNow(FormSelectedObject form)
    {
        FinishNowAction finishNowAction;
        if (SelectedObject is FactoryBuilderMapObject)
        {
            var fact = SelectedObject as FactoryBuilderMapObject;
            finishNowAction = new FinishNowAction(fact.ResearchCenter.Code, fact.ResearchCenter.State, fact.ResearchCenter.ObjectId);
        }
        else
        {
            finishNowAction = new FinishNowAction(SelectedObject.Code, SelectedObject.State, SelectedObject.ObjectId);
        }
        finishNowAction.Execute();

    if (SelectedObject.IsHeroplace() && (SelectedObject.GetObjStateBasedOnState() as BrokenState) != null)
    {
        form.SetupFinishNowButton(finishNowAction.SpiceNeeded, "bbl_heroes_heal", GlobalConstants.FormSelectedObjectConstants.ButtonTextHeal, true);
    }
    else
    {
        form.SetupFinishNowButton(finishNowAction.SpiceNeeded, null, null, false);
    }

    if (ChildTool == null && View.ActiveTool is MainBuilderTool && ((View.ActiveTool as MainBuilderTool).BuyForSpiceAction is FinishNowAction))
    {
        (View.ActiveTool as MainBuilderTool).ButtonBuyForSpice = finishNowAction.SpiceNeeded.ToString();
        (View.ActiveTool as MainBuilderTool).UpdateFormBuyForSpice();
    }
    }

    private void UpdateBoost(FormSelectedObject form)
    {
        var boostAction = new BoostAction(SelectedObject.Code, SelectedObject.State, SelectedObject.ObjectId);
        boostAction.Execute();

        _boostTime = boostAction.BoostPeriod;

        var boostTill = SelectedObject.BoostTill;
        form.UpdateBoostButton(boostTill > 0, boostTill > 0 ? boostTill : _boostTime);
    }

    private void UpdateStatueBoost(FormSelectedObject form)
    {
        var boostAction = new StatueBoostAction(SelectedObject.Code, SelectedObject.State, SelectedObject.ObjectId);
        var errors = boostAction.Execute();

        _statueBoostTime = boostAction.BoostPeriod;

        var boostTill = SelectedObject.BoostTill;
        form.UpdateStatueBoostButton(boostTill > 0, boostTill > 0 ? boostTill : _statueBoostTime, string.IsNullOrEmpty(errors));
    }

    /// <summary>
    /// Periodic refresh of time-dependent buttons. It reads the form's action list, so while
    /// moving, when the form lists only accept and refuse, collect, finish-now and boosts are not
    /// touched. It does nothing before initialization or without the form.
    /// </summary>
    protected override void BuilderTimerHandler()
    {
        if (!_initialized)
        {
            return;
        }
        var form = FindForm<FormSelectedObject>();
        if (form == null)
        {
            return;
        }

        CheckHighlight(form);

        if (form.AvailableActions.Contains("collect"))
        {
            UpdateCollect(form);
        }

        if (form.AvailableActions.Contains("finish_now"))
        {
            UpdateFinishNow(form);
        }

        if (form.AvailableActions.Contains("boost"))
        {
            UpdateBoost(form);
        }

        if (form.AvailableActions.Contains("statue_boost"))
        {
            UpdateStatueBoost(form);
        }
    }

    /// <summary>
    /// Callback after a boost completes. It ignores anything that is not a BoostAction, sends
    /// actions and updates the boost timer on the form.
    /// </summary>
    private void UpdateBoostButton(object action)
    {
        var boostAction = action as BoostAction;
        if (boostAction == null)
        {
            return;
        }
        var form = FindForm<FormSelectedObject>();
        if (form == null)
        {
            return;
        }

        View.SendActions();

        _boostTime = boostAction.BoostPeriod;
        var boostTill = SelectedObject.BoostTill;
        form.UpdateBoostButton(boostTill > 0, boostTill > 0 ? boostTill : _boostTime);
    }

    /// <summary>
    /// Highlights a form button when the view's highlight class matches this object. Conditions:
    /// not moving, no child tool, tutorial complete and user level at most 999. The action must
    /// also be available, unless checkActions is false, which also forces the button active. A
    /// class mismatch clears the view's highlight. While moving the marker form is closed instead.
    /// </summary>
    private void CheckHighlight(FormSelectedObject form, bool checkActions = true)
    {
        if (IsMoving)
        {
            CloseForm(_markerForm);
            return;
        }

        if (ChildTool == null && LibModel.Instance.TutorialCompleted() && MonoSingleton<UserInfo>.Instance.level <= 999)
        {
            if (SelectedObject.ClassId == View.HighlightClassId)
            {
                if (!string.IsNullOrEmpty(View.HighlightAction))
                {
                    if (!checkActions || _availableActions.Contains(View.HighlightAction))
                    {
                        if (_buttonToHighlight == null)
                        {
                            foreach (var button in form.Buttons)
                            {
                                if (button.Content.ContentString == View.HighlightAction)
                                {
                                    _buttonToHighlight = button;
                                    break;
                                }
                            }
                        }
                        if (!checkActions)
                        {
                            _buttonToHighlight.Active = true;
                        }
                        if (_markerForm == null)
                        {
                            InitMarkerForm();
                        }
                        View.Highlight(_markerForm, _buttonToHighlight);
                    }
                }
            }
            else
            {
                View.ResetHighlightClassAndAction();
            }
        }
    }

    /// <summary>
    /// Factories and military bases rebuild the plane when their GameObject changes, because the
    /// selection size or offset may come from the new one.
    /// </summary>
    private void UpdateSelectionForFactoryOrSpaceport()
    {
        if (SelectedObject is MilitaryBaseBuilderMapObject || SelectedObject is FactoryBuilderMapObject)
        {
            CreateSelection();
        }
    }


    /// <summary>
    /// Reacts to a change of the object's state. It closes markers and the yes/no dialog and
    /// ignores cancellation states. Entering or leaving BuildingProcessState drops any child tool
    /// and buy-for-spice prompt, then reverts a pending move or rebuilds the plane. Afterwards it
    /// records the state, repositions the form, rebuilds actions, refreshes the marker and runs the
    /// timer refresh.
    /// </summary>
    public void StateChangedHandler()
    {
        var builderMapView = View as BuilderMapView;
        if (builderMapView.Destroying)
        {
            return;
        }

        if (ChildTool == null)
        {
            CloseMarkerForm();
        }

        CloseForm(_yesNoDialog);


        if (SelectedObject.ObjState is BuildingCancelState)
        {
            return;
        }

        if (SelectedObject.ObjState is BuildingProcessState || _previousState is BuildingProcessState)
        {
            RemoveChildTool();
            if (View.ActiveTool is MainBuilderTool)
            {
                (View.ActiveTool as MainBuilderTool).CloseBuyForSpiceHandler();
            }
            // Objects still offering "move" are snapped back to their committed position. Others
            // only get a new plane, since their footprint may have changed.
            if (SelectedObject.GetAvailableActions().Contains("move"))
            {
                RefuseMoving();
            }
            else
            {
                UpdateSelectionForFactoryOrSpaceport();
            }
        }       
        _previousState = SelectedObject.ObjState;

        UpdateFormPosition();

        UpdateAvailableActions();

        var form = FindForm<FormSelectedObject>();
        if (form != null && _availableActions.Count == 0)
        {
            form.SetTextForSelectedObject(string.Empty);
        }

        if (ChildTool == null)
        {
            CheckMarker();
        }

        BuilderTimerHandler();
    }

    /// <summary>
    /// Plays the collect sound and runs the collect action twice: first with Execute() to read the
    /// value shown on the object and start the bubble count, then with Execute(false). Actions are
    /// sent afterwards and buttons refreshed. Ignored while moving.
    /// </summary>
    private void ProcessCollect()
    {
        if (IsMoving)
        {
            return;
        }

        MapView.PlaySound2D(SelectedObject.ClassId.ToString() + "." + "collect");

        var collectAction = new CollectAction(SelectedObject.Code, SelectedObject.State, SelectedObject.ObjectId);
        collectAction.Execute();
        SelectedObject.SetCollected(collectAction.CollectValue);
        SelectedObject.StartBubbleCount();
        collectAction.Execute(false);
        View.SendActions();
        BuilderTimerHandler();
    }

    /// <summary>
    /// Opens the squad tool after the login check passes, once its forms have loaded
    /// asynchronously. The current child tool is replaced inside the load callback.
    /// </summary>
    private void OpenSquad()
    {
        if (IsMoving)
        {
            return;
        }

        if (View.ActiveTool is MainBuilderTool &&
            (View.ActiveTool as MainBuilderTool).OpenLoginCheck())
        {
            if (!GUIBehaviour.isInstantinated)
            {
                return;
            }

            if (!_clickAllowed)
            {
                return;
            }

            _clickAllowed = false;

            GUIBehaviour.Instance.FindFormsAsync(SquadTool.ToolForms, () =>
            {
                _clickAllowed = true;
                RemoveChildTool();
                var tool = new SquadTool(View, SelectedObject);
                tool.SetupTool();
                AddChildTool(tool);
            });
        }
    }

    /// <summary>
    /// Opens the building-info tool after its forms load. Unlike most Open* methods it works while
    /// moving.
    /// </summary>
    private void OpenInfo()
    {
        if (!GUIBehaviour.isInstantinated)
        {
            return;
        }

        if (!_clickAllowed)
        {
            return;
        }

        _clickAllowed = false;

        GUIBehaviour.Instance.FindFormsAsync(UpgradeBuildingTool.ToolForms, () =>
        {
            _clickAllowed = true;
            RemoveChildTool();
            var infoTool = new UpgradeBuildingTool(View, SelectedObject, UpgradeBuildingTool.OpenMode.BuildingInfo);
            infoTool.SetupTool();
            AddChildTool(infoTool);
        });
    }

    /// <summary>
    /// Opens the reinforcement tool for a factory, or for a military base's factory, replacing any
    /// child tool. Other objects do nothing.
    /// </summary>
    private void OpenReinforce()
    {
        if (IsMoving)
        {
            return;
        }

        FactoryBuilderMapObject factory = SelectedObject as FactoryBuilderMapObject;
        if (factory == null)
        {
            var militaryBase = SelectedObject as MilitaryBaseBuilderMapObject;
            if (militaryBase != null)
            {
                factory = militaryBase.Factory;
            }
        }
        if (factory != null)
        {
            RemoveChildTool();
            var tool = new ReinforcementTool(View, factory.GetReinforceCostAndTime());
            tool.SetupTool();
            AddChildTool(tool);
        }
    }

    /// <summary>
    /// Opens the unit order tool for a factory or a military base's factory. The current child tool
    /// is removed before the asynchronous form load starts, not inside its callback.
    /// </summary>
    public void OpenOrder()
    {
        if (IsMoving)
        {
            return;
        }

        FactoryBuilderMapObject factory = SelectedObject as FactoryBuilderMapObject;
        if (factory == null)
        {
            var militaryBase = SelectedObject as MilitaryBaseBuilderMapObject;
            if (militaryBase != null)
            {
                factory = militaryBase.Factory;
            }
        }
        if (factory != null)
        {
            if (!GUIBehaviour.isInstantinated)
            {
                return;
            }

            if (!_clickAllowed)
            {
                return;
            }

            _clickAllowed = false;

            RemoveChildTool();

            GUIBehaviour.Instance.FindFormsAsync(OrderUnitsTool.ToolForms, () =>
            {
                _clickAllowed = true;
                var tool = new OrderUnitsTool(View, factory);
                tool.SetupTool();
                AddChildTool(tool);
            });
        }
    }

    /// <summary>
    /// Both branches open the order flow through OpenOrder.
    /// </summary>
    private void OpenOrderOrReinforce()
    {
        var paladinFactory = SelectedObject as FactoryBuilderMapObject;
        if (LibModel.Instance.TutorialCompleted() && paladinFactory != null)
        {
            OpenOrder();
        }
        else
        {
            OpenOrder();
        }
    }

    /// <summary>
    /// Upgrades at once if a previous upgrade-now dialog was accepted. Otherwise it shows a message
    /// box with the upgrade cost and whether the player can afford it. The message box's OK then
    /// sets the static skip flag and upgrades.
    /// </summary>
    private void ProcessUpgradeNow()
    {
        if (IsMoving)
        {
            return;
        }
        if (!GUIBehaviour.isInstantinated)
        {
            return;
        }

        if (_upgradeNowAndDoNotAsk)
        {
            ProcessUpgrade();
        }
        else
        {
            var text = GlobalConstants.DialogStrings.UpgradeNowAndDontAsk;
            _messageBoxDialog.SetupForm(GlobalConstants.FormSelectedObjectConstants.ButtonTextUpgradeNow, text, string.Empty, false, "upgrade_now", new CostValueType(_upgradeCost, _upgradeRes), false, ResourceType.none, _upgradeCost <= GetOurResourcesCount(_upgradeRes));

            SelectObjectToolShowMessageBoxWithButtons();
        }
    }

    /// <summary>
    /// Opens the upgrade tool after its forms load.
    /// </summary>
    private void OpenUpgrade()
    {
        if (IsMoving)
        {
            return;
        }
        if (!GUIBehaviour.isInstantinated)
        {
            return;
        }

        if (!_clickAllowed)
        {
            return;
        }

        _clickAllowed = false;

        GUIBehaviour.Instance.FindFormsAsync(UpgradeBuildingTool.ToolForms, () =>
        {
            _clickAllowed = true;
            RemoveChildTool();
            var tool = new UpgradeBuildingTool(View, SelectedObject, UpgradeBuildingTool.OpenMode.BuildingUpgrade);
            tool.SetupTool();
            AddChildTool(tool);
        });

    }

    /// <summary>
    /// Opens the tech lab tool after its forms load, and routes camera callbacks to this tool
    /// first.
    /// </summary>
    private void OpenTechLab()
    {
        if (IsMoving)
        {
            return;
        }
        if (!GUIBehaviour.isInstantinated)
        {
            return;
        }

        if (!_clickAllowed)
        {
            return;
        }

        _clickAllowed = false;

        GUIBehaviour.Instance.FindFormsAsync(TechLabTool.ToolForms, () =>
        {
            _clickAllowed = true;
            CameraCallbacksHere = true;
            RemoveChildTool();
            var tool = new TechLabTool(View, SelectedObject);
            tool.SetupTool();
            AddChildTool(tool);
        });
    }

    /// <summary>
    /// Hands selection over to the row tool for the wall's row of at least two walls. In EditBase
    /// the row tool replaces the active editor tool's child, which may be this tool. Otherwise it
    /// becomes this tool's child. This tool's plane and ring are released first in both cases.
    /// </summary>
    private void SelectRowOfWalls()
    {
        if (IsMoving && _mode != SelectMode.EditBase)
        {
            return;
        }

        var row = View.GetRowOfWalls(SelectedObject);
        if (row == null || row.Count < 2)
        {
            return;
        }
        CameraCallbacksHere = true;
        RemoveChildTool();
        DestroySelections();
        if (_mode == SelectMode.EditBase)
        {
            var tool = View.ActiveTool;
            tool.RemoveChildTool();
            var selectRowTool = new SelectRowOfWallsTool(tool.GetToolView(), row, _mode);
            selectRowTool.SetupTool();
            tool.AddChildTool(selectRowTool);
        }
        else
        {
            var selectRowTool = new SelectRowOfWallsTool(View, row, _mode);
            selectRowTool.SetupTool();
            AddChildTool(selectRowTool);
        }
    }

    /// <summary>
    /// After the tutorial, finish-now goes through the main builder tool's prompt, flagged as
    /// heroplace healing for a broken heroplace. During the tutorial it executes directly without a
    /// prompt. For factories the research center is targeted. Ignored while moving.
    /// </summary>
    private void ProcessFinishNow()
    {
        if (IsMoving)
        {
            return;
        }

        FinishNowAction finishNow;
        if (SelectedObject is FactoryBuilderMapObject)
        {
            var fact = SelectedObject as FactoryBuilderMapObject;
            finishNow = new FinishNowAction(fact.ResearchCenter.Code, fact.ResearchCenter.State, fact.ResearchCenter.ObjectId);
        }
        else
        {
            finishNow = new FinishNowAction(SelectedObject.Code, SelectedObject.State, SelectedObject.ObjectId);
        }

        if (LibModel.Instance.TutorialCompleted())
        {
            var finishNowParam = FinishNowParam.None;
            if (SelectedObject.IsHeroplace() && (SelectedObject.ObjState as BrokenState) != null)
            {
                finishNowParam = FinishNowParam.HeroplaceHealingFinish;
            }
            if (View.ActiveTool is MainBuilderTool)
            {
                (View.ActiveTool as MainBuilderTool).ExecuteFinishNowWithPrompt(finishNow, OnFinishNowCallback, finishNowParam);
            }
        }
        else
        {
            ExecuteAction(finishNow);
        }
    }

    /// <summary>
    /// After a finish-now flagged as heroplace healing, the linked hero's healing sound plays.
    /// </summary>
    private void OnFinishNowCallback(object param)
    {
        if (param == null)
        {
            return;
        }
        if (param.ToString() == FinishNowParam.HeroplaceHealingFinish.ToString())
        {
            var heroplace = SelectedObject as HeroplaceBuilderMapObject;
            if (heroplace != null && heroplace.LinkedHero != null)
            {
                MapView.PlaySound2D(heroplace.LinkedHero.ClassId.ToString() + "." + "healing");
            }
        }
    }

    /// <summary>
    /// Runs gather through the main builder tool's checks and prompts, then passes the same action
    /// to HighlightWithDialog.
    /// </summary>
    private void ProcessGather()
    {
        var gatherAction = new GatherAction(SelectedObject.Code, SelectedObject.State, SelectedObject.ObjectId);
        if (View.ActiveTool is MainBuilderTool)
        {
            (View.ActiveTool as MainBuilderTool).ExecuteActionWithChecksAndPrompts(gatherAction, null, null);
        }
        HighlightWithDialog(gatherAction, string.Empty, true);
    }

    /// <summary>
    /// Runs repair through the main builder tool's checks and prompts, building the action with the
    /// object's UpgradeTo code.
    /// </summary>
    private void ProcessRepair()
    {
        var repairAction = new RepairAction(
            SelectedObject.Code, 
            SelectedObject.State, 
            SelectedObject.ObjectId,
            (int)DictionaryUtils.GetValueOrDefault(SelectedObject.Properties, "UpgradeTo", 0));
        if (View.ActiveTool is MainBuilderTool)
        {
            (View.ActiveTool as MainBuilderTool).ExecuteActionWithChecksAndPrompts(repairAction, null, null);
        }
    }

    /// <summary>
    /// Shows the recharge message box from the cost, resource and energy cached by
    /// UpdateRechargeAction. The last argument tells the box whether the player can afford it.
    /// </summary>
    private void OpenRechargeDIalog()
    {
        string messageText = string.Format(GlobalConstants.DialogStrings.RechargeFormat, 
                                            PureTextHelper.ToDigitNumber(_rechargeCost), 
                                            L10N.GetPluralOfResorceTypeEnum(_rechargeCost, _rechargeRes, true),
                                            PureTextHelper.ToDigitNumber(_energyRecharge), 
                                            L10N.GetPluralOfResorceTypeEnum(_energyRecharge, ResourceType.energy, true, true)
                                          );

        _messageBoxDialog.SetupForm(GlobalConstants.DialogStrings.Recharge, messageText, string.Empty, false, "recharge",
                                    new CostValueType(_rechargeCost, _rechargeRes), false, ResourceType.none, _rechargeCost <= GetOurResourcesCount(_rechargeRes));

        SelectObjectToolShowMessageBoxWithButtons();
    }

    /// <summary>
    /// Shows the recharge-all message box from the cost cached by UpdateRechargeAllAction.
    /// </summary>
    private void OpenRechargeAllDIalog()
    {
        string messageText = string.Format(GlobalConstants.DialogStrings.RechargeAllFormat,
                                            PureTextHelper.ToDigitNumber(_rechargeAllCost),
                                            L10N.GetPluralOfResorceTypeEnum(_rechargeAllCost, _rechargeRes, true)
                                          );

        _messageBoxDialog.SetupForm(GlobalConstants.DialogStrings.Recharge, messageText, string.Empty, false, "recharge_all",
                                    new CostValueType(_rechargeAllCost, _rechargeRes), false, ResourceType.none, _rechargeAllCost <= GetOurResourcesCount(_rechargeRes));

        SelectObjectToolShowMessageBoxWithButtons();

    }

    /// <summary>
    /// Shows the rearm message box with the localized name, falling back to the "Name" property,
    /// and the cached rearm cost.
    /// </summary>
    private void OpenRearm()
    {
        var name = L10N.GetLocalizedL10NInfo("shop_item_" + SelectedObject.Properties["class_id"].ToString(), false);
        name = !string.IsNullOrEmpty(name) ? name : SelectedObject.Properties["Name"].ToString();

        string messageText = string.Format(GlobalConstants.DialogStrings.RearmFormat,
                                            PureTextHelper.ToDigitNumber(_rearmCost),
                                            L10N.GetPluralOfResorceTypeEnum(_rearmCost, _rearmRes, true),
                                            name
                                          );

        _messageBoxDialog.SetupForm(GlobalConstants.DialogStrings.Rearm, messageText, string.Empty, false, "rearm", new CostValueType(_rearmCost, _rearmRes), false, ResourceType.none, _rearmCost <= GetOurResourcesCount(_rearmRes));

        SelectObjectToolShowMessageBoxWithButtons();
    }

    /// <summary>
    /// Shows the rearm-all message box with the summed cost from UpdateRearmAllAction.
    /// </summary>
    private void OpenRearmAll()
    {
        string messageText = string.Format(GlobalConstants.DialogStrings.RearmAllormat,
                                            PureTextHelper.ToDigitNumber(_rearmAllCost),
                                            L10N.GetPluralOfResorceTypeEnum(_rearmAllCost, _rearmAllResource, true)
                                          );

        _messageBoxDialog.SetupForm(GlobalConstants.DialogStrings.Rearm, messageText, string.Empty, false, "rearm_all", new CostValueType(_rearmAllCost, _rearmAllResource), false, ResourceType.none, _rearmAllCost <= GetOurResourcesCount(_rearmAllResource));

        SelectObjectToolShowMessageBoxWithButtons();
    }

    /// <summary>
    /// Asks in the yes/no dialog whether to reclaim the current statue, showing its reclaim crystal
    /// cost. It does nothing for non-statues or when no statue data exists.
    /// </summary>
    private void OpenReclaim()
    {
        var markingObject = SelectedObject as Statue;
        if (markingObject == null)
        {
            return;
        }

        var data = markingObject.GetCurrentStatue();
        if (data == null)
        {
            return;
        }

        string messageText = string.Format(GlobalConstants.DialogStrings.ReclaimMessageFormat,
                                            L10N.GetPluralOfCrystalTypeEnum(data.ReclaimCrystal.Cost, data.ReclaimCrystal.Type, false));

        _yesNoDialog.SetMessageWithIconCostValue(GlobalConstants.DialogStrings.ReclaimTitle, messageText, "statue_reclaim", data.ReclaimCrystal, null);
        ShowForm(_yesNoDialog);

    }

    /// <summary>
    /// Shows the reload message box with the localized name and the cost cached by
    /// UpdateReloadAction.
    /// </summary>
    private void OpenReload()
    {
        var name = L10N.GetLocalizedL10NInfo("shop_item_" + SelectedObject.ClassId.ToString(), false);
        name = !string.IsNullOrEmpty(name) ? name : SelectedObject.Properties["Name"].ToString();
        string messageText = string.Format(GlobalConstants.DialogStrings.ReloadFormat,
                                            PureTextHelper.ToDigitNumber(_reloadCost),
                                            L10N.GetPluralOfResorceTypeEnum(_reloadCost, _reloadRes, true),
                                            name
                                          );

        _messageBoxDialog.SetupForm(GlobalConstants.DialogStrings.Reload, messageText, string.Empty, false, "reload",
                                    new CostValueType(_reloadCost, _reloadRes), false, ResourceType.none, _reloadCost <= GetOurResourcesCount(_reloadRes));

        SelectObjectToolShowMessageBoxWithButtons();

    }

    /// <summary>
    /// Builds the boost prompt text by object kind: collectors name the boosted resource, factories
    /// and ships show the speed, and heroplaces get a healing-rate title. Other kinds get an empty
    /// message. The prompt is executed through the main builder tool with UpdateBoostButton as the
    /// completion callback.
    /// </summary>
    private void ProcessBoost()
    {
        var boostTitle = string.Empty;
        var boostMessage = string.Empty;
        if (Array.IndexOf(SelectedObject.Classes, "collector") != -1)
        {
            boostMessage = string.Format(GlobalConstants.DialogStrings.ExtractorBoostQuestionFormat,
                                                L10N.GetPluralOfResorceTypeEnum(int.MaxValue, _boostResource, true, true),
                                                FormUtility.FormatSecondsTwoMaxNoZeros(_boostTime, true, true));
        }
        else if (Array.IndexOf(SelectedObject.Classes, "factory") != -1 || Array.IndexOf(SelectedObject.Classes, "new_factory") != -1 || Array.IndexOf(SelectedObject.Classes, "ship") != -1)
        {
            boostMessage = L10N.GetPluralized(GlobalConstants.DialogStrings.FactoryBoostQuestionFormat,
                                                _boostSpeed.ToString(),
                                                FormUtility.FormatSecondsTwoMaxNoZeros(_boostTime, true, true));
        }
        else if (SelectedObject.IsHeroplace())
        {
            boostTitle = GlobalConstants.DialogStrings.BoostHealingRateTitle;
            boostMessage = L10N.GetPluralized(GlobalConstants.DialogStrings.HeroplaceBoostQuestionFormat,
                                                _boostSpeed.ToString(),
                                                FormUtility.FormatSecondsTwoMaxNoZeros(_boostTime, true, true));
        }

        var boostAction = new BoostAction(SelectedObject.Code, SelectedObject.State, SelectedObject.ObjectId);

        if (View.ActiveTool is MainBuilderTool)
        {
            (View.ActiveTool as MainBuilderTool).ExecuteBoostActionWithPrompt(boostAction, boostMessage, UpdateBoostButton, null, boostTitle);
        }
    }

    /// <summary>
    /// Shows the statue boost message box with the cached period and crystal cost.
    /// </summary>
    private void OpenStatueBoost()
    {
        string messageFormat = string.Format(GlobalConstants.DialogStrings.StatueBoostFormat,
                                       FormUtility.FormatSecondsTwoMaxNoZeros(_statueBoostTime, true, true));

        _messageBoxDialog.SetupFormForCrystalCost(GlobalConstants.DialogStrings.StatueBoostTitle, messageFormat, string.Empty, false, "statue_boost", _statueBoostResource, true);

        SelectObjectToolShowMessageBoxWithButtons();
    }
    
    /// <summary>
    /// Runs finish-production-now through the main builder tool's prompt. Ignored while moving.
    /// </summary>
    private void ProcessFinishProductionNow()
    {
        if (IsMoving)
        {
            return;
        }

        var finishNow = new FinishProductionNow(SelectedObject.Code, SelectedObject.State, SelectedObject.ObjectId);
        if (View.ActiveTool is MainBuilderTool)
        {
            (View.ActiveTool as MainBuilderTool).ExecuteFinishProductionNowWithPrompt(finishNow);
        }
    }

    /// <summary>
    /// Fills the yes/no dialog with a cancel warning matching the object: obstacle gathering, hero
    /// upgrade, building upgrade, or plain construction. All variants carry the "cancel" code for
    /// YesHandler. Ignored while moving.
    /// </summary>
    private void OpenCancelDialog()
    {
        if (IsMoving)
        {
            return;
        }

        string messageText = string.Empty;
        if (Array.IndexOf(SelectedObject.Classes, "obstacle") != -1)
        {
            _yesNoDialog.SetMessage(GlobalConstants.DialogStrings.CancelGatheringQuestion,
                                    GlobalConstants.DialogStrings.CancelGatheringingWarning,
                                    "cancel", false, ResourceType.none);
        }
        else if (SelectedObject.GetObjectType() == MapObjectType.Heroplace)
        {
            string name = GetLocalizedName();
            messageText = String.Format(GlobalConstants.DialogStrings.CancelHeroUpgradeMessageFormat, name);
            _yesNoDialog.SetMessage(GlobalConstants.DialogStrings.CancelHeroUpgradeTitle,
                                    messageText,
                                    "cancel", false, ResourceType.none);
        }
        else if (Array.IndexOf(SelectedObject.Classes, "upgrade") != -1)
        {
            string name = GetLocalizedName();
            messageText = String.Format(GlobalConstants.DialogStrings.CancelUpgradeWarningFormat, name);
            _yesNoDialog.SetMessage(GlobalConstants.DialogStrings.CancelUpgradeQuestion,
                                    messageText,
                                    "cancel", false, ResourceType.none);
        }
        else
        {
            string name = GetLocalizedName();
            messageText = String.Format(GlobalConstants.DialogStrings.CancelBuildingWarningFormat, name);
            _yesNoDialog.SetMessage(GlobalConstants.DialogStrings.CancelBuildingQuestion,
                                    messageText,
                                    "cancel", false, ResourceType.none);
        }

        ShowForm(_yesNoDialog);
    }

    /// <summary>
    /// Localized shop name for the object's config item, falling back to its config "Name", or
    /// empty when neither exists.
    /// </summary>
    private string GetLocalizedName()
    {
        var data = LibProcessor.GetConfigItemByCode(SelectedObject.Code);
        var tempName = L10N.GetLocalizedL10NInfo("shop_item_" + DictionaryUtils.GetValueOrDefault(data, "class_id", string.Empty).ToString(), false);
        var name = !String.IsNullOrEmpty(tempName) ? tempName : DictionaryUtils.GetValueOrDefault(data, "Name", string.Empty).ToString();
        return name;
    }

    /// <summary>
    /// Asks for sell confirmation only when a trial sell reports no errors; otherwise nothing is
    /// shown. The value shown is the action's sell cost, or 0 in the build resource when it yields
    /// none.
    /// </summary>
    private void OpenSellDialog()
    {
        if (IsMoving)
        {
            return;
        }

        string messageText = string.Empty;
        var sellAction = new SellAction(SelectedObject.Code, SelectedObject.State, SelectedObject.ObjectId);
        string errors = sellAction.Execute();
        if (string.IsNullOrEmpty(errors))
        {
            int value = 0;
            var type = ResourceType.none;
            if (sellAction.SellCost != null)
            {
                value = sellAction.SellCost.Value;
                type = sellAction.SellCost.Type;
            }
            else
            {
                value = 0;
                type = (ResourceType)System.Enum.Parse(typeof(ResourceType), SelectedObject.Properties["BuildResource"].ToString());
            }

            var name = L10N.GetLocalizedL10NInfo("shop_item_" + SelectedObject.Properties["class_id"].ToString(), false);
            name = !string.IsNullOrEmpty(name) ? name : SelectedObject.Properties["Name"].ToString();
            messageText = string.Format(GlobalConstants.DialogStrings.SellFormat,
                                        name,
                                        PureTextHelper.ToDigitNumber(value),
                                        L10N.GetPluralOfResorceTypeEnum(value, type, true)
                                       );

            _yesNoDialog.SetMessage(GlobalConstants.DialogStrings.SellQuestion,
                                    messageText, "sell", false, ResourceType.none);
            ShowForm(_yesNoDialog);
        }
    }

    /// <summary>
    /// Opens the laboratory research tool after its forms load. Camera callbacks are released from
    /// this tool first.
    /// </summary>
    private void OpenResearch()
    {
        if (IsMoving)
        {
            return;
        }

        if (!GUIBehaviour.isInstantinated)
        {
            return;
        }

        if (!_clickAllowed)
        {
            return;
        }

        _clickAllowed = false;

        GUIBehaviour.Instance.FindFormsAsync(LaboratoryResearchTool.ToolForms, () =>
        {
            _clickAllowed = true;
            CameraCallbacksHere = false;
            RemoveChildTool();
            var tool = new LaboratoryResearchTool(View, SelectedObject);
            tool.SetupTool();
            AddChildTool(tool);
        });
    }

    /// <summary>
    /// Asks whether to enter base edit mode. A yes arrives in YesHandler as "edit_base".
    /// </summary>
    private void OpenEditModeDialog()
    {
        _yesNoDialog.SetMessage(GlobalConstants.DialogStrings.EnterEditQuestion,
            GlobalConstants.DialogStrings.EnterEditMessage,
            "edit_base", false, ResourceType.none);
        ShowForm(_yesNoDialog);
    }

    /// <summary>
    /// If a saved edit state exists with a timestamp newer than the user's last edit, asks whether
    /// to load it and marks the dialog as that question. A saved state that is not newer is
    /// discarded, and edit mode then opens fresh.
    /// </summary>
    private void OpenEditMode()
    {
        if (BaseEditorHelper.HasSavedState())
        {
            var baseState = BaseEditorHelper.GetBaseEditState();
            if (baseState != null)
            {
                var savedTimestamp = (int)DictionaryUtils.GetValueOrDefault(baseState, "base_editor_state", 0);
                if (savedTimestamp > 0 && savedTimestamp > LibModel.Instance.Get("user", "other", "last_edit_at"))
                {
                    _yesNoDialog.SetMessage(GlobalConstants.DialogStrings.LoadSavedEditStateQuestion,
                        GlobalConstants.DialogStrings.LoadSavedEditStateMessage,
                        "has_saved_state", false, ResourceType.none);
                    ShowForm(_yesNoDialog);
                    _hasSavedStateDialog = true;
                    return;
                }
                BaseEditorHelper.ResetSavedState();
            }
        }

        (View as BuilderMapView).EnterEditMode(false);
    }

    /// <summary>
    /// Fills the yes/no dialog with the question that flips the object's current mode, choosing
    /// question and message by the same state UpdateSwitchAction reads. It is shown for any object
    /// type. Ignored while moving.
    /// </summary>
    private void OpenSwitchDialog()
    {
        if (IsMoving)
        {
            return;
        }

        string messageText = string.Empty;
        var name = L10N.GetLocalizedL10NInfo(string.Format("shop_item_{0}", SelectedObject.ClassId.ToString()), false);
        name = !string.IsNullOrEmpty(name) ? name : DictionaryUtils.GetValueOrDefault(SelectedObject.Properties, "Name", string.Empty).ToString();

        if (SelectedObject is HeroplaceBuilderMapObject)
        {
            var heroplace = SelectedObject as HeroplaceBuilderMapObject;
            var isSwitchedOn = heroplace.IsDefendState();
            string switchText = isSwitchedOn ? GlobalConstants.DialogStrings.SwitchOffQuestion : GlobalConstants.DialogStrings.SwitchOnQuestion;
            string switchMessage = isSwitchedOn ? GlobalConstants.DialogStrings.SwitchOffMessage : GlobalConstants.DialogStrings.SwitchOnMessage;

            _yesNoDialog.SetMessage(switchText,
                switchMessage,
                "switch", false, ResourceType.none);
        }
        else if (SelectedObject is IonCannon)
        {
            var ionCannon = SelectedObject as IonCannon;
            var isSwitchedOn = ionCannon.CanAttackAll();
            string switchText = isSwitchedOn ? GlobalConstants.DialogStrings.SwitchGroundTargetsQuestion : GlobalConstants.DialogStrings.SwitchAllTargetsQuestion;
            string switchMessage = isSwitchedOn ? GlobalConstants.DialogStrings.SwitchGroundTargetsMessage : GlobalConstants.DialogStrings.SwitchAllTargetsMessage;

            _yesNoDialog.SetMessage(switchText,
                switchMessage,
                "switch", false, ResourceType.none);
        }
        else if (SelectedObject is TrapWithUnitsBattleMapObject)
        {
            var trap = SelectedObject as TrapWithUnitsBattleMapObject;
            var isSwitchedOn = trap.CanAttackAir();
            string switchText = isSwitchedOn ? GlobalConstants.DialogStrings.SwitchTrapGroundTargetsQuestion : GlobalConstants.DialogStrings.SwitchTrapAirTargetsQuestion;
            string switchMessage = isSwitchedOn ? GlobalConstants.DialogStrings.SwitchTrapGroundTargetsMessage : GlobalConstants.DialogStrings.SwitchTrapAirTargetsMessage;

            _yesNoDialog.SetMessage(switchText,
                switchMessage,
                "switch", false, ResourceType.none);
        }
        else if (SelectedObject is PrismaticRay)
        {
            var ray = SelectedObject as PrismaticRay;
            var isSwitchedOn = ray.IsMultitargetingEnabled();
            string switchText = isSwitchedOn ? GlobalConstants.DialogStrings.SwitchSingletargetQuestion : GlobalConstants.DialogStrings.SwitchMultitargetQuestion;
            string switchMessage = isSwitchedOn ? GlobalConstants.DialogStrings.SwitchSingletargetMessage : GlobalConstants.DialogStrings.SwitchMultitargetMessage;

            _yesNoDialog.SetMessage(switchText,
                switchMessage,
                "switch", false, ResourceType.none);
        }

        ShowForm(_yesNoDialog);
    }

    /// <summary>
    /// Routes a form button click to its handler by action code. Clicks are ignored while a child
    /// tool is open.
    /// </summary>
    public void ActionClickedHandler(object obj)
    {
        if (ChildTool != null)
        {
            return;
        }

        var action = obj.ToString();
        if (action == "collect")
        {
            ProcessCollect();
        }
        else if (action == "squad")
        {
            OpenSquad();
        }
        else if (action == "move")
        {
            // Entering move mode from the button clears the grab offset and inside-touch flag. It
            // also disables the first-raycast skip, so the next raycast moves the object to the
            // touched cell.
            if (IsMoving == false)
            {
                RemoveChildTool();
                IsMoving = true;
                _distanceToCenterOfObject = Vector3.zero;
                _firstHitInsideObject = false;
                _firstRaycastInMovingState = false;
            }
        }
        else if (action == "info")
        {
            OpenInfo();
        }
        else if (action == "request")
        {
            if (IsMoving)
            {
                return;
            }
            if (View.ActiveTool is MainBuilderTool)
            {
                (View.ActiveTool as MainBuilderTool).ReinforcementRequest(SelectedObject);
            }
        }
        else if (action == "reinforce")
        {
            OpenReinforce();
        }
        else if (action == "order")
        {
            OpenOrderOrReinforce();
        }
        else if (action == "upgrade_now")
        {
            ProcessUpgradeNow();
        }
        else if (action == "upgrade")
        {
            OpenUpgrade();
        }
        else if (action == "create")
        {
            OpenTechLab();
        }
        else if (action == "refuse")
        {
            RefuseMoving();
        }
        else if (action == "delete")
        {
            DeleteObject();
        }
        else if (action == "accept")
        {
            MoveObject();
        }
        else if (action == "select_row")
        {
            SelectRowOfWalls();
        }
        else if (action == "finish_now")
        {
            ProcessFinishNow();
        }
        else if (action == "gather")
        {
            ProcessGather();
        }
        else if (action == "repair")
        {
            ProcessRepair();
        }
        else if (action == "recharge")
        {
            OpenRechargeDIalog();
        }
        else if (action == "recharge_all")
        {
            OpenRechargeAllDIalog();
        }
        else if (action == "rearm")
        {
            OpenRearm();
        }
        else if (action == "rearm_all")
        {
            OpenRearmAll();
        }
        else if (action == "statue_reclaim")
        {
            OpenReclaim();
        }
        else if (action == "reload")
        {
            OpenReload();
        }
        else if (action == "boost")
        {
            ProcessBoost();
        }
        else if (action == "statue_boost")
        {
            OpenStatueBoost();
        }
        else if (action == "finish_production_now")
        {
            ProcessFinishProductionNow();
        }
        else if (action == "cancel")
        {
            OpenCancelDialog();
        }
        else if (action == "sell")
        {
            OpenSellDialog();
        }
        else if (action == "upgrade_unit")
        {
            OpenResearch();
        }
        else if (action == "switch")
        {
            OpenSwitchDialog();
        }
        else if (action == "edit_base")
        {
            OpenEditModeDialog();
        }
    }

    /// <summary>
    /// Returns the player's amount of a resource. Types not listed return int.MaxValue, so every
    /// "cost &lt;= owned" affordability test passes for them.
    /// </summary>
    private int GetOurResourcesCount(ResourceType rt)
    {
        switch (rt)
        {
            case ResourceType.uranium:
                return MonoSingleton<UserInfo>.Instance.uranium;
            case ResourceType.minerals:
                return MonoSingleton<UserInfo>.Instance.minerals;
            case ResourceType.gold_ore:
                return MonoSingleton<UserInfo>.Instance.gold_ore;
            case ResourceType.spice:
                return MonoSingleton<UserInfo>.Instance.spice;
            case ResourceType.energy:
                return MonoSingleton<UserInfo>.Instance.energy;
            default:
                return int.MaxValue;
        }
    }

    /// <summary>
    /// Starts a rearm for one bomb through the main builder tool. RearmAllCallback is the
    /// completion callback, and nextIndex is passed back to it.
    /// </summary>
    private void ExecuteRearmBomb(MapObject obj, int nextIndex)
    {
        var rearmAction = new RearmAction(obj.Code, obj.State, obj.ObjectId);

        if (View.ActiveTool is MainBuilderTool)
        {
            (View.ActiveTool as MainBuilderTool).ExecuteActionWithChecksAndPrompts(rearmAction, RearmAllCallback, nextIndex);
        }
    }

    /// <summary>
    /// Sends pending actions, then scans the view's bombs from nextIndex and starts a rearm for
    /// each one in BrokenState, passing the following index along to the callback.
    /// </summary>
    private void RearmAllCallback(object nextIndex)
    {
        View.SendActions();
        for (int i = (int)nextIndex; i < View.Bombs.Count; i++)
        {
            var bomb = View.Bombs[i];
            if (bomb.ObjState is BrokenState)
            {
                ExecuteRearmBomb(bomb, ++i);
            }
        }
    }

    #endregion
    #endregion

    /// <summary>
    /// Reverts a move. The model snaps back to its committed position, move mode ends, and plane
    /// and ring return there. In EditBase the tool is destroyed, and the editor resets object
    /// states and refreshes its deleted list and hint. The object is captured before Destroy so it
    /// can be passed on.
    /// </summary>
    private void RefuseMoving()
    {
        SelectedObject.SyncModelPositionWithPosition();
        IsMoving = false;
        UpdateSelections();

        if (_mode == SelectMode.EditBase)
        {
            var tool = View.ActiveTool as BaseEditorTool;
            var obj = SelectedObject;
            Destroy();
            if (tool != null)
            {
                tool.ResetObjectsStates();
                tool.RefreshDeletedAndScroll(obj);
                tool.RefreshSelectObjectHint(true);
            }
        }

    }

    /// <summary>
    /// Places ring and plane at the object's committed Position and recolors the plane for it.
    /// </summary>
    private void UpdateSelections()
    {
        var fixedPosition = MapObject.GetFixedPosition(SelectedObject.Position, SelectedObject.Width, SelectedObject.Height);
        UpdateRadiusSelection(fixedPosition);
        UpdateObjectSelectionPlane(fixedPosition, SelectedObject.Position);
    }

    /// <summary>
    /// Only EditBase supports delete. The tool is destroyed before the editor marks the captured
    /// object deleted, so the editor sees no active selection.
    /// </summary>
    private void DeleteObject()
    {
        if (_mode == SelectMode.EditBase)
        {
            var editorTool = View.ActiveTool as BaseEditorTool;
            if (editorTool != null)
            {
                var obj = SelectedObject;
                Destroy();
                editorTool.ResetObjectsStates();
                editorTool.MarkDeleted(obj, true, true, true);
                editorTool.RefreshDeletedAndScroll();
                editorTool.RefreshSelectObjectHint(true);
            }
            else
            {
                Destroy();
            }
        }
    }

    /// <summary>
    /// At each touch down, records whether the touch lies inside the object's footprint at its
    /// current destination. If it does, the offset from the touch to the destination is stored so a
    /// drag keeps the grab point. The drag flag is reset either way.
    /// </summary>
    private void OnTouchDownHandler(Vector3 hit)
    {
        if (!CameraCallbacksCheck())
        {
            return;
        }

        var mousePos = new Int2(hit.x, hit.z);
        var pos = new Int2(SelectedObject.DestinationXZ.x, SelectedObject.DestinationXZ.z);
        _dragHappened = false;
        if (MapObject.CoordIsInsideObject(pos, mousePos, SelectedObject.Width, SelectedObject.Height))
        {
            _firstHitInsideObject = true;
            _distanceToCenterOfObject = SelectedObject.DestinationXZ - mousePos.ToVector3_XZ();
        }
        else
        {
            _firstHitInsideObject = false;
            _distanceToCenterOfObject = Vector3.zero;
        }
    }

    /// <summary>
    /// When true, the next raycast in move mode is skipped. It starts true, is cleared by EditBase,
    /// by the move button and by the skip itself, and is set again after a committed or reset move.
    /// </summary>
    private bool _firstRaycastInMovingState = true;

    /// <summary>
    /// Moves the object's destination for a raycast while moving. A tap with no drag snaps the
    /// object to the touched cell. After a drag, the grab offset is added to the hit before
    /// snapping. Positions whose footprint leaves the map play a denial sound and show an
    /// out-of-bounds message instead.
    /// </summary>
    private void OnRaycastHit(Vector3 hit)
    {
        if (!CameraCallbacksCheck() || !IsMoving)
        {
            return;
        }

        var mousePos = new Int2(hit.x, hit.z);
        var pos = new Int2(SelectedObject.DestinationXZ.x, SelectedObject.DestinationXZ.z);

        if (_firstRaycastInMovingState) // workaround
        {
            _firstRaycastInMovingState = false;
            return;
        }

        // Without a drag, pos is set to the hit so the offset branch below does not run for the
        // same hit.
        if (!_dragHappened)
        {
            if (CheckBounds(mousePos))
            {
                var objPos = MapObject.GetFixedPosition(mousePos, SelectedObject.Width, SelectedObject.Height);
                SelectedObject.SetDestinationXZ(objPos);
                UpdateObjectSelectionPlane(objPos, mousePos);
                UpdateRadiusSelection(objPos);
            }
            pos = mousePos;
        }

        if (!CheckBounds(mousePos))
        {
            ShowMessage(GlobalConstants.ObjectsManipulationStrings.OutOfBounds, MessageDetailsType.Normal);
            MapView.PlaySound2D(string.Format("{0}.{1}", "buildings", "placed_denied"));
            return;
        }

        // Only reached after a drag. The object moves again only if the hit cell differs from its
        // destination cell.
        if (!pos.Equals(mousePos))
        {
            var camHit = mousePos.ToVector3_XZ();
            if (_dragHappened)
            {
                camHit = mousePos.ToVector3_XZ() + _distanceToCenterOfObject;
            }
            var zOrderPos = new Int2(camHit.x, camHit.z);
            if (!CheckBounds(zOrderPos))
            {
                ShowMessage(GlobalConstants.ObjectsManipulationStrings.OutOfBounds, MessageDetailsType.Normal);
                MapView.PlaySound2D(string.Format("{0}.{1}", "buildings", "placed_denied"));
                return;
            }

            var objPos = MapObject.GetFixedPosition(zOrderPos, SelectedObject.Width, SelectedObject.Height);
            SelectedObject.SetDestinationXZ(objPos);
            UpdateObjectSelectionPlane(objPos, zOrderPos);
            UpdateRadiusSelection(objPos);
        }
    }

    /// <summary>
    /// Commits a move to DestinationXZ. The footprint must lie inside the map, and the rectangle
    /// must be empty or hold only this object. EditBase passes the position to the editor after
    /// destroying this tool. Otherwise an unchanged position just leaves move mode, and a new one
    /// sends a MoveAction.
    /// </summary>
    private void MoveObject()
    {
        var selectedObjPos = new Int2(SelectedObject.DestinationXZ.x, SelectedObject.DestinationXZ.z);
        if (!CheckBounds(selectedObjPos))
        {
            ShowMessage(GlobalConstants.ObjectsManipulationStrings.OutOfBounds, MessageDetailsType.Normal);
            MapView.PlaySound2D(string.Format("{0}.{1}", "buildings", "placed_denied"));
            return;
        }
        Int2 rectBottomLeft, rectTopRight;
        SelectedObject.GetRect(selectedObjPos, out rectBottomLeft, out rectTopRight);
        var whatsHere = View.FindObjectsForRect(rectBottomLeft, rectTopRight);
        // Overlapping only itself is allowed, since the object's own committed footprint may
        // intersect its destination.
        if (whatsHere.Count != 0)
        {
            if (whatsHere.Count != 1 || whatsHere[0] != SelectedObject)
            {
                ShowMessage(GlobalConstants.ObjectsManipulationStrings.CanNotMoveHere, MessageDetailsType.Normal);
                MapView.PlaySound2D(string.Format("{0}.{1}", "buildings", "placed_denied"));
                return;
            }
        }
        if (_mode == SelectMode.EditBase)
        {
            var editorTool = View.ActiveTool as BaseEditorTool;
            if (editorTool == null)
            {
                Destroy();
                return;
            }
            var obj = SelectedObject;
            Destroy();
            editorTool.PositionObject(obj, selectedObjPos, true, false);
            editorTool.RefreshSelectObjectHint(true);
        }
        else
        {
            if (selectedObjPos == SelectedObject.Position)
            {
                ResetMoving();
            }
            else
            {
                var moveAction = new MoveAction(SelectedObject.Code, SelectedObject.ObjectId, selectedObjPos.x, selectedObjPos.y);
                // Move mode ends only when the action succeeds, so a failed action leaves the
                // object lifted for another try.
                if (ExecuteAction(moveAction))
                {
                    View.SendActions();
                    IsMoving = false;
                    _firstRaycastInMovingState = true;
                }
            }
        }
    }

    /// <summary>
    /// Leaves move mode with the model snapped back to its committed position, and re-arms the
    /// first-raycast skip.
    /// </summary>
    private void ResetMoving()
    {
        SelectedObject.SyncModelPositionWithPosition();
        IsMoving = false;
        _firstRaycastInMovingState = true;
    }

    /// <summary>
    /// True when both corners of the object's rectangle at pos lie inside the map.
    /// </summary>
    private bool CheckBounds(Int2 pos)
    {
        Int2 rectBottomLeft, rectTopRight;
        SelectedObject.GetRect(pos, out rectBottomLeft, out rectTopRight);
        return View.PositionIsInsideMap(rectBottomLeft) && View.PositionIsInsideMap(rectTopRight);
    }

    /// <summary>
    /// Drags the object while moving when the touch began inside it. The grab-point position is
    /// clamped to the map's inner borders, so a fast drag cannot push the footprint outside, and
    /// the destination updates when the clamped footprint fits. Camera panning is turned off for
    /// the duration of such a drag.
    /// </summary>
    private void OnDragHandler(Vector3 hit)
    {
        if (!CameraCallbacksCheck())
        {
            return;
        }

        if (IsMoving && _firstHitInsideObject)
        {
            _dragHappened = true;
            // Half sizes and remainders shrink the clamp range per axis. For width 3, halfX is 1
            // and restX is 1, so the center stays between left border + offset + 1 and size -
            // right border + offset - 2.
            var halfX = SelectedObject.Width / 2;
            var restX = SelectedObject.Width % 2;
            var halfZ = SelectedObject.Height / 2;
            var restZ = SelectedObject.Height % 2;

            // workaround to prevent objects from going outside the bounds while moving too fast
            hit.x = Mathf.Clamp(hit.x + _distanceToCenterOfObject.x,
                                 MapView.LeftOuterBorder + MapView.MapOffset + halfX,
                                 MapView.MapSize - MapView.RightOuterBorder + MapView.MapOffset - halfX - restX) -
                     _distanceToCenterOfObject.x;
            hit.z = Mathf.Clamp(hit.z + _distanceToCenterOfObject.z,
                                 MapView.LeftOuterBorder + MapView.MapOffset + halfZ,
                                 MapView.MapSize - MapView.RightOuterBorder + MapView.MapOffset - halfZ - restZ) -
                     _distanceToCenterOfObject.z;

            var pos = new Int2(hit.x, hit.z);

            var camHit = pos.ToVector3_XZ() + _distanceToCenterOfObject;
            var zOrderPos = new Int2(camHit.x, camHit.z); // Account for size of the object

            if (CheckBounds(zOrderPos))
            {
                var objPos = MapObject.GetFixedPosition(zOrderPos, SelectedObject.Width, SelectedObject.Height);
                SelectedObject.SetDestinationXZ(objPos);
                UpdateObjectSelectionPlane(objPos, zOrderPos);
                UpdateRadiusSelection(objPos);
            }
        }

        // Panning is re-enabled on any drag that is not moving the object.
        if (GameCamera.isInstantinated)
        {
            GameCamera.Instance.dragControl.CameraDrag = !(IsMoving && _firstHitInsideObject);
        }
    }

    /// <summary>
    /// A long press on the object while idle enters move mode, if the object offers "move".
    /// </summary>
    private void OnStationaryHandler(Vector3 hit)
    {
        if (!CameraCallbacksCheck() || IsMoving)
        {
            return;
        }

        if (!_availableActions.Contains("move"))
        {
            return;
        }

        var pos = new Int2(hit.x, hit.z);
        if (SelectedObject == FindObjectForPosition(pos))
        {
            IsMoving = true;
        }
    }

    #region Destruction

    /// <summary>
    /// Tears the tool down once. It stops the init job, hides the chess grid and repair plates,
    /// closes the dialog and marker, restores camera panning and deselects the object unless
    /// stopAllJobs is set or singletons are gone. An object still moving outside EditBase is
    /// snapped back to its committed position before plane and ring are released.
    /// </summary>
    public override void Destroy(bool stopAllJobs = false)
    {
        if (_isDestroying)
        {
            return;
        }

        JobHelper.kill_job(_initJob);

        if (_mode != SelectMode.EditBase)
        {
            SubsystemMgrBase<SceneRenderMgr>.instance.GetChessViewController().HideChess(true);
        }

        if (SubsystemMgrBase<SelectRepairPlateRenderMgr>.Initialized)
        {
            SubsystemMgrBase<SelectRepairPlateRenderMgr>.instance.Hide(true);
        }

        CloseForm(_yesNoDialog);
        if (SelectedObject.ClassId == View.HighlightClassId)
        {
            View.ResetHighlightClassAndAction();
        }
        CloseMarkerForm();

        if (GameCamera.isInstantinated)
        {
            GameCamera.Instance.dragControl.CameraDrag = true;
        }

        if (CheckSingletons() && !stopAllJobs)
        {
            SelectedObject.Selected = false;
        }

        if (ParentTool is MainBuilderTool)
        {
            (ParentTool as MainBuilderTool).CloseBuyForSpiceHandler();
        }

        SelectedObject.SetDefaultLayer();
        if (IsMoving && _mode != SelectMode.EditBase)
        {
            SelectedObject.SyncModelPositionWithPosition();
        }

        DestroySelections(stopAllJobs);
        base.Destroy();
    }

    #endregion

    #region Markers

    /// <summary>
    /// Keeps the marker here when the form's highlighted widget names an available action.
    /// Otherwise it lets the active tool decide.
    /// </summary>
    public override void CheckMarker()
    {
        if (_isDestroying)
        {
            return;
        }

        var form = FindForm<FormSelectedObject>();
        if (form != null)
        {
            var widgetName = EnableHighlight(form, false);
            var widget = PureTransformHelper.FindWidgetByName(form.Transform, widgetName);
            if (widget != null)
            {
                var buttonName = widget.Content.ContentString;
                if (_availableActions.Contains(buttonName))
                {
                    return;
                }
            }
        }

        View.ActiveTool.CheckMarker();
    }

    #endregion

    #region Overrides

    /// <summary>
    /// Opening a child tool closes this tool's marker and lets the child place its own.
    /// </summary>
    public override void AddChildTool(ToolBase nextTool)
    {
        _hasSavedStateDialog = false;
        base.AddChildTool(nextTool);

        CloseMarkerForm();

        nextTool.CheckMarker();
    }

    /// <summary>
    /// When a child tool closes, camera callbacks leave this tool and the request button refreshes
    /// for squads. Factories, military bases and tech labs get their form reshown and actions
    /// rebuilt. The marker is rechecked before the base handler runs.
    /// </summary>
    protected override void OnChildRemoved()
    {
        _hasSavedStateDialog = false;
        CameraCallbacksHere = false;

        var builderMapView = View as BuilderMapView;
        if (SelectedObject is SquadBuilderMapObject && !builderMapView.Destroying)
        {
            UpdateRequestNowAction("request");
        }

        if (SelectedObject is FactoryBuilderMapObject || SelectedObject is MilitaryBaseBuilderMapObject || SelectedObject is TechLabBuilderMapObject)
        {
            if (!builderMapView.Destroying)
            {
                var form = FindForm<FormSelectedObject>();
                if (form != null && !form.Widget.Active)
                {
                    ShowForm(form);
                }
                UpdateAvailableActions();
            }
        }

        CheckMarker();
        base.OnChildRemoved();
    }

    #endregion

    #region Wrappers

    /// <summary>
    /// Releases the plane and hands the ring to a closing animation.
    /// </summary>
    private void DestroySelections(bool stopAllJobs = false)
    {
        DestroySelection();
        RunRadiusDeselect();
    }

    #endregion

    #region From Dialog guis

    /// <summary>
    /// Shows the message box with its buttons, if it was bound.
    /// </summary>
    private void SelectObjectToolShowMessageBoxWithButtons()
    {
        if (_messageBoxDialog == null)
        {
            return;
        }
        _messageBoxDialog.ShowButtons();
        ShowForm(_messageBoxDialog);
    }

    public void CloseMessageBoxHandler(object param)
    {
        CloseForm(_messageBoxDialog);
    }

    /// <summary>
    /// Closes the message box, then dispatches its action code. It does nothing more while a child
    /// tool is open or without a code. An accepted "upgrade_now" also sets the static skip flag, so
    /// later upgrade-now clicks upgrade without asking.
    /// </summary>
    private void OnOkMessageBoxHandler(object param)
    {
        CloseForm(_messageBoxDialog);

        if (ChildTool != null || param == null)
        {
            return;
        }

        var actionCode = param.ToString();
        if (actionCode == "recharge")
        {
            ProcessRecharge();
        }
        else if (actionCode == "recharge_all")
        {
            ProcessRechargeAll();
        }
        else if (actionCode == "rearm")
        {
            ProcessRearm();
        }
        else if (actionCode == "rearm_all")
        {
            ProcessRearmAll();
        }
        else if (actionCode == "reload")
        {
            ProcessReload();
        }
        else if (actionCode == "statue_boost")
        {
            ProcessStatueBoost();
        }
        else if (actionCode == "upgrade_now")
        {
            _upgradeNowAndDoNotAsk = true;
            ProcessUpgrade();
        }
    }

    /// <summary>
    /// Runs recharge through the main builder tool's checks and prompts, then passes the same
    /// action to HighlightWithDialog.
    /// </summary>
    private void ProcessRecharge()
    {
        var action = new RechargeAction(SelectedObject.Code, SelectedObject.State, SelectedObject.ObjectId);

        if (View.ActiveTool is MainBuilderTool)
        {
            (View.ActiveTool as MainBuilderTool).ExecuteActionWithChecksAndPrompts(action, RechargedCallback, null);
        }

        HighlightWithDialog(action, string.Empty, true);
    }

    /// <summary>
    /// Runs recharge-all like ProcessRecharge, but also calls StateChangedHandler at once for a
    /// full refresh of form and actions.
    /// </summary>
    private void ProcessRechargeAll()
    {
        var action = new RechargeAllAction(SelectedObject.Code, SelectedObject.State, SelectedObject.ObjectId);
        if (View.ActiveTool is MainBuilderTool)
        {
            (View.ActiveTool as MainBuilderTool).ExecuteActionWithChecksAndPrompts(action, RechargedCallback, null);
        }

        StateChangedHandler();
        HighlightWithDialog(action, string.Empty, true);
    }

    /// <summary>
    /// Runs a single rearm through the main builder tool's checks and prompts.
    /// </summary>
    private void ProcessRearm()
    {
        var action = new RearmAction(SelectedObject.Code, SelectedObject.State, SelectedObject.ObjectId);

        if (View.ActiveTool is MainBuilderTool)
        {
            (View.ActiveTool as MainBuilderTool).ExecuteActionWithChecksAndPrompts(action, null, null);
        }
    }

    /// <summary>
    /// If the player lacks minerals or uranium for the summed rearm cost, buys the shortfall for
    /// spice first and continues with RearmAllCallback from index 0. For example, cost 500 with 320
    /// owned buys 180. With enough resources the callback runs directly.
    /// </summary>
    private void ProcessRearmAll()
    {
        int resourceToBuy = 0;
        if (_rearmAllResource == ResourceType.minerals && _rearmAllCost > MonoSingleton<UserInfo>.Instance.minerals)
        {
            resourceToBuy = _rearmAllCost - MonoSingleton<UserInfo>.Instance.minerals;
        }
        else if (_rearmAllResource == ResourceType.uranium && _rearmAllCost > MonoSingleton<UserInfo>.Instance.uranium)
        {
            resourceToBuy = _rearmAllCost - MonoSingleton<UserInfo>.Instance.uranium;
        }

        if (resourceToBuy > 0)
        {
            var buyResourceForSpiceAction = new BuyResourceForSpiceAction(_rearmAllResource, resourceToBuy);

            if (View.ActiveTool is MainBuilderTool)
            {
                (View.ActiveTool as MainBuilderTool).ExecuteBuyResourceAmountWithPrompt(buyResourceForSpiceAction, RearmAllCallback, 0);
            }
        }
        else
        {
            RearmAllCallback(0);
        }
    }

    /// <summary>
    /// Runs reload through the main builder tool and refreshes actions and the tower's fill level
    /// when it completes.
    /// </summary>
    private void ProcessReload()
    {
        var action = new ReloadAction(SelectedObject.Code, SelectedObject.State, SelectedObject.ObjectId);

        if (View.ActiveTool is MainBuilderTool)
        {
            (View.ActiveTool as MainBuilderTool).ExecuteActionWithChecksAndPrompts(action, ReloadCallback, null);
        }
    }

    /// <summary>
    /// Runs the statue boost directly; on success it sends actions and rebuilds the action list.
    /// </summary>
    private void ProcessStatueBoost()
    {
        var action = new StatueBoostAction(SelectedObject.Code, SelectedObject.State, SelectedObject.ObjectId);

        if (ExecuteAction(action))
        {
            View.SendActions();
            UpdateAvailableActions();
        }
    }

    /// <summary>
    /// Clears any highlight before starting the upgrade.
    /// </summary>
    private void ProcessUpgrade()
    {
        View.ResetHighlightClassAndAction();
        UpgradeObject(SelectedObject, AfterUpgradeCallback);
    }

    /// <summary>
    /// After an upgrade, actions are sent, and walls are told their state changed.
    /// </summary>
    private void AfterUpgradeCallback(object obj)
    {
        View.SendActions();
        if (SelectedObject.GetObjectType() == MapObjectType.Wall)
        {
            SelectedObject.OnStateChanged();
        }
    }

    private void ReloadCallback(object obj)
    {
        View.SendActions();
        UpdateAvailableActions();
        if (SelectedObject is TowerWithLimitedShots)
        {
            (SelectedObject as TowerWithLimitedShots).UpdateFillLevelBySelectTool();
        }
    }

    #endregion

    /// <summary>
    /// Returns the plane to the pool. The field itself is not cleared here.
    /// </summary>
    private void DestroySelection()
    {
        if (_objectSelectionPlanePrefab != null)
        {
            ObjectsPool.instance.disable_obj(_objectSelectionPlanePrefab, "999992", "1", ObjectPrefabType.Bubble, false);
        }
    }


    /// <summary>
    /// Highlights an action's button from outside. It checks that the object offers the action,
    /// stores class and action as the view's highlight, moves the camera to the object and
    /// highlights without checking the tool's own action list.
    /// </summary>
    public void HighlightAction(string action)
    {
        if (SelectedObject == null || !SelectedObject.GetAvailableActions().Contains(action))
        {
            return;
        }

        var form = FindForm<FormSelectedObject>();
        if (form != null)
        {
            View.ResetHighlightClassAndAction();
            View.SetHighlightClassAndAction(SelectedObject.ClassId, action);
            View.MoveCameraToObj(SelectedObject);
            CheckHighlight(form, false);
        }
    }
}
