namespace PureGUI
{
	/// <summary>
	/// Logic and visual state of a switch widget.
	/// </summary>
	public enum WIDGET_VISUAL_STATE_ENUM
	{
		Normal,
		Active,
		Disable
	}
}
