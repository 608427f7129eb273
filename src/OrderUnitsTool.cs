/*
 * Drives the unit-ordering form for one factory map object, wiring its buttons to order, cancel,
 * finish-now, reinforce and info actions and filling it from the factory's state. The builder
 * timer, the factory's AtChanged event and completed actions all funnel into UpdateForm, which
 * also rebuilds the tutorial help text. While a child tool is open, timer and AtChanged refreshes
 * are skipped; when the child goes away, the form is shown again and refreshed. Swipes or switch
 * buttons close the form with an animation, and once it has closed, a select tool and a new order
 * tool open for the neighbouring factory in the view's list.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using PureGUI;

public class OrderUnitsTool : ToolBase
{
	public static Type[] ToolForms = {
        typeof(FormOrderUnits)
    };

	/// <summary>
	/// Guards CloseClickedHandler so Destroy is requested once even if close is clicked again.
	/// </summary>
	private bool _closeClicked;

	/// <summary>
	/// Set by UpdateForm from the finish-now action's first error; when true, finish-now is marked
	/// unavailable on the form.
	/// </summary>
	private bool _militaryBaseIsFull;
	/// <summary>
	/// True when the factory reports it cannot produce; order clicks then show a message instead of
	/// creating an action.
	/// </summary>
	private bool _lineIsFull;
	/// <summary>
	/// Null when the object passed in is not a FactoryBuilderMapObject; CheckMarker and
	/// UpdateOrderUnitsForm then do nothing.
	/// </summary>
	private FactoryBuilderMapObject _factoryObject;

	public OrderUnitsTool(MapView view, MapObject factoryObject)
		: base(view, true)
	{
		CameraCallbacksHere = true;
		_factoryObject = factoryObject as FactoryBuilderMapObject;
	}

	public override void CheckMarker()
	{
		if (_isDestroying)
		{
			return;
		}

		// Highlighting and the tutorial hint run only once the library processor exists and allows
		// this factory's id.
		if (ClassSingleton<LibProcessor>.isInstantinated && _factoryObject != null && ClassSingleton<LibProcessor>.get.CheckAllowedId(_factoryObject.ObjectId))
		{
			EnableHighlight(FindForm<FormOrderUnits>(), false);
			UpdateTutorialHelpMessage();
		}
	}

	public override void AddChildTool(ToolBase nextTool)
	{
		base.AddChildTool(nextTool);
		// The marker form is closed while a child tool is in front; the child then checks its own
		// marker.
		CloseMarkerForm();

		nextTool.CheckMarker();
	}

	protected override void OnChildRemoved()
	{
		// No refresh while the builder view itself is being torn down.
		if ((View as BuilderMapView).Destroying)
		{
			return;
		}

		// A child's removal either closes this tool or brings the form back, refreshes it and
		// re-checks the marker before the base handling.
		if (CloseClicked)
		{
			CloseClickedHandler();
		}
		else
		{
			ShowForm(FindForm<FormOrderUnits>());
			UpdateFormAndQueue();
			CheckMarker();
			base.OnChildRemoved();
		}
	}

	private void UpdateOrderUnitsForm()
	{
		if (_factoryObject == null)
		{
			return;
		}
		FormOrderUnits formOrderUnits = FindForm<FormOrderUnits>();
		if (formOrderUnits != null)
		{
			// A missing level reads as 0; the cast expects the stored value to be a boxed int.
			formOrderUnits.FactoryLevel = (int)DictionaryUtils.GetValueOrDefault(_factoryObject.Properties, "level", 0);
			formOrderUnits.NewFactory = _factoryObject.NewFactory;
			formOrderUnits.FactoryIsUpgrading = (_factoryObject.ObjState is BuildingProcessState);
			Dictionary<string, UnitDetails> units = AllUnits.GetAllUnits();
			List<UnitDetails> classUnits = new List<UnitDetails>();
			foreach (KeyValuePair<string, UnitDetails> item in units)
			{
				// Every unit is first marked unavailable so no flag from an earlier refresh
				// carries over; only units whose Classes include "units" are listed.
				item.Value.Available = false;
				if (Array.IndexOf(item.Value.Classes, "units") != -1)
				{
					classUnits.Add(item.Value);
				}
			}
			// Then each code the factory can build is marked available; codes with no entry in the
			// unit table are skipped.
			List<string> canBuild = _factoryObject.GetCanBuildUnits();
			foreach (string item2 in canBuild)
			{
				UnitDetails ud = DictionaryUtils.GetValueOrDefault(units, item2, null);
				if (ud == null)
				{
					continue;
				}
				ud.Available = true;
			}
			formOrderUnits.AvailableUnits = classUnits;
			formOrderUnits.maxUnits = _factoryObject.GetLimit();
			formOrderUnits.CreateOrderItems();
			UpdateForm();
			formOrderUnits.UpdateQueueIcons(false);
		}
	}

	public override void AddForm(string type)
	{
		if (type == typeof(FormOrderUnits).Name)
		{
			FormOrderUnits form = MonoSingleton<GUIBehaviour>.get.FindForm<FormOrderUnits>();
			form.OnItemClickedCallback += OrderClickedHandler;
			form.OnItemInfoClickedCallback += InfoClickedHandler;
			form.OnCloseClickedCallback += CloseClickedHandler;
			form.OnItemRemoveCallback += RemoveClickedHandler;
			form.OnFinishClickedCallback += FinishNowHandler;
			form.OnReinforceClickedCallback += ReinforceHandler;
			form.OnBackClickedCallback += BackClickedHandler;
			form.ShowSpaceportCallback += ShowSpaceportHandler;
			if (_factoryObject != null)
			{
				// Removing before adding keeps a single subscription, since Initialize may already
				// have added the same handler.
				_factoryObject.AtChanged -= AtChangedHandler;
				_factoryObject.AtChanged += AtChangedHandler;
			}
			Forms.Add(form);
			// The factory switcher is offered only after the tutorial and when the view has more
			// than one factory.
			form.ShowSwitchGroup = ClassSingleton<LibModel>.get.TutorialCompleted() && View.Factories.Count > 1;
			// Switch and swipe handlers are hooked later, when the snapshot layer reports its
			// animation done.
			PureCamera.SnapshotLayer.CreateAnimationComplete += OnWidgetAnimationComplete;
			ShowForm(form);
			UpdateOrderUnitsForm();
		}
	}
	
	private void OnWidgetAnimationComplete(object obj)
	{
		// During the tutorial the factory switcher and swipes stay unhooked.
		if (!ClassSingleton<LibModel>.get.TutorialCompleted())
		{
			return;
		}
		FormOrderUnits orderForm = MonoSingleton<GUIBehaviour>.get.FindForm<FormOrderUnits>();
		
		if (orderForm == null)
		{
			return;
		}
		orderForm.OnSwitchNext += SelectNext;
		orderForm.OnSwitchPrev += SelectPrevious;
		PureCamera.Instance.Gesture.OnSwipe += OnSwipeGesture;
	}

	public override void AddAllForms()
	{
		AddForm(typeof(FormOrderUnits).Name);
	}

	public override void RemoveAllForms()
	{
		FormOrderUnits form = FindForm<FormOrderUnits>();
		if (form != null)
		{
			form.OnItemClickedCallback -= OrderClickedHandler;
			form.OnItemInfoClickedCallback -= InfoClickedHandler;
			form.OnCloseClickedCallback -= CloseClickedHandler;
			form.OnItemRemoveCallback -= RemoveClickedHandler;
			form.OnFinishClickedCallback -= FinishNowHandler;
			form.OnReinforceClickedCallback -= ReinforceHandler;
			form.OnBackClickedCallback -= BackClickedHandler;
			form.ShowSpaceportCallback -= ShowSpaceportHandler;
			form.OnSwitchNext -= SelectNext;
			form.OnSwitchPrev -= SelectPrevious;

			// Covers a Select that closed the form but whose close callback has not run yet.
			form.MotionBehaviour.WidgetClosed -= MotionClosedHandle;
		}
	}

	private void ShowSpaceportHandler()
	{
		// Nothing is highlighted when the factory has no military base.
		if (_factoryObject.MilitarBase == null)
		{
			return;
		}
		HighlightObject(60100, "upgrade", _factoryObject.MilitarBase.GameObject, _factoryObject.MilitarBase);
	}

	private void ReinforceHandler()
	{
		ReinforcementTool tut = new ReinforcementTool(View, _factoryObject.GetReinforceCostAndTime(), false);
		tut.SetupTool();
		AddChildTool(tut);
	}
	
	protected override void Initialize()
	{
		(View as BuilderMapView).BuilderTimer += BuilderTimerHandler;
		// Any completed research closes this tool.
		View.ResearchCompleted += ResearchCompletedHandler;
		if (_factoryObject != null)
		{
			_factoryObject.AtChanged += AtChangedHandler;
		}
	}

	protected override void UnsubscribeToEvents()
	{
		(View as BuilderMapView).BuilderTimer -= BuilderTimerHandler;
		View.ResearchCompleted -= ResearchCompletedHandler;
		// Gesture and snapshot handlers are removed only when those camera objects exist.
		if (PureCamera.IsInstantiated && PureCamera.Instance.Gesture != null)
		{
			PureCamera.Instance.Gesture.OnSwipe -= OnSwipeGesture;
		}
		if (PureCamera.IsSnapshotLayerInstantiated)
		{
			PureCamera.SnapshotLayer.CreateAnimationComplete -= OnWidgetAnimationComplete;
		}
		_factoryObject.AtChanged -= AtChangedHandler;
	}

	private void ResearchCompletedHandler()
	{
		Destroy(false);
	}

	private void BackClickedHandler()
	{
		UpdateForm();
	}

	private void FinishNowHandler()
	{
		FinishProductionNow action = new FinishProductionNow(_factoryObject.Code, _factoryObject.State, _factoryObject.ObjectId);
		// The action runs only through an active MainBuilderTool, with UpdateFormAndQueue passed
		// as its callback; with any other active tool the click does nothing.
		if (View.ActiveTool is MainBuilderTool)
		{
			(View.ActiveTool as MainBuilderTool).ExecuteActionWithChecksAndPrompts(action, UpdateFormAndQueue, null);
		}
	}

	protected override void BuilderTimerHandler()
	{
		// While a child tool is open, timer ticks leave the hidden form alone.
		if (ChildTool != null)
		{
			return;
		}
		UpdateForm();
	}

	private void UpdateForm()
	{
		FormOrderUnits form = FindForm<FormOrderUnits>();
		if (form != null)
		{
			View.SendActions(true);
			// The limit counts as full only on exact equality, e.g. 10 of 10; the spaceport group
			// also needs the tutorial done and a military base that is not upgrading and has the
			// "upgradeable" class.
			bool unitLimitIsFull = _factoryObject.Total() == _factoryObject.GetLimit();
			bool shipyardAvailable =
				!(_factoryObject.MilitarBase.ObjState is BuildingProcessState) &&
				!(Array.IndexOf(_factoryObject.MilitarBase.Classes, "upgradeable") == -1);
			form.SetSpaceportGroup(ClassSingleton<LibModel>.get.TutorialCompleted() && unitLimitIsFull && shipyardAvailable);

            form.Reinforce = _factoryObject.GetReinforce();
			// Any pending reinforcement switches the training panel to reinforce mode, showing its
			// time and cost instead of production time and spice.
			bool reinforceAvailable = form.Reinforce.Count > 0;
			form.TrainingGroupMode = (reinforceAvailable 
				? FormOrderUnits.TrainingPanelMode.Reinforce 
				: FormOrderUnits.TrainingPanelMode.Production);
			_lineIsFull = !_factoryObject.CanProduce();
			// The finish-now action is executed here so its result can fill the form: a non-empty
			// result whose first error mentions a full military base disables finish-now, and its
			// TotalTime and SpiceNeeded feed the production panel.
			FinishProductionNow action = new FinishProductionNow(_factoryObject.Code, _factoryObject.State, _factoryObject.ObjectId);
            string res = action.Execute(true, true, true, true);
			_militaryBaseIsFull = (!string.IsNullOrEmpty(res) && action.GetFirstError().ContainsValue("military base is full"));
			form.finishNowAvailable = !_militaryBaseIsFull;
			ReinforceData reinforceData = _factoryObject.GetReinforceCostAndTime();
			if (reinforceAvailable)
			{
				form.TotalTime = reinforceData.Time;
				form.ArmyReinforcementCost = reinforceData.ReinforceCost;
			}
			else
			{
				// Negative totals are shown as 0.
				form.TotalTime = action.TotalTime > 0
					? action.TotalTime
					: 0;
				form.spiceNeeded = action.SpiceNeeded;
			}
			form.FactoryId = _factoryObject.ObjectId;
			form.at = _factoryObject.At;
			form.currentUnits = _factoryObject.GetCurrentUnits();
			form.maxUnitsLimit = _factoryObject.GetLimit();
			form.UnitsInQueue = OrderAction.UnitsInQueue(_factoryObject.ObjectId);
			form.Line = _factoryObject.Line();
			// The factory counts as stopped only when the model value is exactly 1.
			form.stopped = ClassSingleton<LibModel>.get.Get("map", _factoryObject.ObjectId.ToString(), "stopped") == 1;
			form.Boosted = _factoryObject.BoostTill > 0;
			form.BoostAmp = _factoryObject.GetBuffedProperty("boost_amp", 1);
			form.UpdateWidgets();
			
			UpdateTutorialHelpMessage();
		}
	}

	private void UpdateTutorialHelpMessage()
	{
		// The help text is shown only when a marker form exists and the tutorial is not completed.
		if (_markerForm == null)
		{
			return;
		}
		if (ClassSingleton<LibModel>.get.TutorialCompleted())
		{
			return;
		}
		int currentUnits = _factoryObject.GetCurrentUnits();
		int maxUnits = _factoryObject.GetLimit();
		// For 3 of 10 units the text is the tutorial message, a blank line, then "3/10"; at or
		// above the limit an empty string is passed.
		string message = currentUnits < maxUnits 
		                 ? string.Format("{0}{1}{2}/{3}", GlobalConstants.FormOrderUnitsConstants.OrderUnitsTutorialMessage, "\n\n", currentUnits, maxUnits)
		                 : string.Empty;
		_markerForm.ShowTutorialHelpText(message, true, null);
	}
	
	/// <summary>
	/// The object parameter lets this serve as an action callback; it refreshes the form, then its
	/// queue icons.
	/// </summary>
	private void UpdateFormAndQueue(object param = null)
	{
		FormOrderUnits form = FindForm<FormOrderUnits>();
		if (form != null)
		{
			UpdateForm();
			form.UpdateQueueIcons(false);
		}
	}

	public void OrderClickedHandler(object class_)
	{
		if (_lineIsFull)
		{
			ShowMessage(GlobalConstants.FactoryStrings.LineIsFull, MessageDetailsType.Normal);
			return;
		}
		// The clicked item carries the unit class as text; int.Parse throws if it is not a number.
		OrderAction action = new OrderAction(_factoryObject.Code, _factoryObject.State, _factoryObject.ObjectId,
			int.Parse(class_.ToString()));
		if (View.ActiveTool is MainBuilderTool)
		{
			(View.ActiveTool as MainBuilderTool).ExecuteActionWithChecksAndPrompts(action, UpdateFormAndQueue, null);
		}
	}

	public void InfoClickedHandler(object class_)
	{
		FormOrderUnits form = FindForm<FormOrderUnits>();
		if (form == null)
		{
			return;
		}
		// The code comes from the user's upgrades for this class; when the model returns 0 it
		// falls back to class + 1, e.g. class "5" gives 6.
		int code = ClassSingleton<LibModel>.get.Get("user", "upgrades",
			class_.ToString());
		if (code == 0)
		{
			code = int.Parse(class_.ToString()) + 1;
		}
		// Any existing child is replaced by the info tool and the order form is closed while it
		// shows; OnChildRemoved brings the form back.
		RemoveChildTool(false);
		UpgradeBuildingTool tut = new UpgradeBuildingTool(View, null, UpgradeBuildingTool.OpenMode.UnitPerkInfo, code);
		tut.SetupTool();
		AddChildTool(tut);
		CloseForm(FindForm<FormOrderUnits>());
	}

	private void RemoveClickedHandler(object index)
	{
		// The index arrives boxed and must be an int; the form is refreshed only when
		// ExecuteAction reports success.
		CancelUnitAction action = new CancelUnitAction(_factoryObject.Code, _factoryObject.State, _factoryObject.ObjectId, (int)index);
		if (ExecuteAction(action, true))
		{
			UpdateFormAndQueue();
		}
	}

    /// <summary>
    /// Set from outside; when true, OnChildRemoved closes this tool instead of showing the form
    /// again.
    /// </summary>
    public bool CloseClicked;

	public void CloseClickedHandler()
	{
		if (_closeClicked)
		{
			return;
		}
		_closeClicked = true;
		Destroy(false);
	}

	private void AtChangedHandler()
	{
		// As with the timer, factory changes are ignored while a child tool is in front.
		if (ChildTool != null)
		{
			return;
		}
		UpdateFormAndQueue();
	}

#region Selecting

	private void SelectNext()
	{
		// With one factory or none there is nothing to switch to; next uses the inverted motion
		// curve, previous the normal one.
		if (View.Factories.Count <= 1)
		{
			return;
		}
		if (PureCamera.IsSnapshotLayerInstantiated)
		{
			PureCamera.SnapshotLayer.UseMotionCurve = MotionCurveMethod.Inverted;
		}
		Select(1);
	}

	private void SelectPrevious()
	{
		if (View.Factories.Count <= 1)
		{
			return;
		}
		if (PureCamera.IsSnapshotLayerInstantiated)
		{
			PureCamera.SnapshotLayer.UseMotionCurve = MotionCurveMethod.Normal;
		}
		Select(-1);
	}

	private void OnSwipeGesture(SwipeType swipeType)
	{
		if (ChildTool != null)
		{
			return;
		}
		
		FormOrderUnits orderForm = FindForm<FormOrderUnits>();
		
		if (orderForm == null)
		{
			return;
		}
		
		// Left swipes go to the next factory, right swipes to the previous; other swipe types are
		// ignored.
		switch (swipeType)
		{
			case SwipeType.Left:
				SelectNext();
				break;
			case SwipeType.Right:
				SelectPrevious();
				break;
		}
	}

	/// <summary>
	/// Direction of the pending switch, +1 or -1, read by MotionClosedHandle after the close
	/// animation.
	/// </summary>
	private int selectDirection;
	/// <summary>
	/// Blocks overlapping switches until MotionClosedHandle has opened the next factory's tools.
	/// </summary>
	private bool isSelecting;
	private void Select(int direction)
	{
		// The swipe handler is dropped first; the new OrderUnitsTool hooks its own once its form
		// has animated in.
		if (PureCamera.IsInstantiated && PureCamera.Instance.Gesture != null)
		{
			PureCamera.Instance.Gesture.OnSwipe -= OnSwipeGesture;
		}
		if (isSelecting)
		{
			return;
		}
		isSelecting = true;
		selectDirection = direction;
		// The switch continues only if the form has a motion behaviour, whose WidgetClosed event
		// runs MotionClosedHandle when the close animation ends.
		if (View.Factories.Count > 0 && View.ActiveTool != null)
		{
			FormOrderUnits orderForm = FindForm<FormOrderUnits>();
			if (orderForm != null)
			{
				if (orderForm.MotionBehaviour != null)
				{
					orderForm.MotionBehaviour.WidgetClosed += MotionClosedHandle;
					CloseForm(orderForm);
				}
			}
		}
	}

	void MotionClosedHandle(object sender)
	{
		PureWidget widget = sender as PureWidget;
		widget.MotionBehaviour.WidgetClosed -= MotionClosedHandle;
		ToolBase tool = View.ActiveTool;
		tool.RemoveChildTool(false);
		// The index wraps both ways: with 3 factories, -1 from index 0 gives -1 and wraps to 2,
		// and +1 from index 2 gives 3 % 3 = 0.
		int index = tool.GetToolView().Factories.IndexOf(_factoryObject);
		index += selectDirection;
		if (index < 0)
		{
			index = tool.GetToolView().Factories.Count - 1;
		}
		else
		{
			index %= tool.GetToolView().Factories.Count;
		}
		MapObject item = tool.GetToolView().Factories[index];
		// A select tool for the new factory becomes the active tool's child, and the new order
		// tool is nested under that select tool.
		SelectObjectTool tut = new SelectObjectTool(tool.GetToolView(), item, false, null, SelectMode.Normal);
		tut.SetupTool();
		tool.AddChildTool(tut);
		if (PureCamera.IsSnapshotLayerInstantiated)
		{
			PureCamera.SnapshotLayer.UseMotionCurve =
				selectDirection == 1 ? MotionCurveMethod.UsedForDisplay : MotionCurveMethod.UsedForHide;
		}

		OrderUnitsTool orderTut = new OrderUnitsTool(tool.GetToolView(), item);
		orderTut.SetupTool();
		tool.ChildTool.AddChildTool(orderTut);
		isSelecting = false;
	}
	
#endregion

	public override void Destroy(bool stopAllJobs = false)
	{
		// Calls after destruction has begun do nothing; the marker form is closed before the base
		// teardown.
		if (_isDestroying)
		{
			return;
		}
		CloseMarkerForm();
		base.Destroy(stopAllJobs);
	}
}
