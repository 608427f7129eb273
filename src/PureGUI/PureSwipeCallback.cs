namespace PureGUI
{
	/// <summary>
	/// Handler of PureGesture.OnSwipe.
	/// </summary>
	public delegate void PureSwipeCallback(SwipeType swipeType);
}
