namespace PureGUI
{
	/// <summary>
	/// Screen edge or corner a root widget is anchored to (see PureAnchor.RecalculateAlign).
	/// </summary>
	public enum PureAnchorAlign
	{
		Center,
		Left,
		Right,
		Top,
		Bottom,
		TopLeft,
		TopRight,
		BottomLeft,
		BottomRight
	}
}
