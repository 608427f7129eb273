/*
 * Drives the research window for one laboratory object. While the laboratory is in a working
 * process, the form shows upgrade progress, a countdown and the spice to finish now, updated on
 * each builder timer tick; otherwise it shows the order list. Picking an order opens an upgrade
 * tool as a child and closes this form, and when that child is removed the state is read again and
 * the form rebuilt. State changes on the laboratory switch between the two views while no child is
 * open.
 */
using System;
using PureGUI;
using UnityEngine;

public class LaboratoryResearchTool : ToolBase
{
    private MapObject _laboratory;
    private bool _isUpgrading;
    private bool _closeFormLaboratoryClicked;

    public bool CloseClicked;

    public LaboratoryResearchTool(MapView view, MapObject laboratory)
        : base(view)
    {
        _laboratory = laboratory;

        // Captured once here and read again only when a child tool is removed.
        _isUpgrading = _laboratory.ObjState is WorkingProcessState;
    }

    public static Type[] ToolForms = new[]
    {
        typeof (FormLaboratoryResearch)
    };

    private void TimerHandler()
    {
        if (_isUpgrading)
        {
            // Remaining seconds, clamped at zero. Example: At 1000 with server time 1030 gives
            // -30, shown as 0.
            int at = _laboratory.At - SyncQueue.get.serverTimeSec;
            if (at < 0)
            {
                at = 0;
            }

            FormLaboratoryResearch form = FindForm<FormLaboratoryResearch>();

            var finishNowAction = new FinishProductionNow(_laboratory.Code, _laboratory.State, _laboratory.ObjectId);
            // A dry run computes the spice needed to finish now, recomputed on each tick.
            finishNowAction.Execute(true);

            if (form != null)
            {
                form.SpiceNeeded = finishNowAction.SpiceNeeded;
                form.UpdateUpgradeTimer(at);
            }
        }
    }

    private void CreateOrderItems()
    {
        if (_laboratory == null)
        {
            return;
        }

        var form = FindForm<FormLaboratoryResearch>();

        if (form != null)
        {
            form.CurrentLaboratoryConfig = _laboratory.Properties;

            if (_isUpgrading)
            {
                // Reads which unit class is upgrading, then the user's current upgrade for it;
                // zero means no entry, so the next code is assumed. Example: class 12 with no user
                // entry shows 13.
                int unitCode = LibModel.get.Get("map", _laboratory.ObjectId.ToString(), "upgrade_class");

                int upgradeUnitCode = LibModel.get.Get("user", "upgrades", unitCode.ToString());

                if (upgradeUnitCode == 0)
                {
                    upgradeUnitCode = unitCode + 1;
                }

                form.SetUpgradingUnitCode(upgradeUnitCode);

                int at = _laboratory.At - SyncQueue.get.serverTimeSec;
                if (at < 0)
                {
                    at = 0;
                }

                form.ToggleUpgradeProgress();

                FinishProductionNow finishNowAction =
                    new FinishProductionNow(_laboratory.Code, _laboratory.State, _laboratory.ObjectId);
                finishNowAction.Execute(true);
                form.SpiceNeeded = finishNowAction.SpiceNeeded;

                form.UpdateUpgradeTimer(at);
            }
            else
            {
                form.ToggleOrders();
            }
        }
    }

    private void AtChangedHandler()
    {
        // While a child tool is open, state changes are ignored here; OnChildRemoved reads the
        // state again when the child closes.
        if (ChildTool != null)
        {
            return;
        }

        var form = FindForm<FormLaboratoryResearch>();

        if (_laboratory.ObjState is WorkingProcessState)
        {
            if (form != null)
            {
                form.ToggleUpgradeProgress();
            }
        }
        else if (_laboratory.ObjState is NormalState || _laboratory.ObjState is WaitForNormalState)
        {
            if (form != null)
            {
                form.ToggleOrders();
            }
        }
    }

    public override void AddForm(string type)
    {
        if (type == typeof (FormLaboratoryResearch).Name)
        {
            var form = GUIBehaviour.get.FindForm<FormLaboratoryResearch>();

            form.OnCloseClickedCallback += CloseFormLaboratoryHandler;
            form.OnItemClicked += ItemClickedHandler;
            form.OnFinishNowClickedCallback += FinishUpgradingNowHandler;

            Forms.Add(form);

            ShowForm(form);
            CreateOrderItems();
        }

    }

    public override void AddAllForms()
    {
        AddForm(typeof (FormLaboratoryResearch).Name);
    }

    public override void RemoveAllForms()
    {
        var form = FindForm<FormLaboratoryResearch>();

        if (form != null)
        {
            form.OnCloseClickedCallback -= CloseFormLaboratoryHandler;
            form.OnFinishNowClickedCallback -= FinishUpgradingNowHandler;
            form.OnItemClicked -= ItemClickedHandler;
        }
    }

    protected override void Initialize()
    {
        if (_laboratory != null)
        {
            _laboratory.AtChanged += AtChangedHandler;
        }

        (View as BuilderMapView).BuilderTimer += TimerHandler;
    }

    protected override void UnsubscribeToEvents()
    {
        if (_laboratory != null)
        {
            _laboratory.AtChanged -= AtChangedHandler;
        }

        (View as BuilderMapView).BuilderTimer -= TimerHandler;
    }

    private void ItemClickedHandler(int code)
    {
        // Any existing child is removed before the upgrade tool is added.
        RemoveChildTool(false);

        var tool = new UpgradeBuildingTool(View, _laboratory, UpgradeBuildingTool.OpenMode.UnitPerkUpgrade,
            code);
        tool.SetupTool();
        AddChildTool(tool);

        CloseForm(FindForm<FormLaboratoryResearch>());
    }

    private void CancelUpgradeHandler()
    {
        var cancelAction = new CancelUpgradeUnitAction(_laboratory.Code, _laboratory.State, _laboratory.ObjectId);
        if (ExecuteAction(cancelAction, true))
        {
            View.SendActions();
        }
    }

    private void FinishUpgradingNowHandler()
    {
        // Checks and prompts come from the main builder tool, and actions are sent only on that
        // path.
        if (View.ActiveTool is MainBuilderTool)
        {
            (View.ActiveTool as MainBuilderTool).ExecuteActionWithChecksAndPrompts(
                new FinishProductionNow(_laboratory.Code, _laboratory.State, _laboratory.ObjectId));

            View.SendActions();
        }
    }

    protected override void OnChildRemoved()
    {
        if ((View as BuilderMapView).Destroying)
        {
            return;
        }

        // With CloseClicked set, the whole tool closes after its child; otherwise the upgrade
        // state is read again and the form rebuilt.
        if (CloseClicked)
        {
            CloseFormLaboratoryHandler();
        }
        else
        {
            _isUpgrading = _laboratory.ObjState is WorkingProcessState;

            ShowForm(FindForm<FormLaboratoryResearch>());

            CreateOrderItems();
            base.OnChildRemoved();
        }
    }

    private void CloseFormLaboratoryHandler()
    {
        // Guards against a second Destroy from repeated close clicks.
        if (_closeFormLaboratoryClicked)
        {
            return;
        }

        _closeFormLaboratoryClicked = true;
        Destroy();
    }
}
