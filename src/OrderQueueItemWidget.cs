/*
 * Shows one entry of an order queue: an icon, a counter and a shrinking progress bar with a time
 * label and a remove button. Setting Reinforce swaps the background for a locked layer and hides
 * the remove button and the progress bar. While Reinforce is set, ProgressIsActive cannot turn
 * progress back on.
 */
using System;

using UnityEngine;

using PureGUI;

[Serializable]
[AddComponentMenu("PureGUI/Widgets/OrderQueueItem")]
public class OrderQueueItemWidget : PureWidget
{
	public int ClassId;
	public PureSprite Icon;
	public PureFXFLabelWidget Counter;

	public PureWidget ProgressWidget;
	public PureFXFLabelWidget TimeLeft;
    public PureAutoButton RemoveButton;
    public PureSprite ProgressScale;
    public PureSprite ProgressBorder;

	public PureSprite Background;
	public PureSprite LockedLayer;
	
	public static string WidgetName = string.Empty;

	private bool _reinforce = false;
	private bool _progressIsActive = false;

	private float _progressBarMaxWidth;

	public bool Reinforce
	{
		get { return _reinforce; }
		set
		{
			_reinforce = value;
			Background.Active = !_reinforce;
			LockedLayer.Active = _reinforce;
            RemoveButton.Active = !_reinforce;
			
			if ( _reinforce )
			{
				ProgressWidget.Active = false;
			}
		}
	}

	public bool ProgressIsActive
	{
		get { return _progressIsActive; }
		set
		{
			_progressIsActive = !Reinforce && value;
			ProgressWidget.Active = _progressIsActive;
		}
	}

	protected override void Awake()
	{
		// The bar's full width is read once here, and UpdateProgressBar scales against it.
		_progressBarMaxWidth = ProgressScale.Transform.Width;
	}

	public void UpdateProgressBar( float percent )
	{
		// The bar shows what remains. A percent of 0.25 gives 75% of the full width, values above
		// 1 give zero width and values below 0 give full width.
		float deltaSpaceHeight = 1.0f - percent;
		deltaSpaceHeight = Mathf.Clamp01( deltaSpaceHeight );

		ProgressScale.Transform.Width = deltaSpaceHeight*_progressBarMaxWidth;
		ProgressScale.Transform.UpdateTransform();
	}
}
