namespace PureGUI
{
	/// <summary>
	/// Direction a motion curve is played in.
	/// </summary>
	public enum MOTION_DIRECTION_ENUM
	{
		FORWARD,
		BACK
	}
}
