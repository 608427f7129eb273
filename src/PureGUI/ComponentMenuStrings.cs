namespace PureGUI
{
	/// <summary>
	/// Prefix of the AddComponentMenu paths of the PureGUI components.
	/// </summary>
	public static class ComponentMenuStrings
	{
		public const string ROOT = "PureGUI/";
	}
}
