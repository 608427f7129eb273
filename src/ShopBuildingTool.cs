/*
 * Lets the player pick an item from one shop category and place a preview of it on the map, then
 * build it. AddForm wires FormShop clicks to ItemClickedHandler, which checks the purchase through
 * MainBuilderTool or branches on two special class ids. BuildCheckCallback then closes the shop
 * and calls BeginPreviewObject. While _preview is set, the touch-down, drag and raycast-hit
 * callbacks move the preview along the grid and recolor its selection plane, and the accept button
 * of FormSelectedObject runs the BuildAction. EndPreviewObject returns the pooled plane and radius
 * objects and turns camera dragging back on; both Destroy and the accept path call it.
 */
using System.Collections.Generic;
using PureGUI;
using UnityEngine;

public class ShopBuildingTool : ToolBase
{
	/// <summary>
	/// Chooses the class id the shop list scrolls to. An explicit argument wins; otherwise the
	/// view's highlight id is used if it is positive. With neither, the field keeps -1.
	/// </summary>
	public ShopBuildingTool(MapView view, ShopCategory category, Dictionary<ShopCategory, List<ShopItemDetails>> shopItems, int scrollToRecomendedObjClassId = -1) : base(view)
	{
		CameraCallbacksHere = true;
		_shopItems = shopItems;
		_category = category;

		if (scrollToRecomendedObjClassId != -1)
		{
			_scrollToRecomendedObjClassId = scrollToRecomendedObjClassId;
		}
		else if (View.HighlightClassId > 0)
		{
			_scrollToRecomendedObjClassId = View.HighlightClassId;
		}
	}

	/// <summary>
	/// True between BeginPreviewObject and EndPreviewObject. The touch, drag, hit and button
	/// handlers leave the preview alone while it is false, and CheckMarker uses it to choose a
	/// form.
	/// </summary>
	private bool _preview;
	/// <summary>
	/// Config code of the item being placed, parsed from the shop click. It is used to read Width,
	/// Height and MultiBuy and to create each BuildAction.
	/// </summary>
	private int _objCode;
	/// <summary>
	/// Footprint in grid cells, read from the item config in BeginPreviewObject. Both stay zero
	/// until a preview has begun.
	/// </summary>
	private int width, height;
	private GameObject _objectSelectionPlanePrefab;
	private GameObject _radiusPrefab;
	/// <summary>
	/// Set on touch-down when the finger lands on the preview's footprint. Only then do drags move
	/// the object instead of the camera.
	/// </summary>
	private bool _firstHitInsideObject;
	/// <summary>
	/// Cleared on every touch-down and set by a drag of the preview. It tells OnRaycastHit to add
	/// the grab offset.
	/// </summary>
	private bool _dragHappened;
	/// <summary>
	/// Offset from the touched cell to the preview's center cell, kept so a drag does not snap the
	/// center under the finger. With the center at x 10, z 10 and a touch at x 9, z 11, it holds 1
	/// on x and -1 on z.
	/// </summary>
	private Vector3 _distanceToCenterOfObject = Vector3.zero;
	private FormShop formShop;
	private FormSelectedObject _formSelectedObject;
	private int _scrollToRecomendedObjClassId = -1;

	private Dictionary<ShopCategory, List<ShopItemDetails>> _shopItems;

	private ShopCategory _category;

	/// <summary>
	/// The two form types this tool works with; AddAllForms adds the same two.
	/// </summary>
	public static System.Type[] ToolForms = new System.Type[] {typeof(FormShop), typeof(FormSelectedObject)};

	/// <summary>
	/// Looks up FormSelectedObject on first use and caches it. RemoveAllForms clears the cache, so
	/// a later call looks the form up again.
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
	/// Clears Highlight on every item of the current category. It sets it again only on items whose
	/// class matches the scroll target, and only once the tutorial is complete. Then it scrolls the
	/// shop list to that class.
	/// </summary>
	public override void SetupTool()
	{
		base.SetupTool();

		bool isTutorialCompleted = LibModel.get.TutorialCompleted();
		List<ShopItemDetails> shopItemDetails = _shopItems.GetValueOrDefault(_category, null);
		// Falls back to the view's highlight id when the constructor stored none.
		int scrollToClassId = _scrollToRecomendedObjClassId > 0 ? _scrollToRecomendedObjClassId : View.HighlightClassId;

		if (shopItemDetails != null)
		{
			for (int i = 0; i < shopItemDetails.Count; i++)
			{
				shopItemDetails[i].Highlight = false;

				if (isTutorialCompleted && scrollToClassId > 0 && shopItemDetails[i].ItemClass == scrollToClassId)
				{
					shopItemDetails[i].Highlight = true;
				}
			}
		}
		// ScrollToRecommendedObj does nothing if the shop form has not been added yet.
		ScrollToRecommendedObj(scrollToClassId);
	}

