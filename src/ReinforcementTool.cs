/*
 * Runs a reinforcement, either reordering units at factories or recharging the ship's energy,
 * after a confirmation form. The form lists the units and an optional energy entry from
 * ReinforceData; pressing reinforce checks each cost against the user's resources and, when short,
 * prompts a spice purchase through the MainBuilderTool whose callback repeats the whole check.
 * Once all costs pass, a Job runs a coroutine that issues orders for one factory or for every new
 * unit factory, spreading the work over frames and showing a progress box when it runs long. The
 * coroutine sends the actions and destroys the tool, and _reinforceStarted blocks further presses
 * and closing meanwhile.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ReinforcementTool : ToolBase
{
	public bool CloseClicked = false;
	public ReinforcementTool(MapView view, ReinforceData reinforceData, bool ship = false) : base(view)
	{
		_reinforceData = reinforceData;
		_ship = ship;
	}
	
	public static Type[] ToolForms = new Type[]{
		typeof(FormReinforceConfirmation),
		typeof(FormMessageBox)
	};
	
	private ReinforceData _reinforceData;
	private bool         _ship;
	/// <summary>
	/// Set when a reinforcement job starts; after that CloseHandler and ReinforceHandler do
	/// nothing.
	/// </summary>
	private bool         _reinforceStarted = false;
	/// <summary>
	/// Slow batches that ReinforceAllRoutine can yield before it shows the progress box.
	/// </summary>
	private int FRAMES_BEFORE_SHOWING_MSGBOX = 5;
	/// <summary>
	/// Per-frame time budget, half the target frame time; a target of 1/30 s gives about 16.7 ms.
	/// </summary>
	private float _reinforceTimePerFrame = GlobalConstants.TargetFrameTime() / 2;
	
	/// <summary>
	/// At most one of each runs; both are killed before a new job starts and on Destroy.
	/// </summary>
	private Job _reinforceAllJob;
	private Job _reinforceJob;
	
	protected override void Initialize()
	{}
	
	protected override void UnsubscribeToEvents()
	{}
	
	public override void AddForm(string type)
	{
		if (type == typeof(FormReinforceConfirmation).Name)
		{
			var form = GUIBehaviour.Instance.FindForm<FormReinforceConfirmation>();
			Forms.Add (form);
			form.OnCloseClickedCallback += CloseHandler;
			form.OnReinforceClickedCallback += ReinforceHandler;
			form.OnChangeClickedCallback += ChangeUnitsHandler;
			InitReinforceConfirmationForm();
		} else if (type == typeof(FormMessageBox).Name) {
			var formOk = GUIBehaviour.Instance.FindForm<FormMessageBox>();
			formOk.OnClose   += CloseMessageBoxHandler;
			formOk.OnOk += CloseMessageBoxHandler;
			Forms.Add(formOk);
		} else if (type == typeof(FormBuyForSpice).Name) {
			var formBuy = GUIBehaviour.Instance.FindForm<FormBuyForSpice>();
			formBuy.OnCloseClickedCallback += CloseFormBuyForSpiceHandler;
			Forms.Add(formBuy);
		}
	}
	
	public override void AddAllForms()
	{
		AddForm(typeof(FormReinforceConfirmation).Name);
		AddForm(typeof(FormMessageBox).Name);
		AddForm(typeof(FormBuyForSpice).Name);
	}
	
	public override void RemoveAllForms()
	{
		var form = FindForm<FormReinforceConfirmation>();
		if (form != null)
		{
			form.OnCloseClickedCallback -= CloseHandler;
			form.OnReinforceClickedCallback -= ReinforceHandler;			
			form.OnChangeClickedCallback -= ChangeUnitsHandler;
		}		
		
		var formOk = FindForm<FormMessageBox>();
		if (formOk != null)
		{
			formOk.OnOk -= CloseMessageBoxHandler;
			formOk.OnClose -= CloseMessageBoxHandler;
		}
		var formBuy = FindForm<FormBuyForSpice>();
		if (formBuy != null) {
			formBuy.OnCloseClickedCallback -= CloseFormBuyForSpiceHandler;
		}
	}
	
	private void ChangeUnitsHandler()
	{
		// Works only under a SelectObjectTool: it resets the selected factory's reinforce setup,
		// sends it if it executed, and reopens the order view.
		var tool = ParentTool as SelectObjectTool;
		if (null != tool)
		{
			var obj = tool.SelectedObject;
			var setupAction = new ResetFactoryReinforceAction(obj.Code, obj.State, obj.ObjectId);
			if(ExecuteAction(setupAction))
				View.SendActions();
			tool.OpenOrder();
		}
	}
	
	void CloseFormBuyForSpiceHandler() 
	{
		InitReinforceConfirmationForm();
		EnableReinforceForm();
	}
	
	private void CloseMessageBoxHandler(object obj) 
	{
		CloseForm (FindForm<FormMessageBox>());
	}
	
	private void InitReinforceConfirmationForm()
	{
		var form = FindForm<FormReinforceConfirmation>();
		if (form == null)
		{
			return;
		}
		
		// The form is shown only with units (or the energy flag) and a cost dictionary; otherwise
		// it stays hidden.
		if (_reinforceData != null && _reinforceData.ReinforceUnits != null &&
			((_reinforceData.ReinforceUnits.Count > 0 ||
			(_reinforceData.Energy == true)) &&
			_reinforceData.ReinforceCost != null))
		{
			List<DeployedUnits> deployedUnits = new List<DeployedUnits>();
			foreach (var kvp in _reinforceData.ReinforceUnits)
			{
				deployedUnits.Add(new DeployedUnits(kvp.Key, kvp.Value, 0, LibProcessor.GetUnitLevelByClass(kvp.Key), "PureGUI_Clipping"));
			}
			// Units are sorted by class id before the energy entry is appended, so energy is
			// always last.
			deployedUnits.Sort((l,r) => l.UnitClass.CompareTo(r.UnitClass));
			int energy = 0;
			if (_reinforceData.Energy == true && View.Ship != null)
			{
				energy = View.Ship.EnergyToLimit();
				// The energy entry uses class -1 and, as its count, the energy the ship needs to
				// reach its limit.
				deployedUnits.Add(new DeployedUnits(/*classId*/ -1,/*count*/ energy, 0,/*level*/ 0, "PureGUI_Clipping",/*alpha*/ false, /*energy*/ true));			
			}
			// A single cost entry is shown on the button itself.
			form.SetupForm(_reinforceData.ReinforceCost.Count == 1 ? FormReinforceConfirmation.Mode.ScrollOneCostButton : FormReinforceConfirmation.Mode.ScrollCostCounterTwoTextButtons,
				_ship ? GlobalConstants.FormReinforceConfirmationConstants.ShipTitleText : GlobalConstants.FormReinforceConfirmationConstants.TitleText, 
				_ship ? GlobalConstants.DialogStrings.Recharge : GlobalConstants.FormReinforceConfirmationConstants.ReinforceButtonText,_reinforceData.ReinforceCost, deployedUnits);		
			
			ShowForm(form);
		}		

	}
	
	private void CloseHandler()
	{
		// Once started, closing is ignored so the job can finish and destroy the tool itself.
		if (!_reinforceStarted)
		{
			Destroy();
		}
	}

	public void ExecuteReinforceAll()
	{
		if(_reinforceData.ReinforceCost != null)
			ExecuteReinforceWithAllCostsCheck(_reinforceData.ReinforceCost,ReinforceCallbackAll,0);
	}
	
	public void ExecuteReinforceForOneFactory(FactoryBuilderMapObject factory)
	{
		if(_reinforceData.ReinforceCost != null)
			ExecuteReinforceWithAllCostsCheck(_reinforceData.ReinforceCost,ReinforceCallbackOneFactory,factory);
	}
	
	private IEnumerator ReinforceAllRoutine()
	{
		int framesCounter = 0;
		// The first yield defers the work by one frame.
		yield return null;
		var at = Time.realtimeSinceStartup;
		if (_reinforceData.Energy == false)
		{
			for (int i = 0; i < View.Factories.Count; ++i)
			{
				var factory = View.Factories[i] as FactoryBuilderMapObject;
				if (factory != null && factory.ProductionType == "units" && factory.NewFactory)
				{
					ExecuteReinforceForFactory(factory);
					// When a batch of factories exceeds the budget the routine yields a frame; the
					// counter is checked before it is incremented, so yields 0 to 5 pass silently
					// and the seventh slow batch onward shows the progress box.
					if (Time.realtimeSinceStartup - at > _reinforceTimePerFrame)
					{
						if (framesCounter > FRAMES_BEFORE_SHOWING_MSGBOX)
						{
							ShowProcessReinforce();
						}
						framesCounter++;
						yield return null;
						at = Time.realtimeSinceStartup;						
					}

				}
			}
		}
		
		if (_reinforceData.Energy == true && View.Ship != null)
		{
			// The ship is recharged only when it is not in a building process state.
			if (!(View.Ship.GetObjStateBasedOnState(true) is BuildingProcessState))
			{
				RechargeAllAction action = new RechargeAllAction(View.Ship.Code, View.Ship.State, View.Ship.ObjectId);
				ExecuteAction(action);
			}
		}
		yield return null;
		View.SendActions();
		yield return null;
		Destroy();
	}
	
	private void ShowProcessReinforce()
	{
		// Hides the confirmation form so that only the button-less progress box remains.
		CloseForms();
		var form = FindForm<FormMessageBox>();
		if (null != form)
		{
			form.SetupForm(GlobalConstants.DialogStrings.ReinforceTitle, GlobalConstants.DialogStrings.ProcessReinforce, GlobalConstants.DialogStrings.Ok, false, null);
			form.HideButtons();
			ShowForm(form);
		}
	}
	
	private void KillAllJobs()
	{
		if(null != _reinforceAllJob)
			_reinforceAllJob.kill();
		if(null != _reinforceJob)
			_reinforceJob.kill();
	}
	
	private void ReinforceCallbackOneFactory(object obj)
	{
		_reinforceStarted = true;
		// Killing first keeps two routines from ordering at once.
		KillAllJobs();
		_reinforceJob = new Job(ReinforceOneRoutine(obj));
	}
	
	private void EnableReinforceForm()
	{
		var form = FindForm<FormReinforceConfirmation>();
		if (form != null)
		{
			form.EnableRoot();
		}
	}
	
	private void DisableReinforceForm()
	{
		var form = FindForm<FormReinforceConfirmation>();
		if (form != null) 
		{
			form.DisableRoot();
		}
	}
	
	private IEnumerator ReinforceOneRoutine(object obj)
	{
		yield return null;
		View.SendActions();
		yield return null;
		FactoryBuilderMapObject factory = obj as FactoryBuilderMapObject;
		if (factory != null && factory.ProductionType == "units" && factory.NewFactory)
		{
			ExecuteReinforceForFactory(factory);			
		}
		yield return null;
		Destroy();
	}
	
	private void ReinforceCallbackAll(object obj)
	{
		_reinforceStarted = true;
		KillAllJobs();
		_reinforceAllJob = new Job(ReinforceAllRoutine());
	}
	
	/// <summary>
	/// Costs are checked in turn; the first one needing a purchase stops the loop and passes a
	/// callback that restarts from the first cost afterwards, and cb runs only when every cost
	/// passes. E.g. minerals 100 with 60 owned prompts buying 40, then after the callback minerals
	/// and the next cost are checked again.
	/// </summary>
	private void ExecuteReinforceWithAllCostsCheck(Dictionary<ResourceType, CostValueType> costs,CallbackObject cb, object cbParam = null)
	{
		bool finish =false;
		foreach (var kvp in costs)
		{
			finish = ExecuteReinforceWithCostCheck(kvp.Value,cbParam,delegate(object obj){
				ExecuteReinforceWithAllCostsCheck(costs,cb,cbParam);
			});
			if(finish == false)
				return;
		}
		if(cb != null)
			cb(cbParam);
	}
	
	private bool ExecuteReinforceWithCostCheck(CostValueType cost, object cbParam, CallbackObject cb)
	{
		// Only minerals, uranium and gold_ore shortfalls are computed; any other type counts as
		// covered.
		int cost_dif = 0;
		if (cost.Type == ResourceType.minerals && cost.Value > UserInfo.Instance.minerals) {
			cost_dif = cost.Value - UserInfo.Instance.minerals;
		} else if (cost.Type == ResourceType.uranium && cost.Value > UserInfo.Instance.uranium) {
			cost_dif = cost.Value - UserInfo.Instance.uranium;
		} else if (cost.Type == ResourceType.gold_ore && cost.Value > UserInfo.Instance.gold_ore) {
			cost_dif = cost.Value - UserInfo.Instance.gold_ore;
		}
		if(cost_dif > 0)
		{
			var buyResourceForSpiceAction = new BuyResourceForSpiceAction(cost.Type,cost_dif);
			// Without an active MainBuilderTool there is no prompt and the cost counts as passed.
			if(View.ActiveTool is MainBuilderTool)
			{
				(View.ActiveTool as MainBuilderTool).ExecuteBuyResourceAmountWithPrompt(buyResourceForSpiceAction,cb,cbParam);
				DisableReinforceForm();
				CloseForm(FindForm<FormMessageBox>());
				return false;
			}
		}
		return true;
	}

	private void ExecuteReinforceForFactory(FactoryBuilderMapObject factory)
	{
		// GetReinforce maps unit class to count; one OrderAction is issued and sent per unit, so
		// {5: 3} gives three orders.
		var temp = factory.GetReinforce();
		if(temp.Count == 0)
			return;

		foreach (var kvp in temp)
		{
			for (int i=0;i<kvp.Value;i++) {
				var order = new OrderAction(factory.Code, factory.State, factory.ObjectId, kvp.Key);
				ExecuteAction(order);
				View.SendActions();
			}

		}
	}
	
	private void ReinforceHandler()
	{
		if( _reinforceStarted)
			return;
		// A factory in the data limits the reinforcement to it; otherwise all factories or the
		// ship are handled.
		if(_reinforceData.Factory != null)
		{
			ExecuteReinforceForOneFactory(_reinforceData.Factory);	
		}
		else 
		{
			ExecuteReinforceAll();
		}
	}
	
	public override void Destroy(bool stopAllJobs = false)
	{
		// Guards against re-entry while the base teardown runs.
		if (_isDestroying) return;
		var builderTool = View.ActiveTool as MainBuilderTool;
		// Builder indicators are refreshed only while the builder tool is active and the view is
		// not being destroyed.
		if (null != builderTool && !(View as BuilderMapView).Destroying)
		{
			builderTool.UpdateUnitsReinforceIndicatorAndButton();
			builderTool.UpdateShipReinforceIndicatorAndButton();
		}
		KillAllJobs();
		base.Destroy(stopAllJobs);
	}
}
