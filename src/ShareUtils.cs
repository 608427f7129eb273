/// <summary>
/// Texts and identifiers for sharing a replay.
/// </summary>
public static class ShareUtils
{
	/// <summary>
	/// The share message from the localized ReplayShareFormat, with the attacker's name as {0} and
	/// the defender's as {1}. Before the locale is loaded the two names are joined plainly.
	/// </summary>
	public static string generateReplayShareString(string attacker, string defender)
	{
		string format = GlobalConstants.ShareStrings.ReplayShareFormat;
		if (string.IsNullOrEmpty(format))
		{
			format = "{0} vs {1}";
		}
		return string.Format(format, attacker, defender);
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
