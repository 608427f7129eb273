/*
 * Declares the calls each platform implements; sign-in, friends, sharing and dialogs report back
 * through the delegate parameters they receive, and only the bool members answer directly.
 */
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// A platform's social services behind SocialAPI (SocialAPI_Android): sign-in, friends,
/// achievements and leaderboards, sharing and Facebook events. The IEnumerator members run as
/// coroutines.
/// </summary>
public interface SocialAPI_Impl_Interface
{
	IEnumerator onStartCheck(socApiOnStartCheck cb);
	IEnumerator initializeGC(socApiUserInfoCallback cb, Action<string> onFail);
	/// <summary>
	/// Unlike initializeGC, a failure arrives as an FxError rather than a string.
	/// </summary>
	IEnumerator initializeFB(bool requestPublishPermissions, socApiUserInfoCallback cb, Action<FxError> onFail);
	void initializeTwitter();
	void findMatch();
	bool fbHasPublishPermissions();
	IEnumerator disconnectFB(Action done);
	IEnumerator disconnectGC(Action done);
	/// <summary>
	/// valueToSum is nullable, so an event can be logged without a value to sum.
	/// </summary>
	void logFbEvent(string eventName, double? valueToSum, Dictionary<string, object> parameters);
	IEnumerator getFriendsFB(socApiGetFriends cb);
	IEnumerator getFriendsGC(socApiGetFriends cb);
	IEnumerator postAchievement(string quest_id, Dictionary<string, object> quest_config);
	IEnumerator reportProgress(string achievementID, double progress);
	void issueAchievementChallenge(string id, string[] friends, string message);
	IEnumerator showAchievementsGUI();
	IEnumerator showLeaderboardsGUI();
	/// <summary>
	/// Takes both the SocialAPI.Leaderboards value and a string id for the board.
	/// </summary>
	IEnumerator postLeaderboardScore(SocialAPI.Leaderboards board, string leaderboard_id, long score);
	bool canPresentMessageDialog();
	IEnumerator fbInviteDialog();
	IEnumerator fbRequestShareReplay(string replay_ident);
	IEnumerator fbShareReplay(string shareString, string replay_ident);
	IEnumerator fbShareInGame();
	IEnumerator fbShareGameDialog();
	IEnumerator gcShareInGame();
	IEnumerator gcShareReplay(string shareString, string replay_ident);
	IEnumerator gcShareGameDialog();
	/// <summary>
	/// Not a coroutine: the Twitter calls return at once, and this one hands its string result to
	/// cb.
	/// </summary>
	void twitterShareReplay(string shareString, string replay_ident, Action<string> cb);
	void processFbAppRequests();
	void showTwitteLoginDialog(Action<string> cb);
	bool twitterIsLoggedIn();
}
