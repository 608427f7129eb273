/// <summary>
/// Values of the scan command's "pvp" parameter beyond the ordinary scan (1). The code does not
/// show the asteroid value; 2 is a guess.
/// </summary>
public static class CampaignActionType
{
	public const int asteroids = 2;
}