	/// <summary>
	/// Passes the selected-object form to EnableHighlight while previewing, and the shop form
	/// otherwise. It does nothing once destruction has begun.
	/// </summary>
	public override void CheckMarker()
	{	
		if (_isDestroying)
		{
			return;
		}
		if (_preview)
		{
			EnableHighlight(FindForm<FormSelectedObject>(), false);
		}
		else
		{
			EnableHighlight(formShop, false);
		}
	}

	/// <summary>
	/// Position of the previous build in a multi-buy run. GetNextWallPosition receives it so the
	/// next wall preview can follow on from it.
	/// </summary>
	private Int2 _lastBuildPos;

	/// <summary>
	/// Closes this tool's marker form and lets the new child tool set its own marker.
	/// </summary>
	public override void AddChildTool(ToolBase nextTool)
	{
		base.AddChildTool(nextTool);
		CloseMarkerForm();
		nextTool.CheckMarker();
	}

	/// <summary>
	/// When the child goes away, this tool's marker is restored before the base handling runs.
	/// </summary>
	protected override void OnChildRemoved()
	{
		CheckMarker();
		base.OnChildRemoved();
	}

	public override void Destroy(bool stopAllJobs = false)
	{
		if (_isDestroying)
		{
			return;
		}

		// Tells whether the builder view itself is being torn down. In that case the tutorial
		// target reset and the limit bookkeeping below are skipped.
		bool destroyMarker = (View as BuilderMapView).Destroying;
		View.ResetHighglightFormsAndWidgets();
		bool tutorialCompleted = LibModel.get.TutorialCompleted();
		// During the tutorial, the pointer target set by BeginPreviewObject is cleared.
		if (!destroyMarker && !tutorialCompleted && TargetWatcher.isInstantinated)
		{
			TargetWatcher.get.ResetTarget();
		}

		// After the tutorial, the user's upgrade value under key 40100 is compared with the value
		// stored as seen for this category. If they differ, a SetLimitSeenForCCAction is run for
		// the category.
		if (tutorialCompleted && !destroyMarker)
		{
			int limit = LibModel.get.Get("user", "upgrades", (40100).ToString());
			int seenLimit = LibModel.get.Get("user", "limit_seen_for_cc", _category.ToString());
			if (limit != seenLimit)
			{
				SetLimitSeenForCCAction action = new SetLimitSeenForCCAction(_category.ToString());
				action.Execute(false, true, true, true);
			}
		}

		// Preview cleanup runs before base.Destroy. stopAllJobs is passed on so the radius
		// animation can be cut short.
		CloseMarkerForm();
		EndPreviewObject(stopAllJobs);
		base.Destroy(false);
	}

	/// <summary>
	/// Scale animation of the radius object. BeginPreviewObject starts it and EndPreviewObject
	/// hands it to SetupRadiusScaleDeselect.
	/// </summary>
	private Job _animateScaleJob;

	/// <summary>
	/// Returns true only when FindObjectsForRect finds no map object in the footprint rectangle
	/// that CheckBounds computes around pos. Only the rectangle is used here, not the bounds
	/// result. When a plane and a preview exist, it also moves the plane slightly above the given
	/// position, colors it by the result and enables or disables the accept button.
	/// </summary>
	private bool UpdateObjectPlaneSelection(Vector3 position, Int2 pos)
	{
		Int2 lt, rb;
		CheckBounds(pos, width, height, out lt, out rb);
		List<MapObject> objectsAround = View.FindObjectsForRect(lt, rb);
		bool objectCanBePlaced = (objectsAround.Count == 0);
		
		if (_objectSelectionPlanePrefab != null && View.PreviewObject != null )
		{
			_objectSelectionPlanePrefab.transform.position = position + new Vector3(0, 0.01f, 0);
			SelectObjectTool.SetupColorForSelectionGridPrefab(_objectSelectionPlanePrefab, !objectCanBePlaced);
			UpdateAcceptButton(objectCanBePlaced);
		}
		
		return objectCanBePlaced;
	}

