/*
 * Keeps the player's social-platform state and connects it to the game server. Platform work (Game
 * Center or Google Play Games, Facebook, Twitter) goes to an implementation component added in
 * Awake. onStartCheck runs that component's start check once, and afterStartCheck then stores the
 * returned user, reports its ids to /send_social_status, posts leaderboard scores and loads
 * platform friends. Friends from each platform are merged into _friends with duplicates dropped by
 * ident, and bindFriends sends their platform ids to /bind_friends to fill in uid, fame and squad
 * data. _current_user, _friends and the _onStartCheckFired flag are shared by most methods, and
 * that flag must be set before any leaderboard score is posted.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using Prime31;
using Pathfinding.Serialization.JsonFx;


public class SocialAPI : MonoSingleton< SocialAPI > {
	/// <summary>
	/// When true, onStartCheck returns before doing anything, so _onStartCheckFired stays false and
	/// postLeaderboardScore drops every score.
	/// </summary>
	public static bool Testing = false;
	
	/// <summary>
	/// Member names are the config keys: postLeaderboardScore turns a value into its name with
	/// Enum.GetName and looks that name up in the leaderboard config, so renaming a member changes
	/// which config entry is used. Values count up from 1, so fame = 1 and ore_steal = 9.
	/// </summary>
	public enum Leaderboards {
		fame = 1, 
		pvp_wins, 
		defense_wins, 
		minerals_steal, 
		uranium_steal, 
		units_donated_to_squad, 
		cc_destroyed_in_pvp, 
		hero_kill,
		ore_steal,
	};
	
	/// <summary>
	/// Serialized by JsonWriter as the /send_social_status body, so the field names become the JSON
	/// keys.
	/// </summary>
	public class SendSocialStatusRequest {
		public Platforms	platform;
		public string		gc_id;
		public string		fb_id;
		public string		ios_adv_id;
		public string		uid;
	};
	
	/// <summary>
	/// Parsed from the /send_social_status reply; _actionOnSendSocialResponse reads action, and
	/// users is only used when action is "list".
	/// </summary>
	public class SendSocialStatusResponse {
		public class UserData : PureGUI.IScrollItemData
		{
			public string	uid;
			public string	name;
			public string	gc_id;
			public string	fb_id;
			public int		fame;
			public int		level;
			
			/// <summary>
			/// When this is the only returned record and force is true, _actionOnSendSocialResponse
			/// restarts the app under this uid.
			/// </summary>
			public bool		force;
			
			public bool		fake_name;
			
			public override string ToString ()
			{
				return string.Format ("[UserData: uid={0}, name={1}, gc_id={2}, fb_id={3}, fame={4}, level={5}, force={6}, fake_name={7}]", uid, name, gc_id, fb_id, fame, level, force, fake_name);
			}
		};
		
		public string		action;
		public UserData[]	users;
		
		public override string ToString() {
			return string.Format ("[SendSocialStatusResponse: action={0},users={1}]", 
action, users);
		}
	};
	
	//
	// FRIENDS related
	//
	
	public class Friend {
		/// <summary>
		/// Empty until a /bind_friends record with a name matches this friend; is_binded tests only
		/// this field.
		/// </summary>
		public string 			uid;
		public int				fame;
		public int				level;
		public string 			fb_id;
		public bool 			installed;
		public string 			gc_id;
		public string 			name;
		/// <summary>
		/// Set by _bindFriends once any of this friend's ids has been sent. A friend that is marked
		/// this way but still has no uid is skipped on later bind passes, so its ids are sent at
		/// most once.
		/// </summary>
		public bool 			bind_attempted = false;
		
		public int				old_fame;
		
		public int				squad_id;
		public SyncData.Badge	squad_badge;
		public string			squad_name;
		
		public Texture2D 		pic_texture;
		public string 			pic_url;
		
		/// <summary>
		/// True once the server has given this friend a uid; an empty string counts as unbound.
		/// </summary>
		public bool is_binded() {
			return !(string.IsNullOrEmpty(uid));
		}
		
		private string _ident;
		
		/// <summary>
		/// Concatenates fb_id and then gc_id, skipping empty ones: fb "a1" with no gc gives "a1",
		/// and fb "a1" with gc "g2" gives "a1g2". With neither set it is empty, and
		/// _appendUniqFriends rejects that. The value is rebuilt on every read.
		/// </summary>
		public string ident {
			get {
				_ident = string.Empty;
				if (! string.IsNullOrEmpty(fb_id)) {
					_ident += fb_id;
				}
				if (! string.IsNullOrEmpty(gc_id)) {
					_ident += gc_id;
				}
				return _ident;
			}
		}
		
		public override string ToString ()
		{
			return string.Format ("<Friend> uid: {0}, name: {1}, pic_texture: {2}, pic_url: {3}, fb_id: {4}, gc_id: {5}, installed: {6}, fame: {7}, old_fame: {8}, squad_id: {9}, squad_name: {10}",
				uid, name, pic_texture != null, pic_url, fb_id, gc_id, installed, fame, old_fame, squad_id, squad_name);
		}
	};
	
	public class User {
		public string		fb_id;
		public string		gc_id;
		/// <summary>
		/// The attribute only raises a compile warning (false), and mergeGC and mergeFB still write
		/// this field.
		/// </summary>
		[Obsolete("This property is obsolete for setting user name.", false)]
		public string		name;
		public Texture2D	pic;
		public string		gc_name = string.Empty;
		public string		fb_name = string.Empty;
		public string		gender = string.Empty;
		public string		birthday = string.Empty;
		
		public override string ToString ()
		{
			return string.Format ("<User> fb_id: {0}, gc_id: {1}, has pic: {2}", fb_id, gc_id, pic != null);
		}
		
		public bool has_fb() {
			return !string.IsNullOrEmpty(fb_id);
		}
		
		public bool has_gc() {
			return !string.IsNullOrEmpty(gc_id);
		}
		
		/// <summary>
		/// Takes gc_id, name and pic from the Game Center user and copies name into gc_name; the
		/// Facebook fields are left alone. pic is overwritten, so the picture comes from whichever
		/// platform merged last.
		/// </summary>
		public void mergeGC(User gc_user) {
			gc_id = gc_user.gc_id;
			name = gc_user.name;
			gc_name = name;
			pic = gc_user.pic;
		}
		
		/// <summary>
		/// Facebook counterpart of mergeGC: fills fb_id and fb_name, and overwrites name and pic.
		/// </summary>
		public void mergeFB(User fb_user) {
			fb_id = fb_user.fb_id;
			name = fb_user.name;
			fb_name = name;
			pic = fb_user.pic;
		}
	};
	
	/// <summary>
	/// One row of the friends scroll list; in the last row Friend2 stays null when the number of
	/// friends is odd.
	/// </summary>
	public class PairOfFriends : PureGUI.IScrollItemData {
		public Friend Friend1;
		public Friend Friend2;
	};
	
	/// <summary>
	/// Body for /bind_friends, with one list of ids per platform.
	/// </summary>
	private class GetFriendsPacket {
		public List<string>	fb_ids;
		public List<string>	gc_ids;
		public Platforms	platform;
	};
	
	/// <summary>
	/// /bind_friends reply; each Rec is matched to local friends by gc_id and by fb_id.
	/// </summary>
	private class GetFriendsPacketResponse {
		public class Rec {
			public string			uid;
			public int				fame;
			public int				old_fame;
			public int				level;
			public string			name;
			public string			gc_id;
			public string			fb_id;
			public string			squad_name;
			public int				squad_id;
			public SyncData.Badge	squad_badge;
		};
		public Rec[]	records;
	};

	/// <summary>
	/// Replaced with a new object in afterStartCheck, and merged in place by the Game Center and
	/// Facebook success callbacks.
	/// </summary>
	private User _current_user = new User();
	
	/// <summary>
	/// The merged friend list from every platform. One person can appear in several entries, for
	/// example once by fb_id and once by gc_id.
	/// </summary>
	private List<Friend> _friends = new List<Friend>();
	
	private string _preferedUserId;
	
	//
	// Callbacks and events
	//
	
	public static event Action< SendSocialStatusResponse.UserData[] >	accountListReceivedEvent;
	
	/// <summary>
	/// fbInitializedEvent receives the raw Facebook user passed to _onFbUserInfo, while
	/// gcInitializedEvent receives the merged _current_user.
	/// </summary>
	public static event Action< User >			fbInitializedEvent;
	public static event Action< FxError >		fbFailEvent;
	public static event Action					fbFriendsGotEvent;
	public static event Action<User>			gcInitializedEvent;
	public static event Action< string >		gcFailEvent;
	public static event Action					gcFriendsGotEvent;
	
	
	//
	// private stuff
	//
	enum GetFriendEnum {
		GC = 0, 
		FB = 1,
	};
	
	
	//
	// 'Public' interface is below
	//
	
	// current user
	public User SocialUser {
		// Returns the live object, so callers see later merges and can change it.
		get {
			return _current_user;
		}
	}
	
	//
	// FRIENDS related
	//
	
	// friends
	public List<Friend> friends {
		// Returns the live list, so changes made by callers change the shared friend state.
		get { 
			return _friends;
		}
	}
	
	#region debug
	/// <summary>
	/// Fires accountListReceivedEvent with three fake records built from the local
	/// uniqueIdentifier: one with the suffix "2" and an fb_id, one with the suffix "1" and a gc_id,
	/// and one with the plain identifier standing for the current user.
	/// </summary>
	public void debug_FireAccountListReceivedEvent()
	{
		List<SendSocialStatusResponse.UserData> data_list = new List<SendSocialStatusResponse.UserData>();
		
		SendSocialStatusResponse.UserData data = new SendSocialStatusResponse.UserData();
		data.uid = MonoSingleton<UserInfo>.get.uniqueIdentifier + "2";
		data.fb_id = MonoSingleton<UserInfo>.get.uniqueIdentifier + "_fb";
		data.name = "test_fb";
		data.fame = 10;
		data.level = 1;
		
		data_list.Add(data);
		
		data = new SendSocialStatusResponse.UserData();
		data.uid = MonoSingleton<UserInfo>.get.uniqueIdentifier + "1";
		data.gc_id = MonoSingleton<UserInfo>.get.uniqueIdentifier + "_fb";
		data.name = "test_gc";
		data.fame = 10;
		data.level = 1;
		data_list.Add(data);

		data = new SendSocialStatusResponse.UserData();
		data.uid = MonoSingleton<UserInfo>.get.uniqueIdentifier;
		data.name = "test_YOU";
		data.fame = 10;
		data.level = 1;
		
		data_list.Add(data);
		accountListReceivedEvent.fire(data_list.ToArray());
	}
	#endregion
	/// <summary>
	/// Assigned in Awake; every platform-specific call in this class goes through it.
	/// </summary>
	private SocialAPI_Impl_Interface _socialAPIImpl;
	public SocialAPI_Impl_Interface SocialAPIImpl {
		get { return _socialAPIImpl; }
	}
	
	/// <summary>
	/// Called by RememberReplayAsShared with the replay ident, only when something is assigned.
	/// </summary>
	public CallbackS ReplaySharedInFb;
	
	/// <summary>
	/// Adds SocialAPI_Android whatever the runtime platform is; the android_ methods below cast the
	/// implementation back to that type.
	/// </summary>
	void Awake() {
		_socialAPIImpl = gameObject.AddComponent< SocialAPI_Android >();
	}
	
	/// <summary>
	/// iterate over our friends and get binded to soc. platform
	/// </summary>
	public void bindFriends(Callback cb) {
		// Runs as a coroutine on this component; cb is called when binding ends, also when there
		// is nothing to send or the request returns an error.
		StartCoroutine(_bindFriends(cb));
	}
	
	/// <summary>
	/// Builds the friends list rows two at a time from bound friends, skipping unbound entries and
	/// the local user's own uid. Bound friends A, B and C give the rows (A, B) and (C, null).
	/// </summary>
	public List<PureGUI.IScrollItemData> GetFriends()
	{
		var result = new List<PureGUI.IScrollItemData>();
		PairOfFriends current_chunk = null;
		
		foreach (var friend in MonoSingleton<SocialAPI>.get.friends.Unique())
		{
			if (!friend.is_binded() || friend.uid == MonoSingleton<UserInfo>.get.uniqueIdentifier)
				continue;
			
			// Starts a new row when there is none yet or the current one already holds two
			// friends.
			if (current_chunk == null || (current_chunk.Friend1 != null && current_chunk.Friend2 != null))
			{
				current_chunk = new PairOfFriends();
				result.Add (current_chunk);
			}
			
			if (current_chunk.Friend1 == null)
				current_chunk.Friend1 = friend;
			else if (current_chunk.Friend2 == null)
				current_chunk.Friend2 = friend;
		}
		return result;
	}
	
	/// <summary>
	/// Collects the platform ids of friends worth binding, posts them to /bind_friends, applies the
	/// reply to the matching entries, then reports how many distinct uids are bound.
	/// </summary>
	IEnumerator _bindFriends(Callback cb) {
		GetFriendsPacket packet = new GetFriendsPacket();
		packet.gc_ids = new List<string>();
		packet.fb_ids = new List<string>();
		packet.platform = PlatformHelper.currentPlatform();
		
		foreach(var friend in friends) {
			// Friends that were tried and got no uid are skipped; friends that are already bound
			// are sent again, which refreshes their fame, level and squad data.
			if (friend.bind_attempted && ! friend.is_binded()) {
				continue;
			}

			if (! string.IsNullOrEmpty(friend.gc_id)) {
				friend.bind_attempted = true;
				
				packet.gc_ids.Add(friend.gc_id);
			}
			
			// A friend that has both ids goes into both lists, so the server can match it on
			// either platform.
			if (! string.IsNullOrEmpty(friend.fb_id)) {
				friend.bind_attempted = true;
				
				packet.fb_ids.Add(friend.fb_id);
			}
		}
		
		// cb still runs on this early exit, so callers need no separate "nothing to do" path.
		if (packet.fb_ids.Count == 0 && packet.gc_ids.Count == 0) {
			fxLog.Debug(this, "Nothing to bind");
			cb();
			yield break; 
		}
		
		string json = JsonWriter.Serialize(packet);
		
		fxLog.Internal(this, "Requesting bind: " + json);
		
		// The coroutine waits here until the request's delegate has run, so the logging,
		// SetBindedFriends and cb that follow see the updated friends.
		yield return StartCoroutine(MonoSingleton<SyncQueue>.get.requestRoute(
			"/bind_friends",
			json,
			delegate( string response_error, string response_text ) {
				// On error the friends are left as they were, but the coroutine still goes on to
				// SetBindedFriends and cb.
				if (! string.IsNullOrEmpty(response_error)) {
					fxLog.Error(this, "Error while binding friends: " + response_error);
					return;
				}
				fxLog.Internal(this, "Deserializing: " + response_text);
				
				var response = JsonReader.Deserialize<GetFriendsPacketResponse>(
					response_text
				);
				
				// A record carrying both ids is applied twice, once through each lookup, so it can
				// update two local entries.
				foreach(GetFriendsPacketResponse.Rec rec in response.records) {
					if (! string.IsNullOrEmpty(rec.gc_id)) {
						_addGcFriend(rec.gc_id, rec);
					}
					if (! string.IsNullOrEmpty(rec.fb_id)) {
						_addFbFriend(rec.fb_id, rec);
					}
				}
			}
		));

		fxLog.Debug(this, "New friends after binding: " + friends.ToPrettyString());

		// Passes the count of distinct bound uids, so one person found through both Facebook and
		// Game Center counts once.
		new SetBindedFriends(GetUniqUIDsFriendsCount())
			.ExecuteImmediatelyIfChanges();
		
		cb();
	}
	
	/// <summary>
	/// Adds only when no entry has the same uid. Two unbound friends with null uids compare equal,
	/// so a second unbound friend is not added.
	/// </summary>
	public void AddFriend(SocialAPI.Friend friend)
	{
		if (this.friends == null)
			return;
		
		if (!this.friends.Exists(el => el.uid == friend.uid))
			this.friends.Add(friend);
	}
	
	/// <summary>
	/// Scans from the end and stops at the first hit, so only the last entry with this uid is
	/// removed; other entries for the same person stay.
	/// </summary>
	public void RemoveFriendByUid(string uid)
	{
		if (this.friends == null)
			return;
		
		for (int i = friends.Count - 1; i >= 0; --i)
			if (friends[i].uid == uid)
			{
				friends.RemoveAt(i);
				break;
			}
	}
	
	/// <summary>
	/// Counts distinct uids among bound friends: entries with uids u1, u1 and u2 give 2.
	/// </summary>
	private int GetUniqUIDsFriendsCount()
	{
		List<string> res = new List<string>();
		
		foreach (var friend in friends)
		{
			if (friend.is_binded() && !res.Contains(friend.uid))
				res.Add(friend.uid);
		}
		
		return res.Count;
	}

	/// <summary>
	/// Counts bound entries that have a name, counting each entry separately, so one uid found on
	/// two platforms counts twice.
	/// </summary>
	private int binded_friends_cnt() {
		int friends_cnt = 0;
		
		foreach(var friend in friends) {
			if (friend.is_binded() && !string.IsNullOrEmpty(friend.name)) {
				friends_cnt++;
			}
		}
		return friends_cnt;
	}

	/// <summary>
	/// Copies the record into the first friend whose gc_id matches and returns true. A record
	/// without a name changes nothing, so that friend stays unbound. Unmatched records are not
	/// added as new friends.
	/// </summary>
	private bool _addGcFriend(string gc_id, GetFriendsPacketResponse.Rec rec) {
		foreach(Friend friend in _friends) {
			if (friend.gc_id == gc_id && !string.IsNullOrEmpty(rec.name)) {
				friend.uid = rec.uid;
				friend.fame = rec.fame;
				friend.old_fame = rec.old_fame;
				friend.level = rec.level;
				friend.name = rec.name;
				friend.squad_badge = rec.squad_badge;
				friend.squad_name = rec.squad_name;
				friend.squad_id = rec.squad_id;
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// Same as _addGcFriend, with matching done on fb_id.
	/// </summary>
	private bool _addFbFriend(string fb_id, GetFriendsPacketResponse.Rec rec) {
		foreach(var friend in _friends) {
			if (friend.fb_id == fb_id && !string.IsNullOrEmpty(rec.name)) {
				friend.uid = rec.uid;
				friend.fame = rec.fame;
				friend.old_fame = rec.old_fame;
				friend.level = rec.level;
				friend.name = rec.name;
				friend.squad_badge = rec.squad_badge;
				friend.squad_name = rec.squad_name;
				friend.squad_id = rec.squad_id;
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// A cached pic_texture is returned at once. Otherwise the picture at pic_url is downloaded and
	/// resized to width x height, and the result is not stored back on the friend. With no URL, cb
	/// gets null.
	/// </summary>
	public void getFriendPic(Friend friend, int width, int height, Action<Texture2D> cb) {
		if (friend.pic_texture != null) {
			cb(friend.pic_texture);
			return;
		}

		if (!string.IsNullOrEmpty(friend.pic_url)) {
			TextureDownloadManager.DownloadElement pic_element = new TextureDownloadManager.DownloadElement();
			pic_element.url = friend.pic_url;
			pic_element.newWidth = width;
			pic_element.newHeight = height;

			MonoSingleton<TextureDownloadManager>.get.Load(pic_element, cb);
		} else {
			cb(null);
		}
	}
		
	/// <summary>
	/// Set to true on the first call even though the start check finishes later. It is cleared only
	/// when the server forces a switch to another uid, and postLeaderboardScore posts nothing while
	/// it is false.
	/// </summary>
	private bool _onStartCheckFired = false;
	public void onStartCheck() {
		if (Testing) {
			fxLog.Debug(this, "Do not initializing Social Api because in testing mode");
			return;
		}
		fxLog.Debug(this, "Firing onStartCheck: " + _onStartCheckFired);
		if (! _onStartCheckFired) {
			StartCoroutine(_socialAPIImpl.onStartCheck(new socApiOnStartCheck(afterStartCheck)));
		}
		_onStartCheckFired = true;
	}
	
	/// <summary>
	/// Checks for null rather than empty, so an empty-string id still counts as connected; the FB
	/// login flag computed below is then 0.
	/// </summary>
	private void afterStartCheck(User user) {
		bool sent_fb_id_explicitly = false;
		
		if (user.gc_id != null || user.fb_id != null) {
			fxLog.Debug(this, "afterStart got: " + user);
			_current_user = user;
			// Any platform id here stops the IDFA-only status send further down.
			sent_fb_id_explicitly = true;
			
			StartCoroutine(_sendSocialStatus());
			
			if (user.gc_id != null) {
				repostAllLeaderboards();
				
				getFriendsGC();
				
				_executeSetGCAction(user.gc_id);
			}
			
			if (user.fb_id != null) {
				getFriendsFB();
				
				var has_fb_id = string.IsNullOrEmpty(user.fb_id) ? 0 : 1;
				SocialAPI.ExecuteFBLogin(has_fb_id);
			}
			
			// Runs once for any connected platform, after the platform-specific steps.
			MonoSingleton<App>.get.setBugsnagData(true);
		} else {
			fxLog.Debug(this, "afterStart got nothing");
		}
		// Runs whether or not any platform id came back.
		MonoSingleton<StatUtils>.get.sendGenderAndBirthday(user);
		
		// Send idfa once if nothing connected
		if (PlatformHelper.currentPlatform() == Platforms.iphone 
			&& !sent_fb_id_explicitly 
			&& !hadAlreadyConnectedIDFA()) 
		{
			// Runs only on iPhone, only when no platform id came back, and only once per install,
			// because the prefs key is written before the send.
			fxLog.Debug(this, "Force sending IDFA");
			setAlreadyConnectedIDFA();
			StartCoroutine(_sendSocialStatus());
		}
	}
	
	//
	// IDFA hacking
	//
	
	static string ALREADY_CONNECTED_IDFA_PREFS_KEY = "_already_connected_idfa";
	
	/// <summary>
	/// Tests only whether the key exists; the stored value is not read.
	/// </summary>
	private bool hadAlreadyConnectedIDFA() {
		return PlayerPrefsManager.HasKey(ALREADY_CONNECTED_IDFA_PREFS_KEY);
	}
	
	private void setAlreadyConnectedIDFA() {
		PlayerPrefsManager.SetInt(ALREADY_CONNECTED_IDFA_PREFS_KEY, 1);
	}
	
	/// <summary>
	/// Reads each stat from the world model and posts it to its board. postLeaderboardScore drops
	/// scores of zero or less, and drops everything before onStartCheck has run.
	/// </summary>
	public void repostAllLeaderboards() {
		postLeaderboardScore(
			Leaderboards.fame, 
			ClassSingleton<LibModel>.get.GetFromOurWorldNoDry(
				"user", "stats", "fame")
		);
		
		postLeaderboardScore(
			Leaderboards.pvp_wins, 
			ClassSingleton<LibModel>.get.GetFromOurWorldNoDry(
				"user", "stats", "win_attacks")
		);
		
		postLeaderboardScore(
			Leaderboards.defense_wins, 
			ClassSingleton<LibModel>.get.GetFromOurWorldNoDry(
				"user", "stats", "win_defends")
		);
		
		postLeaderboardScore(
			Leaderboards.minerals_steal, 
			ClassSingleton<LibModel>.get.GetFromOurWorldNoDry(
				"user", "stats", "win_minerals")
		);
		
		postLeaderboardScore(
			Leaderboards.uranium_steal, 
			ClassSingleton<LibModel>.get.GetFromOurWorldNoDry(
				"user", "stats", "win_uranium")
		);
		
		postLeaderboardScore(
			Leaderboards.cc_destroyed_in_pvp, 
			ClassSingleton<LibModel>.get.GetFromOurWorldNoDry(
				"user", "stats", "destroyed_40100")
		);
		
		postLeaderboardScore(
			Leaderboards.units_donated_to_squad, 
			ClassSingleton<LibModel>.get.GetFromOurWorldNoDry(
				"user", "stats", "total_donated_units")
		);
		
		postLeaderboardScore(
			Leaderboards.hero_kill, 
			ClassSingleton<LibModel>.get.GetFromOurWorldNoDry(
				"user", "stats", "destroyed_heroes")
		);
		
		postLeaderboardScore(
			Leaderboards.ore_steal, 
			ClassSingleton<LibModel>.get.GetFromOurWorldNoDry(
				"user", "stats", "win_gold_ore")
		);
	}
	
	/// <summary>
	/// The outcome arrives through OnGcUserInfo on success or _onGcFail on failure.
	/// </summary>
	public void initializeGC() {
		fxLog.Debug(this, "initializeGC");
		
		StartCoroutine(
			_socialAPIImpl.initializeGC(
				new socApiUserInfoCallback(OnGcUserInfo), 
				_onGcFail)
		);
		
		Bugsnag.leaveBreadcrumb("Connecting to GC");
	}

	public void FindMatch()
	{
		_socialAPIImpl.findMatch();
	}
	
	/// <summary>
	/// The status is still sent on failure, so the server receives any Facebook id or IDFA the user
	/// already has.
	/// </summary>
	private void _onGcFail(string message) {
		fxLog.Debug(this, "_onGCFail: " + message);
		gcFailEvent.fire(message);
		
		StartCoroutine(_sendSocialStatus());
		
		Bugsnag.leaveBreadcrumb("GC connection failed: error = " + message);
	}
	
	/// <summary>
	/// Merges before setting the login flag, firing gcInitializedEvent and sending the status, so
	/// listeners and the server see the merged ids.
	/// </summary>
	public void OnGcUserInfo(User user) {
		fxLog.Debug(this, "_onGcUserInfo: " + user);
		_current_user.mergeGC(user);

		_executeSetGCAction(user.gc_id);
		
		gcInitializedEvent.fire(_current_user);

		StartCoroutine(_sendSocialStatus());
		
		getFriendsGC();
		
		repostAllAchivements();
		
		Bugsnag.leaveBreadcrumb("GC connection success: gc_id = " + user.gc_id);
	}
	
	//
	// FB
	//
	
	public void initializeFacebook(bool requestPublishPermissions) {
		// The outcome arrives through _onFbUserInfo on success or _onFbFail on failure.
		Job.make(
			_socialAPIImpl.initializeFB(
				requestPublishPermissions,
				new socApiUserInfoCallback(_onFbUserInfo),
				_onFbFail
			),
			true
		);
		Bugsnag.leaveBreadcrumb("Connecting to facebook");
	}
	
	/// <summary>
	/// Determines whether this instance has fb publish permissions.
	/// </summary>
	/// <returns>
	/// <c>true</c> if this instance has fb publish permissions; otherwise, <c>false</c>.
	/// </returns>
	public bool fbHasPublishPermissions() {
		return _socialAPIImpl.fbHasPublishPermissions();
	}
	
	/// <summary>
	/// When the platform confirms the disconnect, clears fb_id, sets the FB login flag to 0,
	/// removes every friend that has an fb_id, and then calls cb.
	/// </summary>
	public void DisconnectFB(Action cb) {
		Job.make(
			_socialAPIImpl.disconnectFB(() => {
				fxLog.Debug(this, "Disconnected from fb");
				
				_current_user.fb_id = string.Empty;
				
				ExecuteFBLogin(0);
				
				CleanUp(fb: true);

				cb();
			}),
			true
		);		
	}

	public void logFbEvent(
		string eventName, 
		double? valueToSum = null, 
		Dictionary<string,object> parameters = null 
	) {
		_socialAPIImpl.logFbEvent(eventName, valueToSum, parameters);
	}
	
	/// <summary>
	/// Field list for a Facebook profile request.
	/// </summary>
	public static Dictionary<string, object> FACEBOOK_PROFILE_PARAMS = new Dictionary<string, object>(){
		{"fields", "name,gender,birthday,locale,timezone,picture,installed"}
	};	
	
	/// <summary>
	/// Removes friends by platform: fb true drops every entry with an fb_id, and false drops every
	/// entry with a gc_id. Entries that carry both ids are removed in either case.
	/// </summary>
	private void CleanUp(bool fb)
	{
		fxLog.Debug(this, "[SocialAPI] CleanUP");
		if (fb)
		{
			_friends.RemoveAll(el => !string.IsNullOrEmpty(el.fb_id));
		}
		else
		{
			_friends.RemoveAll(el => !string.IsNullOrEmpty(el.gc_id));
		}
	}
	
	/// <summary>
	/// Does nothing while LibModel exists and StreamingDefence is on. Otherwise it turns the id
	/// into a flag (empty gives 0, anything else 1) and sends it as SetGPSLogin on Android or
	/// SetGCLogin on iPhone; other platforms send nothing.
	/// </summary>
	private void _executeSetGCAction(string gc_id_str) {
		if (LibModel.isInstantinated && ClassSingleton<LibModel>.get.StreamingDefence)
			return;
		
		var gc_id = string.IsNullOrEmpty(gc_id_str) ? 0 : 1;
		if (Application.platform == RuntimePlatform.Android) {
			new SetGPSLogin(gc_id).ExecuteImmediatelyIfChanges();
		} else if (Application.platform == RuntimePlatform.IPhonePlayer) {
			new SetGCLogin(gc_id).ExecuteImmediatelyIfChanges();
		}
	}
	
	/// <summary>
	/// Game Center counterpart of DisconnectFB: clears gc_id, sets the login flag to 0, drops
	/// friends that have a gc_id, then calls cb.
	/// </summary>
	public void DisconnectGC(Action cb) {
		Job.make(
			_socialAPIImpl.disconnectGC(() => {
				fxLog.Debug(this, "Disconnected from gc");
				
				_current_user.gc_id = string.Empty;
				
				_executeSetGCAction(string.Empty);

				CleanUp(fb: false);

				cb();
			}),
			true
		);
	}
	
	/// <summary>
	/// Merges first so that the status sent to the server carries the new fb_id, then loads friends
	/// and reposts achievements.
	/// </summary>
	private void _onFbUserInfo(User user) {
		fxLog.Debug(this, "_onFbUserInfo: " + user);
		_current_user.mergeFB(user);

		var fb_id = string.IsNullOrEmpty(user.fb_id) ? 0 : 1;
		ExecuteFBLogin(fb_id);

		fbInitializedEvent.fire(user);
		StartCoroutine(_sendSocialStatus());
		
		getFriendsFB();
		
		repostAllAchivements();
		
		MonoSingleton<StatUtils>.get.sendGenderAndBirthday(user);
		
		Bugsnag.leaveBreadcrumb("Facebook connection success: fb_id = " + user.fb_id);
	}
	
	/// <summary>
	/// Static, with the same StreamingDefence guard as _executeSetGCAction.
	/// </summary>
	static void ExecuteFBLogin(int fb_id)
	{
		if (LibModel.isInstantinated && ClassSingleton<LibModel>.get.StreamingDefence)
			return;
		new SetFBLogin(fb_id).ExecuteImmediatelyIfChanges();
	}
	
	private void _onFbFail(FxError error) {
		fxLog.Debug(this, "_onFbFail: " + error);
		fbFailEvent.fire(error);
		
		Bugsnag.leaveBreadcrumb("Facebook connection failed: error = " + error);
	}
	
	/// <summary>
	/// A null list means no friends were received; fbFriendsGotEvent fires in both cases.
	/// </summary>
	private void getFriendsFB() {
		fxLog.Internal(this, "Loading friends from FB");
		StartCoroutine(
			_socialAPIImpl.getFriendsFB(
				delegate(List<Friend> new_friends) {
					if (new_friends != null) {
						fxLog.Internal(this, "Received friends from FB " + new_friends.ToPrettyString());
						_appendUniqFriends(new_friends);
						fxLog.Internal(this, "All friends now: " + friends.ToPrettyString());
					} else {
						fxLog.Internal(this, "No new friends for fb");
					}
					fbFriendsGotEvent.fire();
				}
			)
		);
	}
	
	/// <summary>
	/// Adds each new friend whose non-empty ident is not in a snapshot of the existing idents.
	/// Because the snapshot is taken before the loop, repeats within new_friends all get through:
	/// with existing "a1" and new "a1", "b2", "b2", both "b2" entries are added.
	/// </summary>
	void _appendUniqFriends(List<Friend> new_friends) {
		List<string> idents = new List<string>();
		
		foreach(Friend f in _friends) {
			idents.Add(f.ident);
		}
		
		foreach(Friend new_friend in new_friends) {
			if (string.IsNullOrEmpty(new_friend.ident)) {
				fxLog.Warn(this, "_appendUniqFriends -> new_friend.ident is empty !!!");
			} else if (idents.IndexOf(new_friend.ident) == -1) {
				_friends.Add(new_friend);
			} else {
				fxLog.Internal(this, string.Format("Not appending friend fb:{0},gc:{1},u:{2} because his ident {3} already used (he already in)",
					new_friend.fb_id, new_friend.gc_id, new_friend.uid, new_friend.ident));
			}
		}
	}
	
	/// <summary>
	/// Counts a friend as known when any of fb_id, gc_id or uid is equal; null equals null, so two
	/// friends that both lack an id match.
	/// </summary>
	private bool IsItNewFriend(Friend f) {
		return _friends.FindAll(el => {
			return el.fb_id == f.fb_id || el.gc_id == f.gc_id || el.uid == f.uid;
		}).Count == 0;
	}

	/// <summary>
	/// Game Center counterpart of getFriendsFB; gcFriendsGotEvent fires whether or not a list came
	/// back.
	/// </summary>
	private void getFriendsGC() {
		fxLog.Debug(this, "Loading friends from GC");
		StartCoroutine(
			_socialAPIImpl.getFriendsGC(
				delegate(List<Friend> new_friends) {
					if (new_friends != null) {
						fxLog.Internal(this, "Received friends from GC " + new_friends.ToPrettyString());
						_appendUniqFriends(new_friends);
						fxLog.Internal(this, "All friends now friends: " + friends.ToPrettyString());
					} else {	
						fxLog.Debug(this, "No new friends for gc");
					}
					gcFriendsGotEvent.fire();
				}
			)
		);
	}
	
	/// <summary>
	/// quest_id must be numeric text, since int.Parse throws on anything else. Only quests whose
	/// config type parses to achievement are forwarded to the platform.
	/// </summary>
	public void post_achievement(string quest_id) {
		fxLog.Debug(this, "Posting achievement: " + quest_id);
		
		var quest = LibProcessor.GetConfigQuestByCode(int.Parse(quest_id));
		if (quest == null) {
			fxLog.Warn(this, "No config for quest: " + quest_id);
			return;
		}

		if (! quest.ContainsKey("type")) {
			fxLog.Warn(this, "Quest without a type! ID: " + quest_id);
			return;
		}

		QuestType quest_type;
		if (! EnumUtils.TryParse(quest["type"].ToString(), out quest_type) ||
		    quest_type != QuestType.achievement
		) {
			fxLog.Debug(this, "Not sending quest " + quest_id
						+ " of type " + quest["type"].ToString());
			return;
		}

		StartCoroutine(_socialAPIImpl.postAchievement(quest_id, quest));
	}
	
	public void repostAllAchivements() {
		Job.make(_repostAllAchievements(), true);
	}
	
	/// <summary>
	/// Copies the world's quests first, so changes to that table during the waits do not disturb
	/// the loop. Quests with status 2 are posted, with 0.1 s between posts.
	/// </summary>
	IEnumerator _repostAllAchievements() {
		var activeQuests = new Dictionary<string, object>();
		
		if (ClassSingleton<LibModel>.get.world.ContainsKey("quests")) {
			foreach (var kvp in ClassSingleton<LibModel>.get.world["quests"] as Dictionary<string,object>) {
				activeQuests.Add(kvp.Key, kvp.Value);
			}
			
		} else {
			fxLog.Debug (this, "No active quests. Doing nothing");
			yield break;
		}
		
		foreach(var quest in activeQuests) {
			var questDetails = quest.Value as Dictionary<string,object>;
			
			if (questDetails.ContainsKey("status") &&  (int)questDetails["status"] == 2) {
				post_achievement(quest.Key);
				yield return new WaitForSeconds(0.1f);
			}
		}
	}
	
	public void showAchievementGUI() {
		fxLog.Debug(this, "Showing achievements gui");
		StartCoroutine(_socialAPIImpl.showAchievementsGUI());
	}
	
	public void showLeaderboardGUI() {
		fxLog.Debug(this, "Showing leaderboards gui");
		StartCoroutine(_socialAPIImpl.showLeaderboardsGUI());
	}
	
	/// <summary>
	/// Checks run in this order: start check done, enum name found, score above zero, config
	/// present, and an id for this platform present. A failure at any step logs and posts nothing;
	/// for example, a fame score of 0 stops at the third check.
	/// </summary>
	public void postLeaderboardScore(Leaderboards board, long score) {
		if (! _onStartCheckFired) {
			return;
		}
		// Enum.GetName returns null for a value with no member, for example (Leaderboards)0.
		string board_name = Enum.GetName(typeof(Leaderboards), board);
		
		if (board_name == null) {
			fxLog.Error(this, "Board name for enum " + board + " not found!");
			return;
		}
		
		if (score <= 0) {
			fxLog.Debug(this, string.Format("Not posting <=0 score ({0}) for board {1}", score, board_name));
			return;
		}

		Dictionary<string, object> conf = LibProcessor.GetConfigLeaderboardByName(board_name);
		
		if (conf == null) {
			fxLog.Debug(this, "leaderboard not found: " + board_name);
			return;
		}
		
		// The config maps platform names (Platforms.ToString()) to leaderboard ids; a missing or
		// non-string entry gives null.
		string leaderboard_id = conf.ContainsKey(PlatformHelper.currentPlatform().ToString()) ?
			conf[PlatformHelper.currentPlatform().ToString()] as string : null;

		if (!string.IsNullOrEmpty(leaderboard_id)) {
			fxLog.Debug(this, "Posting score " + score + " to leaderboard " 
						+ board + ", id: " + leaderboard_id);

			StartCoroutine(_socialAPIImpl.postLeaderboardScore(board, leaderboard_id, score));
			
		} else {
			fxLog.Warn(this, "No leaderboard '" + board + "' found for platform '" 
						+ PlatformHelper.currentPlatform() + "'");
		}


	}

	/// <summary>
	/// Sends nothing in admin sessions or when there is no gc_id, no fb_id and no IDFA. Otherwise
	/// it posts the ids with the local uid, and the reply goes to _actionOnSendSocialResponse.
	/// </summary>
	IEnumerator _sendSocialStatus() {
		
		if (!string.IsNullOrEmpty(MonoSingleton<UserInfo>.get.admin_id)) {
			fxLog.Warn( this, "Not sending social status because of admin_id");
			yield break;
		}
		
		if (string.IsNullOrEmpty(_current_user.gc_id) 
			&& string.IsNullOrEmpty(_current_user.fb_id) 
			&& string.IsNullOrEmpty(UIDHelper.IDFA)
		) {
			fxLog.Debug(this, "No gc or fb id or idfa for _sendSocialStatus!");
			yield break;
		}
		
		string json = JsonWriter.Serialize(
			new SendSocialStatusRequest() {
				platform = PlatformHelper.currentPlatform(),
				gc_id = _current_user.gc_id,
				fb_id = _current_user.fb_id,
				ios_adv_id = UIDHelper.IDFA,
				uid = MonoSingleton<UserInfo>.get.uniqueIdentifier
		});
		
		fxLog.Internal(this, "Sending social status for user: " + _current_user + "\n" + Prime31.JsonFormatter.prettyPrint(json));
		
		yield return StartCoroutine(MonoSingleton<SyncQueue>.get.requestRoute(
			"/send_social_status",
			json,
			delegate(string response_error, string response_text) {
				if (string.IsNullOrEmpty(response_error)) {
					
					fxLog.Internal(this,
						"WWW Response:\n" + response_text
					);
					
					var response = JsonReader.Deserialize< SendSocialStatusResponse >(response_text);
					_actionOnSendSocialResponse(response);
				} else {
					fxLog.Error(this,
						"Error while checking GC: " + response_error + ";" + response_text
					);
				}
			}
		, false));
	}
	
	/// <summary>
	/// An empty action only logs, and "true" only logs. For "list": an empty list is an error; a
	/// single forced record restarts the app; a single record that is the current user is ignored;
	/// any other list is stored and announced through accountListReceivedEvent.
	/// </summary>
	private void _actionOnSendSocialResponse(SendSocialStatusResponse response) {
		if (string.IsNullOrEmpty(response.action)) {
			fxLog.Debug(this, "No action in response!");
		}
		if (response.action == "true") {
			fxLog.Debug(this, "Connected to following gc_id: " + _current_user.gc_id
				+ "; fb_id: " + _current_user.fb_id);
		}
		if (response.action == "list") {
			if (response.users == null || response.users.Length == 0) {
				fxLog.Error(this, "Got action list but no records provided!");
				return;
			}

			// если здесь приснадлежность к другому юзеру - нужно перезайти с айди другого юзера
			if (response.users.Length == 1 && response.users[0].force == true) {
				// Clearing the flag lets onStartCheck run again for the other uid. A forced record
				// for the current uid restarts the app without clearing it.
				if  (response.users[0].uid != MonoSingleton<UserInfo>.get.uniqueIdentifier) 
				{
					_onStartCheckFired = false;
				}
				MonoSingleton<App>.get.setNewPreferedIdAndRestart(response.users[0].uid);
				return;
			}

			if  (response.users.Length == 1 
				&& response.users[0].uid == MonoSingleton<UserInfo>.get.uniqueIdentifier) {
				fxLog.Debug(this, "The only returned user is us. Doing nothing");
			} else {
				other_accounts = response.users;
				accountListReceivedEvent.fire(other_accounts);
			}
		}
	}
	
	/// <summary>
	/// Any non-empty stored value counts as chosen.
	/// </summary>
	public bool IsAccountChosen() {
		return !string.IsNullOrEmpty(PlayerPrefs.GetString(UserInfo.PREFS_KEY_ALREADY_CHOSEN_ACCOUNT));
	}
	
	public void SetAccountIsChosen() {
		PlayerPrefs.SetString(UserInfo.PREFS_KEY_ALREADY_CHOSEN_ACCOUNT, "1");
	}
	
	public void DropChosenAccountFlag() {
		PlayerPrefs.DeleteKey(UserInfo.PREFS_KEY_ALREADY_CHOSEN_ACCOUNT);
	}
	
	/// <summary>
	/// Last list of other accounts from /send_social_status, kept for listeners of
	/// accountListReceivedEvent.
	/// </summary>
	[HideInInspector]
	public SendSocialStatusResponse.UserData[] other_accounts;

	/// <summary>
	/// Null until the first call, which asks the implementation once; later calls return the cached
	/// answer.
	/// </summary>
	bool? _canPresentMessageDialog = null;
	public bool CanPresentMessageDialog() {
		if (!_canPresentMessageDialog.HasValue) {
			_canPresentMessageDialog = _socialAPIImpl.canPresentMessageDialog();
		} 
		
		return _canPresentMessageDialog.GetValueOrDefault(false);
	}
	
	public void InstallFBMessenger()
	{
		Application.OpenURL(GlobalConstants.ShareStrings.FBMessengerURL());
	}
	
	/// <summary>
	/// Opens the invite dialog only when the current user has an fb_id; otherwise it logs a
	/// warning.
	/// </summary>
	public void fbInviteDialog() {
		fxLog.Debug(this, "fbInviteDialog");
		if (SocialUser.has_fb()) {
			Job.make(_socialAPIImpl.fbInviteDialog(), true);
		} else {
			fxLog.Warn(this, "No connection to Facebook");
		}
	}
	
	public void fbRequestShareReplay(string replay_ident) {
		Job.make(_socialAPIImpl.fbRequestShareReplay(replay_ident));
	}
	
	/// <summary>
	/// Empty names become "anonymous" before the message is built; the log line above still shows
	/// the original values.
	/// </summary>
	public void fbShareReplay(string attacker, string defender, string replay_ident) {
		fxLog.Debug (this, string.Format ("FB Sharing replay. attacker: {0}, defender: {1}, ident: {2}", attacker, defender, replay_ident));
		
		attacker = string.IsNullOrEmpty(attacker) ? "anonymous" : attacker;
		defender = string.IsNullOrEmpty(defender) ? "anonymous" : defender;
		
		var message = ShareUtils.generateReplayShareString(attacker, defender);
		
		Job.make(
			_socialAPIImpl.fbShareReplay(message, replay_ident)
		);
	}
	
	public void FbShareInGame() {
		fxLog.Debug(this, "FbShareInGame");
		Job.make(
			_socialAPIImpl.fbShareInGame()
		);
	}
	
	/// <summary>
	/// Iterates over user's quests and reports progress of each of them
	/// (progress is integer in range of [0, 100] that indicates percentage
	/// of completion).
	/// </summary>
	public void ReportProgress() {
		fxLog.Debug(this, "Report achievements progress");

		if (ClassSingleton<LibModel>.get.world.ContainsKey("quests")) {
			var configAll = MonoSingleton<Config>.get.Value<Dictionary<string, object>>("quests");

			foreach (var configQuestIdStrKV in configAll)
			{
				// Config keys must be numeric text, since int.Parse throws otherwise.
				var configQuestId = int.Parse(configQuestIdStrKV.Key);
				var configQuest = LibProcessor.GetConfigQuestByCode(configQuestId);

				if (configQuest == null || !configQuest.ContainsKey("name"))
				{
					fxLog.Error(this, "Quest doesn't have config " + configQuestId);
					continue;
				}

				QuestType questType;
				if (!EnumUtils.TryParse(configQuest["type"], out questType))
				{
					fxLog.Error(this, String.Format(
						"Can not recognize quest type. Quest Id is " +
						"{0}. type value is {1}", configQuestId,
						configQuest["type"]));
					continue;
				}

				if (questType != QuestType.achievement &&
questType != 0)
				{
					continue;
				}

				var progJob = new QuestProgress(configQuestId);
				progJob.Execute(false, true, true, true);

				// Wrap progress & target in [0, 100] range.
				int target = progJob.target;
				int progress = Math.Min(progJob.progress, target);
				progress = Math.Max(progress, 0);
				progress = (target == 0) ? 0 : (progress * 100 / target);

				Job.make(
					_socialAPIImpl.reportProgress(
						configQuestId.ToString(), progress)
				);
			}
		}
	}
	
	public void GCShareInGame() {
		fxLog.Debug(this, "GCShareInGame");
		Job.make(
			_socialAPIImpl.gcShareInGame()
		);
	}

	/// <summary>
	/// Same anonymous-name substitution as fbShareReplay, sent through the Game Center share.
	/// </summary>
	public void GCShareReplay(string attacker, string defender, string replay_ident) {
		fxLog.Debug (this, string.Format ("FB Sharing replay. attacker: {0}, defender: {1}, ident: {2}", attacker, defender, replay_ident));
		
		attacker = string.IsNullOrEmpty(attacker) ? "anonymous" : attacker;
		defender = string.IsNullOrEmpty(defender) ? "anonymous" : defender;
		
		var message = ShareUtils.generateReplayShareString(attacker, defender);
		
		Job.make(
			_socialAPIImpl.gcShareReplay(message, replay_ident)
		);
	}

	/// <summary>
	/// Unlike the other share methods, calls the implementation directly rather than through
	/// Job.make, and hands cb on unchanged.
	/// </summary>
	public void TwitterShareReplay(string attacker, string defender, string replay_ident, Action<string> cb = null) {
		fxLog.Debug (this, string.Format ("FB Sharing replay. attacker: {0}, defender: {1}, ident: {2}", attacker, defender, replay_ident));
		
		attacker = string.IsNullOrEmpty(attacker) ? "anonymous" : attacker;
		defender = string.IsNullOrEmpty(defender) ? "anonymous" : defender;
		
		var message = ShareUtils.generateReplayShareString(attacker, defender);
		
		_socialAPIImpl.twitterShareReplay(message, replay_ident, cb);
	}

	public class ShareReplayParams {
		public string attacker_name;
		public string defender_name;
		public string replay_ident;
		public string opponent_squad;
		public SyncData.Badge opponent_squad_badge;
		public int percentage;
		public int stars;
		public int fame_count;
		public bool is_attack;
        public int damage_percent;
		
		public override string ToString ()
		{
			return string.Format ("attacker_name: {0} defender_name: {1} replay_ident: {2} attacker_squad: {3} attacker_squad_badge: {4} percentage: {5} stars: {6} fame_count: {7} is_attack: {8} damage_percent: {9}\n",
				attacker_name, defender_name, replay_ident, opponent_squad, opponent_squad_badge, percentage, stars, fame_count, is_attack, damage_percent);
		}
	}

	/// <summary>
	/// Parses a JSON list of Game Center friends and appends it with AddRange, without the ident
	/// check that _appendUniqFriends makes, so repeated calls add the same friends again.
	/// gcFriendsGotEvent fires only when the list is non-empty.
	/// </summary>
	public void android_GotGcFriends(string message) {
		var response = JsonReader.Deserialize<android_GcFriendsResponse>(message);
		
		if (response.all != null && response.all.Count() > 0) {
			fxLog.Debug(this, "Received " + response.all.Count() + " friends from GC");
			List<Friend> new_friends = new List<Friend>();
			
			foreach(android_GcFriend android_friend in response.all) {
				Friend f = new Friend();
				f.gc_id = android_friend.id;
				f.name = android_friend.name;
				f.pic_url = android_friend.pic_url;
				new_friends.Add(f);
			}
			
			if (new_friends.Count > 0) {
				_friends.AddRange(new_friends);
			}
			
			gcFriendsGotEvent.fire();
		}
	}
	
	/// <summary>
	/// Does nothing unless the implementation is SocialAPI_Android.
	/// </summary>
	public void android_loadAllQuests() {
		if (_socialAPIImpl is SocialAPI_Android) {
			(_socialAPIImpl as SocialAPI_Android).loadAllQuests();
		}
	}
	
	public void android_allQuestsLoaded(string json) {
		if (_socialAPIImpl is SocialAPI_Android) {
			(_socialAPIImpl as SocialAPI_Android).allQuestsLoaded(json);
		}
	}
	
	public class android_GcFriend {
		public string id;
		public string name;
		public string pic_url;
	};
	
	public class android_GcFriendsResponse {
		public android_GcFriend[] all;
	};
	
	/// <summary>
	/// Sorts inbound requests by CreationTimestamp and uses the earliest one. Its data is decrypted
	/// only when the user's soc ref is 0, and a decrypted "uid" becomes the referrer. The try
	/// covers only the synchronous part; the decrypt callback runs later, outside it.
	/// </summary>
	public void android_GotRequests(string gifts_json) {
		try {
			fxLog.Debug(this, "Got requests response: " + gifts_json);
			
			var result = JsonReader.Deserialize<GPSGameRequestResponse>(gifts_json);
			
			if (result.inbound != null && result.inbound.Count > 0) {

				var sorted = 
					result.inbound.OrderBy((el) => el.CreationTimestamp)
					.ToList();
				
				var first = sorted.ElementAt(0);
				
				if (ClassSingleton<LibModel>.get.GetFromOurWorldNoDry("user", "soc", "ref") == 0) {
					first.decryptData(
						delegate(bool error, Dictionary<string, string> data) {
							if (! error && data.ContainsKey("uid")) {
								new SetReferrerAction(data["uid"])
									.ExecuteImmediatelyIfChanges();
							}	
						}
					);					
				}
			}
		} catch(Exception e) {
			fxLog.Error(e);
		}
	}
	
	
	/// <summary>
	/// Reports a successful invite to the Android implementation.
	/// </summary>
	public void android_GotGiftSent(string messag) {
		(_socialAPIImpl as SocialAPI_Android).onInvitePlayersSuccess(true);
	}
	
	/// <summary>
	/// error: true makes any call site a compile error.
	/// </summary>
	[Obsolete("This method is deprecated", error: true)]
	public void sendGPSInvites() {
		Bugsnag.leaveBreadcrumb("sendGPSInvites");
		if (_current_user.has_gc()) {
			GPGMultiplayer.showPlayerSelector(1, 5);
		} else {
			fxLog.Debug(this, "GPS is not connected");
			initializeGC();
		}
	}
	
	public void processFbAppRequests() {
		_socialAPIImpl.processFbAppRequests();
	}
	
	public void gcShareGameDialog() {
		_socialAPIImpl.gcShareGameDialog();
	}
	
	public void fbShareGameDialog() {
		_socialAPIImpl.fbShareGameDialog();
	}
	
	public List<string> SharedInFbReplaysIdents = new List<string>();
	
	/// <summary>
	/// Stores each ident once, but ReplaySharedInFb fires on every call, also for an ident already
	/// stored.
	/// </summary>
	public void RememberReplayAsShared(string ident) {
		if (! SharedInFbReplaysIdents.Contains(ident)) {
			SharedInFbReplaysIdents.Add(ident);
		}
		if (ReplaySharedInFb != null) {
			ReplaySharedInFb(ident);
		}
	}
	
	public class GPSPlayer {
		public string DisplayName;
		public string PlayerId;
		public bool IsConsumed;
		public int RecipientStatus;
	};

	public class GPSGameRequest {
		public long CreationTimestamp;
		public string Data;
		public long ExpirationTimestamp;
		public List<GPSPlayer> Recipients;
		public string RequestId;
		public string Sender;
		public int Type;
		
		/// <summary>
		/// Base64-decodes Data and returns null, after logging, when the text is not valid Base64.
		/// </summary>
		public byte[] decodedData() {
			byte[] data = null;
			
			try {
				data = Convert.FromBase64String(Data);
			} catch (Exception e) {
				fxLog.Error(e);
			}
			return data;
		}
		
		/// <summary>
		/// Waits until the cipher is ready, then decodes twice: Data is Base64 of UTF-8 text that
		/// is itself Base64 of the ciphertext. The decrypted text is parsed as a JSON string map,
		/// and cb gets (false, map) on success or (true, null) when parsing fails.
		/// </summary>
		public void decryptData(Action<bool, Dictionary<string, string>> cb) {
			MonoSingleton<ProtocolCipher>.get.waitForProtocolOrExecuteImmediately(() => {
				
				MonoSingleton<ProtocolCipher>.get.Decrypt(Convert.FromBase64String(System.Text.Encoding.UTF8.GetString(decodedData())), delegate(string plaintext) {
					try {
						var deserr = JsonReader.Deserialize<Dictionary<string, string>>(plaintext);
						cb(false, deserr);
					} catch(Exception e) {
						fxLog.Error(e);
						cb(true, null);
					}
				});
			});
		}
	};
	
	public class GPSGameRequestResponse {
		public List<GPSGameRequest> inbound;
		public List<GPSGameRequest> outbound;
	};
	
	public void IssueAchievementChallenge(string id, string[] friends, string message) 
	{
		_socialAPIImpl.issueAchievementChallenge(id, friends, message);
	}

	public void InitializeTwitter() {
		fxLog.Debug (this, "Initialize twitter");
		_socialAPIImpl.initializeTwitter();
	}
	
	public void showTwitterLoginDialog(Action<string> cb) {
		_socialAPIImpl.showTwitteLoginDialog(cb);
	}
	
	public bool has_twitter() {
		return _socialAPIImpl.twitterIsLoggedIn();
	}

}
