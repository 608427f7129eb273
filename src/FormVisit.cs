/*
 * Shows the visitor's own mineral and uranium amounts and limits while visiting, plus a
 * return-home button. UpdateWidgets reads the amounts and limits from LibModel. It sets the
 * animated counters to amounts clamped to the limits and writes the limits as text. The unclamped
 * amounts go to the fill scales. The button click is forwarded to ReturnHomeCallback.
 */
using PureGUI;
using UnityEngine;

public class FormVisit : PureForm
{
	public Callback ReturnHomeCallback;

	public PureFXFLabelWidget ReturnHomeText;

	public PureButton ReturnHomeButton;

	public SmoothTextCounter CounterMinerals;

	public PureFXFLabelWidget CounterMineralsMax;

	public SmoothScale MineralsScale;

	public SmoothTextCounter CounterUranium;

	public PureFXFLabelWidget CounterUraniumMax;

	public SmoothScale UraniumScale;

	public PureFXFLabelWidget MineralsLabelMax;

	public PureFXFLabelWidget UraniumLabelMax;

	/// <summary>
	/// When set, the limit text goes through PureTextHelper.ToDigitNumber instead of a plain
	/// ToString.
	/// </summary>
	public bool CounterMineralsMaxToDigitNumber;

	public bool CounterUraniumMaxToDigitNumber;

	public bool ExperienceCounterToDigitNumber;

	public bool LevelCounterToDigitNumber;

	public bool FameCounterToDigitNumber;

	public PureProgressWidgetBase ExperienceWidget;

	public FormVisit()
	{
		// These defaults are set at construction; values serialized on the component are applied
		// afterwards and can replace them.
		this.CounterMineralsMaxToDigitNumber = true;
		this.CounterUraniumMaxToDigitNumber = true;
		this.ExperienceCounterToDigitNumber = true;
		this.LevelCounterToDigitNumber = true;
		this.FameCounterToDigitNumber = true;
	}

	private void ReturnHomeButtonClicked_PureMessage(object sender)
	{
		// A null callback makes the button do nothing.
		if (this.ReturnHomeCallback != null)
		{
			this.ReturnHomeCallback();
		}
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		this.ReturnHomeText.Text = GlobalConstants.FormVisitConstants.ReturnHome;
		this.MineralsLabelMax.Text = GlobalConstants.GuiButtons.MaxText;
		// Base OnEnable is called first, like the other forms.
		this.UraniumLabelMax.Text = GlobalConstants.GuiButtons.MaxText;
	}

	public override void UpdateWidgets()
	{
		// All four values come from GetFromOurWorldNoDry, so they are the visitor's own resources
		// and limits.
		int fromOurWorldNoDry = ClassSingleton<LibModel>.get.GetFromOurWorldNoDry("user", "resources", "minerals");
		int mineralsLimit = ClassSingleton<LibModel>.get.GetFromOurWorldNoDry("user", "limits", "minerals");
		int fromOurWorldNoDry1 = ClassSingleton<LibModel>.get.GetFromOurWorldNoDry("user", "resources", "uranium");
		int uraniumLimit = ClassSingleton<LibModel>.get.GetFromOurWorldNoDry("user", "limits", "uranium");
		// Counters never exceed the limit or drop below zero; for example 1200 minerals with a
		// limit of 1000 shows 1000.
		this.CounterMinerals.CounterValue = Mathf.Clamp(fromOurWorldNoDry, 0, mineralsLimit);
		this.CounterUranium.CounterValue = Mathf.Clamp(fromOurWorldNoDry1, 0, uraniumLimit);
		this.CounterMineralsMax.Text = (!this.CounterMineralsMaxToDigitNumber ? mineralsLimit.ToString() : PureTextHelper.ToDigitNumber(mineralsLimit));
		this.CounterUraniumMax.Text = (!this.CounterUraniumMaxToDigitNumber ? uraniumLimit.ToString() : PureTextHelper.ToDigitNumber(uraniumLimit));
		// The scales get the raw amounts, not the clamped ones, with 0 and the limit as the range.
		this.MineralsScale.SetValue(fromOurWorldNoDry, 0f, mineralsLimit);
		this.UraniumScale.SetValue(fromOurWorldNoDry1, 0f, uraniumLimit);
	}
}