	/// <summary>
	/// Keeps the radius object, if any, under the preview at the same small lift as the plane.
	/// </summary>
	private void UpdateRadiusSelection(Vector3 position)
	{
		if (_radiusPrefab != null)
		{
			_radiusPrefab.transform.position = position + new Vector3(0, 0.01f, 0);
		}
	}

	/// <summary>
	/// FormSelectedObject is added to Forms. The shop form is kept only in formShop and is
	/// refreshed with the current category when items were given. Each call adds a handler with +=,
	/// so RemoveAllForms must run before the forms are added again, or the handlers fire twice.
	/// </summary>
	public override void AddForm(string type)
	{
		PureForm form = null;
		
		if (type == typeof(FormSelectedObject).Name)
		{
			form = GUIBehaviour.get.FindForm<FormSelectedObject>();
			(form as FormSelectedObject).OnButtonClickedCallback += OnSelectedObjectButtonClicked;
			
			Forms.Add(form);
		}
		else if (type == typeof(FormShop).Name)
		{
			formShop = GUIBehaviour.get.FindForm<FormShop>();
			formShop.ItemClickedCallback += ItemClickedHandler;
			if (_shopItems != null)
			{
				formShop.Refresh(_category, _shopItems);
			}	
		}
	}

	public override void AddAllForms()
	{
		AddForm(typeof(FormShop).Name);
		AddForm(typeof(FormSelectedObject).Name);
	}

	/// <summary>
	/// Removes the handlers that AddForm added and drops the cached selected-object form.
	/// </summary>
	public override void RemoveAllForms()
	{
		_formSelectedObject = null;
		if (formShop != null)
		{
			formShop.ItemClickedCallback -= ItemClickedHandler;
			
		}
		PureForm form = FindForm<FormSelectedObject>();
		if (form != null)
		{
			(form as FormSelectedObject).OnButtonClickedCallback -= OnSelectedObjectButtonClicked;
		}
	}

	/// <summary>
	/// Subscribes the three camera raycast callbacks. UnsubscribeToEvents removes them, and skips
	/// this if the camera singleton no longer exists.
	/// </summary>
	protected override void Initialize()
	{
		GameCamera.get.raycastControl.OnRaycastHitCallback += OnRaycastHit;
		GameCamera.get.raycastControl.OnDragCallback += OnDragHandler;
		GameCamera.get.raycastControl.OnTouchDownCallback += OnTouchDownHandler;
	}

	protected override void UnsubscribeToEvents()
	{
		if (GameCamera.isInstantinated)
		{
			GameCamera.get.raycastControl.OnRaycastHitCallback -= OnRaycastHit;
			GameCamera.get.raycastControl.OnDragCallback -= OnDragHandler;
			GameCamera.get.raycastControl.OnTouchDownCallback -= OnTouchDownHandler;
		}
	}

	/// <summary>
	/// Starts a possible drag. It records whether the touch fell on the preview's footprint and, if
	/// so, the offset from the touch to the center. It is ignored while the tutorial fixes a build
	/// position.
	/// </summary>
	private void OnTouchDownHandler(Vector3 hit)
	{
		if (!_preview || View.PreviewObject == null || View.PreviewObject.GameObject == null)
		{
			return;
		}
		
		if (HasTutorialBuildPosition())
		{
			return;
		}
		
		Int2 hitPos = new Int2(hit.x, hit.z);
		Int2 centerPos = new Int2(View.PreviewObject.DestinationXZ.x, View.PreviewObject.DestinationXZ.z);
		
		// A new touch clears the drag flag, so a later tap is not treated as part of an earlier
		// drag.
		_dragHappened = false;

		if (MapObject.CoordIsInsideObject(centerPos, hitPos, width, height, false))
		{
			_firstHitInsideObject = true;
			_distanceToCenterOfObject = centerPos.ToVector3_XZ() - hitPos.ToVector3_XZ();
		}
		else
		{
			_firstHitInsideObject = false;
			_distanceToCenterOfObject = Vector3.zero;
		}
	}

