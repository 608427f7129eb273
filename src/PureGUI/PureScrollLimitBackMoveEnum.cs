namespace PureGUI
{
	/// <summary>
	/// Where a PureScrollList springs back to when it is dragged past its limits.
	/// </summary>
	public enum PureScrollLimitBackMoveEnum
	{
		TO_BEGIN,
		TO_CENTER,
		TO_END
	}
}
