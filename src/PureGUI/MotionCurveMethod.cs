namespace PureGUI
{
	/// <summary>
	/// Which curve the snapshot open/close animation follows.
	/// </summary>
	public enum MotionCurveMethod
	{
		Normal,
		Inverted,
		UsedForDisplay,
		UsedForHide
	}
}
