namespace PureGUI
{
	/// <summary>
	/// Which motion PureMotionBehaviour plays: showing or hiding the widget.
	/// </summary>
	public enum MOTION_TYPE_ENUM
	{
		ENABLE,
		DISABLE
	}
}