	/// <summary>
	/// Handles the accept and refuse buttons. Accept checks bounds and overlap again at the
	/// preview's destination and shows a message on failure. Otherwise it executes a BuildAction
	/// first with true as its first argument. Only when that returns no error is the action
	/// executed again with false, after the preview has ended.
	/// </summary>
	private void OnSelectedObjectButtonClicked(object obj)
	{
		if (!_preview || View.PreviewObject == null || View.PreviewObject.GameObject == null)
		{
			return;
		}
		var type = obj.ToString();
		if (type == "accept")
		{
			Int2 leftTopOfBuildingPos, rightBottomOfBuildingPos;
			Int2 buildPos = new Int2(View.PreviewObject.DestinationXZ.x, View.PreviewObject.DestinationXZ.z);
			bool inBounds = CheckBounds(buildPos, width, height, out leftTopOfBuildingPos, out rightBottomOfBuildingPos);
			if (!inBounds)
			{
				FormMessages formMessages = View.ActiveTool.FindForm<FormMessages>();
				if (formMessages != null)
				{
					formMessages.AddMessage(GlobalConstants.ObjectsManipulationStrings.OutOfBounds);
				}
			}
			else
			{
				List<MapObject> objectsAround = View.FindObjectsForRect(leftTopOfBuildingPos, rightBottomOfBuildingPos);
				
				if (objectsAround.Count > 0)
				{
					FormMessages formMessages = View.ActiveTool.FindForm<FormMessages>();
					if (formMessages != null)
					{
						formMessages.AddMessage(GlobalConstants.ObjectsManipulationStrings.CanNotBuildHere);
					}
				}
				else
				{
					// The new object takes the id after View.LastObjectId. The counter is advanced
					// only after the first Execute succeeds.
					BuildAction action = new BuildAction(_objCode, View.LastObjectId + 1, buildPos.x, buildPos.y, View.LastObjectId + 1) ;
					string error = action.Execute(true, true, true, true);
					if (string.IsNullOrEmpty(error))
					{	
						Dictionary<string, object> config = LibProcessor.GetConfigItemByCode(_objCode);
						// MultiBuy items keep the tool open. The chess view stays visible, and a
						// new preview of the same item is placed near the last build.
						bool multiBuy = (bool) config.GetValueOrDefault<string, object>("MultiBuy", false);

						EndPreviewObject(false, !multiBuy);

						View.LastObjectId++;
						action.Execute(false, true, true, true);
						if (multiBuy)
						{
							// Queued actions are sent before the next copy is checked. If that
							// check reports the limit, the visuals are hidden, a message is shown
							// and the tool is removed.
							View.SendActions(true);
							action = new BuildAction(_objCode, View.LastObjectId + 1, buildPos.x, buildPos.y, View.LastObjectId + 1) ;
							action.Execute(true, true, true, true);
							if (action.ErrorCode(action.GetFirstError()) == "limit has been reached")
							{
								SceneRenderMgr.instance.GetChessViewController().HideChess();	
								SelectRepairPlateRenderMgr.instance.Hide();
								ShowMessage(GlobalConstants.ActionsErrorsCodes.LocalizationCodes.GetValueOrDefault("limit_has_been_reached_no_format", "limit has been reached"));
								View.ActiveTool.RemoveChildTool();
							}
							else
							{
								// Passes false, so the new preview skips the pointer-target setup.
								BeginPreviewObject(false);
							
								Vector3 newPos = buildPos.ToVector3_XZ();
								Int2 previewObjPosition = buildPos;
						
								// A wall first tries to continue from the previous build position.
								// When GetNextWallPosition returns null, or for any other object,
								// GetBuildingPosition chooses a spot from the last build position
								// and the footprint.
								if (View.PreviewObject.GetObjectType() == MapObjectType.Wall)
								{
									previewObjPosition = View.GetNextWallPosition(buildPos, _lastBuildPos);
									if (previewObjPosition == null)
									{
										previewObjPosition = View.GetBuildingPosition(buildPos, width, height);
									}
								}
								else
								{
									previewObjPosition = View.GetBuildingPosition(buildPos, width, height);
								}
							
								_lastBuildPos = buildPos;
							
								// If the chosen spot is out of bounds, both the cell and newPos
								// stay at the last build position.
								if (CheckBounds(previewObjPosition, width, height, out leftTopOfBuildingPos, out rightBottomOfBuildingPos))
								{
									newPos = previewObjPosition.ToVector3_XZ();
								}
								else
								{
									previewObjPosition = buildPos;
								}

								if (View.PreviewObject != null && View.PreviewObject.GameObject != null)
								{
									View.PreviewObject.GameObject.transform.position = newPos;
									Vector3 offset = new Vector3(0, 2f, 0);
									if (View.PreviewObject.ObjectTransform != null)
									{
										View.PreviewObject.ObjectTransform.position += offset;
									}
									View.PreviewObject.Position = previewObjPosition;
									View.PreviewObject.DestinationY = offset;
								}
						
								// A denied sound plays when the new spot is already occupied.
								bool objectCanBePlaced = UpdateObjectPlaneSelection(newPos, new Int2(newPos.x, newPos.z));
								if (!objectCanBePlaced)
								{
									MapView.PlaySound2D(string.Format("{0}.{1}", "buildings", "placed_denied"));	
								}
								UpdateRadiusSelection(newPos);
								UpdateFormPosition();
							}
						}
						else
						{
							// A single-buy item closes this tool and sends the queued actions.
							ToolBase tool = View.ActiveTool;
							tool.RemoveChildTool();
							tool.GetToolView().SendActions(true);
						}
					}
					else
					{
						// A resource shortage is sent through MainBuilderTool's prompts, with
						// BuildAdditionalOperations as the callback. Nothing happens if the active
						// tool is of another type.
						if (action.ErrorCode(action.GetFirstError()) == "insufficient_resource")
						{
							if (View.ActiveTool is MainBuilderTool)
							{
								(View.ActiveTool as MainBuilderTool).ExecuteActionWithChecksAndPrompts(new BuildAction(_objCode, View.LastObjectId + 1, buildPos.x, buildPos.y, View.LastObjectId + 1), new CallbackObject(BuildAdditionalOperations), buildPos);
							}
						}
						else
						{
							ShowMessage(error);
							HighlightWithDialog(action);
						}
						
					}
				}
			}
		}
		else if (type == "refuse")
		{
			View.ActiveTool.RemoveChildTool();
		}
	}
	
