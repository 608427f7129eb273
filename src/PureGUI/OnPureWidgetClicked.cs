namespace PureGUI
{
	/// <summary>
	/// Static click notification carrying the clicked widget (GuiSoundController plays its sound).
	/// </summary>
	public delegate void OnPureWidgetClicked(PureWidget widget);
}
