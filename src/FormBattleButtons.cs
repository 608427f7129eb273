using PureGUI;
using UnityEngine;

/// <summary>
/// The battle's buttons: scan for another base (with its cost) before the battle begins, retreat
/// while no star is earned and end battle once one is. The tool decides which are shown.
/// </summary>
public class FormBattleButtons : PureForm
{
    public PureButton ScanButton;
    public PureButton RetreatButton;
    public PureButton EndBattleButton;

    public PureFXFLabelWidget ScanButtonText;
    public PureFXFLabelWidget ScanCostText;
    public PureFXFLabelWidget RetreatButtonText;
    public PureFXFLabelWidget EndBattleButtonText;

    public Callback OnScanCallback;
    public Callback OnEndBattleCallback;

    private int _scanCost;

    public int ScanCost
    {
        get { return _scanCost; }
        set
        {
            _scanCost = value;
            ScanCostText.Text = PureTextHelper.ToDigitNumber(_scanCost);
        }
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        ScanButtonText.Text = GlobalConstants.FormBattleButtonsConstants.ScanText;
        RetreatButtonText.Text = GlobalConstants.FormBattleButtonsConstants.RetreatText;
        EndBattleButtonText.Text = GlobalConstants.FormBattleButtonsConstants.EndBattleText;
    }

    /// <summary>
    /// Shows or hides one of this form's buttons.
    /// </summary>
    public void SetButtonState(PureButton button, bool state)
    {
        button.Active = state;
    }

    public void HideButtons()
    {
        ScanButton.Active = false;
        RetreatButton.Active = false;
        EndBattleButton.Active = false;
    }

    private void Scan_PureMessage(object sender)
    {
        if (OnScanCallback != null)
        {
            OnScanCallback();
        }
    }

    private void Retreat_PureMessage(object sender)
    {
        if (OnEndBattleCallback != null)
        {
            OnEndBattleCallback();
        }
    }

    private void EndBattle_PureMessage(object sender)
    {
        if (OnEndBattleCallback != null)
        {
            OnEndBattleCallback();
        }
    }
}
