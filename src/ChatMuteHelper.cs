using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Chat players the local player muted. Mutes last for the session; when the config feature
/// "save_muted_players_in_chat" is on they are also kept in PlayerPrefs and read back in the next
/// session. Reporting a player sends the report to the server.
/// </summary>
public static class ChatMuteHelper
{
	private const string PREFS_KEY_MUTED_PLAYERS = "chat_muted_players";
	private const char SEPARATOR = ',';

	private static HashSet<string> _muted = new HashSet<string>();
	private static bool _prefsRead;

	/// <summary>
	/// The saved mutes are merged in once the feature reads as on (it needs the config).
	/// </summary>
	private static HashSet<string> Muted
	{
		get
		{
			if (!_prefsRead && Feature.SaveToPrefMutedPlayersInChat())
			{
				_prefsRead = true;
				foreach (string uid in PlayerPrefs.GetString(PREFS_KEY_MUTED_PLAYERS, string.Empty).Split(SEPARATOR))
				{
					if (!string.IsNullOrEmpty(uid))
					{
						_muted.Add(uid);
					}
				}
			}
			return _muted;
		}
	}

	public static bool IsMuted(string uid)
	{
		return !string.IsNullOrEmpty(uid) && Muted.Contains(uid);
	}

	public static void Mute(string uid)
	{
		if (string.IsNullOrEmpty(uid) || !Muted.Add(uid))
		{
			return;
		}
		if (Feature.SaveToPrefMutedPlayersInChat())
		{
			PlayerPrefs.SetString(PREFS_KEY_MUTED_PLAYERS, string.Join(SEPARATOR.ToString(), new List<string>(Muted).ToArray()));
			PlayerPrefs.Save();
		}
	}

	/// <summary>
	/// Sends the player and the reported message to the server (the "mute_player" command).
	/// </summary>
	public static void Report(string uid, string message)
	{
		if (string.IsNullOrEmpty(uid))
		{
			return;
		}
		MutePlayerAction action = new MutePlayerAction(uid, message);
		if (string.IsNullOrEmpty(action.Execute(true)))
		{
			action.Execute(false);
		}
	}
}
