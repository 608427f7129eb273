namespace PureGUI
{
	/// <summary>
	/// Raised by a switch widget when its logic state changes from one value to another.
	/// </summary>
	public delegate void OnPureWidgetStateChange(PureWidget widget, WIDGET_VISUAL_STATE_ENUM in_fromState, WIDGET_VISUAL_STATE_ENUM in_toState);
}
