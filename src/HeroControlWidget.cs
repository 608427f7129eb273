/*
 * Button for one hero control slot, driven by HeroControlData. Refresh copies the state and
 * remaining uses and shows the counter only for target control. It sets the icon by type, the lock
 * trigger and grayscale for Locked; null data clears the widget instead. Every frame, Update
 * slides the widget toward SelectedStateY while Selected and back toward 0 otherwise.
 */
using System;
using UnityEngine;
using PureGUI;

[Serializable]
public class HeroControlWidget : PureWidget
{
	//===========================================================================
	#region INSPECTOR_VARIABLES
	//===========================================================================

	public PureSprite	    Icon;
	public string		    ControlHeroDeploySpriteID;
    public PureFXFLabelWidget	    CountLabel;
    public PureWidget             LockTrigger;
    /// <summary>
    /// The slide logic treats SelectedStateY as at or below 0: it moves down to it when selected
    /// and up to 0 otherwise.
    /// </summary>
    public float                  SelectedStateY;
    public float                  SelectedMotionSpeed;
	public PureWidget	    Background;
    [HideInInspector]
    public DeployWidgetState State;

    private int _useLeftCount;
    public int UseLeftCount
    {
        get
        {
            return _useLeftCount;
        }
        private set
        {
            _useLeftCount = value;
            CountLabel.Text = PureTextHelper.ToDigitNumber(_useLeftCount);
        }
    }

    private HeroControlData _data;

	#endregion //INSPECTOR_VARIABLES
	//===========================================================================


	void Update()
	{
		ControlMovementOnSelectionStateChanged();
	}

	private void ControlMovementOnSelectionStateChanged()
	{
		var tr = Widget.Transform;
		var prevY = tr.Y;

		if (State != DeployWidgetState.Selected && tr.Y < 0)
		{
			// Each frame moves by smoothDeltaTime times speed. For example, 0.02 at speed 300
			// moves 6 units, clamped at 0 so it never overshoots.
			tr.Y += Time.smoothDeltaTime * SelectedMotionSpeed;
			if (tr.Y > 0)
			{
				tr.Y = 0.0f;
			}
		}
		else if (State == DeployWidgetState.Selected && tr.Y > SelectedStateY)
		{
			tr.Y -= Time.smoothDeltaTime * SelectedMotionSpeed;
			if (tr.Y < SelectedStateY)
			{
				tr.Y = SelectedStateY;
			}
		}

		// The transform is rebuilt only on frames where Y actually changed.
		if (prevY != tr.Y)
		{
			tr.UpdateTransform();
		}
	}

    public HeroControlData Data
    {
        get
        {
            return _data;
        }
    }

    public void Refresh(HeroControlData data)
    {
        _data = data;
        if (_data == null)
        {
            Clear();
            return;
        }
        State = _data.State;
        UseLeftCount = _data.UseLeftCount;
        // Perk deploy slots hide the counter, though UseLeftCount is still stored.
        CountLabel.Active = _data.WidgetType == HeroControlData.ItemType.TargetControl;
        SetupIcon();
        ControlTriggers();
        ControlGrayScale(State == DeployWidgetState.Locked);
    }

    private void ControlTriggers()
    {
        LockTrigger.Active = State == DeployWidgetState.Locked;
    }

    private void SetupIcon()
    {
        switch (_data.WidgetType)
        {
            case HeroControlData.ItemType.TargetControl:
                FormUtility.SetImageFromAtlas(Icon.NormalState.Sprite, ControlHeroDeploySpriteID);
                break;
            case HeroControlData.ItemType.PerkDeployControl:
                // Perk icons are resolved from the perk class id on the icon's own layer.
                FormUtility.SetIcon(ref Icon, _data.HeroPerkClassId, LayerMask.LayerToName(Icon.gameObject.layer), true);
                break;
            default:
                break;
        }
    }

    public void ControlGrayScale(bool gray)
    {
        Icon.SetGrayscalesValueForStates(gray);
        this.SetGrayscalesValueForStates(gray);
    }

    /// <summary>
    /// Clear sets Locked, which is not Selected, so with forceResetYToZero false an offset widget
    /// slides back to 0 through Update.
    /// </summary>
    public void Clear(bool forceResetYToZero = true)
    {
        UseLeftCount = 0;
        State = DeployWidgetState.Locked;
        _data = null;
        LockTrigger.Active = false;
        // Blanks the counter after the UseLeftCount setter has written the formatted zero.
        CountLabel.Text = string.Empty;
        if (forceResetYToZero)
        {
            Transform.Y = 0.0f;
        }
        Transform.UpdateTransform();
    }
}
