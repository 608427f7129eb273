namespace PureGUI
{
	/// <summary>
	/// Widget event handler; the sender is the widget (or form, slider, camera) that raised it.
	/// </summary>
	public delegate void PureCallback(object sender);
}
