namespace PureGUI
{
	/// <summary>
	/// Direction of a horizontal swipe.
	/// </summary>
	public enum SwipeType
	{
		Left,
		Right
	}
}