	/// <summary>
	/// Runs after a prompted build. It ends the preview, advances the id counter past the id that
	/// BuildAction used, and closes the tool.
	/// </summary>
	private void BuildAdditionalOperations(object pos2Int)
	{
		EndPreviewObject(false);
		View.LastObjectId++;
		View.ActiveTool.RemoveChildTool();
	}

	/// <summary>
	/// Advances LastObjectId by three before closing the tool.
	/// </summary>
	private void OnFactoryBuilt(object obj)
	{
		View.LastObjectId++;
		View.LastObjectId++;
		View.LastObjectId++;
		View.ActiveTool.RemoveChildTool();
	}

	/// <summary>
	/// Moves the preview with the finger when the drag began on its footprint. The grab offset is
	/// added to the hit, the resulting center is clamped so the footprint stays inside the map
	/// borders, and the offset is subtracted again. For width 3, halfWidth is 1 and the remainder
	/// is 1, so the center x ranges from LeftOuterBorder+MapOffset+1 to
	/// MapSize-RightOuterBorder+MapOffset-2.
	/// </summary>
	private void OnDragHandler(Vector3 hit)
	{
		if (!CameraCallbacksCheck())
		{
			return;
		}

		if (HasTutorialBuildPosition())
		{
			return;
		}
		
		if (_preview && _firstHitInsideObject && View.PreviewObject != null && View.PreviewObject.GameObject != null)
		{
			_dragHappened = true;

			int halfWidth = View.PreviewObject.Width/2;
			int widthRemainder = View.PreviewObject.Width % 2;
			int halfHeight = View.PreviewObject.Height/2;
			int heightRemainder = View.PreviewObject.Height % 2;
			
			hit.x = Mathf.Clamp(hit.x + _distanceToCenterOfObject.x, MapView.LeftOuterBorder + MapView.MapOffset + halfWidth, MapView.MapSize - MapView.RightOuterBorder + MapView.MapOffset - halfWidth - widthRemainder) - _distanceToCenterOfObject.x;
			hit.z = Mathf.Clamp(hit.z + _distanceToCenterOfObject.z, MapView.LeftOuterBorder + MapView.MapOffset + halfHeight, MapView.MapSize - MapView.RightOuterBorder + MapView.MapOffset - halfHeight - heightRemainder) - _distanceToCenterOfObject.z;

			Int2 hitPos = new Int2(hit.x, hit.z);
			// Adding the offset back gives the center cell. It is snapped with GetFixedPosition
			// before the preview, plane and radius move.
			Vector3 centerPosition = hitPos.ToVector3_XZ() + _distanceToCenterOfObject;
			Int2 centerIntPosition = new Int2(centerPosition.x, centerPosition.z);

			Int2 lt, rb;
			bool boundsOk = CheckBounds(centerIntPosition, width, height, out lt, out rb);
			if (boundsOk)
			{
				Vector3 fixedPos = MapObject.GetFixedPosition(centerIntPosition, width, height);
				View.PreviewObject.SetDestinationXZ(fixedPos);
				UpdateObjectPlaneSelection(fixedPos, centerIntPosition);
				UpdateRadiusSelection(fixedPos);
			}
		}
		// Camera panning is switched off only while the preview itself is being dragged.
		if (GameCamera.isInstantinated)
		{
			GameCamera.get.dragControl.CameraDrag = !(_preview && _firstHitInsideObject && View.PreviewObject != null && View.PreviewObject.GameObject != null);
		}
	}

