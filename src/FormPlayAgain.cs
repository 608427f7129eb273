/*
 * End-of-replay form that labels its buttons and shows the FPS checker group on enable, then
 * forwards replay, return-home and share clicks to optional callbacks. The share and return-home
 * buttons are activated on enable and deactivated on disable.
 */
using PureGUI;
using UnityEngine;

public class FormPlayAgain : PureForm
{
	public PureButton ShareReplayButton;
	public PureButton ReturnHomeButton;
	
	public PureFXFLabelWidget ShareReplayButtonTextSprite;
	
	public Callback ReplayCallback;
	public Callback ReturnHomeCallback;
	public Callback ShareCallback;
	
	public PureFXFLabelWidget PlayAgainButtonTextSprite;
	public PureFXFLabelWidget ReturnHomeButtonTextSprite;
	
	protected override void OnEnable()
	{
		base.OnEnable();
		
		ShareReplayButtonTextSprite.Text = GlobalConstants.DialogStrings.ShareReplay;
		ReturnHomeButtonTextSprite.Text = GlobalConstants.FormPlayingReplayConstants.ReturnHomeButtonText;
		PlayAgainButtonTextSprite.Text = GlobalConstants.FormPlayingReplayConstants.PlayAgainButtonText;
		// The checker group is visible only while the FPS counter is enabled; SetCheckerText fills
		// its label.
		CheckerGroup.Active = FpsCounter.FPSEnabled;
		ActivateButtons(true);
	}

	public PureWidget CheckerGroup;
	public PureFXFLabelWidget CheckerText;
	
	public void SetCheckerText(string text)
	{
		CheckerText.TextWithColor = text;
	}
	
	protected override void OnDisable()
	{
		base.OnDisable();
		ActivateButtons(false);
	}
	
	private void ActivateButtons(bool value)
	{
		ShareReplayButton.Active = value;
		ReturnHomeButton.Active = value;
	}
	
	/// <summary>
	/// Each click handler does nothing when its callback is unset.
	/// </summary>
	private void ReplayButtonClicked_PureMessage(object sender)
	{
		if (ReplayCallback != null)
		{
			ReplayCallback();
		}
	}
	
	private void ReturnHomeButtonClicked_PureMessage(object sender)
	{
		if (ReturnHomeCallback != null)
		{
			ReturnHomeCallback();
		}
	}
	
	private void Share_PureMessage(object sender)
    {
        if (ShareCallback != null)
			ShareCallback();
	}
}
