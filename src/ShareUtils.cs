/// <summary>
/// Texts and identifiers for sharing a replay.
/// </summary>
public static class ShareUtils
{
	/// <summary>
	/// The share message from the localized ReplayShareFormat, with the attacker's name as {0} and
	/// the defender's as {1}.
	/// </summary>
	public static string generateReplayShareString(string attacker, string defender)
	{
		return string.Format(GlobalConstants.ShareStrings.ReplayShareFormat, attacker, defender);
	}

	/// <summary>
	/// Identifies the replay of a battle just fought by the local player: their uid and the
	/// battle's time, joined by "_".
	/// </summary>
	public static string generateReplayIdent(int at)
	{
		return string.Format("{0}_{1}", MonoSingleton<UserInfo>.get.uniqueIdentifier, at);
	}
}