	/// <summary>
	/// True while the tutorial is running and the model supplies a fixed build position. The touch,
	/// drag and hit handlers then leave the preview where it is.
	/// </summary>
	private static bool HasTutorialBuildPosition()
	{
		return (LibModel.isInstantinated && !LibModel.get.TutorialCompleted() && LibModel.get.GetBuildPosition() != null);
	}

	/// <summary>
	/// Creates the preview through PreviewObject and stops if that fails. It reads the footprint
	/// from config, where a missing key gives 0. A radius object is requested from the pool when
	/// the object shows one, and a selection plane sized to the footprint is always requested.
	/// These pool keys must match those EndPreviewObject uses to return the objects.
	/// </summary>
	private void BeginPreviewObject(bool setupPreviewObject = true)
	{
		if (!PreviewObject(_objCode, setupPreviewObject))
		{
			return;
		}

		Dictionary<string, object> itemConfigData = LibProcessor.GetConfigItemByCode(_objCode);
		height = (int) itemConfigData.GetValueOrDefault<string, object>("Height", 0);
		width = (int) itemConfigData.GetValueOrDefault<string, object>("Width", 0);

		Vector3 yShift = new Vector3(0, 0.01f, 0);
		
		MapObject prefab = View.PreviewObject;
		if (prefab.ShowRadius())
		{
			_radiusPrefab = ObjectsPool.instance.request_obj_instance("999999", "1", View.PreviewObject.DestinationXZ + yShift + new Vector3(0, 0.012f, 0), Quaternion.identity, ObjectPrefabType.Bubble);
			float maxRadiusValue = prefab.GetMaxDiameter();
			float minRadiusValue = prefab.GetMinDiameter();
			_animateScaleJob = SelectObjectTool.SetupRadiusSelect(_radiusPrefab, maxRadiusValue, minRadiusValue, prefab.IsDroneBay());	
		}
		
		_objectSelectionPlanePrefab = ObjectsPool.instance.request_obj_instance("999992", "1", View.PreviewObject.DestinationXZ + yShift, Quaternion.identity, ObjectPrefabType.Bubble);
		
		// Checks the starting spot, which sets the accept button. The line after next then resets
		// the plane to its unblocked color.
		UpdateObjectPlaneSelection(View.PreviewObject.DestinationXZ, View.PreviewObject.Position);
		SelectObjectTool.SetupGridSelectionScale(_objectSelectionPlanePrefab, width, height, true);
		SelectObjectTool.SetupColorForSelectionGridPrefab(_objectSelectionPlanePrefab, false);

		if (View.PreviewObject.IsDroneBay())
		{
			SelectRepairPlateRenderMgr.instance.UpdateWaveCenterPos(View.PreviewObject.DestinationXZ, false);
		}
		// _preview is set only after the plane exists. CheckMarker then moves the highlight to the
		// selected-object form.
		_preview = true;
		CloseMarkerForm();
		CheckMarker();

		// The pointer target is set only for a first preview, and shows a finger only during the
		// tutorial.
		if (View.PreviewObject != null && View.PreviewObject.GameObject != null && setupPreviewObject)
		{
			bool showFinger = !LibModel.get.TutorialCompleted();
			TargetWatcher.get.SetTarget(View.PreviewObject.GameObject.transform, true, showFinger, 0.75f);
		}
	}

