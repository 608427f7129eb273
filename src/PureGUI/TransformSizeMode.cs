namespace PureGUI
{
	/// <summary>
	/// How a PureTransform gets its size: Manual keeps Width and Height as set, Auto takes them from the normal state's sprite.
	/// </summary>
	public enum TransformSizeMode
	{
		Auto,
		Manual
	}
}
