namespace PureGUI
{
	/// <summary>
	/// Scroll axis of a PureScrollList.
	/// </summary>
	public enum PureScrollStyle
	{
		Horizontal,
		Vertical
	}
}