	/// <summary>
	/// Undoes BeginPreviewObject. It optionally hides the chess and repair-plate visuals and clears
	/// the pointer target, either during the tutorial or when the target is the preview. It returns
	/// the plane to the pool, deselects the radius, ends the view preview and turns camera dragging
	/// back on.
	/// </summary>
	public void EndPreviewObject(bool stopAllJobs = false, bool hideChess = true)
	{
		if (hideChess)
		{
		
			SceneRenderMgr.instance.GetChessViewController().HideChess();	
			
			SelectRepairPlateRenderMgr.instance.Hide();
		}

		if (TargetWatcher.isInstantinated)
		{
			if ((!LibModel.get.TutorialCompleted()) || 
			    (View.PreviewObject != null && View.PreviewObject.GameObject != null && View.PreviewObject.GameObject.transform == TargetWatcher.get.Target))
			{
				TargetWatcher.get.ResetTarget();	
			}
		}
		
		if (_objectSelectionPlanePrefab != null)
		{
			ObjectsPool.instance.disable_obj(_objectSelectionPlanePrefab, "999992", "1", ObjectPrefabType.Bubble);
			_objectSelectionPlanePrefab = null;
		}
		
		// The radius reference is dropped only when LibProcessor exists; otherwise it is kept.
		if (_radiusPrefab != null && LibProcessor.isInstantinated)
		{
			Dictionary<string, object> itemConfigData = LibProcessor.GetConfigItemByCode(_objCode);
			
			if (itemConfigData != null)
			{
				SelectObjectTool.SetupRadiusScaleDeselect(_animateScaleJob, _radiusPrefab, stopAllJobs);
			}

			_radiusPrefab = null;
			
			if (stopAllJobs)
			{
				// Tells SelectObjectTool to stop its other jobs when everything is being stopped.
				SelectObjectTool.StopOtherJobs = true;
			}
		}
		
		
		View.EndPreview();
		_preview = false;

		if (GameCamera.isInstantinated)
		{
			GameCamera.get.dragControl.CameraDrag = true;
		}
	}

	/// <summary>
	/// Parses the clicked item's config code; int.Parse throws if the text is not an integer. Class
	/// ids 50100 and 50200 go straight to BuildCheckCallback. Other items get a BuildAction at the
	/// spot GetBuildingPosition returns from (0,0), using a default width of 1 and height of 0. The
	/// action is checked through MainBuilderTool's prompts, which then call BuildCheckCallback with
	/// the same item.
	/// </summary>
	public void ItemClickedHandler(object obj)
	{
		_objCode = int.Parse(obj.ToString());
		Dictionary<string, object> config = LibProcessor.GetConfigItemByCode(_objCode);
		int objId = (int)config.GetValueOrDefault<string, object>("class_id", 0);
		if (objId == 50100 || objId == 50200)
		{
			BuildCheckCallback(obj);
		}
		else
		{
			Int2 pos2Int = View.GetBuildingPosition(new Int2(0, 0), (int)config.GetValueOrDefault<string, object>("Width", 1), (int)config.GetValueOrDefault<string, object>("Height", 0));
			BuildAction action = new BuildAction(_objCode, View.LastObjectId + 1, pos2Int.x, pos2Int.y, View.LastObjectId + 1, 0, true);
			if (View.ActiveTool is MainBuilderTool)
			{
				(View.ActiveTool as MainBuilderTool).ExecuteActionWithChecksAndPrompts(action, new CallbackObject(BuildCheckCallback), obj);
			}
		}
	}
	
