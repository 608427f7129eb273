namespace PureGUI
{
	/// <summary>
	/// Marker for the data of one row of a PureScrollList; PureScrollItem.Refresh receives it.
	/// </summary>
	public interface IScrollItemData
	{
	}
}
