// Stand-in for the Prime31 Play Game Services plug-in (global namespace): signed out; calls do nothing, no event is ever raised.
using System;
using System.Collections.Generic;

public enum GPGToastPlacement
{
	TopCenter
}

/// <summary>
/// Google's Quest.STATE_* values.
/// </summary>
public enum GPGQuestState
{
	UPCOMING = 1,
	OPEN = 2,
	ACCEPTED = 3,
	COMPLETED = 4,
	EXPIRED = 5,
	FAILED = 6
}

public class GPGPlayerInfo
{
	public string playerId;
	public string name;
	public string avatarUrl;
}

public class GPGEvent
{
	public long count;
	public string eventDescription;
	public string eventId;
	public string imageUrl;
	public string name;
	public bool visible;
}

public class GPGQuestMilestone
{
	public string questMilestoneId;
	public string questId;
	public string rewardData;
}

public class GPGQuest
{
	public string questId;
	public string name;
	public string questDescription;
	/// <summary>Milliseconds since the UNIX epoch.</summary>
	public long startTimestamp;
	/// <summary>Milliseconds since the UNIX epoch.</summary>
	public long expirationTimestamp;
	public int state;
	public GPGQuestMilestone currentMilestone;

	public GPGQuestState stateEnum
	{
		get { return (GPGQuestState)state; }
	}
}

public static class PlayGameServices
{
	public static void init(string clientId, bool authenticateOnFirstLaunch, bool usesAppStateApi, bool usesQuestsApi)
	{
	}

	public static void setToastSettings(GPGToastPlacement placement)
	{
	}

	public static void enableDebugLog(bool shouldEnable)
	{
	}

	public static void attemptSilentAuthentication()
	{
	}

	public static bool isSignedIn()
	{
		return false;
	}

	public static void signOut()
	{
	}

	/// <summary>
	/// The signed-in player; blank when no one is signed in.
	/// </summary>
	public static GPGPlayerInfo getLocalPlayerInfo()
	{
		return new GPGPlayerInfo();
	}

	public static void loadAllEvents()
	{
	}

	public static void incrementEvent(string eventId, int steps)
	{
	}

	public static void unlockAchievement(string achievementId)
	{
	}

	public static void showAchievements()
	{
	}

	public static void showLeaderboards()
	{
	}

	/// <summary>
	/// Raises neither submitScore event here, unlike the plug-in, which reports the outcome through
	/// one of them.
	/// </summary>
	public static void submitScore(string leaderboardId, long score)
	{
	}

	public static void showShareDialog(string prefillText, string urlToShare)
	{
	}

	public static void showQuestList()
	{
	}
}

public static class GPGManager
{
	public static event Action<string> authenticationSucceededEvent;
	public static event Action<string> authenticationFailedEvent;
	public static event Action<string, bool> unlockAchievementSucceededEvent;
	public static event Action<string, string> unlockAchievementFailedEvent;
	public static event Action<string, bool> incrementAchievementSucceededEvent;
	public static event Action<string, string> incrementAchievementFailedEvent;
	public static event Action<string> revealAchievementSucceededEvent;
	public static event Action<string, string> revealAchievementFailedEvent;
	public static event Action<string, Dictionary<string, object>> submitScoreSucceededEvent;
	public static event Action<string, string> submitScoreFailedEvent;
	public static event Action<string> finishedSharingEvent;
	public static event Action<List<GPGEvent>> allEventsLoadedEvent;
	public static event Action<GPGQuest> questCompletedEvent;
	public static event Action<GPGQuest> questListLauncherAcceptedQuestEvent;
	public static event Action<GPGQuestMilestone> questClaimedRewardsForQuestMilestoneEvent;
}

public static class GPGMultiplayer
{
	public static void showPlayerSelector(int minPlayers, int maxPlayers)
	{
	}
}

public static class GPGMultiplayerManager
{
	public static event Action<bool> onInvitePlayersCompletedEvent;
}
