namespace PureGUI
{
	/// <summary>
	/// Handler taking one flag, e.g. whether the snapshot was captured (true) or cleared (false).
	/// </summary>
	public delegate void PureInBoolCallback(bool in_value);
}
