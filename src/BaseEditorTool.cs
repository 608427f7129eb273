/*
 * Runs the base editor on a MapView. The player lifts editable map objects off the map, one at a
 * time in erase mode or all together, into a scroll list of unplaced pieces, then places them
 * again. MarkDeleted and PositionObject move objects between the map and that list. They also keep
 * _currentMapObjectsCounter and the editor form's buttons in step. Camera clicks and form
 * callbacks are ignored until _initialized is set, either at once or after a saved edit is
 * restored. An autosave coroutine stores positions and deleted flags, so the player can leave and
 * resume later.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using PureGUI;

public class BaseEditorTool : ToolBase
{
	private const float MAX_FRAME_LOADING_STATE_TIME = 0.15f; //if frame time is more that mentioned value - False scrolling showed instead of loading progressbar

	private const float SAVE_INTERVAL = 60f; //in seconds

	/// <summary>
	/// Every user-facing handler returns early while this is false, so input is blocked while a
	/// saved edit is still loading.
	/// </summary>
	private bool _initialized;
	private bool _returnHomeClicked;
	private bool _eraseModeSwitchOn;
	/// <summary>
	/// Becomes true on the first lift or placement and is not reset during a session. It enables
	/// the save button, decides whether leaving asks for confirmation, and lets SaveCurrentState
	/// write anything.
	/// </summary>
	private bool _atLeastOneActionWasMade;

	/// <summary>
	/// Unplaced pieces, with one entry per edit tag. Each entry holds the lifted objects that share
	/// that tag, and it is removed once its last object is placed.
	/// </summary>
	private List<EditObjectData> _objects = new List<EditObjectData>();

	/// <summary>
	/// Counts the editable objects still on the map. It starts from CalculateTotalMapObjectsCount,
	/// drops in MarkDeleted and rises in PositionObject, and its being above zero enables the
	/// remove-all and erase buttons.
	/// </summary>
	private int _currentMapObjectsCounter;
	/// <summary>
	/// These form a wall chain. During PositionObject's PickNextObj call, _currentPos holds the
	/// wall just placed and _lastPosition the wall before it, which is what GetNextWallPosition
	/// receives.
	/// </summary>
	private Int2 _lastPosition;
	private Int2 _currentPos;
	/// <summary>
	/// Edit start time in server seconds. It is sent with ApplyBaseEditAction and kept in the saved
	/// state, so a resumed edit keeps its original start.
	/// </summary>
	private int _editStartedAt;

	private Job _loadingStateJob;

	private Job _saveStateJob;

	/// <summary>
	/// The same dictionary is reused for every save, so a key stays until a later save overwrites
	/// it.
	/// </summary>
	private Dictionary<string, object> _state = new Dictionary<string, object>();

	/// <summary>
	/// Read in InitializeValues to choose between restoring a saved edit and discarding it.
	/// </summary>
	private bool _tryToLoadLastState;

	#region init-dispose

	public BaseEditorTool(MapView view, bool tryToLoadLastState) : base(view, true)
	{
		_supportOwnBackHandler = true;
		_tryToLoadLastState = tryToLoadLastState;
	}

	public override void SetupTool()
	{
		// InitializeValues resets the editing session each time the tool is set up.
		base.SetupTool();

		InitializeValues();
	}
	#endregion

	#region forms

	/// <summary>
	/// Compares the requested name with each known form type. On a match it finds the form, adds it
	/// to Forms and wires its callbacks to this tool. Some forms are shown at once, while the
	/// yes/no box stays hidden until a dialog needs it. RemoveAllForms detaches the same handlers.
	/// </summary>
	public override void AddForm(string type)
	{
		if (type == typeof (FormBaseEditor).Name)
		{
			FormBaseEditor baseEditor = GUIBehaviour.Instance.FindForm<FormBaseEditor>();

			if (baseEditor != null)
			{
				Forms.Add(baseEditor);

				baseEditor.SaveAndReturnCallback += ShowDialogSaveAndReturn;
				baseEditor.ReturnWithoutSavingCallback += ShowDialogExitWithoutSaving;
				baseEditor.RemoveAllObjectsCallback += ShowDialogRemoveAll;
				baseEditor.EnterEraseModeCallback += EnterEraseMode;
				baseEditor.ItemClicked += ItemClickedHandler;

				ShowForm(baseEditor);
			}
		}

		if (type == typeof (FormMessageBoxYesNo).Name)
		{
			FormMessageBoxYesNo dialog = GUIBehaviour.Instance.FindForm<FormMessageBoxYesNo>();

			if (dialog != null)
			{
				dialog.YesCallback += YesHandler;
				dialog.NoCallback += NoHandler;

				Forms.Add(dialog);
			}
		}

		if (type == typeof (FormMessages).Name)
		{
			FormMessages formMessages = GUIBehaviour.Instance.FindForm<FormMessages>();
			Forms.Add(formMessages);
			ShowForm(formMessages);
		}

		if (type == typeof (FormSelectedObject).Name)
		{
			FormSelectedObject formObject = GUIBehaviour.Instance.FindForm<FormSelectedObject>();
			Forms.Add(formObject);
		}

		if (type == typeof(FormWebSettingsButton).Name)
		{
			FormWebSettingsButton formWebSettingsButton = GUIBehaviour.Instance.FindForm<FormWebSettingsButton>();

			if (formWebSettingsButton != null)
			{
				formWebSettingsButton.FullScreenButtonClickedCallback += FullScreenHandler;
				formWebSettingsButton.OnSoundControlButtonClickedCallback += OnSoundControlButtonClickedHandler;

				Forms.Add(formWebSettingsButton);

				ShowForm(formWebSettingsButton);
			}
		}
	}

	/// <summary>
	/// FormWebSettingsButton is not in this list; it is set up only when AddForm is called with its
	/// name.
	/// </summary>
	public override void AddAllForms()
	{
		AddForm(typeof (FormBaseEditor).Name);
		AddForm(typeof (FormMessageBoxYesNo).Name);
		AddForm(typeof (FormMessages).Name);
		AddForm(typeof (FormSelectedObject).Name);
	}

	public override void RemoveAllForms()
	{
		FormBaseEditor baseEditor = FindForm<FormBaseEditor>();
		if (baseEditor != null)
		{
			baseEditor.SaveAndReturnCallback -= ShowDialogSaveAndReturn;
			baseEditor.ReturnWithoutSavingCallback -= ShowDialogExitWithoutSaving;
			baseEditor.RemoveAllObjectsCallback -= ShowDialogRemoveAll;
			baseEditor.EnterEraseModeCallback -= EnterEraseMode;
			baseEditor.ItemClicked -= ItemClickedHandler;
		}

		FormMessageBoxYesNo messageBoxYesNo = FindForm<FormMessageBoxYesNo>();
		if (messageBoxYesNo != null)
		{
			messageBoxYesNo.YesCallback -= YesHandler;
			messageBoxYesNo.NoCallback -= NoHandler;
		}

		// Returns the selected-object panel to height 0, undoing the shift made while unplaced
		// pieces existed.
		SetZeroYForFormSelectedObject();

		FormWebSettingsButton formWebSettingsButton = FindForm<FormWebSettingsButton>();
		if (formWebSettingsButton != null)
		{
			formWebSettingsButton.FullScreenButtonClickedCallback -= FullScreenHandler;
			formWebSettingsButton.OnSoundControlButtonClickedCallback -= OnSoundControlButtonClickedHandler;
		}
	}
	#endregion

	/// <summary>
	/// Toggles erase mode, in which map clicks lift objects instead of selecting them. It first
	/// hides the hint and closes the current selection. When nothing is left on the map, it shows a
	/// message and leaves the mode unchanged.
	/// </summary>
	private void EnterEraseMode()
	{
		if (!_initialized)
			return;

		HideMarkerAndHint();

		RemoveChildTool();

		if (_currentMapObjectsCounter == 0)
		{
			ShowMessage(GlobalConstants.DialogStrings.NothingToRemove, MessageDetailsType.Critical);
			return;
		}

		_eraseModeSwitchOn = !_eraseModeSwitchOn;

		UpdateEraseButtonSwitchState();
	}

	/// <summary>
	/// Placing a piece or picking one from the list calls this, so erase mode ends as soon as the
	/// player starts placing.
	/// </summary>
	private void ResetEraseMode()
	{
		_eraseModeSwitchOn = false;

		UpdateEraseButtonSwitchState();
	}

	private void UpdateEraseButtonSwitchState()
	{
		FormBaseEditor baseEditor = FindForm<FormBaseEditor>();
		if (baseEditor != null)
			baseEditor.EraseModeButtonSwitchedOn = _eraseModeSwitchOn;
	}

	private void SetZeroYForFormSelectedObject()
	{
		FormSelectedObject formObject = FindForm<FormSelectedObject>();
		if (formObject != null)
			formObject.SetupFormYPosition(0);
	}

	/// <summary>
	/// MarkDeleted calls this on every lift, raising the panel while unplaced pieces exist.
	/// PositionObject resets it to 0 once the list empties.
	/// </summary>
	private void SetYUpForFormSelectedObject()
	{
		FormSelectedObject formObject = FindForm<FormSelectedObject>();
		if (formObject != null)
			formObject.SetupFormYPosition(-92f);
	}

	private void FullScreenHandler()
	{
		if (!_initialized)
			return;

		FullScreenManager.Instance.ToggleFullscreen();
	}

	private void OnSoundControlButtonClickedHandler(bool soundOn)
	{
		if (!_initialized)
			return;

		WebSoundController.SoundOn = soundOn;
	}

	#region dialogs
	/// <summary>
	/// yesCallbackParam is a FormMessageBoxParams name that comes back to YesHandler and picks the
	/// action to run on confirmation.
	/// </summary>
	private void ShowMessageBox(string title, string message, object yesCallbackParam)
	{
		FormMessageBoxYesNo messageBoxYesNo = FindForm<FormMessageBoxYesNo>();
		if (messageBoxYesNo != null)
		{
			messageBoxYesNo.SetMessage(title, message, yesCallbackParam);
			ShowForm(messageBoxYesNo);
		}
	}

	/// <summary>
	/// With no changes, this only shows a message. While pieces are still unplaced, a plain save is
	/// refused. If the config allows saving editor state, a return-later dialog is offered instead.
	/// Only when every piece is placed is the save-and-exit confirmation shown.
	/// </summary>
	private void ShowDialogSaveAndReturn()
	{
		if (!_initialized)
			return;

		HideMarkerAndHint();

		RemoveChildTool();

		if (_atLeastOneActionWasMade)
		{
			if (_objects.Count > 0)
			{
				if (ConfigConstants.allow_save_editor_state == 0)
					ShowMessage(GlobalConstants.DialogStrings.NotAllObjectsPlaced, MessageDetailsType.Critical);
				else
					ShowMessageBox(GlobalConstants.DialogStrings.ReturnLaterTitle, GlobalConstants.DialogStrings.ReturnLaterMessage, FormMessageBoxParams.ReturnLater.ToString());

				return;
			}

			ShowMessageBox(GlobalConstants.DialogStrings.SaveAndExitTitle, GlobalConstants.DialogStrings.SaveAndExitMessage, FormMessageBoxParams.SaveAndExit.ToString());
		}
		else
		{
			ShowMessage(GlobalConstants.DialogStrings.NothingToSave, MessageDetailsType.Critical);
		}
	}

	private void ShowDialogExitWithoutSaving()
	{
		if (!_initialized)
			return;

		HideMarkerAndHint();

		RemoveChildTool();

		// Without changes there is nothing to lose, so it leaves at once without asking.
		if (_atLeastOneActionWasMade)
		{
			FormMessageBoxYesNo messageBox = FindForm<FormMessageBoxYesNo>();
			if (messageBox != null)
			{
				messageBox.SetMessage(GlobalConstants.DialogStrings.ExitWithouSavingTitle, GlobalConstants.DialogStrings.ExitWithouSavingMessage, FormMessageBoxParams.ExitWithoutSaving.ToString());
				ShowForm(messageBox);
			}
		}
		else
			ReturnWithoutSaving();
	}

	private void ShowDialogRemoveAll()
	{
		if (!_initialized)
			return;

		HideMarkerAndHint();

		RemoveChildTool();

		if (_currentMapObjectsCounter == 0)
		{
			ShowMessage(GlobalConstants.DialogStrings.NothingToRemove, MessageDetailsType.Critical);
			return;
		}

		// Without changes, everything is lifted at once without confirmation.
		if (_atLeastOneActionWasMade)
		{
			FormMessageBoxYesNo messageBox = FindForm<FormMessageBoxYesNo>();
			if (messageBox != null)
			{
				messageBox.SetMessage(GlobalConstants.DialogStrings.RemoveAllObjectsTitle, GlobalConstants.DialogStrings.RemoveAllObjectsMessage, FormMessageBoxParams.RemoveAllObjects.ToString());
				ShowForm(messageBox);
			}
		}
		else
			RemoveAllObjects();
	}

	/// <summary>
	/// Closes the dialog first, then runs the action named by the parameter. A parameter matching
	/// none of the four names only closes it. While a child tool is open, the click is ignored.
	/// </summary>
	private void YesHandler(object param)
	{
		if (!_initialized)
			return;

		if (ChildTool != null)
			return;

		NoHandler();

		string message = param.ToString();
		if (message == FormMessageBoxParams.ExitWithoutSaving.ToString())
			ReturnWithoutSaving();
		else if (message == FormMessageBoxParams.SaveAndExit.ToString())
			SaveAndReturnHandler();
		else if (message == FormMessageBoxParams.RemoveAllObjects.ToString())
			RemoveAllObjects();
		else if (message == FormMessageBoxParams.ReturnLater.ToString())
			ReturnLater();
	}

	private void NoHandler()
	{
		if (!_initialized)
			return;

		CloseForm(FindForm<FormMessageBoxYesNo>());
	}

	#endregion

	#region item click

	/// <summary>
	/// Starts placing a list entry. It takes the entry's first object, moves it to a suggested
	/// cell, points the camera at it and opens a SelectObjectTool on it. A wall continues from the
	/// last placed wall when one exists. Any other piece goes to the view centre, clamped to the
	/// buildable borders, and the wall chain is cleared.
	/// </summary>
	private void ItemClickedHandler(EditObjectData data)
	{
		if (!_initialized)
			return;

		ResetEraseMode();

		MapObject item = data.Objects[0];

		RemoveChildTool();

		Int2 newPos = null;

		if (item.GetObjectType() == MapObjectType.Wall && _currentPos != null)
		{
			newPos = View.GetNextWallPosition(_currentPos, _lastPosition);
			// When no next wall cell is found, a building position near the last wall is tried
			// instead.
			if (newPos == null)
				newPos = View.GetBuildingPosition(_currentPos, item.Width, item.Height);
		}
		else
		{
			newPos = GetCenterPosition();

			MapView.SetPositionWithinBuildableBorders(newPos);
			newPos = View.GetBuildingPosition(newPos, item.Width, item.Height);

			_currentPos = null;
			_lastPosition = null;
		}

		// If no position was found, the object keeps its current position.
		if (newPos != null)
			item.Position = newPos;

		item.MoveGameObjectToXZImmediate();

		View.MoveCameraToObj(item);

		AddSelectedTool(item);

		RefreshScrollEditObjectDataStates(data);
	}

	/// <summary>
	/// Every entry is reset to Normal, then only the given entry is marked Selected; null leaves
	/// all of them Normal.
	/// </summary>
	private void RefreshScrollEditObjectDataStates(EditObjectData selected)
	{
		ResetObjectsStates();

		if (selected != null)
			selected.State = EditWidgetState.Selected;

		RefreshObjectsScroll();
	}

	public void ResetObjectsStates()
	{
		for (int i = 0; i < _objects.Count; i++)
		{
			_objects[i].State = EditWidgetState.Normal;
		}
	}
	#endregion

	#region functions

	/// <summary>
	/// Lifts every editable object with cell updates, drone bay refresh and sound turned off for
	/// each one. RefreshAfterWorkingWithGroupOfObjects then does that work once. Objects already
	/// lifted are not counted again, because of the Contains check in MarkDeleted.
	/// </summary>
	private void RemoveAllObjects()
	{
		foreach (MapObject item in View.MapObjects.Values)
		{
			if (!item.PositionCanBeEdited())
				continue;

			MarkDeleted(item, false, false, false);
		}

		RefreshAfterWorkingWithGroupOfObjects();
	}

	private void RefreshAfterWorkingWithGroupOfObjects()
	{
		PlayRemoveSound();

		// Groups are appended in the order objects are lifted, so the list is re-sorted by each
		// group's sort attribute.
		_objects.Sort((l, r) => l.SortAttribute.CompareTo(r.SortAttribute));

		View.FillUnavailableMesh();

		ResetObjectsStates();

		RefreshObjectsScroll();

		RefreshSelectObjectHint(true);

		View.RefreshDroneBaysBuffs();
	}

	public void PlayRemoveSound()
	{
		MapView.PlaySound2D(string.Format("{0}.{1}", "buildings", "placed"));
	}

	private void CalculateTotalMapObjectsCount()
	{
		_currentMapObjectsCounter = 0;

		foreach (MapObject obj in View.MapObjects.Values)
		{
			if (!obj.PositionCanBeEdited())
				continue;

			_currentMapObjectsCounter++;
		}
	}

	private void RefreshObjectsScroll(bool ignoreScrollMoveToSelected = false)
	{
		FormBaseEditor baseEditor = FindForm<FormBaseEditor>();

		if (baseEditor != null)
		{
			baseEditor.RefreshScroll(_objects, ignoreScrollMoveToSelected);
		}
	}

	/// <summary>
	/// Moves one object from the map into the unplaced list, grouped by edit tag. A new group is
	/// created if the tag has none. The counter drops only if the object was not already in its
	/// group, so lifting the same object twice counts once. Decor and statues use their tag as the
	/// display name; other objects use the "Name" property, or an empty string when it is absent.
	/// The three flags let batch callers skip per-object cell updates, drone bay refresh and sound.
	/// </summary>
	public void MarkDeleted(MapObject item, bool updateUnavailableCells, bool refreshDronBay, bool playSound)
	{
		_atLeastOneActionWasMade = true;

		item.Deleted = true;
		item.UnderDroneBayBuff = false;//reset buff for destroyed dron bays

		bool isDecor = item.IsDecor() || item.IsStatue();

		string tag = item.GetEditTag();

		string objectName = isDecor ? tag : DictionaryUtils.GetValueOrDefault(item.Properties, "Name", string.Empty).ToString();

		EditObjectData data = _objects.Find(o => o.Tag == tag);

		if (data != null)
		{
			if (!data.Objects.Contains(item))
			{
				_currentMapObjectsCounter--;
				data.Objects.Add(item);
			}
		}
		else
		{
			_currentMapObjectsCounter--;
			_objects.Add(new EditObjectData(item, item.Code, item.ClassId, isDecor ? tag : string.Empty, (int)DictionaryUtils.GetValueOrDefault(item.Properties, "level", 0), objectName, tag, EditWidgetState.Normal, item.GetSortAttribute()));
		}

		// With nothing left on the map, erase mode has nothing to act on, so it is switched off.
		if (_currentMapObjectsCounter == 0)
		{
			ResetEraseMode();
		}

		SetYUpForFormSelectedObject();

		ControlRemoveAllButtonAvailability(_currentMapObjectsCounter > 0);

		ControlEraseModeButtonAvailability(_currentMapObjectsCounter > 0);

		ControlSaveButtonAvailability(_atLeastOneActionWasMade);

		View.RebuildMapObjectRemoved(item);

		if (updateUnavailableCells)
			View.UpdateUnavalableCells(item, item.ObjectId, item.Width, item.Height, item.Position, null, true, true, item.GetObjectType());

		if (refreshDronBay)
			View.RefreshDroneBaysBuffs();

		if (playSound)
			PlayRemoveSound();
	}

	/// <summary>
	/// Places the object at newPos and removes it from its list group, dropping the group when it
	/// becomes empty. The old position is passed to UpdateUnavalableCells together with the new
	/// one. With pickNext set, the next piece is started at once.
	/// </summary>
	public void PositionObject(MapObject item, Int2 newPos, bool pickNext, bool moveModelXZImmediate = false)
	{
		ResetEraseMode();

		_atLeastOneActionWasMade = true;

		// An object still on the map is first taken out of the map's structures, so that
		// RebuildMapObjectAdded below re-adds it at the new cell.
		if (!item.Deleted)
			View.RebuildMapObjectRemoved(item);

		Int2 oldPos = item.Position;

		item.Position = newPos;

		if (moveModelXZImmediate)
			item.MoveGameObjectToXZImmediate();

		MapObjectType objectType = item.GetObjectType();

		if (objectType == MapObjectType.Wall)
			_currentPos = newPos;
		else
			_currentPos = null;

		item.Deleted = false;

		string tag = item.GetEditTag();

		int dataIndex = _objects.FindIndex(o => o.Tag == tag);
		EditObjectData data = null;
		if (dataIndex != -1)
		{
			data = _objects[dataIndex];
			data.Objects.Remove(item);
			if (data.Objects.Count == 0)
				_objects.Remove(data);

			// The counter rises only when the object's tag has a group in the list.
			_currentMapObjectsCounter++;
		}

		if (_objects.Count == 0)
			SetZeroYForFormSelectedObject();


		ControlRemoveAllButtonAvailability(_currentMapObjectsCounter > 0);

		ControlEraseModeButtonAvailability(_currentMapObjectsCounter > 0);

		ControlSaveButtonAvailability(_atLeastOneActionWasMade);

		View.RebuildMapObjectAdded(item);

		View.UpdateUnavalableCells(item, item.ObjectId, item.Width, item.Height, item.Position, oldPos, false, true, item.GetObjectType());

		ResetObjectsStates();

		RefreshObjectsScroll();

		View.RefreshDroneBaysBuffs();

		if (item.GetObjectType() == MapObjectType.Wall)
			View.AdjustWall(item, false);

		if (pickNext)
			PickNextObj(dataIndex, data);

		if (objectType == MapObjectType.Wall)
			_lastPosition = newPos;
		else
			_lastPosition = null;
	}

	private void ControlRemoveAllButtonAvailability(bool enable)
	{
		FormBaseEditor baseEditor = FindForm<FormBaseEditor>();
		if (baseEditor != null)
			baseEditor.RemoveAllButtonEnableState = enable;
	}

	private void ControlSaveButtonAvailability(bool enable)
	{
		FormBaseEditor baseEditor = FindForm<FormBaseEditor>();
		if (baseEditor != null)
			baseEditor.SaveButtonEnableState = enable;
	}

	private void ControlEraseModeButtonAvailability(bool enable)
	{
		FormBaseEditor baseEditor = FindForm<FormBaseEditor>();
		if (baseEditor != null)
			baseEditor.EraseModeButtonEnableState = enable;
	}

	/// <summary>
	/// Chooses the piece to place next and starts it through ItemClickedHandler. It prefers the
	/// current group if it still has objects; otherwise it takes the group at startIndex, falling
	/// back to index 0. Example: the list holds A with 2 objects and B with 1. Placing B's only
	/// object removes B, leaving a count of 1. PickNextObj(1, B) finds B empty and index 1 out of
	/// range, so it picks A. Nothing happens when the list is empty.
	/// </summary>
	public void PickNextObj(int startIndex = -1, EditObjectData currentObj = null)
	{
		if (_objects.Count > 0)
		{
			EditObjectData data = null;
			if (currentObj != null && currentObj.Objects.Count > 0)
			{
				data = currentObj;
			}
			else
			{
				if (startIndex == -1 || _objects.Count <= startIndex)
				{
					startIndex = 0;
				}

				if (_objects.Count > startIndex && _objects[startIndex].Objects.Count > 0)
				{
					data = _objects[startIndex];
				}
			}

			if (data != null)
			{
				ItemClickedHandler(data);
			}
		}
	}
	#endregion

	/// <summary>
	/// The saved state is cleared on every call. _returnHomeClicked makes the world request and
	/// teardown run only once.
	/// </summary>
	private void ReturnWithoutSaving()
	{
		BaseEditorHelper.ResetSavedState();

		if (_returnHomeClicked)
			return;

		_returnHomeClicked = true;

		App.Instance.SendNeedWorldRequest(false);

		App.Instance.SetBlurScreen(GlobalConstants.LoadingTextStrings.ReturningHome);

		Destroy(false);
	}

	#region child tool

	/// <summary>
	/// The selected object is read before the base call drops the child tool, then refreshed
	/// through RefreshDeletedAndScroll.
	/// </summary>
	public override void RemoveChildTool(bool stopAllJobs = false)
	{
		MapObject selectedObj = null;
		if (ChildTool is SelectObjectTool)
			selectedObj = (ChildTool as SelectObjectTool).SelectedObject;

		base.RemoveChildTool(stopAllJobs);

		if (selectedObj != null)
			RefreshDeletedAndScroll(selectedObj);
	}

	public override void AddChildTool(ToolBase nextTool)
	{
		// Any open yes/no dialog is closed before the new child tool appears, and the select hint
		// stays hidden while a child tool is open.
		NoHandler();

		base.AddChildTool(nextTool);

		RefreshSelectObjectHint(false);
	}

	protected override void OnChildRemoved()
	{
		base.OnChildRemoved();

		FormSelectedObject formObject = FindForm<FormSelectedObject>();
		if (formObject != null)
		{
			RefreshScrollEditObjectDataStates(null);
		}

		RefreshSelectObjectHint(true);
	}
	#endregion

	/// <summary>
	/// Saves the current state so the edit can be resumed later, then leaves without sending any
	/// changes.
	/// </summary>
	private void ReturnLater()
	{
		SaveCurrentState();

		RemoveChildTool();

		App.Instance.SetBlurScreen(GlobalConstants.LoadingTextStrings.ReturningHome);

		App.Instance.SendNeedWorldRequest(false);

		Destroy(false);
	}

	/// <summary>
	/// Collects the x and y of each editable object whose position changed, keyed by object id, and
	/// sends them as one ApplyBaseEditAction stamped with _editStartedAt before leaving. With no
	/// changes, the saved state is cleared instead. The save-and-exit dialog that leads here is
	/// offered only while no pieces remain unplaced.
	/// </summary>
	private void SaveAndReturnHandler()
	{
		RemoveChildTool();

		Dictionary<int, Dictionary<string, int>> state = new Dictionary<int, Dictionary<string, int>>();

		foreach (MapObject item in View.MapObjects.Values)
		{
			if (!item.PositionCanBeEdited())
				continue;

			if (item.PositionHasChanged())
			{
				state.Add(item.ObjectId, new Dictionary<string, int>
					                        {
						                        { "x", item.Position.x },
						                        { "y", item.Position.y },
					                        });
			}
		}

		App.Instance.SetBlurScreen(GlobalConstants.LoadingTextStrings.ReturningHome);

		if (state.Count > 0)
		{
			// The state is saved locally before the action is executed and sent.
			SaveCurrentState();

			ApplyBaseEditAction applyAction = new ApplyBaseEditAction(state, _editStartedAt);

			applyAction.Execute(false, true);

			View.SendActions();
		}
		else
			BaseEditorHelper.ResetSavedState();

		App.Instance.SendNeedWorldRequest(false);

		Destroy(false);
	}

	protected override void Initialize()
	{
		GameCamera.Instance.raycastControl.OnRaycastHitCallback += OnRaycastHit;

		if (Feature.MapObjectHighlightUnderMouse())
			GameCamera.Instance.dragControl.OnMouseMoveCallback += ControlHighlightOnMouseMove;

		if (Feature.MapObjectHighlightUnderMouse())
			GameCamera.Instance.dragControl.OnMouseMoveCallback += ControlHighlightOnMouseMove;
	}

	protected override void UnsubscribeToEvents()
	{
		// Unsubscribing only happens while the camera singleton exists.
		if (GameCamera.isInstantinated)
		{
			GameCamera.Instance.raycastControl.OnRaycastHitCallback -= OnRaycastHit;

			GameCamera.Instance.dragControl.OnMouseMoveCallback -= ControlHighlightOnMouseMove;
		}

		if (GameCamera.isInstantinated)
		{
			GameCamera.Instance.raycastControl.OnRaycastHitCallback -= OnRaycastHit;

			GameCamera.Instance.dragControl.OnMouseMoveCallback -= ControlHighlightOnMouseMove;
		}
	}

	/// <summary>
	/// Handles map clicks. It turns the hit point into a grid cell and finds the editable object
	/// there. In erase mode it lifts that object and refreshes the list without scrolling to the
	/// selection; otherwise it toggles the object's selection.
	/// </summary>
	private void OnRaycastHit(Vector3 hit)
	{
		if (!_initialized)
			return;

		if (!CameraCallbacksCheck())
			return;

		Int2 pos = new Int2(hit.x, hit.z, true);

		MapObject item = FindObjectForPosition(pos);

		if (item == null || !item.PositionCanBeEdited())
			return;

		HideMarkerAndHint();

		if (_eraseModeSwitchOn)
		{
			MarkDeleted(item, true, true, true);
			RefreshObjectsScroll(true);
			RefreshSelectObjectHint(true);
		}
		else
			AddSelectedTool(item);
	}

	/// <summary>
	/// Clicking the object that is already selected closes its tool, so a second click deselects
	/// it. Any other object replaces the current child tool with a new SelectObjectTool in EditBase
	/// mode.
	/// </summary>
	private void AddSelectedTool(MapObject selectedObject)
	{
		if ((selectedObject == null && ChildTool != null && ChildTool is SelectObjectTool) || CheckSelectedObjectChildTool(selectedObject))
		{
			RemoveChildTool();

			RefreshDeletedAndScroll(selectedObject);
		}
		else if (selectedObject != null)
		{
			RemoveChildTool();

			SelectObjectTool tool = new SelectObjectTool(View, selectedObject, true, null, SelectMode.EditBase);
			tool.SetupTool();

			AddChildTool(tool);
		}
	}

	private bool CheckSelectedObjectChildTool(MapObject selectedObject)
	{
		return ChildTool != null && ChildTool is SelectObjectTool && (ChildTool as SelectObjectTool).SelectedObject == selectedObject;
	}

	/// <summary>
	/// Assigns Position and Deleted their own values so their setters run again, then refreshes the
	/// list without scrolling to the selection. Position is reassigned only for objects still on
	/// the map.
	/// </summary>
	public void RefreshDeletedAndScroll(MapObject obj = null)
	{
		if (obj != null)
		{
			if (!obj.Deleted)
				obj.Position = obj.Position;

			obj.Deleted = obj.Deleted;
		}

		RefreshObjectsScroll(true);
	}

	/// <summary>
	/// Empties the list, clears the change and erase flags, recounts editable objects and sets the
	/// starting button states. When a saved edit is to be restored, a loading coroutine runs and
	/// sets _initialized when it ends. Otherwise any saved edit is discarded, the tap hint is
	/// shown, autosave starts and the tool is ready at once.
	/// </summary>
	private void InitializeValues()
	{
		_objects.Clear();

		RefreshObjectsScroll();

		_atLeastOneActionWasMade = false;

		_eraseModeSwitchOn = false;

		UpdateEraseButtonSwitchState();

		CalculateTotalMapObjectsCount();

		RefreshSelectObjectHint(false);

		ControlRemoveAllButtonAvailability(true);

		ControlEraseModeButtonAvailability(true);

		ControlSaveButtonAvailability(false);

		if (_tryToLoadLastState)
		{
			BeginLoadingState();
		}
		else
		{
			BaseEditorHelper.ResetSavedState();

			ShowMarkerAndHint();

			BeginSaveStateJob();

			_initialized = true;
		}
	}

	private void BeginLoadingState()
	{
		GUIBehaviour.Instance.ShowLoadingWithMessage();
		_loadingStateJob = new Job(LoadingStateRoutine());
	}

	/// <summary>
	/// Restores a saved edit. For each entry whose key parses to a map object id, it moves the
	/// object to the saved x and y. The object is then lifted if it was saved as deleted, or if
	/// saving editor state is disabled. Values that are not dictionaries, such as the start time,
	/// are skipped. Once a frame has run longer than MAX_FRAME_LOADING_STATE_TIME, it yields and
	/// restarts the timer.
	/// </summary>
	private IEnumerator LoadingStateRoutine()
	{
		if (GUIBehaviour.Instance != null)
			GUIBehaviour.Instance.ShowLoadingWithMessage();

		Dictionary<string, object> editState = BaseEditorHelper.GetBaseEditState();

		Dictionary<string, object>.Enumerator iter = editState.GetEnumerator();
		KeyValuePair<string, object> current;

		float frameStart = Time.realtimeSinceStartup;

		MapObject gameObject;
		Dictionary<string, object> dict;
		int x;
		int y = 0;
		bool deleted;

		Int2 pos = null;

		// Used as the edit start time when the saved state has none.
		int downloadStarted = MonoSingleton<SyncQueue>.Instance.serverTimeSec;

		float frameTime;

		while (iter.MoveNext())
		{
			current = iter.Current;

			if (current.Value is Dictionary<string, object>)
			{
				if (int.TryParse(current.Key.ToString(), out x))
				{
					if (View.MapObjects.ContainsKey(x))
					{
						gameObject = View.MapObjects[x];

						dict = current.Value as Dictionary<string, object>;
						pos = new Int2();

						if (dict.ContainsKey("x"))
							int.TryParse(dict["x"].ToString(), out x);

						if (dict.ContainsKey("y"))
							int.TryParse(dict["y"].ToString(), out y);

						if (dict.ContainsKey("deleted"))
							deleted = bool.Parse(dict["deleted"].ToString());
						else
							deleted = false;

						gameObject.Position = new Int2(x, y);
						
						// Pieces saved as removed are taken back into the list here.
						if (ConfigConstants.allow_save_editor_state == 0 || deleted)
							MarkDeleted(gameObject, false, false, false);
					}
				}
			}

			frameTime = Time.realtimeSinceStartup - frameStart;

			if (frameTime > MAX_FRAME_LOADING_STATE_TIME)
			{
				yield return null;

				frameStart = Time.realtimeSinceStartup;
			}
		}

		// The save keeps the edit's start time under the state key (see SaveCurrentState).
		int creationTime = (int)DictionaryUtils.GetValueOrDefault(editState, BaseEditorHelper.BASE_EDITOR_STATE_KEY, 0);

		// A missing or zero start time falls back to the time loading began.
		if (creationTime > 0)
			_editStartedAt = creationTime;
		else
			_editStartedAt = downloadStarted;

		// The 1000L literal makes the millisecond product a long, so large second counts do not
		// overflow int.
		MonoSingleton<SyncQueue>.Instance.UpdateServerTime(_editStartedAt * 1000L);

		// One batch refresh covers all the lifts above, which ran with refresh, cell updates and
		// sound turned off.
		RefreshAfterWorkingWithGroupOfObjects();

		BaseEditorHelper.ResetSavedState();

		if (GUIBehaviour.Instance != null)
			GUIBehaviour.Instance.HideLoadingWithMessage();

		_initialized = true;
	}

	/// <summary>
	/// The hint is shown only when requested, when no child tool is open and when unplaced pieces
	/// remain.
	/// </summary>
	public void RefreshSelectObjectHint(bool enable = true)
	{
		SetSelectObjectHint(enable && ChildTool == null && _objects.Count > 0);
	}

	//scroll hint
	private void SetSelectObjectHint(bool enable)
	{
		FormBaseEditor baseEditor = FindForm<FormBaseEditor>();
		if (baseEditor == null)
			return;

		baseEditor.SetSelectObjectHint(enable);
	}

	private void ShowMarkerAndHint()
	{
		FormBaseEditor baseEditor = FindForm<FormBaseEditor>();
		if (baseEditor == null)
			return;

		baseEditor.SetTapHereActive(true);

		DirectMarker(baseEditor.ArrowPointer, CursorMarkerDirection.South);
	}

	private void HideMarkerAndHint()
	{
		CloseMarkerForm();

		FormBaseEditor baseEditor = FindForm<FormBaseEditor>();
		if (baseEditor == null)
			return;

		baseEditor.SetTapHereActive(false);
	}

	/// <summary>
	/// _isDestroying makes a repeated call do nothing. The loading and autosave jobs are stopped
	/// first, so they cannot run during teardown. The scroll is refreshed with the now empty list
	/// only if the BuilderMapView is not itself being destroyed.
	/// </summary>
	public override void Destroy(bool stopAllJobs = false)
	{
		if (_isDestroying)
			return;

		JobHelper.kill_job(_loadingStateJob);

		JobHelper.kill_job(_saveStateJob);

		_objects.Clear();

		BuilderMapView builderMapView = View as BuilderMapView;
		if (builderMapView != null && !builderMapView.Destroying)
			RefreshObjectsScroll();

		base.Destroy(stopAllJobs);

		EditObjectData.ClearIconsPool();
	}

	#region save state

	/// <summary>
	/// Records the start time from server time, kills any earlier autosave job and starts a new
	/// one.
	/// </summary>
	private void BeginSaveStateJob()
	{
		_editStartedAt = MonoSingleton<SyncQueue>.Instance.serverTimeSec;

		JobHelper.kill_job(_saveStateJob);

		_saveStateJob = new Job(SaveStateRoutine());
	}

	/// <summary>
	/// Checks real time once per frame and calls SaveCurrentState every SAVE_INTERVAL seconds.
	/// timeDiff is reset to 0 after each save, so the loop never ends by itself and runs until the
	/// job is killed.
	/// </summary>
	private IEnumerator SaveStateRoutine()
	{
		float startedAt = Time.realtimeSinceStartup;
		float timeDiff = Time.realtimeSinceStartup - startedAt;

		while (timeDiff < SAVE_INTERVAL)
		{
			yield return null;

			timeDiff = Time.realtimeSinceStartup - startedAt;

			if (timeDiff >= SAVE_INTERVAL)
			{
				timeDiff = 0;

				startedAt = Time.realtimeSinceStartup;

				SaveCurrentState();
			}
		}
	}

	/// <summary>
	/// Does nothing before the first change. Otherwise it writes x, y and deleted for every
	/// editable object, keyed by object id as a string, plus the edit start time, and hands the
	/// dictionary to BaseEditorHelper. LoadingStateRoutine reads the object entries back in this
	/// layout.
	/// </summary>
	private void SaveCurrentState()
	{
		if (!_atLeastOneActionWasMade)
			return;

		if (_state == null)
			_state = new Dictionary<string, object>();

		Dictionary<string, object> dict;

		foreach (MapObject item in View.MapObjects.Values)
		{
			if (!item.PositionCanBeEdited())
				continue;

			dict = new Dictionary<string, object>
					       {
						       { "x", item.Position.x },
						       { "y", item.Position.y },
						       { "deleted", item.Deleted }
					       };

			_state[item.ObjectId.ToString()] = dict;
		}

		_state["base_editor_state"] = _editStartedAt;

		BaseEditorHelper.SaveBaseEditState(_state);
	}
	#endregion

	/// <summary>
	/// Closes any child tool first. If the yes/no dialog is showing, back closes it; otherwise back
	/// starts the save-and-return flow.
	/// </summary>
	public override void BackHandler()
	{
		RemoveChildTool();

		FormMessageBoxYesNo messageBoxYesNo = FindForm<FormMessageBoxYesNo>();

		if (messageBoxYesNo != null && messageBoxYesNo.Widget.Active)
			NoHandler();
		else
			ShowDialogSaveAndReturn();
	}
}
