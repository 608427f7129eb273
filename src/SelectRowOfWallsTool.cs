/*
 * Lifts a row of walls, lets the player drag it across the map grid or turn it around a pivot
 * wall, and then accepts, refuses or deletes the move. SetupTool marks every wall as selected,
 * lifts it, and places a pooled selection plane over the row's footprint. Touch down records
 * whether the touch landed on a wall and picks as pivot the wall nearest the row's center. Drag
 * and raycast handlers move the pivot and shift the other walls by the same delta, editing only
 * DestinationXZ; after each move the plane is recolored and the accept button is toggled. On
 * accept, destinations go to a BaseEditorTool in EditBase mode, or are sent as MoveActions
 * otherwise; Destroy rolls back a row that is still held.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class SelectRowOfWallsTool : ToolBase
{
    #region Init
    // The loaded row, should be deffered to selected interface object? no seems not cause it should
    // just work on the same objects that list and do it's process and fill the selected rect mesh acordingly
    private List<MapObject> _selectedRow;
    // the selected object, owner of the actions of the rest of the object
    private MapObject _selectedObj;
    // the grid plane selection
    private GameObject _objectSelectionPlanePrefab;
    // indicates a drag was happened?
    private bool _dragHappened;
    // indicates touch was hapenned in side the selected object
    private bool _firstHitInsideObject;
    /// <summary>
    /// Footprint taken from the first wall and applied to the whole row when sizing the plane,
    /// clamping drags and snapping the pivot.
    /// </summary>
    private int width;
    private int height;
    private SelectMode _mode;
    /// <summary>
    /// Stays false until SetupTool ends, so a SetupForm call coming early through AddForm does
    /// nothing.
    /// </summary>
    private bool _initialized = false;

    private FormSelectedObject _formSelectedObject;
    /// <summary>
    /// Set only on the EditBase accept path, just before Destroy, so RollbackRowPosition leaves the
    /// models at their new destinations instead of snapping them back to Position.
    /// </summary>
    private bool _doNotResyncPositionOnToolDestroy = false;
    // offset between the touch point and the selected wall
    private Vector3 _distanceToCenterOfObject = Vector3.zero;

    public SelectRowOfWallsTool(MapView view, List<MapObject> rowOfWalls, SelectMode mode) :
                                            base(view, true)
    {
        _mode = mode;
        CameraCallbacksHere = true;
        _selectedRow = rowOfWalls;
        // An empty list throws here, and IsOrientationSN later reads the second wall, so the row
        // needs at least two walls.
        width = _selectedRow[0].Width;
        height = _selectedRow[0].Height;
    }

    public override void SetupTool()
    {
        base.SetupTool();

        // show the chess
        SceneRenderMgr.instance.GetChessViewController().ShowChess();

        var objectRows = _selectedRow;

        foreach (MapObject objR in objectRows)
        {
            objR.ShowBubbleSelected = false;
            objR.Selected = true;
            objR.SetLayer("NoZOrder");
        }

        // Lifting comes before the plane is placed; the plane's center is read from the walls'
        // DestinationXZ.
        LiftRow();

        // A row along Z stretches the plane's height by the wall count, and a row along X
        // stretches its width, so four 1x1 walls lined up in Z give a 1x4 plane.
        var _directionSN = IsOrientationSN();
        // Instantiate selection plane
        _objectSelectionPlanePrefab =
            ObjectsPool.instance.request_obj_instance(
                "999992",
                "1",
                GetCenterPositionOfRow() + new Vector3(0, 0.01f, 0),
                Quaternion.identity,
                ObjectPrefabType.Bubble
            );

        // Size it to fit the round selection
        SelectObjectTool.SetupGridSelectionScale(
            _objectSelectionPlanePrefab,
            width * (_directionSN ? 1 : objectRows.Count),
            height * (_directionSN ? objectRows.Count : 1),
            false
        );

        // Starts in the color for a row that can be placed; UpdateObjectPlaneSelection recolors it
        // after every move or rotation.
        SelectObjectTool.SetupColorForSelectionGridPrefab(_objectSelectionPlanePrefab, false);

        _initialized = true;
        // Runs after _initialized is set, so the form gets its actions even if AddForm ran before
        // setup.
        SetupForm();
    }

    /// <summary>
    /// The form shows accept, refuse and rotate_row, and also delete in EditBase mode;
    /// ActionClickedHandler handles each of these strings.
    /// </summary>
    private void SetupForm()
    {
        if (!_initialized)
        {
            return;
        }
        // Returns null until AddForm has put the form into Forms, and then nothing is set up.
        FormSelectedObject formSelected = FindForm<FormSelectedObject>();
        
        if (formSelected != null)
        {
            List<string> _formActions = new List<string>();
            _formActions.Add("accept");
            _formActions.Add("refuse");
            _formActions.Add("rotate_row");
            if (_mode == SelectMode.EditBase)
            {
                _formActions.Add("delete");
            }

            formSelected.AvailableActions = _formActions;

            formSelected.SetTextForSelectedObject(GlobalConstants.FormSelectedObjectConstants.WallsText);
        }
    }

    /// <summary>
    /// Only the first two walls are compared: equal z means the row runs along X and gives false,
    /// any other z gives true.
    /// </summary>
    private bool IsOrientationSN()
    {
        //if rol se forma a lo largo del eje Z true else is parallel to x balse false
        if(_selectedRow[0].DestinationXZ.z == _selectedRow[1].DestinationXZ.z)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Caches the form on first use; RemoveAllForms clears the cache so a later lookup finds the
    /// current form.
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
    /// Returns the midpoint of the bounding box of all destinations, with y left at 0; walls at x
    /// 10, 11 and 12 with z 5 give (11, 0, 5).
    /// </summary>
    private Vector3 GetCenterPositionOfRow()
    {
        Vector3 rowPosition = new Vector3();
        float rowPositionXMin = float.MaxValue;
        float rowPositionZMin = float.MaxValue;

        float rowPositionXMax = float.MinValue;
        float rowPositionZMax = float.MinValue;
        foreach (MapObject objR in _selectedRow)
        {
            if (rowPositionXMin > objR.DestinationXZ.x)
            {
                rowPositionXMin = objR.DestinationXZ.x;
            }
            if (rowPositionZMin > objR.DestinationXZ.z)
            {
                rowPositionZMin = objR.DestinationXZ.z;
            }
            if (rowPositionXMax < objR.DestinationXZ.x)
            {
                rowPositionXMax = objR.DestinationXZ.x;
            }
            if (rowPositionZMax < objR.DestinationXZ.z)
            {
                rowPositionZMax = objR.DestinationXZ.z;
            }
        }

        rowPosition.x = (rowPositionXMax + rowPositionXMin) / 2;
        rowPosition.z = (rowPositionZMax + rowPositionZMin) / 2;
        return rowPosition;
    }

    /// <summary>
    /// Subscribes the click handler and then reapplies the action list, so a form added after setup
    /// still gets the row's actions.
    /// </summary>
    public override void AddForm(string type)
    {
        if (type == typeof(FormSelectedObject).Name)
        {
            FormSelectedObject form = GUIBehaviour.instance.FindForm<FormSelectedObject>();
            form.OnButtonClickedCallback += this.ActionClickedHandler;
            Forms.Add(form);
            SetupForm();
        }
    }

    public override void AddAllForms()
    {
        AddForm(typeof(FormSelectedObject).Name);
    }

    /// <summary>
    /// Unsubscribes the click handler that AddForm added, and drops the cached form used by
    /// UpdateAcceptButton.
    /// </summary>
    public override void RemoveAllForms()
    {
        _formSelectedObject = null;
        FormSelectedObject form = this.FindForm<FormSelectedObject>();

        if (form != null)
        {
            form.OnButtonClickedCallback -= this.ActionClickedHandler;
        }
    }
    #endregion
    #region Events Handlers
    /// <summary>
    /// Subscribes the three raycast handlers; UnsubscribeToEvents removes the same three.
    /// </summary>
    protected override void Initialize()
    {

        GameCamera.instance.raycastControl.OnRaycastHitCallback += OnRaycastHit;
        GameCamera.instance.raycastControl.OnDragCallback += OnDragHandler;
        GameCamera.instance.raycastControl.OnTouchDownCallback += OnTouchDownHandler;
    }

    protected override void UnsubscribeToEvents()
    {
        // Skipped when no camera exists, so teardown never creates or touches a missing camera.
        if (GameCamera.isInstantinated)
        {
            GameCamera.instance.raycastControl.OnRaycastHitCallback -= OnRaycastHit;
            GameCamera.instance.raycastControl.OnDragCallback -= OnDragHandler;
            GameCamera.instance.raycastControl.OnTouchDownCallback -= OnTouchDownHandler;
        }
    }

    /// <summary>
    /// Lift all walls in the row
    /// </summary>
    private void LiftRow()
    {
        foreach (MapObject objR in _selectedRow)
        {
            objR.LiftUp();
        }
        MapView.PlaySound2D("buildings.take");
    }

    private void ActionClickedHandler(object obj)
    {
        // The clicked action arrives as an object; its string form picks the branch.
        string toolName = obj.ToString();


        if (toolName == "accept")
        {


            // Accept takes as pivot the wall nearest the row's center, then checks it is in the
            // map.
            Vector3 centerPosition = GetCenterPositionOfRow();
            Int2 previousPosition = new Int2(centerPosition.x, centerPosition.z);
            SelectWallForPosition(previousPosition);
            Int2 topLeftCorner;
            Int2 bottomRightCorner;
            // With the same position passed twice the shift is zero, so CheckBoundsForRow tests
            // each non-pivot wall at its current destination.
            if (!CheckBounds(previousPosition, _selectedObj, out topLeftCorner, out bottomRightCorner) || !CheckBoundsForRow(previousPosition, previousPosition))
            {
                // Grid out of bounds;

                FormMessages formMessages = View.ActiveTool.FindForm<FormMessages>();
                if (formMessages != null)
                {
                    formMessages.AddMessage(GlobalConstants.ObjectsManipulationStrings.OutOfBounds, MessageDetailsType.Normal);
                }
                return;
            }
            // If a destination is blocked, a message is shown and the tool stays open so the
            // player can keep moving the row.
            if (!CheckMovePositionForRow())
            {
                FormMessages formMessages = View.ActiveTool.FindForm<FormMessages>();
                if (formMessages != null)
                {
                    formMessages.AddMessage(GlobalConstants.ObjectsManipulationStrings.CanNotMoveHere, MessageDetailsType.Normal);
                }
            }
            else
            {
                if (_mode == SelectMode.EditBase)
                {
                    // EditBase hands the final positions to the active BaseEditorTool rather than
                    // creating move actions.
                    BaseEditorTool linkedTool = View.ActiveTool as BaseEditorTool;
                    if (linkedTool != null)
                    {
                        // Succefully accepted the move
                        List<MapObject> wallRow = this._selectedRow;
                        // The row is captured first because Destroy calls RollbackRowPosition,
                        // which nulls _selectedRow; the flag keeps the models at their
                        // destinations.
                        _doNotResyncPositionOnToolDestroy = true;
                        Destroy();

                        foreach (MapObject objRow in wallRow)
                        {
                            Int2 position = new Int2(objRow.DestinationXZ.x, objRow.DestinationXZ.z);
                            // Each wall is placed at its destination, truncated to grid cells.
                            linkedTool.PositionObject(objRow, position, false);
                        }

                        // And pick next
                        linkedTool.PickNextObj();
                        linkedTool.RefreshSelectObjectHint();
                    }
                    else
                    {
                        // When the active tool isn't a BaseEditorTool, the parent closes without
                        // placing anything.
                        ParentTool.Destroy();
                    }
                }
                else
                {
                    // Keyed by ObjectId; Dictionary.Add throws if two walls share an id.
                    Dictionary<int, Int2> newPositions = new Dictionary<int, Int2>();
                    var differentsValues = 0;
                    foreach (MapObject objR in _selectedRow)
                    {
                        Int2 buildPosition = new Int2(objR.DestinationXZ.x, objR.DestinationXZ.z);
                        if (buildPosition != objR.Position)
                        {
                            differentsValues++;
                        }
                        newPositions.Add(objR.ObjectId, buildPosition);
                    }
                    // If no wall changed cell, the row is put back with the placed sound and
                    // nothing is sent.
                    if (differentsValues == 0)
                    {
                        //Nothing change
                        RollbackRowPosition(true);
                        ParentTool.Destroy();
                        return;
                    }

                    // Reorders _selectedRow so that each wall moves only once its target cells are
                    // free, and the moves below run in that order.
                    RegroupRow(newPositions);

                    foreach (MapObject wall in _selectedRow)
                    {
                        Int2 buildPosition = newPositions[wall.ObjectId];
                        if (buildPosition != wall.Position)
                        {
                            // Int2.y holds the z cell, so the action gets the x and z grid
                            // coordinates.
                            var act = new MoveAction(wall.Code, wall.ObjectId, buildPosition.x, buildPosition.y);

                            // Changes are not sent one by one; View.SendActions below sends them
                            // after the loop.
                            act.Execute(/* in_sendChanges */ false, /* in_addToUndoRedoList */ true, /* in_saveToStorage */ true, /* in_needUpdateDroneBatbyRelatedCounts */ true);
                        }
                        else
                        {
                            // Instantaneous update
                            wall.SyncModelPositionWithPosition();
                        }

                        // Registered at the final cell, whether the wall moved or stayed put.
                        BackPlateRenderMgr.instance.RegisterBacklayerSegmentWithPos(wall, buildPosition);
                        // show bubble after update
                        wall.ShowBubbleSelected = true;
                        wall.Selected = false; ;
                        wall.SetDefaultLayer();

                        wall.ResetUnderDroneBayBuffFlag();
                    }

                    // Update status
                    if (_objectSelectionPlanePrefab != null)
                    {
                        // The plane goes back to the pool under the same ids it was requested
                        // with.
                        ObjectsPool.instance.disable_obj(_objectSelectionPlanePrefab, "999992", "1", ObjectPrefabType.Bubble);
                    }

                    View.SendActions();                       
                    MapView.PlaySound2D("buildings.placed");
                    // Cleared so that this tool's Destroy, which rolls back whenever _selectedRow
                    // is not null, does not reset the walls just placed.
                    this._selectedRow = null;
                    ParentTool.Destroy();
                }
            }
        }
        else if (toolName == "refuse")
        {
            // In EditBase, Destroy rolls the destinations back to Position, and the editor then
            // refreshes its state for the captured walls.
            if (_mode == SelectMode.EditBase)
            {
                BaseEditorTool linkedTool = View.ActiveTool as BaseEditorTool;
                if (linkedTool != null)
                {
                    // refused the move
                    List<MapObject> wallRow = this._selectedRow;
                    // And pick next
                    Destroy();
                    // Andthen mark for deletion all collected in the row
                    linkedTool.ResetObjectsStates();
                    foreach (MapObject objRow in wallRow)
                    {
                        objRow.Deleted = objRow.Deleted;
                    }

                    // Refresh changes if build mode
                    linkedTool.RefreshDeletedAndScroll(null);
                    linkedTool.RefreshSelectObjectHint();
                }
            }
            else
            {
                // Outside EditBase, refuse puts the row back with sound before the parent closes;
                // the nulled row makes the later Destroy skip a second rollback.
                RollbackRowPosition(true);
                ParentTool.Destroy();
            }

        }
        else if (toolName == "delete")
        {

            // refresh changes if build mode           
            if (_mode == SelectMode.EditBase)
            {
                // Delete exists only in EditBase: Destroy restores positions first, and each wall
                // is then marked deleted in the editor before the view refreshes.
                BaseEditorTool linkedTool = View.ActiveTool as BaseEditorTool;
                if (linkedTool != null)
                {
                    // deleted the move
                    List<MapObject> wallRow = this._selectedRow;
                    // And pick next
                    Destroy();
                    // Andthen mark for deletion all collected in the row
                    linkedTool.ResetObjectsStates();
                    foreach (MapObject objRow in wallRow)
                    {
                        linkedTool.MarkDeleted(objRow, true, false, false);
                    }
                    linkedTool.PlayRemoveSound();
                    linkedTool.RefreshDeletedAndScroll(null);
                    linkedTool.RefreshSelectObjectHint();
                    View.FillUnavailableMesh();
                    View.RefreshDroneBaysBuffs();
                }
                else
                {
                    // Without an editor tool, delete just ends this tool, which rolls the row
                    // back.
                    Destroy();
                }
            }

        }
        else if (toolName == "rotate_row")
        {
            // Select Pivote;
            Vector3 centerPosition = GetCenterPositionOfRow();
            // The wall nearest the center is the pivot the row turns around.
            Int2 previousPosition = new Int2(centerPosition.x, centerPosition.z);
            SelectWallForPosition(previousPosition);

            //Rotate Wall

            bool _directionSN = IsOrientationSN();


            // Each other wall moves onto the other axis at its old distance from the pivot: in a Z
            // row with the pivot at x 5, z 10, a wall at z 12 goes to x 7, z 10; in an X row, a
            // wall at x 3 goes to x 5, z 8.
            foreach (MapObject wall in _selectedRow)
            {
                if (wall != _selectedObj)
                {
                    float distance = 0;
                    Vector3 newPosition;
                    if (_directionSN)
                    {
                        distance = _selectedObj.DestinationXZ.z - wall.DestinationXZ.z;
                        newPosition = new Vector3(_selectedObj.DestinationXZ.x - distance, wall.DestinationY.y, _selectedObj.DestinationXZ.z);

                    }
                    else
                    {
                        distance = _selectedObj.DestinationXZ.x - wall.DestinationXZ.x;
                        newPosition = new Vector3(_selectedObj.DestinationXZ.x, wall.DestinationY.y, _selectedObj.DestinationXZ.z - distance);
                    }

                    wall.SetDestinationXZ(newPosition);
                }
                // Also runs for the pivot, so every wall switches between its X- and Z-facing
                // models.
                ChangeTransformActivity(wall);
            }

            // Orientation is read again, since the walls now line up along the other axis.
            _directionSN = IsOrientationSN();

            // Size it to fit the round selection
            _objectSelectionPlanePrefab.transform.localScale = new Vector3(1, 0.01f, 1);
            // The scale is reset first so the new size replaces the old one; rotation does not
            // check bounds, and UpdateObjectPlaneSelection disables accept if the result is off
            // the map or blocked.
            SelectObjectTool.SetupGridSelectionScale(
                _objectSelectionPlanePrefab,
                width * (_directionSN ? 1 : _selectedRow.Count),
                height * (_directionSN ? _selectedRow.Count : 1),
                false
            );

            // Upadte grid
            UpdateObjectPlaneSelection();

        }
    }


    /// <summary>
    /// For the normal and the long model each, whichever of the X and Z transforms is active is
    /// swapped for the other; if neither is active, that pair is left alone.
    /// </summary>
    private void ChangeTransformActivity(MapObject wall)
    {
        //deactivated active transform
        if (wall.WallXTransform.gameObject.activeSelf)
            {
                wall.DisableTransform(wall.WallXTransform);
                wall.EnableTransform(wall.WallZTransform);
            }
            else if (wall.WallZTransform.gameObject.activeSelf)
            {
                wall.DisableTransform(wall.WallZTransform);
                wall.EnableTransform(wall.WallXTransform);
            }
        if (wall.LongWallXTransform.gameObject.activeSelf)
        {
            wall.DisableTransform(wall.LongWallXTransform);
            wall.EnableTransform(wall.LongWallZTransform);
        }
        else if (wall.LongWallZTransform.gameObject.activeSelf)
        {
            wall.DisableTransform(wall.LongWallZTransform);
            wall.EnableTransform(wall.LongWallXTransform);
        }
    }

    private void RegroupRow(Dictionary<int, Int2> newPositions)
    {
        /*
         Estimating there is only to row containing this object
         The move must be grouped. FOr now the objects overhang
         the rows, another row is being created. 
         */

        List<MapObject> regroupedRow = new List<MapObject>();
        Int2 temporalTopLeft;
        Int2 temporalBottomRight;
        List<Int2> temporalPositions = new List<Int2>();

        // Each pass takes only the walls whose new rect is free, or holds just the wall itself and
        // walls already taken, or whose spot is already claimed in temporalPositions. Walls blocked by a wall not yet
        // moved wait for a later pass. If every remaining wall stays blocked, the loop never ends.
        while (_selectedRow.Count > 0)
        {

            // Iterating backward keeps RemoveAt from skipping entries. With walls at x 1, 2 and 3
            // moving to 2, 3 and 4, the one at 3 goes first because 4 is free, then 2 and then 1
            // into cells just vacated.
            for (int i = this._selectedRow.Count - 1; i > -1; i--)
            {
                Int2 positionTmp = newPositions[this._selectedRow[i].ObjectId];
                if (!temporalPositions.Contains(positionTmp))
                {
                    _selectedRow[i].GetRect(positionTmp, out temporalTopLeft, out temporalBottomRight);
                    List<MapObject> objectsFound = View.FindObjectsForRect(temporalTopLeft, temporalBottomRight);
                    if (objectsFound.Exists(o => o != _selectedRow[i] && !regroupedRow.Contains(o)))
                    {
                        continue;
                    }

                }
                //Only wi reach this point for the objects in the row whom not collide
                regroupedRow.Add(this._selectedRow[i]);
                // Records the cell the taken wall leaves, so a later wall whose target is that
                // cell skips the collision check.
                temporalPositions.Add(this._selectedRow[i].Position);
                this._selectedRow.RemoveAt(i);

            }
        }

        // The new order is the order in which ActionClickedHandler executes the moves.
        this._selectedRow = regroupedRow;


    }

    /// <summary>
    /// Returns the plane to the pool, snaps models back to Position unless the EditBase accept flag
    /// is set, and restores bubbles and layers.
    /// </summary>
    private void RollbackRowPosition(bool in_withSound)
    {
        if (_objectSelectionPlanePrefab != null)
        {
            ObjectsPool.instance.disable_obj(_objectSelectionPlanePrefab, "999992", "1", ObjectPrefabType.Bubble);
        }

        if (!_doNotResyncPositionOnToolDestroy)
        {
            foreach (MapObject wall in _selectedRow)
            {
                wall.SyncModelPositionWithPosition();
            }
        }

        // Bubble, selection and layer are reset only while CheckSingletons passes; the sound plays
        // only then.
        if (CheckSingletons())
        {
            foreach (MapObject wall in _selectedRow)
            {
                // Update status
                wall.ShowBubbleSelected = true;
                wall.Selected = false; ;
                wall.SetDefaultLayer();
            }

            // Play normal sound only on abort
            if (in_withSound)
            {
                MapView.PlaySound2D("buildings.placed");
            }
        }

   
        // Nulling the row is what later calls to Destroy use to know that no rollback is left to
        // do.
        _selectedRow = null;
    }


    /// <summary>
    /// After a drag, the held pivot stays and the raw hit is offset by the stored touch-to-pivot
    /// distance; without a drag, a pivot is chosen and the pivot itself lands on the touched cell.
    /// </summary>
    private void OnRaycastHit(Vector3 hit)
    {

        if (!CameraCallbacksCheck())
        {
            return;
        }

        Int2 previousPosition;
        if (_dragHappened)
        {
            // This is only for correctly drawing the grille after drag to certain point and then release finger
            previousPosition = new Int2(_selectedObj.DestinationXZ.x, _selectedObj.DestinationXZ.z);
        }
        else
        {
            // Make Allway on Touch Down
            Vector3 centerPosition = GetCenterPositionOfRow();
            previousPosition = new Int2(centerPosition.x, centerPosition.z);
            SelectWallForPosition(previousPosition);
        }
        Int2 buildPosition = new Int2(hit.x, hit.z);

        // The touch-to-pivot offset is applied only after a drag, so a plain tap moves the pivot
        // onto the tapped cell.
        Vector3 previousPositionClickedInsideObject = buildPosition.ToVector3_XZ();
        if (_dragHappened)
        {
            previousPositionClickedInsideObject = buildPosition.ToVector3_XZ() + _distanceToCenterOfObject;
        }
        Int2 topLeftCorner2;
        Int2 bottomRightCorner2;

        Int2 buildPositionInsideObject = new Int2(previousPositionClickedInsideObject.x, previousPositionClickedInsideObject.z);

        if (!CheckBounds(buildPosition, _selectedObj, out topLeftCorner2, out bottomRightCorner2) || !CheckBoundsForRow(buildPositionInsideObject, previousPosition))
        {
            // Grid out of bounds;
            FormMessages formMessages = View.ActiveTool.FindForm<FormMessages>();
            if (formMessages != null)
            {
                formMessages.AddMessage(GlobalConstants.ObjectsManipulationStrings.OutOfBounds, MessageDetailsType.Normal);
            }
            return;
        }

        // CheckBoundsForRow already passed with these same arguments, so the other walls are
        // shifted; the pivot is snapped to its grid cell after them.
        DragRowOfWalls(buildPositionInsideObject, previousPosition);
        Vector3 newPositionFixedToGridOfWall = MapObject.GetFixedPosition(buildPositionInsideObject, width, height);
        _selectedObj.SetDestinationXZ(newPositionFixedToGridOfWall);

        UpdateObjectPlaneSelection();
        // Cleared so that a new drag needs a fresh touch down inside the row.
        _selectedObj = null;
    }

    /// <summary>
    /// An exact cell match wins at once; otherwise the wall nearest in squared XZ distance is
    /// chosen, the first one winning a tie. An empty row leaves _selectedObj unchanged.
    /// </summary>
    private void SelectWallForPosition(Int2 pos)
    {
        float closestDistance = float.MaxValue;
        foreach (MapObject objR in _selectedRow)
        {
            //select the wall has I click on it and storage it as Object Selected
            Int2 rowObjDestinationPosition = new Int2(objR.DestinationXZ.x, objR.DestinationXZ.z);
            if (rowObjDestinationPosition == pos)
            {
                _selectedObj = objR;
                break;
            }
            float distance = (objR.DestinationXZ - pos.ToVector3_XZ()).sqrMagnitude;
            if (distance < closestDistance)
            {
                closestDistance = distance;
                _selectedObj = objR;
            }
        }
    }

    /// <summary>
    /// Moves the row only if the touch down landed on a wall and a pivot is held; other drags leave
    /// the camera free to pan.
    /// </summary>
    private void OnDragHandler(Vector3 hit)
    {
        if (!CameraCallbacksCheck())
        {
            return;
        }

        if (_firstHitInsideObject && _selectedObj != null)
        {
            _dragHappened = true;
            var _directionSN = IsOrientationSN();
            //get the dimesions of thoda the row of walls
            int finalWidth = width * (_directionSN ? 1 : _selectedRow.Count);
            int finalHeight = height * (_directionSN ? _selectedRow.Count : 1);
            //Get the variables to know when the row of wall are in no wall space by each extreme
            int halfWidthLength = finalWidth / 2;
            int widthModLength = finalWidth % 2;
            int halfHeightLength = finalHeight / 2;
            int heightModLength = finalHeight % 2;

            // Move to position in grid
            hit.x = Mathf.Clamp(hit.x + _distanceToCenterOfObject.x, MapView.LeftOuterBorder + MapView.MapOffset + halfWidthLength, MapView.MapSize - MapView.RightOuterBorder + MapView.MapOffset - halfWidthLength - widthModLength) - _distanceToCenterOfObject.x;
            hit.z = Mathf.Clamp(hit.z + _distanceToCenterOfObject.z, MapView.LeftOuterBorder + MapView.MapOffset + halfHeightLength, MapView.MapSize - MapView.RightOuterBorder + MapView.MapOffset - halfHeightLength - heightModLength) - _distanceToCenterOfObject.z;

            Int2 newBuildPos = new Int2(hit.x, hit.z);

            Int2 previousPosition = new Int2(_selectedObj.DestinationXZ.x, _selectedObj.DestinationXZ.z);
             // With the pivot at x 11 and the touch at x 10, the offset is 1; dragging the touch
             // to 14 puts the pivot at 15.
             Vector3 previousPositionClickedInsideObject = newBuildPos.ToVector3_XZ() + _distanceToCenterOfObject;
            Int2 topLeftCorner;
            Int2 bottomRightCorner;
            Int2 buildPositionInsideWall = new Int2(previousPositionClickedInsideObject.x, previousPositionClickedInsideObject.z);

            // The row moves only if the pivot and every other wall stay in the map; otherwise it
            // stays at its last valid spot.
            if (CheckBounds(buildPositionInsideWall, _selectedObj, out topLeftCorner, out bottomRightCorner))
            {
                if (DragRowOfWalls(buildPositionInsideWall, previousPosition))
                {

                    Vector3 newPositionFixedToGridOfWall = MapObject.GetFixedPosition(buildPositionInsideWall, width, height);
                    _selectedObj.SetDestinationXZ(newPositionFixedToGridOfWall);

                    UpdateObjectPlaneSelection();
                }
            }
        }

        if (GameCamera.isInstantinated)
        {
            // Camera panning is turned off while the row is being held; Destroy turns it back on.
            GameCamera.instance.dragControl.CameraDrag = !(_firstHitInsideObject && _selectedObj != null);
        }
    }

    /// <summary>
    /// Checks if the row of objects can move to this position. if not return false
    /// </summary>
    /// <param name="newPosition"></param>
    /// <param name="previousPosition"></param>
    /// <returns></returns>
    private bool CheckBoundsForRow(Int2 newPosition, Int2 previousPosition)
    {
        // The shift is previous minus new, so a pivot moving from (5, 10) to (7, 10) gives (-2,
        // 0), and a wall at (4, 10) is tested at (6, 10). The pivot itself is not checked here.
        Vector3 ajustPositionPivote = previousPosition.ToVector3_XZ() - newPosition.ToVector3_XZ();
        foreach (MapObject objR in _selectedRow)
        {
            //If is the Wall the one the player is holding is a do nothing of it so dont check
            if (objR == _selectedObj)
            {
                continue;
            }


            Vector3 rowNewPosition = objR.DestinationXZ - ajustPositionPivote;
            Int2 rowNewPositionInt2 = new Int2(rowNewPosition.x, rowNewPosition.z);
            Int2 topLeftCorner2;
            Int2 bottomRightCorner2;
            if (!CheckBounds(rowNewPositionInt2, objR, out topLeftCorner2, out bottomRightCorner2))
            {
                //Line out of bounds;                    
                return false;
            }
        }
        return true;
    }


    /// <summary>
    /// Drag a row of objects in the same direction of the pivote
    /// </summary>
    /// <param name="newPosition"></param>
    /// <param name="previousPosition"></param>
    private bool DragRowOfWalls(Int2 newPosition, Int2 previousPosition)
    {
        Vector3 ajustPositionPivote = previousPosition.ToVector3_XZ() - newPosition.ToVector3_XZ();

        // All or nothing: if any wall would leave the map, no wall moves; the pivot is never moved
        // here, and callers snap it.
        if(CheckBoundsForRow(newPosition,previousPosition))
        {
            foreach (MapObject objR in _selectedRow)
            {
                //If is the Wall the one the player is holding is a do nothing of it so dont check
                if (objR == _selectedObj)
                {
                    continue;
                }

                objR.SetDestinationXZ(objR.DestinationXZ - ajustPositionPivote);
            }
            return true;
        }
        else
        {
            return false;
        }

    }

    /// <summary>
    /// Tests the touch against each wall's footprint at its destination, and stops at the first
    /// hit.
    /// </summary>
    private void OnTouchDownHandler(Vector3 hit)
    {
        if (!CameraCallbacksCheck())
        {
            return;
        }
        Int2 buildPosition = new Int2(hit.x, hit.z);
        _dragHappened = false;

        foreach (MapObject objR in _selectedRow)
        {
            Int2 rowObjDestinationPosition = new Int2(objR.DestinationXZ.x, objR.DestinationXZ.z);
            if (MapObject.CoordIsInsideObject(rowObjDestinationPosition, buildPosition, objR.Width, objR.Height))
            {
                _firstHitInsideObject = true;
                Vector3 centerPosition = GetCenterPositionOfRow();
                Int2 previousPosition = new Int2(centerPosition.x, centerPosition.z);
                // The pivot is the wall nearest the row's center, not the wall that was touched,
                // and the offset is measured from the touch to that pivot.
                SelectWallForPosition(previousPosition);
                _distanceToCenterOfObject = _selectedObj.DestinationXZ - buildPosition.ToVector3_XZ();

                return;
            }
        }
        // A touch outside the row clears the flag, so a later drag pans the camera.
        _firstHitInsideObject = false;
        _distanceToCenterOfObject = Vector3.zero;
    }

    /// <summary>
    /// Both corners of the object's rect placed at pos must be in the map; the corners are also
    /// returned to the caller.
    /// </summary>
    private bool CheckBounds(Int2 pos, MapObject obj, out Int2 topLeftCorner, out Int2 bottomRightCorner)
    {
        obj.GetRect(pos, out topLeftCorner, out bottomRightCorner);
        // Only inside the map.
        return View.PositionIsInsideMap(topLeftCorner) && View.PositionIsInsideMap(bottomRightCorner);
    }

    private void UpdateObjectPlaneSelection()
    {
        // Blocked or off-map destinations get the warning color and disable accept; a valid spot
        // enables it.
        bool isDeletable = !CheckMovePositionForRow();

        SelectObjectTool.SetupColorForSelectionGridPrefab(_objectSelectionPlanePrefab, isDeletable);
        _objectSelectionPlanePrefab.transform.position = GetCenterPositionOfRow() + new Vector3(0, 0.01f, 0);
        UpdateAcceptButton(!isDeletable);
    }

    /// <summary>
    /// Every wall must be in the map, and its rect may hold only walls of this row. An empty row
    /// passes.
    /// </summary>
    private bool CheckMovePositionForRow()
    {
        foreach (MapObject objR in _selectedRow)
        {
            Int2 position = new Int2(objR.DestinationXZ.x, objR.DestinationXZ.z);
            Int2 topLeftCorner;
            Int2 bottomRightCorner;
            bool inBounds = CheckBounds(position, objR, out topLeftCorner, out bottomRightCorner);
            if (!inBounds)
            {
                return false;
            }
            objR.GetRect(position, out topLeftCorner, out bottomRightCorner);
            List<MapObject> foundObjects = View.FindObjectsForRect(topLeftCorner, bottomRightCorner);
            foreach (MapObject objInFound in foundObjects)
            {
                if (_selectedRow.Contains(objInFound))
                {
                    continue;
                }
                else
                {
                    return false;
                }
            }
        }
        return true;
    }
    #endregion

    public override void Destroy(bool stopAllJobs = false)
    {
        // Guards against entering teardown twice.
        if (_isDestroying)
        {
            return;
        }

        // The chess view is hidden only outside EditBase; in EditBase the editor keeps it.
        if (_mode != SelectMode.EditBase)
        {
            SceneRenderMgr.instance.GetChessViewController().HideChess();
        }

        // A row still held means the move was neither accepted nor refused, so positions are
        // rolled back silently.
        if (_selectedRow != null)
        {
            RollbackRowPosition(false);
        }


        if (GameCamera.isInstantinated)
        {
            GameCamera.instance.dragControl.CameraDrag = true;
        }

        base.Destroy(false);
    }

}