	/// <summary>
	/// Parses the code again, because this also runs as a prompt callback. For 50100, the research
	/// center found by FindResearchCenterWithMinX is built over with its own code, id and position,
	/// and OnFactoryBuilt follows. For 50200, the found factory's units lab is highlighted for
	/// upgrade, or else the tool closes and the camera moves to the factory. Any other item closes
	/// the shop and begins the preview.
	/// </summary>
	private void BuildCheckCallback(object obj)
	{
		_objCode = int.Parse(obj.ToString());
		
		Dictionary<string, object> config = LibProcessor.GetConfigItemByCode(_objCode);
		int objId = (int)config.GetValueOrDefault<string, object>("class_id", 0);
		
		if (objId == 50100)
		{
			MapObject centerObj = View.FindResearchCenterWithMinX(true);
			if (centerObj == null)
			{
				ShowMessage("can't get more than limit");
			}
			else
			{
				MainBuilderTool mainBuilderTool = View.ActiveTool as MainBuilderTool; 
				if (mainBuilderTool != null)
				{
					mainBuilderTool.ExecuteActionWithChecksAndPrompts(new BuildAction(centerObj.Code, centerObj.ObjectId, centerObj.Position.x, centerObj.Position.y, View.LastObjectId + 1), new CallbackObject(OnFactoryBuilt), centerObj.Position);
				}
			}	
		}
		else if (objId == 50200)
		{
			MapObject factoryObj = View.FindFactoryWithMinXWithoutUnitsLab();
			if (factoryObj == null)
			{
				ShowMessage("You have no factories without data center");
				return;
			}
			FactoryBuilderMapObject factory = factoryObj as FactoryBuilderMapObject;
			if (factory != null && factory.UnitsLab != null)
			{
				HighlightObject(50200, "upgrade", factory.UnitsLab.GameObject, factory.UnitsLab);
			}
			else
			{
				View.ActiveTool.RemoveChildTool();
				View.MoveCameraToObj(factoryObj);
			}
		}
		else
		{
			if (formShop != null)
			{
				CloseForm(formShop);
			}
			BeginPreviewObject();
		}
	}
	
	/// <summary>
	/// Moves the preview to the tapped cell. An out-of-bounds hit shows a message and leaves the
	/// preview in place. A hit on the current destination cell does nothing. After a drag, the grab
	/// offset is added so the center lands where it was dragged.
	/// </summary>
	private void OnRaycastHit(Vector3 hit)
	{
		if (!CameraCallbacksCheck())
		{
			return;	
		}
		if (!_preview || View.PreviewObject == null || View.PreviewObject.GameObject == null)
		{
			return;
		}

		if (HasTutorialBuildPosition())
		{
			return;
		}
		
		Int2 hitPos = new Int2(hit.x, hit.z);
		Int2 oldPosition = new Int2(View.PreviewObject.DestinationXZ.x, View.PreviewObject.DestinationXZ.z); 

		Int2 lt, rb;
		bool boundsOk = CheckBounds(hitPos, width, height, out lt, out rb);
		if (!boundsOk)
		{
			FormMessages formMessages = View.ActiveTool.FindForm<FormMessages>();
			if (formMessages != null)
			{
				formMessages.AddMessage(GlobalConstants.ObjectsManipulationStrings.OutOfBounds);
			}
			return;
		}

		if (!oldPosition.Equals(hitPos))
		{
			Vector3 centerPosition = hitPos.ToVector3_XZ();
			if (_dragHappened)
			{
				centerPosition = hitPos.ToVector3_XZ() + _distanceToCenterOfObject;
			}
			
			Int2 centerIntPosition = new Int2(centerPosition.x, centerPosition.z);
			boundsOk = CheckBounds(centerIntPosition, width, height, out lt, out rb);
			if (!boundsOk)
			{
				FormMessages formMessages = View.ActiveTool.FindForm<FormMessages>();
				if (formMessages != null)
				{
					formMessages.AddMessage(GlobalConstants.ObjectsManipulationStrings.OutOfBounds);
				}
				return;
			}
			
			Vector3 fixedPos = MapObject.GetFixedPosition(centerIntPosition, width, height);
			View.PreviewObject.SetDestinationXZ(fixedPos);
			UpdateObjectPlaneSelection(fixedPos, centerIntPosition);
			UpdateRadiusSelection(fixedPos);
		}
	}

	/// <summary>
	/// Scrolls the shop to the first item in the current category with the given class. It returns
	/// early when the shop form is missing, the id is negative, the tutorial is unfinished or no
	/// item matches.
	/// </summary>
	public void ScrollToRecommendedObj(int scrollToRecomendedObjClassId)
	{
		if (formShop == null || scrollToRecomendedObjClassId < 0 || !LibModel.get.TutorialCompleted())
		{
			return;
		}

		List<ShopItemDetails> shopItemDetails = _shopItems.GetValueOrDefault(_category, null);
		if (shopItemDetails == null)
		{
			return;
		}

		int indexOfItem = shopItemDetails.FindIndex(el => el.ItemClass == scrollToRecomendedObjClassId);
		if (indexOfItem == -1)
		{
			return;
		}

		formShop.SubCategoryScroll.ScrollTo(indexOfItem, true);
	}
}
