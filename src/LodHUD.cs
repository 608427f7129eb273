/// <summary>
/// The debug panel's switch for the level-of-detail overlay.
/// </summary>
public static class LodHUD
{
	public static bool ShowLodHUD = false;
}
