namespace PureGUI
{
	/// <summary>
	/// Raised by PureCamera with the new orthographic size of the GUI camera.
	/// </summary>
	public delegate void OrthoSizeChangeCallback(float orthoSize);
}
