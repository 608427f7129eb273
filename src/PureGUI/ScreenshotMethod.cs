namespace PureGUI
{
	/// <summary>
	/// How the snapshot texture is made; the device config gives it as an int (default 1).
	/// </summary>
	public enum ScreenshotMethod
	{
		ReadPixels,
		RenderTexture
	}
}
