/// <summary>
/// Keys of asteroid entries: the mission an asteroid on the map is at, and the first mission in
/// the asteroid's config. The values equal the names, like the other model keys.
/// </summary>
public static class Const
{
	public const string asteroid_mission = "asteroid_mission";
	public const string asteroid_first_mission = "asteroid_first_mission";
}
