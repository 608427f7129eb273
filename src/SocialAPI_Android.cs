/*
 * Connects the game to Google Play Games Services (through Prime31's PlayGameServices), to
 * Facebook, and to a native Java support class reached over JNI. Awake attaches static service
 * events to handlers and initialises both SDKs. onStartCheck then restores sessions: it builds one
 * SocialAPI.User from GPS profile data and, when a Facebook session is valid, fills in its
 * Facebook fields. _gps_connected is the shared state that gates most GPS calls: sign-in success
 * sets it, and auth failure or disconnectGC clear it. Quest data flows from loadAllEvents to
 * onAllEventsLoaded to loadAllQuests, and then to allQuestsLoaded, which caches quests for
 * milestone rewards and posts inbox messages.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Pathfinding.Serialization.JsonFx;
using Prime31;
using UnityEngine;

/// <summary>
/// Most public coroutines here call the platform SDK once and finish with yield break, so their
/// results arrive later through callbacks or SDK events rather than when the coroutine ends.
/// </summary>
public class SocialAPI_Android : SocialAPI_Impl_Base, SocialAPI_Impl_Interface
{
	public class QuestRewardData {
		public string model_class;
		public string model_object;
		public string model_name;
		public int amount;
		public int id;
		public string sig;
	}
	
	public string platform() {
		return "android";
	}

	/// <summary>
	/// Kind of the most recent share (replay or in-game). onFbDialogCompletedWithUrlEvent passes it
	/// on, so each share method sets it before showing its dialog. The invite dialogs leave it
	/// unchanged.
	/// </summary>
	private SocialAPI_Impl_Base.ShareType _shareType;

	/// <summary>
	/// Quests last deserialized by allQuestsLoaded. It stays null until then, and the milestone
	/// reward handler searches it for the quest name and description.
	/// </summary>
	private List<GPGQuest> _all_quests;

	/// <summary>
	/// Set by sign-in paths and cleared by auth failure or disconnectGC. It gates achievements,
	/// leaderboards, sharing, gifts and quests. incrementEvent ignores it and asks
	/// PlayGameServices.isSignedIn instead.
	/// </summary>
	private bool _gps_connected;

	private bool GPSConnected() {
		return _gps_connected;
	}

	#region MonoBehaviour

	/// <summary>
	/// Attaches every GPS, multiplayer and Facebook listener this class uses, then initialises both
	/// SDKs. _onGcFail, attached here, runs on every authentication failure, alongside the one-shot
	/// handler that initializeGC adds.
	/// </summary>
	private void Awake() {
		// listen for events
		GPGManager.revealAchievementFailedEvent += onRevealAchievementFailed;
		GPGManager.unlockAchievementFailedEvent += onUnlockAchievementFailed;
		GPGManager.incrementAchievementFailedEvent += onIncrementAchievementFailed;
		GPGManager.submitScoreFailedEvent += onSubmitScoreFailed;

		GPGManager.revealAchievementSucceededEvent += onRevealAchievementSuccess;
		GPGManager.unlockAchievementSucceededEvent += onUnlockAchievementSuccess;
		GPGManager.incrementAchievementSucceededEvent += onUnlockAchievementSuccess;
		GPGManager.submitScoreSucceededEvent += onSubmitScoreSuccess;

		GPGManager.authenticationFailedEvent += _onGcFail;
		GPGManager.finishedSharingEvent += onSharingDone;

		GPGManager.allEventsLoadedEvent += onAllEventsLoaded;

		GPGManager.questListLauncherAcceptedQuestEvent += onQuestListLauncherAcceptedQuest;
		GPGManager.questClaimedRewardsForQuestMilestoneEvent += onQuestClaimedRewardsForQuestMilestoneEvent;
		GPGManager.questCompletedEvent += onQuestCompletedEvent;

 		GPGMultiplayerManager.onInvitePlayersCompletedEvent += onInvitePlayersSuccess;

		FacebookManager.loginFailedEvent += onFbLoginFailedEvent;
		FacebookManager.dialogFailedEvent += onFbDialogFailedEvent;
		FacebookManager.dialogCompletedWithUrlEvent += onFbDialogCompletedWithUrlEvent;
		FacebookManager.graphRequestFailedEvent += onFbGraphRequestFailedEvent;
		FacebookManager.reauthorizationFailedEvent += onFbReauthorizationFailedEvent;
		FacebookManager.shareDialogFailedEvent += onShareOrMessagesFailedEvent;
		FacebookManager.shareDialogSucceededEvent += onShareOrMessageSuccessEvent;

		// Automatic sign-in on first launch is off, so authentication happens only through
		// onStartCheck or initializeGC. The app state and quests APIs are enabled because quests
		// are loaded further on.
		PlayGameServices.init("YOUR_CLIENT_ID.apps.googleusercontent.com", authenticateOnFirstLaunch: false, usesAppStateApi: true, usesQuestsApi: true);

		PlayGameServices.setToastSettings(GPGToastPlacement.TopCenter);
		FacebookAndroid.init();
	}

	#endregion

	public void issueAchievementChallenge(string id, string[] friends, string message) {}

	public void findMatch() {
	}

	#region Initialization

	/// <summary>
	/// Builds the starting user and hands it to cb once, at the end. First it takes the GPS profile
	/// if already signed in, or tries a silent sign-in if an earlier login succeeded; then it reads
	/// the Facebook profile if that session is still valid. Facebook runs second, so its name
	/// replaces the GPS name: GPS name "A" with Facebook name "B" yields "B". With neither service
	/// available, cb receives an empty User.
	/// </summary>
	public IEnumerator onStartCheck(socApiOnStartCheck cb) {
		fxLog.Debug(this, "onStartCheck");

		SocialAPI.User user = new SocialAPI.User();

		if (PlayGameServices.isSignedIn()) {
			fxLog.Debug(this, "GPS already connected");
			_gps_connected = true;
			GPGPlayerInfo user_data = PlayGameServices.getLocalPlayerInfo();
			user.gc_id = user_data.playerId;
			user.name = user_data.name;
			// Waits for the avatar download so that the picture is set before cb runs.
			yield return StartCoroutine(fetchPicFromUrl(user_data.avatarUrl, (texture) => {
				user.pic = texture;
			}));
			// Requests gifts and starts event loading. onAllEventsLoaded continues with the quest
			// load once the events arrive.
			fetchGPSGifts();
			// Load quests
			PlayGameServices.loadAllEvents();
		} else
		if (MonoSingleton<UserInfo>.get.had_successful_gc_login) {
			fxLog.Debug(this, "Authenticating GPS");
			yield return StartCoroutine(initializeGC(new_user => {
				user = new_user;
			}, message => {
				fxLog.Debug(this, "Failed to connect to GPS: " + message);
			}));
		}

		// Now Initialize Facebook
		if (FacebookAndroid.isSessionValid()) {
			// The SDK token is copied into the shared P31Facebook instance before
			// executeSocialTokensAction and fetchMe use it.
			P31Facebook.instance.accessToken = FacebookAndroid.getAccessToken();
			executeSocialTokensAction(P31Facebook.instance.accessToken);

			yield return StartCoroutine(fetchMe(delegate(string error, object result) {
				if (error != null) {
					fxLog.Error(this, "Error fetching data from facebook: " + error);
					// A failed profile fetch clears the token and logs out, so the same session is
					// not reused on the next start.
					P31Facebook.instance.accessToken = null;
					FacebookAndroid.logout();
				} else {
					Prime31.Utils.logObject(result);

					Dictionary<string, object> result_dictionary = result as Dictionary<string, object>;
					// id and name are read with the indexer, so the response must contain them.
					// The other fields are copied only when their key exists, and a null
					// profile_texture leaves any GPS picture in place.
					user.fb_id = result_dictionary["id"] as string;
					user.name = result_dictionary["name"] as string;

					// Optional parameters
					if (result_dictionary.ContainsKey("gender"))
						user.gender = result_dictionary["gender"] as string;
					if (result_dictionary.ContainsKey("birthday"))
						user.birthday = result_dictionary["birthday"] as string;
					if (result_dictionary.ContainsKey("profile_texture"))
						if (result_dictionary["profile_texture"] != null)
							user.pic = result_dictionary["profile_texture"] as Texture2D;

				}
			}));

			// Pending app requests are handled only on the valid-session path; the
			// processFbAppRequests wrapper below checks the session again.
			processFbAppRequests();
		} else {
			fxLog.Debug(this, "Facebook not initialized");
		}

		cb(user);
	}

	/// <summary>
	/// Reports a connected user through cb, or a failure message through onFail. When already
	/// connected, the user is rebuilt from local player info. Otherwise silent authentication
	/// starts, and the coroutine waits for one of two one-shot handlers.
	/// </summary>
	public IEnumerator initializeGC(socApiUserInfoCallback cb, Action<string> onFail) {
		fxLog.Debug(this, "Initializing GPS");

		if (GPSConnected()) {
			fxLog.Debug(this, "GPS already authenticated");
			_gps_connected = true;
			GPGPlayerInfo user_data = PlayGameServices.getLocalPlayerInfo();
			yield return StartCoroutine(WebUtils.fetchImageAtUrl(user_data.avatarUrl, delegate(Texture2D texture) {
				if (texture == null) {
					fxLog.Debug(this, "Error while loading profile image for user");
				}
				SocialAPI.User user = new SocialAPI.User();
				user.gc_id = user_data.playerId;
				user.name = user_data.name;
				user.pic = texture;
				MonoSingleton<UserInfo>.get.had_successful_gc_login = true;
				fetchGPSGifts();
				cb(user);
			}));
		} else {
			// Both delegates are declared null first so each body can refer to itself and to the
			// other when unsubscribing. Each removes both, so only the first auth outcome after
			// this call is handled.
			Action<String> _onGc = null;
			Action<String> _onGcFailLocal = null;
			bool wait = true;
	
			_onGc = delegate(string param) {
				fxLog.Debug(this, "_onGC");
				wait = false;
				GPGManager.authenticationSucceededEvent -= _onGc;
				GPGManager.authenticationFailedEvent -= _onGcFailLocal;
				_gps_connected = true;
				MonoSingleton<UserInfo>.get.had_successful_gc_login = true;
				Job.make(_onGcSuccess(param, cb));
			};
			_onGcFailLocal = delegate(string param) {
				fxLog.Debug(this, "_onGC fail");
				wait = false;
				GPGManager.authenticationFailedEvent -= _onGcFailLocal;
				GPGManager.authenticationSucceededEvent -= _onGc;
				_gps_connected = false;
				onFail(param);
			};
	
			GPGManager.authenticationSucceededEvent += _onGc;
			GPGManager.authenticationFailedEvent += _onGcFailLocal;

			PlayGameServices.enableDebugLog(true);
			PlayGameServices.attemptSilentAuthentication();
			// Polls once per frame until either handler clears wait. On success this coroutine
			// then ends while _onGcSuccess runs as a separate job, so cb fires only after that
			// job's avatar download.
			while (wait)
				yield return null;
		}
	}

	/// <summary>
	/// Finishes a successful sign-in. It fetches the avatar, then builds the user, requests gifts
	/// and starts event loading (which leads to quests) before calling cb. A failed download still
	/// yields a user, with a null pic.
	/// </summary>
	private IEnumerator _onGcSuccess(string param, socApiUserInfoCallback cb) {
		fxLog.Debug(this, "GPS authentication succeded, " + param);
		_gps_connected = true;
		GPGPlayerInfo user_data = PlayGameServices.getLocalPlayerInfo();
		yield return StartCoroutine(WebUtils.fetchImageAtUrl(user_data.avatarUrl, delegate(Texture2D texture) {
			if (texture == null) {
				fxLog.Debug(this, "Error while loading profile image for user");
			}
			SocialAPI.User user = new SocialAPI.User();
			user.gc_id = user_data.playerId;
			user.name = user_data.name;
			user.pic = texture;
			fetchGPSGifts();
			// Load quests
			PlayGameServices.loadAllEvents();

			cb(user);
		}));
	}

	/// <summary>
	/// Clearing had_successful_gc_login here means onStartCheck will not try silent sign-in on the
	/// next start.
	/// </summary>
	private void _onGcFail(string param) {
		MonoSingleton<UserInfo>.get.had_successful_gc_login = false;
		_gps_connected = false;

		fxLog.Debug(this, "GPS authentication failed, " + param);
	}

	/// <summary>
	/// Opens or reuses a Facebook session and reports the profile through cb, or an FxError through
	/// onFail. A valid session is reused directly; otherwise authenticateFacebook runs first. The
	/// coroutine itself ends at once, and everything else happens in callbacks.
	/// </summary>
	public IEnumerator initializeFB(bool requestPublishPermissions, socApiUserInfoCallback cb, Action<FxError> onFail) {
		fxLog.Debug(this, "Initializing FB");

		ClearPermissionsCache();

		System.Action fetch_fb_data = null;
		System.Action<P31Error> on_fb_login_fail = null;

		// Login and reauthorization failures share this handler. It detaches from both events, so
		// a later failure from another flow does not reach onFail again.
		on_fb_login_fail = delegate(P31Error error) {
			FacebookManager.loginFailedEvent -= on_fb_login_fail;
			FacebookManager.reauthorizationFailedEvent -= on_fb_login_fail;

			FxError fx_error = new FxError(error);
			fxLog.Debug(this, "Facebook login failed: " + fx_error);
			onFail(fx_error);
		};

		// Runs once a session exists: it detaches the failure handler, replays stored token
		// actions, then fetches the profile. A fetch error clears the token, logs out and calls
		// onFail. Success builds a fresh User, so unlike onStartCheck no GPS data is merged.
		fetch_fb_data = delegate() {
			fxLog.Debug(this, "Facebook session opened");
			FacebookManager.loginFailedEvent -= on_fb_login_fail;
			FacebookManager.reauthorizationFailedEvent -= on_fb_login_fail;

			// Reexecute all actions
			executeSocialTokensAction(P31Facebook.instance.accessToken);

			StartCoroutine(fetchMe(delegate(string error, object result) {
				if (error != null) {
					FxError fx_error = new FxError();
					fx_error.message = error;

					fxLog.Error(this, fx_error.ToString());
					P31Facebook.instance.accessToken = null;
					FacebookAndroid.logout();
					onFail(fx_error);
				} else {
					SocialAPI.User user = new SocialAPI.User();

					Prime31.Utils.logObject(result);

					Dictionary<string, object> result_dictionary = result as Dictionary<string, object>;
					user.fb_id = result_dictionary["id"] as string;
					user.name = result_dictionary["name"] as string;

					// Optional parameters
					if (result_dictionary.ContainsKey("gender"))
						user.gender = result_dictionary["gender"] as string;
					if (result_dictionary.ContainsKey("birthday"))
						user.birthday = result_dictionary["birthday"] as string;
					if (result_dictionary.ContainsKey("profile_texture"))
						if (result_dictionary["profile_texture"] != null)
							user.pic = result_dictionary["profile_texture"] as Texture2D;

					cb(user);
				}
			}));

			processFbAppRequests();
		};

		FacebookManager.loginFailedEvent += on_fb_login_fail;
		FacebookManager.reauthorizationFailedEvent += on_fb_login_fail;

		if (FacebookAndroid.isSessionValid()) {
			P31Facebook.instance.accessToken = FacebookAndroid.getAccessToken();
			fetch_fb_data();
		} else {
			authenticateFacebook(requestPublishPermissions, () => {
				// Fetch info about player
				fetch_fb_data();
			});
		}

		yield break;
	}

	#endregion

	/// <summary>
	/// Asks the native activity for all users' info and passes null to cb straight away; this
	/// coroutine supplies no friend list itself. A null class or activity, or any JNI exception, is
	/// logged, and cb still runs.
	/// </summary>
	public IEnumerator getFriendsGC(socApiGetFriends cb) {
		fxLog.Debug(this, "Getting friends GPS");

		if (Application.platform == RuntimePlatform.Android) {
			try {
				// The using blocks release the Java class and activity references. currentActivity
				// is read as a static field of that class.
				using (AndroidJavaClass klass = new AndroidJavaClass("gl.fx.galaxycontrol.fxActivity")) {
					if (klass != null) {
						using (AndroidJavaObject activity = klass.GetStatic<AndroidJavaObject>("currentActivity")) {
							fxLog.Debug(this, "Got instance");
							if (activity != null)
								activity.Call("getAllUsersInfo");
							else
								fxLog.Error(new Exception("currentActivity is null!"));
						}
					} else {
						fxLog.Error(new Exception("klass is null!"));
					}
				}
			} catch (Exception e) {
				fxLog.Error(e);
			}
		}

		cb(null);
		yield break;
	}

	/// <summary>
	/// Requests the friends edge of the Graph API with the fields in
	/// SocialAPI.FACEBOOK_PROFILE_PARAMS; parsing happens in _onGetFriendsFB. Without a valid
	/// session, cb is not invoked.
	/// </summary>
	public IEnumerator getFriendsFB(socApiGetFriends cb) {
		if (FacebookAndroid.isSessionValid()) {
			P31Facebook.instance.accessToken = FacebookAndroid.getAccessToken();
			fxLog.Debug(this, "getFriendsFB  FacebookAndroid.getAccessToken() present: " + !string.IsNullOrEmpty(P31Facebook.instance.accessToken));
			P31Facebook.instance.graphRequest("/v2.2/me/friends", HTTPVerb.GET, SocialAPI.FACEBOOK_PROFILE_PARAMS, delegate(string name, object result) {
				StartCoroutine(_onGetFriendsFB(name, result, cb));
			});
		}

		yield break;
	}

	/// <summary>
	/// Turns a Graph response into Friend objects. A null or non-dictionary result, or one with no
	/// list under data, yields an empty list, never null. installed defaults to false when its key
	/// is absent, so an entry with only name and id gives false.
	/// </summary>
	private IEnumerator _onGetFriendsFB(String name, object result, socApiGetFriends cb) {
		List<SocialAPI.Friend> friends = new List<SocialAPI.Friend>();

		if (result != null && result is IDictionary) {
			fxLog.Debug(this, "Friends: " + Json.encode(result));

			IDictionary data = result as IDictionary;
			IList friends_array = data["data"] as IList;

			if (friends_array != null) {
				foreach (IDictionary friend in friends_array) {
					SocialAPI.Friend new_friend = new SocialAPI.Friend();
					new_friend.name = friend["name"] as string;
					new_friend.fb_id = friend["id"] as string;
					new_friend.installed = friend.Contains("installed") && (bool)friend["installed"];
					new_friend.pic_url = fetchPicUrlFromUserData(friend);

					fxLog.Debug(this, "Adding friend: " + new_friend);
					friends.Add(new_friend);
				}
			}
		}
		cb(friends);
		yield break;
	}

	/// <summary>
	/// Posts to Facebook first, after loading existing achievements, and then unlocks on GPS; each
	/// part runs only if its service is available. The GPS id comes from quest_config under a
	/// platform key: if PlatformHelper.currentPlatform() returns "android", the key is
	/// "android_gc_id". A missing or empty value skips the unlock.
	/// </summary>
	public IEnumerator postAchievement(string quest_id, Dictionary<string, object> quest_config) {
		// Post to Facebook
		if (FacebookAndroid.isSessionValid()) {
			yield return StartCoroutine(fetchFbAchievements());
			postFbAchievement(quest_id, quest_config);
		}

		// Post to GC
		if (GPSConnected()) {
			string gc_key = PlatformHelper.currentPlatform() + "_gc_id";
			string gc_id = quest_config.ContainsKey(gc_key) ? quest_config[gc_key].ToString() : null;
			if (string.IsNullOrEmpty(gc_id)) {
				fxLog.Debug(this, "Achievement " + quest_id + " does't have gc id at key " + gc_key + ". Not posting");
			} else {
				fxLog.Debug(this, "Posting android achievement " + gc_id);
				PlayGameServices.unlockAchievement(gc_id);
			}
		}
	
		yield break;
	}

	#region GUI

	public IEnumerator showAchievementsGUI() {
		if (GPSConnected()) {
			fxLog.Debug(this, "Showing Android native achievements gui");
			PlayGameServices.showAchievements();
		} else {
			fxLog.Debug(this, "Can't show achievement gui - GPS not connected");
		}
		yield return null;
	}

	public IEnumerator showLeaderboardsGUI() {
		if (GPSConnected()) {
			fxLog.Debug(this, "Showing Android native leaderboard gui");
			PlayGameServices.showLeaderboards();
		} else {
			fxLog.Debug(this, "Can't show leaderboard gui - GPS not connected");
		}
		yield return null;
	}

	#endregion

	/// <summary>
	/// Submits to GPS when connected, then mirrors to Facebook under the enum member's name.
	/// Enum.GetName returns null for a value with no named member, such as a cast integer outside
	/// the enum. In that case the Facebook post is skipped, but any GPS submit has already
	/// happened.
	/// </summary>
	public IEnumerator postLeaderboardScore(SocialAPI.Leaderboards board, string leaderboard_id, long score) {
		if (GPSConnected()) {
			Debug.Log("Reporting score " + score + " on leaderboard " + leaderboard_id);
			PlayGameServices.submitScore(leaderboard_id, score);
		}

		// Post to FB
		string board_name = Enum.GetName(typeof(SocialAPI.Leaderboards), board);
		if(board_name == null) {
			fxLog.Error(this, "Board name for enum " + board + " not found!");
			yield break;
		}

		if (FacebookAndroid.isSessionValid()) {
			postFbLeaderboard(board_name, score);
		}

		yield return null;
	}

	#region Events


	/// <summary>
	/// Skips an empty id and a null increment. A zero increment passes the check and is sent.
	/// </summary>
	public void incrementEvent(string gpgs_event_id, int? inc) {
		fxLog.Debug(this, string.Format("Posting diff {0} to event {1}", inc, gpgs_event_id));
		if (String.IsNullOrEmpty(gpgs_event_id) || !inc.HasValue) {
			fxLog.Debug(this, "Invalid event. Not posting");
			return;
		}

		if (PlayGameServices.isSignedIn()) {
 			PlayGameServices.incrementEvent(gpgs_event_id, inc.Value);
		}
	}

	#endregion


	/// <summary>
	/// done runs whether or not GPS was connected. Clearing had_successful_gc_login stops
	/// onStartCheck from signing in silently on the next start.
	/// </summary>
	public IEnumerator disconnectGC(Action done) {
		if (GPSConnected()) {
			fxLog.Debug(this, "Disconnecting from GC");
			_gps_connected = false;
			PlayGameServices.signOut();
			MonoSingleton<UserInfo>.get.had_successful_gc_login = false;
		}

		done();
		yield return null;
	}

	/// <summary>
	/// Checks and closes the session through FacebookCombo rather than FacebookAndroid; done is
	/// always called.
	/// </summary>
	public IEnumerator disconnectFB(Action done) {
		if (FacebookCombo.isSessionValid()) {
			FacebookCombo.logout();
		}

		done();
		yield return null;
	}

	public IEnumerator fbInviteDialog() {
		fbWithInviteDialogFbParam((Dictionary<string, string> parameters) => {
			FacebookAndroid.showDialog("apprequests", parameters);
		});

		yield return null;
	}
	
	/// <summary>
	/// Shows an app-request dialog that carries serialized replay data. FbSerializeRequestData
	/// reports through a callback, so the loop waits one frame at a time until data is added; if
	/// the callback runs synchronously, the loop is skipped. The dialog is therefore shown only
	/// once the data entry exists.
	/// </summary>
	public IEnumerator fbRequestShareReplay(string replay_ident) {
		fxLog.Debug(this, "Starting request to share replay");

		Dictionary<string, string> parameters = new Dictionary<string, string>();
		parameters.Add("message", GlobalConstants.ShareStrings.FBShareReplayMessage);
		parameters.Add("ref", "replay");

		FBRequestData data = new FBRequestData() {
			type = "r",
			uid = MonoSingleton<UserInfo>.get.uniqueIdentifier,
			replay_ident = replay_ident
		};
		bool serializing_data = true;
		FbSerializeRequestData(data, delegate(string data_str) {
			parameters.Add("data", data_str);
			serializing_data = false;
		});
		while (serializing_data) {
			yield return null;
		}

		FacebookAndroid.showDialog("apprequests", parameters);
	}

	#region Sharing

	public bool canPresentMessageDialog() {
		return canPresentMessageDlg();
	}

	/// <summary>
	/// Uses the message dialog when it can be presented with these values, and otherwise falls back
	/// to the feed dialog with the same parameters.
	/// </summary>
	public IEnumerator fbShareReplay(string shareString, string replay_ident) {
		fxLog.Debug(this, "Starting sharing replay on FB");
		_shareType = ShareType.Replay;

		fbWithShareReplayFbParam(shareString, replay_ident, (vals) => {
			if (canPresentMessageDialog(vals["link"], vals["name"], vals["caption"], vals["description"], vals["picture"])) {
				shareWithMessages(vals["link"], vals["name"], vals["description"], vals["caption"], vals["picture"]);
			} else {
				FacebookAndroid.showDialog("feed", vals);
			}
		});
		yield break;
	}

	/// <summary>
	/// The replay id is serialized as JSON, encrypted once the protocol cipher is ready,
	/// Base64-encoded and made URL-friendly, then put into the share URL format. Feature.FxSharing
	/// chooses the native support dialog over the Play Games share dialog; both get the same text
	/// and URL. The coroutine ends before the encryption callback runs.
	/// </summary>
	public IEnumerator gcShareReplay(string shareString, string replay_ident) {
		fxLog.Debug(this, "Starting sharing replay on GC");
		_shareType = ShareType.Replay;

		Dictionary<string, string> param = new Dictionary<string, string>() {
			{"replay_ident", replay_ident}
		};

		MonoSingleton<ProtocolCipher>.get.waitForProtocolOrExecuteImmediately(delegate {
			MonoSingleton<ProtocolCipher>.get.Encrypt(JsonWriter.Serialize(param), delegate(byte[] ciphertext) {
				string url = string.Format(GlobalConstants.ShareStrings.GPShareURL, CryptoUtils.ConvertBase64ToUrlFriendly(Convert.ToBase64String(ciphertext)));

				if (Feature.FxSharing()) {
					fxShowShareDialog(string.Format(GlobalConstants.ShareStrings.GPlusShareReplay, shareString), url);
				} else {
					PlayGameServices.showShareDialog(string.Format(GlobalConstants.ShareStrings.GPlusShareReplay, shareString), url);
				}
			});
		});

		yield break;
	}

	/// <summary>
	/// Opens the feed dialog with options built by fbGenerateShareInGameDialogOpts.
	/// </summary>
	public IEnumerator fbShareInGame() {
		fxLog.Debug(this, "Starting sharing In Game");
		_shareType = ShareType.InGame;

		Dictionary<String, string> fb_param = fbGenerateShareInGameDialogOpts();
		FacebookAndroid.showDialog("feed", fb_param);
		yield break;
	}

	/// <summary>
	/// Calls showShareDialog on the native support object returned by the class's static instance
	/// method. When GPS is not connected it only logs. A null class or instance, and any JNI
	/// exception, is logged, not thrown.
	/// </summary>
	private void fxShowShareDialog(string prefillText = null, string urlToShare = null) {
		if (GPSConnected()) {
			try {
				using (AndroidJavaClass klass = new AndroidJavaClass("gl.fx.galaxycontrol.fxSupport")) {
					if (klass != null) {
						using (AndroidJavaObject activity = klass.CallStatic<AndroidJavaObject>("instance")) {
							if (activity != null)
								activity.Call("showShareDialog", prefillText, urlToShare);
							else
								fxLog.Error(new Exception("instance is null!"));
						}
					} else {
						fxLog.Error(new Exception("klass is null!"));
					}
				}
			} catch (Exception ex) {
				fxLog.Error(ex);
			}
		} else {
			fxLog.Debug(this, "GPS is not connected");
		}
	}

	/// <summary>
	/// Feature.FxSharing only picks which dialog shows the same text and URL. Only the native path
	/// checks _gps_connected, inside fxShowShareDialog.
	/// </summary>
	public IEnumerator gcShareInGame() {
		if (Feature.FxSharing()) {
			fxShowShareDialog(GlobalConstants.ShareStrings.FBInGameDescription, GlobalConstants.ShareStrings.GPInGameURL);
		} else {
			PlayGameServices.showShareDialog(GlobalConstants.ShareStrings.FBInGameDescription, GlobalConstants.ShareStrings.GPInGameURL);
		}

		yield break;
	}

	#endregion Sharing

	#region GPGSListeners

	/// <summary>
	/// These listener bodies only log; a failed reveal, unlock, increment or score submit causes no
	/// retry or state change.
	/// </summary>
	private void onRevealAchievementFailed(string achievementId, string error) {
		fxLog.Debug(this, "Failed to reveal achievement " + achievementId + ", error: " + error);
	}

	private void onUnlockAchievementFailed(string achievementId, string error) {
		fxLog.Debug(this, "Failed to unlock achievement " + achievementId + ", error: " + error);
	}

	private void onIncrementAchievementFailed(string achievementId, string error) {
		fxLog.Debug(this, "Failed to increment achievement " + achievementId + ", error: " + error);
	}

	private void onSubmitScoreFailed(string leaderboardId, string error) {
		fxLog.Debug(this, "Failed to post score to " + leaderboardId + ", error: " + error);
	}

	private void onRevealAchievementSuccess(string achievementId) {
		fxLog.Debug(this, "Successfuly revealed achievement " + achievementId);
	}

	private void onUnlockAchievementSuccess(String achievementId, bool newly) {
		fxLog.Debug(this, "Successfuly unlocked achievement " + achievementId + ", newly: " + newly);
	}

	private void onIncrementAchievementSuccess(String achievementId, bool newly) {
		fxLog.Debug(this, "Successfuly incremented achievement " + achievementId + ", newly: " + newly);
	}

	private void onSubmitScoreSuccess(String leaderboard_id, Dictionary<string, object> _params)
	{
		fxLog.Debug(this, "Successfuly posted score to leaderboard: " + leaderboard_id);
		fxLog.Debug(this, "Data: " + _params.ToPrettyString());
	}

	#endregion

	#region Facebook listeners

	/// <summary>
	/// Forwards the dialog's result URL together with the share kind recorded by the last share
	/// call.
	/// </summary>
	public void onFbDialogCompletedWithUrlEvent(string message) {
		processFbDialogLink(_shareType, message);
	}

	/// <summary>
	/// Logs the failure and records a Bugsnag breadcrumb. The caller-specific onFail in
	/// initializeFB is handled separately.
	/// </summary>
	public void onFbLoginFailedEvent(P31Error error) {
		FxError fx_error = new FxError(error);
		fxLog.Warn(this, "onFbLoginFailedEvent: " + fx_error);
		Bugsnag.leaveBreadcrumb("onFbLoginFailedEvent: " + fx_error);
	}

	public void onFbDialogFailedEvent(P31Error error) {
		FxError fx_error = new FxError(error);
		fxLog.Warn(this, "onFbDialogFailedEvent: " + fx_error);
		Bugsnag.leaveBreadcrumb("Sending invitations failed");
	}

	public void onFbGraphRequestFailedEvent(P31Error error) {
		FxError fx_error = new FxError(error);
		fxLog.Warn(this, "onFbGraphRequestFailedEvent: " + fx_error);
	}

	public void onFbReauthorizationFailedEvent(P31Error error) {
		FxError fx_error = new FxError(error);
		fxLog.Warn(this, "onFbReauthorizationFailedEvent: " + fx_error);
		Bugsnag.leaveBreadcrumb("onFbReauthorizationFailedEvent: " + fx_error);
	}

	/// <summary>
	/// Hides the base implementation and runs it only with a valid Facebook session.
	/// </summary>
	public void processFbAppRequests() {
		if (FacebookAndroid.isSessionValid()) {
			base.processFbAppRequests();
		}
	}

	public IEnumerator gcShareGameDialog() {
		yield break;
	}

	public IEnumerator fbShareGameDialog() {
		yield break;
	}

	#endregion

	/// <summary>
	/// A true result runs SetGPSInvites(1) through ExecuteImmediatelyIfChanges; false only logs.
	/// </summary>
	public void onInvitePlayersSuccess(bool success) {
		if (success) {
			new SetGPSInvites(1).ExecuteImmediatelyIfChanges();
		} else {
			fxLog.Debug(this, "Invitaions done but no room has been created");
		}
	}

	/// <summary>
	/// A null or empty error counts as success: a stat is sent and SetGCSharedInGame runs.
	/// Otherwise only a warning is logged.
	/// </summary>
	public void onSharingDone(string error) {
		if (string.IsNullOrEmpty(error)) {
			MonoSingleton<StatUtils>.get.sendGcShareInGame();

			var action = new SetGCSharedInGame();
			action.ExecuteImmediatelyIfChanges();
		} else {
			fxLog.Warn(this, "Error while showing share dialog: " + error);
		}
	}

	public IEnumerator reportProgress(string achievementID, double progress)
	{
		yield break;
	}

	public bool fbHasPublishPermissions(){
		return hasPublishPermissions();		
	}

	/// <summary>
	/// Builds a JSON payload of uid, type and the current Unix timestamp and encrypts it once the
	/// cipher is ready. It then passes the Base64 ciphertext and description to the native
	/// sendGift. That call runs inside the encryption callback, possibly after this method has
	/// returned.
	/// </summary>
	public void sendGPSGift(string type, string description) {
		Bugsnag.leaveBreadcrumb("sendGPSGift");
		if (GPSConnected()) {
			try {
				AndroidJavaClass klass = new AndroidJavaClass("gl.fx.galaxycontrol.fxSupport");
				// The class is disposed in finally. The activity is captured by the encryption
				// callback, which disposes it after use.
				try {
					if (klass != null) {
						AndroidJavaObject activity = klass.CallStatic<AndroidJavaObject>("instance");
						{
							if (activity != null) {
								Dictionary<string, string> param = new Dictionary<string, string>();
								param["uid"] = MonoSingleton<UserInfo>.get.uniqueIdentifier;
								param["type"] = type;
								// The timestamp is stored as a decimal string because the payload
								// dictionary holds strings only.
								param["sent_at"] = DateTimeUtils.GetCurrentUNIXTimestamp().ToString();
								string payload_json = JsonWriter.Serialize(param);
								MonoSingleton<ProtocolCipher>.get.waitForProtocolOrExecuteImmediately(delegate {
									MonoSingleton<ProtocolCipher>.get.Encrypt(payload_json, delegate(byte[] ciphertext) {
										activity.Call("sendGift", Convert.ToBase64String(ciphertext), description);
										activity.Dispose();
									});
								});
							} else {
								fxLog.Error(new Exception("instance is null!"));
							}
						}
					} else {
						fxLog.Error(new Exception("klass is null!"));
					}
				} finally {
					if (klass != null) {
						klass.Dispose();
					}
				}
			} catch (Exception ex) {
				fxLog.Error(ex);
			}
		} else {
			fxLog.Debug(this, "GPS is not connected");
		}
	}

	/// <summary>
	/// Asks the native support object to load gifts; nothing is returned here. When GPS is not
	/// connected it only logs, and JNI errors are logged.
	/// </summary>
	public void fetchGPSGifts() {
		fxLog.Debug(this, "fetchGPSGifts");
		Bugsnag.leaveBreadcrumb("fetchGPSGifts");
		if (GPSConnected()) {
			try {
				using (AndroidJavaClass klass = new AndroidJavaClass("gl.fx.galaxycontrol.fxSupport")) {
					if (klass != null) {
						using (AndroidJavaObject activity = klass.CallStatic<AndroidJavaObject>("instance")) {
							if (activity != null)
								activity.Call("getGifts");
							else
								fxLog.Error(new Exception("instance is null!"));
						}
					} else {
						fxLog.Error(new Exception("klass is null!"));
					}
				}
			} catch (Exception ex) {
				fxLog.Error(ex);
			}
		} else {
			fxLog.Debug(this, "GPS is not connected");
		}
	}
	
	#region Events
	
	/// <summary>
	/// Logs each loaded event and then starts the quest load, so quests are requested only after
	/// events arrive.
	/// </summary>
	private void onAllEventsLoaded (List<GPGEvent> gpgEvents) {
		fxLog.Debug(this, "All events loaded");
		foreach (GPGEvent e in gpgEvents) {
			fxLog.Debug(this, String.Format(
				"count: {0}, eventDesc: {1}, eventId: {2}, imageUrl: {3}, name: {4}, visible: {5}",
				e.count, e.eventDescription, e.eventId, e.imageUrl, e.name, e.visible));
		}
		loadAllQuests();
	}
	
	#endregion Events 
	
	#region Quests
	
	private void onQuestListLauncherAcceptedQuest(GPGQuest quest) {
		fxLog.Debug(this, "Quest accepted: " + DictionaryUtils.ToFxJson(quest));
		MonoSingleton<StatUtils>.get.gpgs_quest_accepted(quest);
	}
	
	private void onQuestClaimedRewardsForQuestMilestoneEvent(GPGQuestMilestone milestone) {
		fxLog.Internal(this, "Claimed reward for quest milestone: " + DictionaryUtils.ToFxJson(milestone));
		
		// With GPGS disabled in config, the claim is logged, but no reward is granted and no stat
		// is sent.
		if (ConfigConstants.enable_gpgs == 0) {
			fxLog.Internal(this, "GPGS not enabled");
			return;
		}
		
		// _all_quests is only filled by allQuestsLoaded, so before quests have loaded no quest
		// is found. The match is on the quest's current milestone id only.
		GPGQuest quest = _all_quests != null ? _all_quests.Find(q => q.currentMilestone.questMilestoneId == milestone.questMilestoneId) : null;
		
		// Without a matching cached quest, the reward is still requested, with empty name and
		// description strings.
		GPGSQuestRewardRequest actualRequest = null;
		
		if (quest == null) {
			fxLog.Error(this, "Can't find quest for completed milestone: " + milestone.questId);
			actualRequest = new GPGSQuestRewardRequest(milestone.rewardData, string.Empty, string.Empty);
		} else {
			actualRequest = new GPGSQuestRewardRequest(milestone.rewardData, quest.name, quest.questDescription);
		}
		
		// This is a real run (not dry) that is sent and committed. A non-empty string returned here
		// means the reward failed, and only success is reported as successful.
		string error = actualRequest.Execute(false, true, true);
		
		if (!string.IsNullOrEmpty(error)) {
			fxLog.Error(this, "Error executing reward request action: " + error);
			MonoSingleton<StatUtils>.get.gpgs_quest_milestone_reward_error(milestone);
			return;
		}
		
		MonoSingleton<StatUtils>.get.gpgs_quest_milestone_reward_successful(milestone);
	}
	
	private void onQuestCompletedEvent(GPGQuest quest) {
		fxLog.Debug(this, "Quest completed: " + DictionaryUtils.ToFxJson(quest));
		MonoSingleton<StatUtils>.get.gpgs_quest_completed(quest);
	}
	
	/// <summary>
	/// Triggers the native loadQuests and returns nothing; quest JSON is consumed in
	/// allQuestsLoaded.
	/// </summary>
	public void loadAllQuests() {
		fxLog.Debug(this, "Loading quests");
		
		if (GPSConnected()) {
			try {
				using (AndroidJavaClass klass = new AndroidJavaClass("gl.fx.galaxycontrol.fxSupport")) {
					if (klass != null) {
						using (AndroidJavaObject activity = klass.CallStatic<AndroidJavaObject>("instance")) {
							if (activity != null)
								activity.Call("loadQuests");
							else 
								fxLog.Error(new Exception("activity is null!"));
						}
					} else {
						fxLog.Error(new Exception("klass is null!"));
					}
				}
			} catch (Exception ex) {
				fxLog.Error(ex);
			}
		} else {
			fxLog.Debug(this, "GPS is not connected");
		}
	}

	/// <summary>
	/// Caches the deserialized quests and adds one inbox message for each quest that is accepted,
	/// completed or failed. A null deserialization keeps the previous cache, which is then
	/// processed again.
	/// </summary>
	public void allQuestsLoaded(string json) {
		fxLog.Debug(this, "Got all quests: " + json);

		GPGQuest[] quests = JsonReader.Deserialize<GPGQuest[]>(json);
		if(quests != null)
			_all_quests = new List<GPGQuest>(quests);

		if (_all_quests != null && _all_quests.Count > 0) {

			foreach(var quest in _all_quests) {
				if (quest.stateEnum == GPGQuestState.ACCEPTED || quest.stateEnum == GPGQuestState.COMPLETED || quest.stateEnum == GPGQuestState.FAILED) {
					// expirationTimestamp is in milliseconds and is floored to whole seconds:
					// 90500 ms gives 90, and with a current time of 30 s, seconds_left is 60 (it
					// is only logged). Convert.ToInt32 throws OverflowException if the difference
					// exceeds the int range.
					double nearest_end_timestamp_seconds = Math.Floor(quest.expirationTimestamp / 1000.0);
					int seconds_left = Convert.ToInt32(nearest_end_timestamp_seconds - DateTimeUtils.GetCurrentUNIXTimestamp());
					fxLog.Debug(this, String.Format("Adding quest {0}. seconds_left: {1}", quest.questId, seconds_left));

					// The floored end time, not seconds_left, goes between the #@ and ## markers,
					// and the result is inserted into the TimeLeftForQuest format.
					String seconds_left_txt = String.Format(@"#@{0}##", nearest_end_timestamp_seconds);
					
					fxLog.Debug(this, "seconds_left_txt: " + seconds_left_txt);
					String text = String.Format(GlobalConstants.FormInboxConstants.TimeLeftForQuest, seconds_left_txt);

					// Completed quests get the show label; accepted and failed quests get the
					// accept label.
					string button_text = quest.stateEnum == GPGQuestState.COMPLETED ? "fi_quest_show" : "fi_quest_accept";
					
					// created_at and apply_at both use the quest start time, and the command
					// entries name showAndroidQuests as the method the message invokes.
					Dictionary<string, object> msg = new Dictionary<string, object>{
						{"created_at", quest.startTimestamp},
						{"apply_at", quest.startTimestamp},
						{"dont_remove",  true},
						{"object_id",  1},
						{"object_code", 40101},
						{"inbox_params", new Dictionary<string, object>
							{
								{"type", 1},
								{"show_button", true},
								{"button_color", 1},
								{"button_text", button_text},
								{"image_id", "icon_ruby"},
								{"text", text},
								{"title", quest.name},
								{"empty_timer_strings", true},
								{"questId", quest.questId},
								{"google_quest", true}
							}
						},
						{"cmd", "invoke_tool_method_no_prms"},
						{"method", "showAndroidQuests"}
					};
					fxLog.Debug(this, "Adding inbox message: " + msg.ToPrettyString());
					ClassSingleton<LibModel>.get.AddInboxMessage(msg);
				}
			}
		}
	}

	/// <summary>
	/// Opens the Play Games quest list and records a stat only when connected.
	/// </summary>
	public void showQuestsGUI() {
		if (GPSConnected()) {
			fxLog.Debug(this, "Showing Android native quests gui");
			PlayGameServices.showQuestList();
			MonoSingleton<StatUtils>.get.gpgs_quest_gui_opened();
		} else {
			fxLog.Debug(this, "Can't show quests gui - GPS not connected");
		}
	}

	#endregion
	
	private void onShareOrMessagesFailedEvent(P31Error error) {
		fxLog.Debug(this, "onShareOrMessagesFailedEvent: " + error.ToString());
	}

	/// <summary>
	/// Each successful share or message runs IncrementFBMsgCounterAction and then
	/// DailyReplayShared.
	/// </summary>
	private void onShareOrMessageSuccessEvent(Dictionary<string, object> data)
	{
		fxLog.Debug(this, "onShareOrMessageSuccessEvent: " + data.ToPrettyString());
		var action = new IncrementFBMsgCounterAction();
		action.Execute(false, true, true, true);
		
		DailyReplayShared();
	}

	/// <summary>
	/// This and the next three methods are thin wrappers over the base class's Twitter helpers.
	/// </summary>
	public void initializeTwitter() 
	{
		twitterInit();
	}

	public bool twitterIsLoggedIn() 
	{
		return TwitterCombo.isLoggedIn();
	}

	public void showTwitteLoginDialog(System.Action<string> cb)
	{
		showTwitterLoginDialog(cb);
	}

	public void twitterShareReplay(string shareString, string replay_ident, System.Action<string> cb) 
	{
		base.twitterShareReplay(shareString, replay_ident, cb);
	}

	#region SocialAPI_Impl_Interface
	/// <summary>
	/// This explicit interface member forwards to logFbEvent and can be called only through a
	/// SocialAPI_Impl_Interface reference.
	/// </summary>
	void SocialAPI_Impl_Interface.logFbEvent(string eventName, double? valueToSum, Dictionary<string, object> parameters) {
		logFbEvent(eventName, valueToSum, parameters);
	}
	#endregion
}
