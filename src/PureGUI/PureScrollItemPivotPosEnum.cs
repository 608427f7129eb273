namespace PureGUI
{
	/// <summary>
	/// Where the pivot of a scroll item lies along the scroll axis.
	/// </summary>
	public enum PureScrollItemPivotPosEnum
	{
		ON_BEGIN,
		ON_CENTER,
		ON_END
	}
}
