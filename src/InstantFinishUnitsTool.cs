/*
 * Confirms and performs an instant finish of unit production, or of the ship's current process
 * when the ship flag is set. The confirmation form shows the spice cost, and confirming checks the
 * player's spice: a shortfall disables that form and opens the builder's buy-spice dialog, whose
 * close re-enables it. With enough spice, a Job runs FinishProductionNowAllRoutine, which finishes
 * factories in time-sliced batches, may show a progress box, then calls Destroy. Destroy sends the
 * queued actions and refreshes the builder's reinforce indicators.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using PureGUI;

public class InstantFinishUnitsTool : ToolBase
{
    public bool CloseClicked;

    private List<DeployedUnits> _unitsInQueues;
    private CostValueType _spiceNeeded;
    private bool _ship;
    private bool _finishProductionStarted;
    private Job _finishProductionAllJob;
    /// <summary>
    /// Time budget per slice: half the target frame time. Example: if TargetFrameTime() were 1/30
    /// s, the routine would yield after about 0.0167 s of work.
    /// </summary>
    private float _timePerFrame = GlobalConstants.TargetFrameTime() / 2f;
    /// <summary>
    /// Budget yields allowed before the progress box appears; the check is strict, so the box first
    /// shows on the seventh yield.
    /// </summary>
    private int FRAMES_BEFORE_SHOWING_MSGBOX = 5;

    public InstantFinishUnitsTool(MapView view, List<DeployedUnits> unitsInQueues, int spiceNeeded, bool ship) : base(view)
    {
        _unitsInQueues = unitsInQueues;
        // The spice count is wrapped as a spice cost so the form can show it and the buy-spice
        // dialog can receive it.
        _spiceNeeded = new CostValueType(spiceNeeded, ResourceType.spice);
        _ship = ship;
    }

    public static Type[] ToolForms = new[]
    {
        typeof (FormReinforceConfirmation),
        typeof (FormMessageBox)
    };

    protected override void Initialize()
    {
    }

    protected override void UnsubscribeToEvents()
    {
    }

    public override void AddForm(string type)
    {
        if (type == typeof (FormReinforceConfirmation).Name)
        {
            var form = GUIBehaviour.get.FindForm<FormReinforceConfirmation>();
            Forms.Add(form);

            form.OnCloseClickedCallback += CloseHandler;
            form.OnReinforceClickedCallback += FinishNowHandlerHandler;

            InitFormForInstantFinish();
        }
        else if (type == typeof (FormMessageBox).Name)
        {
            var form = GUIBehaviour.get.FindForm<FormMessageBox>();
            form.OnClose += CloseMessageBoxHandler;
            form.OnOk += CloseMessageBoxHandler;
            Forms.Add(form);
        }
        else if (type == typeof(FormBuyForSpice).Name)
        {
            var form = GUIBehaviour.get.FindForm<FormBuyForSpice>();
            form.OnCloseClickedCallback += CloseFormBuyForSpiceHandler;
            Forms.Add(form);
        }
    }

    public override void AddAllForms()
    {
        AddForm(typeof (FormReinforceConfirmation).Name);
        AddForm(typeof (FormMessageBox).Name);
        AddForm(typeof(FormBuyForSpice).Name);
    }

    public override void RemoveAllForms()
    {
        var form = FindForm<FormReinforceConfirmation>();
        if (form != null)
        {
            form.OnCloseClickedCallback -= CloseHandler;
            form.OnReinforceClickedCallback -= FinishNowHandlerHandler;
        }

        var okForm = FindForm<FormMessageBox>();
        if (okForm != null)
        {
            okForm.OnOk -= CloseMessageBoxHandler;
            okForm.OnClose -= CloseMessageBoxHandler;
        }

        var buyForSpiceForm = FindForm<FormBuyForSpice>();
        if (buyForSpiceForm != null)
        {
            buyForSpiceForm.OnCloseClickedCallback -= CloseFormBuyForSpiceHandler;
        }
    }

    #region form handlers

    private void CloseFormBuyForSpiceHandler()
    {
        // Re-enables the confirmation form that ExecuteFinishProductionWithCostCheck disabled on a
        // shortfall.
        EnableReinforceForm();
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

    #endregion

    #region handlers

    private void CloseMessageBoxHandler(object obj)
    {
        FormMessageBox msgForm = FindForm<FormMessageBox>();
        CloseForm(msgForm);
    }

    private void InitFormForInstantFinish()
    {
        FormReinforceConfirmation form = FindForm<FormReinforceConfirmation>();
        if (form == null)
        {
            return;
        }

        // With no queued units the form is left unshown.
        if (_unitsInQueues == null || _unitsInQueues.Count == 0)
        {
            return;
        }

        var spiceNeeded = new Dictionary<ResourceType, CostValueType>
        {
            {_spiceNeeded.Type, _spiceNeeded}
        };

        // The dictionary always holds one entry here, so the one-cost-button mode is always chosen.
        form.SetupForm(spiceNeeded.Count == 1
            ? FormReinforceConfirmation.Mode.ScrollOneCostButton
            : FormReinforceConfirmation.Mode.ScrollCostCounterOneTextButton,
            _ship ? GlobalConstants.FormReinforceConfirmationConstants.ShipFinishTitle : GlobalConstants.FormReinforceConfirmationConstants.FinishTitle,
            _ship ? GlobalConstants.DialogStrings.Recharge : GlobalConstants.FormReinforceConfirmationConstants.ReinforceButtonText,
            spiceNeeded,
            _unitsInQueues,
                true);
        ShowForm(form);
    }

    private void CloseHandler()
    {
        // Once finishing has started, close is ignored so the routine runs to its own Destroy.
        if (!_finishProductionStarted)
        {
            Destroy();
        }
    }

    private IEnumerator FinishProductionNowAllRoutine()
    {
        int framesCounter = 0;

        // One yield before any work; the time budget starts counting after it.
        yield return null;

        float at = Time.realtimeSinceStartup;

        if (!_ship)
        {
            for (int i = 0; i < View.Factories.Count; i++)
            {
                var factory = View.Factories[i];
                var finishNowAction = new FinishProductionNow(factory.Code, factory.State, factory.ObjectId);

                // Execute(true) is a dry run: factories it rejects are skipped, and the rest are
                // executed for real.
                var err = finishNowAction.Execute(true);
                if (!string.IsNullOrEmpty(err))
                {
                    continue;
                }

                finishNowAction.Execute(false);

                // When a slice exceeds the budget the routine yields and restarts the clock; past
                // the threshold, each further yield shows the progress box again.
                if (Time.realtimeSinceStartup - at > _timePerFrame)
                {
                    if (framesCounter > FRAMES_BEFORE_SHOWING_MSGBOX)
                    {
                        ShowProcessFinishProduction();
                    }

                    framesCounter++;
                    yield return null;
                    at = Time.realtimeSinceStartup;
                }
            }
        }

        // The ship path finishes only when the ship exists and is in a working process.
        if (_ship && View.Ship != null && View.Ship.GetObjStateBasedOnState(true) is WorkingProcessState)
        {
            FinishNowAction action = new FinishNowAction(View.Ship.Code, View.Ship.State, View.Ship.ObjectId);
            var err = action.Execute(false);
        }
        yield return null;

        Destroy();
    }

    private void ShowProcessFinishProduction()
    {
        // Other forms are closed and the box's buttons hidden, leaving a progress notice with
        // nothing to press.
        CloseForms();

        var formMB = FindForm<FormMessageBox>();
        if (formMB != null)
        {
            formMB.SetupForm(GlobalConstants.DialogStrings.FinishProductionTitle, GlobalConstants.DialogStrings.ProcessFinishProduction,
                GlobalConstants.DialogStrings.Ok);
            formMB.HideButtons();
            ShowForm(formMB);
        }
    }

    private void ExecuteFinishProductionWithCostCheck()
    {
        if (_finishProductionStarted)
        {
            return;
        }

        // Needing strictly more spice than owned is a shortfall. Example: 120 needed with 100
        // owned opens the buy dialog; 100 needed with 100 owned proceeds.
        if (_spiceNeeded.Value > UserInfo.get.spice)
        {
            DisableReinforceForm();

            if (View.ActiveTool is MainBuilderTool)
            {
                (View.ActiveTool as MainBuilderTool).ShowBuySpiceDialog(_spiceNeeded);
            }
        }
        else
        {
            KillAllJobs();

            // The started flag is set before the job is created, so further confirm and close
            // clicks are ignored from here on.
            _finishProductionStarted = true;
            _finishProductionAllJob = new Job(FinishProductionNowAllRoutine());
        }
    }

    private void KillAllJobs()
    {
        if (_finishProductionAllJob != null)
        {
            _finishProductionAllJob.kill();
        }
    }

    private void FinishNowHandlerHandler()
    {
        if (_finishProductionStarted)
        {
            return;
        }

        ExecuteFinishProductionWithCostCheck();
    }

    #endregion

    public override void Destroy(bool stopAllJobs = false)
    {
        if (_isDestroying)
        {
            return;
        }

        // Actions are sent and indicators updated only while the view is not being destroyed.
        if (!(View as BuilderMapView).Destroying)
        {
            View.SendActions();
        }

        var builderTool = View.ActiveTool as MainBuilderTool;

        if (builderTool != null && !(View as BuilderMapView).Destroying)
        {
            builderTool.UpdateUnitsReinforceIndicatorAndButton();
            builderTool.UpdateShipReinforceIndicatorAndButton();
        }

        KillAllJobs();
        base.Destroy(stopAllJobs);
    }
}
