using System.Collections.Generic;

/// <summary>
/// Remembers which players were invited to the squad in this session, so each gets one
/// invitation. Cleared when a new session starts.
/// </summary>
public static class InviteToSquadHelper
{
	private static HashSet<string> _invited = new HashSet<string>();

	/// <summary>
	/// True the first time for a player, and marks them invited; false afterwards.
	/// </summary>
	public static bool CanSendInvitation(string uid)
	{
		if (string.IsNullOrEmpty(uid))
		{
			return false;
		}
		return _invited.Add(uid);
	}

	public static bool IsInvited(string uid)
	{
		return !string.IsNullOrEmpty(uid) && _invited.Contains(uid);
	}

	public static void Clear()
	{
		_invited.Clear();
	}
}
