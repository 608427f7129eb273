/*
 * Turns game events into Stat records and sends each one to the channels its flags name. The
 * channels are a local buffer that callers drain, the game server's "/stats" route, and the
 * AppsFlyer, Flurry, Google Analytics and Facebook wrappers. Almost every public helper builds one
 * Stat and passes it to sendOneByFlag, which wraps it for sendMassByFlag. sendMassByFlag reads
 * each stat's flags, buffers COLLECT stats, and batches all IMMEDIATELY stats into one coroutine
 * request. trackLaunchStart must run before trackLaunchDone, because it sets the first-launch flag
 * that trackLaunchDone reads. The obb* methods bypass all of this and post their own form to a
 * fixed URL.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

using Pathfinding.Serialization.JsonFx;
using UnityEngine;

using Cloud = UnityEngine.Cloud.Analytics;


/// <summary>
/// Lives as a MonoSingleton so its coroutines (server sends, obb posts, the debug timer) can run
/// through StartCoroutine.
/// </summary>
public class StatUtils : MonoSingleton<StatUtils>
{
	/// <summary>
	/// Body of one "/stats" server request. JsonWriter.Serialize turns these fields into the JSON
	/// that sendImmediately posts.
	/// </summary>
	public class ImmediatelyStatRequest {
		public string uid = null;
		public Platforms platform = Platforms.NONE;
		public int build = 0;
		/// <summary>
		/// Filled after construction by the send methods; a single stat becomes a one-element
		/// array.
		/// </summary>
		public Stat[] stats;


		/// <summary>
		/// Callers pass getStatsUID(), the current platform and the build number, so every batch
		/// carries who sent it and from which client version.
		/// </summary>
		public ImmediatelyStatRequest(string uid, Platforms platform, int build) {
			this.uid = uid;
			this.platform = platform;
			this.build = build;
		}


		public override string ToString ()
		{
			return string.Format ("[ImmediatelyStatRequest: uid={0}, stats={1}, platform={2}, build={3}]", uid, stats, platform, build);
		}
	}

	/// <summary>
	/// Buffer for COLLECT stats. It is only appended to in sendMassByFlag and only emptied by
	/// flushCollectedStats, getAndFlushStats and sendCollectedImmediately.
	/// </summary>
	private List<Stat> _collected_stats = new List<Stat>();
	/// <summary>
	/// Set once per process by trackLaunchStart when no install timestamp is stored yet.
	/// trackLaunchDone reads it to pick which Flurry event pair to close.
	/// </summary>
	private bool _firstLaunch = false;
	private bool _unityAnalyticsErrorHappened = false;

	private readonly string FLURRY_PRIMARY_LAUNCH_TIMED		= "primary_launch_timed";
	private readonly string FLURRY_PRIMARY_LAUNCH			= "primary_launch";
	/// <summary>
	/// Event keys passed to FlurryCombo as they stand. Each timed key is started in
	/// trackLaunchStart and ended in trackLaunchDone, so the two strings must match exactly.
	/// </summary>
	private readonly string FLURRY_SECONDARY_LAUNCH_TIMED	= "seconday_launch_timed";
	private readonly string FLURRY_SECONDARY_LAUNCH			= "secondary_launch";
	private readonly string FLURRY_DEBUG					= "flurry_debug_2";

	/// <summary>
	/// Static, so it applies to every send path that checks it, including before the singleton
	/// exists. The obb posts and the direct sendToGA/sendToFB calls do not read it.
	/// </summary>
	private static bool _disableStats = false;
	public static bool DisableStats
	{
		get{ return _disableStats; }
		set{ _disableStats = value; }
	}
	/// <summary>
	/// Only these exact form types produce open/close stats. List.IndexOf compares Type objects by
	/// equality, so a subclass of a listed form is not matched.
	/// </summary>
	public static readonly List<Type> FORMS_WHITELIST = new List<Type>( new Type[] {
		typeof(FormScanAndHistory),
		typeof(FormShop),
		typeof(FormTop),
		typeof(FormFriends),
		typeof(FormTaskManager),
		typeof(FormLaboratoryResearch),
		typeof(FormInfoAndUpgrade),
		typeof(FormOrderUnits),
		typeof(FormSettings),
		typeof(FormSkipTutorial),
		typeof(FormSquadControl),
		typeof(FormSquadInfo)
	} );


	/// <summary>
	/// PlayerPrefs keys holding a UNIX timestamp string. An empty or missing INSTALLED value is
	/// what marks a first launch.
	/// </summary>
	public static readonly string PREFS_KEY_INSTALLED			= "installed";
	public static readonly string PREFS_KEY_INSTALLED_FOR_RATE	= "installed_for_rate";


	/// <summary>
	/// Joins the device model and GPU name with a slash. The performance stats send this as their
	/// extra data, so readings can be grouped by hardware.
	/// </summary>
	private string deviceId () {
		return string.Format ("{0}/{1}", SystemInfo.deviceModel, SystemInfo.graphicsDeviceName);
	}


	/// <summary>
	/// Returns the live buffer, not a copy, so a caller that keeps the reference sees later
	/// additions and clears.
	/// </summary>
	public List<Stat> collected_stat { 
		get {
			return _collected_stats;
		}
		private set {
			_collected_stats = value;
		}
	}

	public void flushCollectedStats() {
		_collected_stats.Clear();
	}

	/// <summary>
	/// Copies before clearing, so the caller's list holds the stats gathered so far, and stats
	/// added later go only into the fresh buffer.
	/// </summary>
	public List<Stat> getAndFlushStats() {
		List<Stat> retStats = new List<Stat>(_collected_stats);
		flushCollectedStats();
		return retStats;
	}

	/// <summary>
	/// Prefers the logged-in user's identifier. When that is null or empty, it falls back to
	/// UIDHelper.ODIN2() so server stats still carry some id.
	/// </summary>
	private string getStatsUID() {
		if( string.IsNullOrEmpty (MonoSingleton<UserInfo>.get.uniqueIdentifier) ) {
			return MonoSingleton<UIDHelper>.get.ODIN2();
		}
		return MonoSingleton<UserInfo>.get.uniqueIdentifier;
	}

	/// <summary>
	/// Skips the flag routing entirely: the stat goes straight to the server as a one-element
	/// batch, whatever its flags say.
	/// </summary>
	public void sendOneImmediately(Stat stat) {
		if( DisableStats ) return;
		ImmediatelyStatRequest request = new ImmediatelyStatRequest(getStatsUID(), PlatformHelper.currentPlatform(), BuildSettings.VERSION_NUMBER);
		request.stats = new Stat[]{ stat };
		StartCoroutine( sendImmediately( request ) );
	}

	public void sendTransaction( string productId, decimal amount, string currency ) 
	{
	}

	public void sendGenderAndBirthday( SocialAPI.User user ) 
	{
	}

	/// <summary>
	/// Sends all given stats in one request. An empty list still starts a request, with an empty
	/// stats array.
	/// </summary>
	public void sendMassImmediately( List<Stat> stats )  
	{
		if( DisableStats ) return;
		ImmediatelyStatRequest request = new ImmediatelyStatRequest(getStatsUID(), PlatformHelper.currentPlatform(), BuildSettings.VERSION_NUMBER);
		request.stats = stats.ToArray();
		StartCoroutine( sendImmediately( request ) );
	}

	/// <summary>
	/// Copies and clears the buffer before sending, so stats collected while the request is in
	/// flight stay for the next flush.
	/// </summary>
	public void sendCollectedImmediately() {
		if( DisableStats ) return;
		List<Stat> immediatly_stats = new List<Stat>(_collected_stats);
		flushCollectedStats();
		sendMassImmediately( immediatly_stats );
	}

	/// <summary>
	/// Coroutine that posts one request. If serialization throws or yields an empty string, it logs
	/// and stops without touching the network.
	/// </summary>
	IEnumerator sendImmediately (ImmediatelyStatRequest request) 
	{
		string json = null;
		// Read only for the log line; SyncQueue.requestRoute decides the actual target itself.
		string current_server_url = MonoSingleton<App>.get.serverUrl;
						 
		try {
			json = JsonWriter.Serialize( request );
			fxLog.Internal (this, "Stat request (" + current_server_url + "):\n" + json );
		} catch( Exception e ) {
			fxLog.Error (e);
		}

		if (string.IsNullOrEmpty (json)) {
			fxLog.Error(this, "Error while serializing stat data");
			yield break;
		}

		// Waits on SyncQueue's route coroutine. The callback only logs success or failure, so a
		// failed send is neither retried nor put back into the buffer.
		yield return StartCoroutine( MonoSingleton<SyncQueue>.get.requestRoute("/stats", json,	delegate(string response_error, string response_text) {
			if (string.IsNullOrEmpty (response_error)) {
				fxLog.Internal (this, "Stat Response:\n" + response_text);
			} else {
				fxLog.Error (this, "Error while sending stat: " + response_error + ";" + response_text);
			}
		},
		false
		));
	}

	/// <summary>
	/// Core dispatcher. A stat with null flags counts as COLLECT only. Example: flags {IMMEDIATELY,
	/// FLURRY} give one server batch entry, GA and Unity calls, and a Flurry event, with nothing
	/// buffered.
	/// </summary>
	public void sendMassByFlag(List<Stat> stat_data) 
	{
		if( DisableStats ) return;

		List<Stat> immediatly_stats = new List<Stat>();
		
		foreach( Stat stat in stat_data ) {

			// collecting
			if( stat.flags == null || Array.IndexOf (stat.flags, StatFlag.COLLECT) != -1) {
				// On devices where DeviceFeatures.ShouldNotSendCollectStats is set, COLLECT stats
				// skip the buffer but are still forwarded to GA and Unity.
				if (!DeviceFeatures.ShouldNotSendCollectStats) 
					_collected_stats.Add (stat); 
				sendToGA (stat);
				sendToUnityAnalytics(stat);
			} 
			// Without this guard the Array.IndexOf calls below would throw on a null flags array.
			if( stat.flags == null ) continue;
			// sending immediately
			if( Array.IndexOf( stat.flags, StatFlag.IMMEDIATELY ) != -1 ) {
				immediatly_stats.Add( stat ); 
				sendToGA(stat);
				sendToUnityAnalytics(stat);
			}
			// appsflyer
			if( Array.IndexOf( stat.flags, StatFlag.APPSFLYER ) != -1 ) {
				sendToAppsFlyer(stat);
			}
			// flaurry
			if( Array.IndexOf( stat.flags, StatFlag.FLURRY ) != -1 ) {
				sendToFlurry(stat);
			}
			// Google Analytics
			if( Array.IndexOf( stat.flags, StatFlag.GA ) != -1 ) {
				sendToGA(stat);
			}
			// Facebook
			if( Array.IndexOf( stat.flags, StatFlag.FB ) != -1 ) {
				sendToFB(stat);
			}
			// Unity
			if( Array.IndexOf( stat.flags, StatFlag.Unity ) != -1 ) {
				sendToUnityAnalytics(stat);
			}
		}

		// Every IMMEDIATELY stat in this call shares one server request, so callers wanting a
		// single round trip should pass them together.
		if(immediatly_stats.Count > 0) {
			sendMassImmediately(immediatly_stats);
		}

	}

	/// <summary>
	/// Wraps one stat in a list so the single and batch paths share the same routing rules.
	/// </summary>
	public void sendOneByFlag(Stat stat) 
	{
		if( DisableStats ) return;

		List<Stat> stat_data = new List<Stat>();
		stat_data.Add (stat);
		sendMassByFlag( stat_data );
	}

	public bool FirstLaunch {
		get {
			return _firstLaunch;
		}
	}

	/// <summary>
	/// Call once at startup before trackLaunchDone. The rating timestamp is written only when its
	/// key is absent. The install timestamp is rewritten whenever its stored value is empty, and
	/// that also starts the install stats and the primary Flurry timer.
	/// </summary>
	public void trackLaunchStart() {

		if ( !PlayerPrefsManager.HasKey (PREFS_KEY_INSTALLED_FOR_RATE) ) {
			PlayerPrefsManager.SetString( PREFS_KEY_INSTALLED_FOR_RATE, DateTimeUtils.GetCurrentUNIXTimestamp().ToString() );
		}

		if (string.IsNullOrEmpty (PlayerPrefsManager.GetString (PREFS_KEY_INSTALLED))) {
			PlayerPrefsManager.SetString (PREFS_KEY_INSTALLED, DateTimeUtils.GetCurrentUNIXTimestamp ().ToString ());
			_firstLaunch = true;
			StartCoroutine (sendInstalledImmediately ());

			FlurryCombo.logTimedEvent (FLURRY_PRIMARY_LAUNCH_TIMED);
		} else {
			FlurryCombo.logTimedEvent (FLURRY_SECONDARY_LAUNCH_TIMED);
		}
	}

	/// <summary>
	/// Closes the timed event that trackLaunchStart opened and logs the matching plain event. Which
	/// pair is used depends on _firstLaunch.
	/// </summary>
	public void trackLaunchDone() {

		if( FirstLaunch ) {
			FlurryCombo.endTimedEvent (FLURRY_PRIMARY_LAUNCH_TIMED);
			FlurryCombo.logEvent (FLURRY_PRIMARY_LAUNCH);
		} else {
			FlurryCombo.endTimedEvent (FLURRY_SECONDARY_LAUNCH_TIMED);
			FlurryCombo.logEvent (FLURRY_SECONDARY_LAUNCH);
		}
	}

	/// <summary>
	/// Starts a timed Flurry event and ends it about five real seconds later through
	/// _trackDebugFlurry.
	/// </summary>
	public void trackDebugFlurry() {

		fxLog.Debug (this, "Startin flurry debug event");
		FlurryCombo.logTimedEvent (FLURRY_DEBUG);

		StartCoroutine(_trackDebugFlurry(Time.realtimeSinceStartup));


	}

	/// <summary>
	/// Reports only whether playlist volume is on: any level above zero becomes 1, and zero or
	/// below becomes 0.
	/// </summary>
	public void sendPlaylistMasterVolume() {
		Stat stat = new Stat( 
			"system",
			"app",
			"master_audio",
			"playlist_master_volume",
			MasterAudio.PlaylistMasterVolume > 0 ? 1 : 0,
			string.Empty,
			new List<StatFlag>() { StatFlag.COLLECT, StatFlag.GA }
		);
		sendOneByFlag(stat);
	}

	public void sendGlobalSFXValue() {
		Stat stat = new Stat( 
			"system",
			"app",
			"master_audio",
			"global_sfx_value",
			MasterAudio.MasterVolumeLevel > 0 ? 1 : 0,
			string.Empty,
			new List<StatFlag>() { StatFlag.COLLECT, StatFlag.GA }
		);
		sendOneByFlag(stat);
	}

	/// <summary>
	/// Polls once per frame against realtimeSinceStartup, so game time scaling and pauses do not
	/// stretch the five-second wait.
	/// </summary>
	IEnumerator _trackDebugFlurry(float time_start) {
		float seconds_for_event = 5.0f;

		while( Time.realtimeSinceStartup - time_start < seconds_for_event ) {
			yield return null;
		}

		fxLog.Debug (this, "Sending flurry debug event");
		FlurryCombo.endTimedEvent (FLURRY_DEBUG);
	}

	/// <summary>
	/// Returns early on stage builds as well as when stats are disabled. Empty name parts are
	/// dropped, so ("install","","","") becomes "install".
	/// </summary>
	public void sendToAppsFlyer(Stat stat) 
	{
		if( DisableStats ) return;
		if( Feature.IsItStage() ) return;

		string name = string.Join ("/", 
			(
				new List<string>() { stat.section, stat.type, stat.subtype, stat.name }
			).Where(
				arg_s => !string.IsNullOrEmpty( arg_s )
			).ToArray()
		);
		string value = string.Empty;
		// Values are treated as hundredths: 299 is sent as "2.99". Zero or negative values send an
		// empty string.
		if( stat.value > 0 )
			value = (stat.value / 100f ).ToString();

		AppsFlyerWrapper.sendEvent (name, value);
	}

	/// <summary>
	/// Joins the non-empty parts with "/". Example: sendQuestFinished(42) logs
	/// "user/quests/finished/42".
	/// </summary>
	public void sendToFlurry(Stat stat)
	{
		if (DisableStats) return;
		string v_event = string.Join("/",
			(
				new List<String> () { stat.section, stat.type, stat.subtype, stat.name }
			).Where(
				arg_s => !string.IsNullOrEmpty(arg_s)
			).ToArray()
		);

		FlurryCombo.logEvent (v_event);
	}

	/// <summary>
	/// Uses ":" as separator, so a scan stat becomes "mm:&lt;level&gt;:&lt;fame&gt;:start". It
	/// passes stat.value with the event and checks no DisableStats flag of its own.
	/// </summary>
	public void sendToGA(Stat stat)
	{
		string v_event = string.Join(":",
			(
				new List<String> () { stat.section, stat.type, stat.subtype, stat.name }
			).Where(
				arg_s => !string.IsNullOrEmpty(arg_s)
			).ToArray()
		);
		
		GA.API.Design.NewEvent(v_event, stat.value);
	}

	public void sendToUnityAnalytics(Stat stat) 
	{
	}
	
	/// <summary>
	/// Does nothing until SocialAPI reports it is instantiated. Parts are joined with "_", so
	/// townhall(7) logs "townhall_7".
	/// </summary>
	public void sendToFB(Stat stat)
	{
		if(SocialAPI.isInstantinated) {
			string event_name = string.Join("_",
				(
					new List<String> () { stat.section, stat.type, stat.subtype, stat.name }
				).Where(
					arg_s => !string.IsNullOrEmpty(arg_s)
				).ToArray()
			);

			// A zero value uses the call without a value argument, so count-only events such as
			// the tutorial one carry only their parameters.
			if(stat.value != 0) {
				MonoSingleton<SocialAPI>.get.logFbEvent( event_name, stat.value, stat.parameters);
			} else {
				MonoSingleton<SocialAPI>.get.logFbEvent( event_name, parameters: stat.parameters);
			}
		}
	}

	/// <summary>
	/// Open and close stats are COLLECT only. The form type's ToString() becomes the subtype, so
	/// the name depends on how that type prints.
	/// </summary>
	public void sendFormOpened(Type form_type) 
	{
		if(FORMS_WHITELIST.IndexOf( form_type ) != -1)
			sendOneByFlag (
				new Stat(
						 "gui",
						 "dialogs",
						 form_type.ToString(),
						 "open",
						 1,
						 string.Empty,
						 new List<StatFlag>() { StatFlag.COLLECT }
						)
			);
	}

	public void sendFormClosed(Type form_type) 
	{
		if(FORMS_WHITELIST.IndexOf( form_type ) != -1)
			sendOneByFlag (
				new Stat(
						 "gui",
						 "dialogs",
						 form_type.ToString(),
						 "close",
						 1,
						 string.Empty,
						 new List<StatFlag>() { StatFlag.COLLECT }
						)
				);
	}

	/// <summary>
	/// All rate-me stats carry the current command center level from LibModel as their value,
	/// rather than a count of 1.
	/// </summary>
	public void sendRateMeDialogShowError( string error ) 
	{
		sendOneByFlag (
			new Stat(
					 "gui",
					 "dialogs",
					 "rate_me",
					 "error",
				ClassSingleton<LibModel>.get.GetCommandCenterLevel(),
					 error,
					 new List<StatFlag>() { StatFlag.COLLECT, StatFlag.GA }
					)
		);
	}

	public void sendRateMeDialogShowSuccess() 
	{
		sendOneByFlag (
			new Stat(
					 "gui",
					 "dialogs",
					 "rate_me",
					 "success",
				ClassSingleton<LibModel>.get.GetCommandCenterLevel(),
					 string.Empty,
					 new List<StatFlag>() { StatFlag.COLLECT, StatFlag.GA }
					)
		);
	}

	public void sendRateMeDialogDontAskAgain() 
	{
		sendOneByFlag (
			new Stat(
					 "gui",
					 "dialogs",
					 "rate_me",
					 "dont_ask_again",
				ClassSingleton<LibModel>.get.GetCommandCenterLevel(),
					 string.Empty,
					 new List<StatFlag>() { StatFlag.COLLECT, StatFlag.GA }
					)
		);
	}

	public void sendRateMeDialogRemindMeLater() 
	{
		sendOneByFlag (
			new Stat(
					 "gui",
					 "dialogs",
					 "rate_me",
					 "remind_me_later",
				ClassSingleton<LibModel>.get.GetCommandCenterLevel(),
					 string.Empty,
					 new List<StatFlag>() { StatFlag.COLLECT, StatFlag.GA }
					)
		);
	}

	public void sendRateMeDialogOpenMarket() 
	{
		sendOneByFlag (
			new Stat(
					 "gui",
					 "dialogs",
					 "rate_me",
					 "open_market",
				ClassSingleton<LibModel>.get.GetCommandCenterLevel(),
					 string.Empty,
					 new List<StatFlag>() { StatFlag.COLLECT, StatFlag.GA }
					)
		);
	}

	public void sendLogin() 
	{
		sendOneByFlag (
			new Stat(
					 "user",
					 "sessions",
					 "game",
					 "login",
					 1,
					 string.Empty,
					 new List<StatFlag>() { StatFlag.COLLECT }
					)
		);
	}

	public void sendDiskFull()
	{
		sendOneByFlag(
			new Stat(
				"system",
				"app",
				"storage",
				"full",
				1,
				string.Empty,
				new List<StatFlag>() { StatFlag.COLLECT }
			)
		);
	}

	public void sendSessionInvalid()
	{
		sendOneByFlag (
			new Stat(
					 "user",
					 "sessions",
					 "game",
					 "invalid",
					 1,
					 string.Empty,
					 new List<StatFlag>() { StatFlag.COLLECT }
					)
		);
	}

	public void sendInBattle()
	{
		sendOneByFlag (
			new Stat(
					 "user",
					 "sessions",
					 "game",
					 "in_battle",
					 1,
					 string.Empty,
					 new List<StatFlag>() { StatFlag.COLLECT }
					)
		);
	}

	/// <summary>
	/// Flagged FLURRY as well as COLLECT, so each finished quest also shows up as a separate Flurry
	/// event keyed by its id.
	/// </summary>
	public void sendQuestFinished(int quest_id)
	{
		sendOneByFlag (
			new Stat(
					 "user",
					 "quests",
					 "finished",
					 quest_id.ToString(),
					 1,
					 string.Empty,
					 new List<StatFlag>() { StatFlag.FLURRY, StatFlag.COLLECT }
					)
		);
	}

	/// <summary>
	/// Never yields before the end, so when started with StartCoroutine its whole body runs at
	/// once. The IMMEDIATELY stats it gathers travel to the server as one batch through
	/// sendMassByFlag.
	/// </summary>
	public IEnumerator sendInstalledImmediately() {
		var stats = new List<Stat> ();
		stats.Add (
			new Stat(
					"user",
					"sessions",
					"installs",
					"install_device",
					1,
					SystemInfo.deviceUniqueIdentifier,
					new List<StatFlag>() { StatFlag.IMMEDIATELY }
				)
		);

		// A bare "install" stat flagged for AppsFlyer and Facebook only. With one part, the
		// AppsFlyer name is "install" and, with value 0, its value string is empty.
		stats.Add (
			new Stat(
					"install",
					string.Empty,
					string.Empty,
					string.Empty,
					0,
					string.Empty,
					new List<StatFlag>() { StatFlag.APPSFLYER, StatFlag.FB }
				)
		);

		string odin = UIDHelper.ODIN;
		// iPhone adds both extra id stats when they are non-empty and warns for each missing one.
		// Android adds only the ODIN stat, and other platforms send just the two stats above.
		if( Application.platform == RuntimePlatform.IPhonePlayer )
		{
			string idfa =  UIDHelper.IDFA;
			fxLog.Debug(this, "Proceeding with IDFA: " + idfa + "; ODIN: " + odin);
			if( !string.IsNullOrEmpty( idfa ) )
			{
				stats.Add (
					new Stat(
							 "user",
							 "sessions",
							 "installs",
							 "install_idfa",
							 1,
							 idfa,
							 new List<StatFlag>() { StatFlag.IMMEDIATELY }
							)
				);
			}
			else
				fxLog.Warn(this, "IDFA Disabled on device");

			if( !string.IsNullOrEmpty( odin ) )
			{
				stats.Add (
					new Stat(
							 "user",
							 "sessions",
							 "installs",
							 "install_odin",
							 1,
							 odin,
							 new List<StatFlag>() { StatFlag.IMMEDIATELY }
							)
				);
			}
			else
				fxLog.Warn(this, "No ODIN for device");
		}
		else if( Application.platform == RuntimePlatform.Android )
		{
			if( !string.IsNullOrEmpty( odin ) )
			{
				stats.Add (
					new Stat(
							 "user",
							 "sessions",
							 "installs",
							 "install_odin",
							 1,
							 odin,
							 new List<StatFlag>() { StatFlag.IMMEDIATELY }
							)
				);
			}
		}
		sendMassByFlag( stats );
		yield break;
	}


	/// <summary>
	/// Sends the batch's command count as the value, so the collected number is a size, not an
	/// occurrence count.
	/// </summary>
	public void sendBatchSent (int commands_count) 
	{
		sendOneByFlag (
			new Stat(
					 "processor",
					 "commands",
					 "total",
					 "batch_sent",
					 commands_count,
					 string.Empty,
					 new List<StatFlag>() { StatFlag.COLLECT }
					)
		);
	}

	/// <summary>
	/// The activation stats return early on develop builds, so only release builds report them.
	/// </summary>
	public void sendAppActivatedImmediately() 
	{
		if( BuildSettings.DEVELOP_BUILD ) return;
		sendOneByFlag (
			new Stat(
					 "system",
					 "app",
					 "activity",
					 "activated",
					 1,
					 string.Empty,
					 new List<StatFlag>() { StatFlag.IMMEDIATELY }
					)
		);
	}

	/// <summary>
	/// These keyboard stats all put the current Android input method name in the data field and go
	/// to the server right away.
	/// </summary>
	public void sendCurrentIME()
	{
		sendOneByFlag (
			new Stat(
					 "system",
					 "app",
					 "keyboard",
					 "current",
					 1,
					 AndroidKeyboard.GetCurrentIME(),
					 new List<StatFlag>() { StatFlag.IMMEDIATELY }
					)
		);
	}

	public void sendLoginInputStarted()
	{
		sendOneByFlag (
			new Stat(
					 "system",
					 "app",
					 "keyboard",
					 "login_input_started",
					 1,
					 AndroidKeyboard.GetCurrentIME(),
					 new List<StatFlag>() { StatFlag.IMMEDIATELY }
					)
		);
	}

	public void sendLoginInputCompletedSuccessfuly()
	{
		sendOneByFlag (
			new Stat(
					 "system",
					 "app",
					 "keyboard",
					 "login_input_completed_successfuly",
					 1,
					 AndroidKeyboard.GetCurrentIME(),
					 new List<StatFlag>() { StatFlag.IMMEDIATELY }
					)
		);
	}

	public void sendLoginInputHasNotBeenInputed()
	{
		sendOneByFlag (
			new Stat(
					 "system",
					 "app",
					 "keyboard",
					 "login_input_has_not_been_inputed",
					 1,
					 AndroidKeyboard.GetCurrentIME(),
					 new List<StatFlag>() { StatFlag.IMMEDIATELY }
					)
		);
	}

	public void sendAppActivateStartedImmediately() 
	{
		if( BuildSettings.DEVELOP_BUILD ) return;
		sendOneByFlag (
			new Stat(
					 "system",
					 "app",
					 "activity",
					 "activate_started",
					 1,
					 string.Empty,
					 new List<StatFlag>() { StatFlag.IMMEDIATELY }
					)
		);
	}

	/// <summary>
	/// Value is whole milliseconds since startup: 12.3456 seconds becomes 12345 after Math.Floor.
	/// </summary>
	public void sendAppActivateSuccessImmediately() 
	{
		if( BuildSettings.DEVELOP_BUILD ) return;
		sendOneByFlag (
			new Stat(
					 "system",
					 "app",
					 "activity",
					 "activate_success",
				(int)Math.Floor( Time.realtimeSinceStartup * 1000f ),
					 string.Empty,
					 new List<StatFlag>() { StatFlag.IMMEDIATELY }
					)
		);
	}

	public void sendAppInterruptedSuccessImmediately() 
	{
		sendOneByFlag (
			new Stat(
					 "system",
					 "app",
					 "activity",
					 "interrupted_success",
				(int)Math.Floor( Time.realtimeSinceStartup * 1000f ),
					 string.Empty,
					 new List<StatFlag>() { StatFlag.IMMEDIATELY }
					)
		);
	}

	public void sendFbShareReplay()
	{
		sendOneByFlag (
			new Stat(
					 "social",
					 "fb",
					 "stream",
					 "replays",
					 1,
					 string.Empty,
					 new List<StatFlag>() { StatFlag.COLLECT, StatFlag.GA }
					)
		);
	}

	public void sendTwitterShareReplay()
	{
		sendOneByFlag (
			new Stat(
					 "social",
					SocialProviderKey.twitter.ToString(),
					 "stream",
					 "replays",
					 1,
					 string.Empty,
					 new List<StatFlag>() { StatFlag.COLLECT, StatFlag.GA }
					)
		);
	}

	public void sendFbShareInGame()
	{
		sendOneByFlag (
			new Stat(
					 "social",
					 "fb",
					 "stream",
					 "ingame",
					 1,
					 string.Empty,
					 new List<StatFlag>() { StatFlag.COLLECT }
					)
		);
	}

	public void sendGcShareInGame()
	{
		sendOneByFlag (
			new Stat(
					 "social",
					 "gc",
					 "stream",
					 "ingame",
					 1,
					 string.Empty,
					 new List<StatFlag>() { StatFlag.COLLECT }
					)
		);
	}

	public void sendAppDeactivated()
	{
		fxLog.Warn(this, "sendAppDeactivated");
		sendOneByFlag (
			new Stat(
					 "system",
					 "app",
					 "activity",
					 "deactivated",
					 1,
					 string.Empty,
					 new List<StatFlag>() { StatFlag.COLLECT }
					)
		);
	}

	/// <summary>
	/// Sends up to two stats. The second is sent only when the viewed command center level is above
	/// zero and uses the level as subtype and the LOD as name. Example: lod 2, fps 30, level 5
	/// gives ("prf","fps","5","2") with value 30.
	/// </summary>
	public void sendFPS(int lod, int fps)
	{
		sendOneByFlag (
			new Stat(
					 "prf",
					 "client",
					 "fps",
					 "lod" + lod.ToString(),
					 fps,
					 deviceId(),
					 new List<StatFlag>() { StatFlag.COLLECT }
					)
		);

		// Any exception from the level lookup is logged and swallowed, so the first stat, already
		// sent, is the only one recorded.
		try {
			int cc_level = ClassSingleton<LibProcessor>.get.current_view_cc_level();
			if (cc_level > 0) {
				sendOneByFlag (
					new Stat(
						"prf",
						"fps",
						cc_level.ToString(),
						lod.ToString(),
						fps,
						deviceId(),
						new List<StatFlag>() { StatFlag.COLLECT }
					)
				);
			}
		} catch (Exception e) {
			fxLog.Error(e);
		}
	}

	public void sendMEM(int mem)
	{
		// A zero or negative reading is dropped rather than collected.
		if (mem > 0) {
			sendOneByFlag (
				new Stat(
					"prf",
					"client",
					"mem",
					"current",
					mem,
					deviceId(),
					new List<StatFlag>() { StatFlag.COLLECT }
				)
			);
		}
	}

	public void sendLowMemory()
	{
		sendOneByFlag (
			new Stat(
					 "prf",
					 "client",
					 "mem",
					 "low_memory",
					 1,
					 deviceId(),
					 new List<StatFlag>() { StatFlag.IMMEDIATELY }
					)
		);
	}

	/// <summary>
	/// Integer division: 5000 freed becomes 4, and anything under 1024 reports 0.
	/// </summary>
	public void sendMemoryFreed(int memory_freed)
	{
		sendOneByFlag (
			new Stat(
					"prf",
					"client",
					"mem",
					"memory_freed",
					memory_freed / 1024,
					deviceId(),
					new List<StatFlag>() { StatFlag.IMMEDIATELY }
				)
		);
	}

	/// <summary>
	/// Payment lifecycle stats go both to the server immediately and to Flurry, with the product id
	/// as the name part.
	/// </summary>
	public void inAppPaymentStartedImmediately( string product )
	{
		sendOneByFlag (
			new Stat(
					 "payment",
					 "inapp",
					 "started",
					 product,
					 1,
					 string.Empty,
					 new List<StatFlag>() { StatFlag.IMMEDIATELY, StatFlag.FLURRY }
					)
		);
	}

	public void inAppPaymentConsumedImmediately( string product ) 
	{
		sendOneByFlag (
			new Stat(
					 "payment",
					 "inapp",
					 "consumed",
					 product,
					 1,
					 string.Empty,
					 new List<StatFlag>() { StatFlag.IMMEDIATELY, StatFlag.FLURRY }
					)
		);
	}

	public void inAppPaymentOldConsumeFoundImmediately( string product )
	{
		sendOneByFlag (
			new Stat(
					 "payment",
					 "inapp",
					 "old_non_consumed",
					 product,
					 1,
					 string.Empty,
					 new List<StatFlag>() { StatFlag.IMMEDIATELY, StatFlag.FLURRY }
			)
		);
	}

	public void inAppPaymentErrorImmediately( string product, string error )
	{
		sendOneByFlag (
			new Stat(
					 "payment",
					 "inapp",
					 "error",
					 product,
					 1,
					 error,
					 new List<StatFlag>() { StatFlag.IMMEDIATELY, StatFlag.FLURRY }
					)
		);
	}

	public void inAppPaymentEndedImmediately( string product )
	{
		sendOneByFlag (
			new Stat(
					 "payment",
					 "inapp",
					 "ended",
					 product,
					 1,
					 string.Empty,
					 new List<StatFlag>() { StatFlag.IMMEDIATELY, StatFlag.FLURRY }
					)
		);
	}

	/// <summary>
	/// The value is the price in cents. With FLURRY and COLLECT set it reaches Flurry, the buffer,
	/// GA and Unity, but not AppsFlyer.
	/// </summary>
	public void inAppPayment( string product, int cents )
	{
		sendOneByFlag (
			new Stat(
					 "payment",
					 "inapp",
					 "currency",
					 product,
					 cents,
					 string.Empty,
					 new List<StatFlag>() { StatFlag.FLURRY, StatFlag.COLLECT }
					)
		);
	}

	/// <summary>
	/// Skipped entirely on stage builds. Otherwise it sends three things: an AppsFlyer "payment"
	/// event whose value is cents/100 (299 gives "2.99"), a collected approved-currency stat, and a
	/// Facebook purchase event in dollars.
	/// </summary>
	public void inAppPaymentToConsumeFromServer( string product, int cents, float dollars ) {
		if( !Feature.IsItStage() ) {
			sendOneByFlag(
				new Stat(
						"payment",
						string.Empty,
						string.Empty,
						string.Empty,
						cents,
						string.Empty,
						new List<StatFlag>() { StatFlag.APPSFLYER }
					)
			);
			sendOneByFlag (
				new Stat(
						 "payment",
						 "inapp",
						 "approved_currency",
						 product,
						 cents,
						 string.Empty,
						 new List<StatFlag>() { StatFlag.FLURRY, StatFlag.COLLECT }
						)
			);
			// Facebook parameters: a fixed "USD" currency, the product id and the command center
			// level from LibProcessor.
			Dictionary<string, object> param = new Dictionary<string, object>(){
				{ FBAppEventsConstants.EVENT_PARAM_CURRENCY, "USD" },
				{ FBAppEventsConstants.EVENT_PARAM_CONTENT_ID, product },
				{ FBAppEventsConstants.EVENT_PARAM_LEVEL, ClassSingleton<LibProcessor>.get.cc_level() }
			};
			MonoSingleton<SocialAPI>.get.logFbEvent( FBAppEventsConstants.EVENT_NAME_PURCHASED, dollars, param );
		}
	}

	/// <summary>
	/// The first stat reaches AppsFlyer and the buffer. The second is Facebook only, and its
	/// section is the Facebook completed-tutorial event name, so that name is sent unchanged.
	/// </summary>
	public void tutorialComplete() 
	{
		sendOneByFlag (
			new Stat(
					 "tutor_completed",
					 string.Empty,
					 string.Empty,
					 string.Empty,
					 0,
					 string.Empty,
					 new List<StatFlag>() { StatFlag.APPSFLYER, StatFlag.COLLECT }
					)
		);

		sendOneByFlag (
			new Stat(
					 FBAppEventsConstants.EVENT_NAME_COMPLETED_TUTORIAL,
					 string.Empty,
					 string.Empty,
					 string.Empty,
					 0,
					 string.Empty,
					 StatFlag.FB
					) {
					parameters = new Dictionary<string, object>() {
						{ FBAppEventsConstants.EVENT_PARAM_SUCCESS, "1"}
					}
				}
		);
	}

	/// <summary>
	/// Sends the level twice: as "townhall/&lt;level&gt;" to AppsFlyer and the buffer, and as
	/// "townhall_&lt;level&gt;" to Facebook.
	/// </summary>
	public void townhall( int level ) 
	{
		sendOneByFlag (
			new Stat(
					 "townhall",
					 level.ToString(),
					 string.Empty,
					 string.Empty,
					 0,
					 string.Empty,
					 new List<StatFlag>() { StatFlag.APPSFLYER, StatFlag.COLLECT }
					)
		);

		sendOneByFlag (
			new Stat(
					 "townhall",
					 level.ToString(),
					 string.Empty,
					 string.Empty,
					 0,
					 string.Empty,
					 StatFlag.FB
					)
		);
	}

	/// <summary>
	/// All matchmaking stats use the command center level as type and the fame value, passed
	/// through MathUtil.roundToNumberFloor with 250, as subtype.
	/// </summary>
	public void scanStarted() 
	{
		sendOneByFlag(
			new Stat(
					 "mm",
					 ClassSingleton<LibProcessor>.get.cc_level().ToString(),
					 MathUtil.roundToNumberFloor( ClassSingleton<LibProcessor>.get.fame(), 250 ).ToString(),
					 "start",
					 1,
					 string.Empty,
					 new List<StatFlag>() { StatFlag.COLLECT }
					)
		);
	}

	public void scanNext() 
	{
		sendOneByFlag(
			new Stat(
					 "mm",
					 ClassSingleton<LibProcessor>.get.cc_level().ToString(),
					 MathUtil.roundToNumberFloor( ClassSingleton<LibProcessor>.get.fame(), 250 ).ToString(),
					 "scan",
					 1,
					 string.Empty,
					 new List<StatFlag>() { StatFlag.COLLECT }
					)
		);
	}

	public void scanReturnHome() 
	{
		sendOneByFlag(
			new Stat(
					 "mm",
					 ClassSingleton<LibProcessor>.get.cc_level().ToString(),
					 MathUtil.roundToNumberFloor( ClassSingleton<LibProcessor>.get.fame(), 250 ).ToString(),
					 "return",
					 1,
					 string.Empty,
					 new List<StatFlag>() { StatFlag.COLLECT }
					)
		);
	}

	/// <summary>
	/// Battle start and end go to the server immediately; the scan steps above are only collected.
	/// </summary>
	public void scanBattleStarted() 
	{
		sendOneByFlag(
			new Stat(
					 "mm",
					 ClassSingleton<LibProcessor>.get.cc_level().ToString(),
					 MathUtil.roundToNumberFloor( ClassSingleton<LibProcessor>.get.fame(), 250 ).ToString(),
					 "battle_started",
					 1,
					 string.Empty,
					 new List<StatFlag>() { StatFlag.IMMEDIATELY }
					)
		);
	}

	public void scanBattleEnded() 
	{
		sendOneByFlag(
			new Stat(
					 "mm",
					 ClassSingleton<LibProcessor>.get.cc_level().ToString(),
					 MathUtil.roundToNumberFloor( ClassSingleton<LibProcessor>.get.fame(), 250 ).ToString(),
					 "battle_ended",
					 1,
					 string.Empty,
					 new List<StatFlag>() { StatFlag.IMMEDIATELY }
					)
		);
	}

	public void fbInviteRequest() 
	{
		sendOneByFlag(
			new Stat(
					 "social",
					 "fb",
					 "requests",
					 "invite",
					 1,
					 string.Empty,
					 new List<StatFlag>() { StatFlag.COLLECT }
					)
		);
	}

	public void fbShareReplayRequest() 
	{
		sendOneByFlag(
			new Stat(
					 "social",
					 "fb",
					 "requests",
					 "share_replay",
					 1,
					 string.Empty,
					 new List<StatFlag>() { StatFlag.COLLECT }
					)
		);
	}

	public void fbUnknownRequest() 
	{
		sendOneByFlag(
			new Stat(
					 "social",
					 "fb",
					 "requests",
					 "unknown",
					 1,
					 string.Empty,
					 new List<StatFlag>() { StatFlag.COLLECT }
					)
		);
	}

	/// <summary>
	/// The asset URL goes into the data field, so the collected stat shows which bundle was
	/// requested.
	/// </summary>
	public void assetNeeded( string url ) 
	{
		sendOneByFlag(
			new Stat(
					 "system",
					 "app",
					 "bundles",
					 "asset_needed",
					 1,
					 url,
					 new List<StatFlag>() { StatFlag.COLLECT }
					)
		);
		fxLog.Debug(this, "asset_needed. url=" + url);
	}

	public void assetBeginDownload() 
	{
		sendOneByFlag(
			new Stat(
					 "system",
					 "app",
					 "bundles",
					 "asset_begin_download",
					 1,
					 string.Empty,
					 new List<StatFlag>() { StatFlag.COLLECT }
					)
		);
		fxLog.Debug(this, "asset_begin_download");
	}

	public void assetReceivedFromCache() 
	{
		sendOneByFlag(
			new Stat(
					 "system",
					 "app",
					 "bundles",
					 "asset_received_from_cache",
					 1,
					 string.Empty,
					 new List<StatFlag>() { StatFlag.COLLECT }
					)
		);
		fxLog.Debug(this, "asset_received_from_cache");
	}

	public void assetReceivedFromWWW() 
	{
		sendOneByFlag(
			new Stat(
					 "system",
					 "app",
					 "bundles",
					 "asset_received_from_www",
					 1,
					 string.Empty,
					 new List<StatFlag>() { StatFlag.COLLECT }
					)
		);
		fxLog.Debug(this, "asset_received_from_www");
	}

	public void assetDownloadFailed() 
	{
		sendOneByFlag(
			new Stat(
					 "system",
					 "app",
					 "bundles",
					 "asset_download_failed",
					 1,
					 string.Empty,
					 new List<StatFlag>() { StatFlag.COLLECT }
					)
		);
		fxLog.Debug(this, "asset_download_failed");
	}

	public void pushLocalUnknown()
	{
		pushLocalOfType("unknown");
	}

	public void pushRemoteUnknown()
	{
		pushRemoteOfType("unknown");
	}

	/// <summary>
	/// data defaults to empty, so callers that have no payload still produce a valid stat.
	/// </summary>
	public void pushLocalOfType( string type, string data = "")
	{
		sendOneByFlag(
			new Stat(
				"app",
				"push",
				"local",
				type,
				1,
				data,
				new List<StatFlag>() { StatFlag.IMMEDIATELY }
			)
		);
	}

	public void pushRemoteOfType( string type )
	{
		sendOneByFlag(
			new Stat(
				"app",
				"push",
				"remote",
				type,
				1,
				string.Empty,
				new List<StatFlag>() { StatFlag.IMMEDIATELY }
			)
		);
	}

	public void sendReplayError( string replay_ident ) 
	{
		sendOneByFlag( 
			new Stat(
				"system",
				"app",
				"errors",
				"replays",
				1,
				replay_ident,
				new List<StatFlag>() { StatFlag.IMMEDIATELY }
			)
		);
	}

	public void sendSFConnectionHttp()
	{
		sendOneByFlag( 
					  new Stat(
					"realtime",
							"sf",
				"connection",
				"http",
							1,
							string.Empty,
					new List<StatFlag>() { StatFlag.IMMEDIATELY }
						)
		);
	}

	/// <summary>
	/// Lag arrives in seconds and is truncated to whole milliseconds: 0.0456 becomes 45.
	/// </summary>
	public void sendSFLag(float lag)
	{
		sendOneByFlag( 
			new Stat(
				"realtime",
						"sf",
				"connection",
				"lag",
				 (int)(lag * 1000f),
				string.Empty,
				new List<StatFlag>() { StatFlag.GA }
			)
		);
	}

	public void sendHousingBeforeDoRetreat(int housing_space) {
		sendOneByFlag(
			new Stat(
				"system",
				"app",
				"battle",
				"housing_before_retreat",
				housing_space,
				string.Empty,
				new List<StatFlag>() { StatFlag.IMMEDIATELY }
			)
		);
	}

	public void sendHousingAfterDoRetreat(int housing_space) {
		sendOneByFlag(
			new Stat(
				"system",
				"app",
				"battle",
				"housing_after_retreat",
				housing_space,
				string.Empty,
				new List<StatFlag>() { StatFlag.IMMEDIATELY }
			)
		);
	}

	public void sendUnitsBeforeDoRetreat(int units_count) {
		sendOneByFlag(
			new Stat(
				"system",
				"app",
				"battle",
				"units_before_retreat",
				units_count,
				string.Empty,
				new List<StatFlag>() { StatFlag.IMMEDIATELY }
			)
		);
	}

	public void sendUnitsAfterDoRetreat(int units_count) {
		sendOneByFlag(
			new Stat(
				"system",
				"app",
				"battle",
				"units_after_retreat",
				units_count,
				string.Empty,
				new List<StatFlag>() { StatFlag.IMMEDIATELY }
			)
		);
	}

	public void sendZoomLevel(int zoom_level) {
		sendOneByFlag(
			new Stat(
				"system",
				"app",
				"zoom",
				"current",
				zoom_level,
				string.Empty,
				new List<StatFlag>() { StatFlag.GA }
			)
		);	
	}

	/// <summary>
	/// Records how many actions SyncQueue still has queued at the moment this is called, sent to GA
	/// only.
	/// </summary>
	public void sendWorldInResponseAndActionsInQueue() {
		sendOneByFlag(
			new Stat(
				"system",
				"app",
				"game",
				"actions_in_queue_after_world",
MonoSingleton<SyncQueue>.get.actionQueueCount(),
				string.Empty,
				new List<StatFlag>() { StatFlag.GA }
			)
		);	
	}

	public void gpgs_quest_gui_opened() {
		sendOneByFlag(
			new Stat(
				"game",
				"events",
				"gpgs",
				"gui_opened",
				1,
				string.Empty,
				new List<StatFlag>() { StatFlag.GA }
			)
		);	
	}

	/// <summary>
	/// The quest id is appended after a colon in the name, so GA sees
	/// "game:events:gpgs:completed:&lt;id&gt;".
	/// </summary>
	public void gpgs_quest_completed(GPGQuest quest) {
		sendOneByFlag(
			new Stat(
				"game",
				"events",
				"gpgs",
				"completed:" + quest.questId,
				1,
				string.Empty,
				new List<StatFlag>() { StatFlag.GA }
			)
		);	
	}

	public void gpgs_quest_accepted(GPGQuest quest) {
		sendOneByFlag(
			new Stat(
				"game",
				"events",
				"gpgs",
				"accepted:" + quest.questId,
				1,
				string.Empty,
				new List<StatFlag>() { StatFlag.GA }
			)
		);	
	}

	public void gpgs_quest_milestone_reward_error(GPGQuestMilestone milestone) {
		sendOneByFlag(
			new Stat(
				"game",
				"events",
				"gpgs",
				"reward_error:" + milestone.questId,
				1,
				string.Empty,
				new List<StatFlag>() { StatFlag.GA }
			)
		);	
	}

	public void gpgs_quest_milestone_reward_successful(GPGQuestMilestone milestone) {
		sendOneByFlag(
			new Stat(
				"game",
				"events",
				"gpgs",
				"reward_success:" + milestone.questId,
				1,
				string.Empty,
				new List<StatFlag>() { StatFlag.GA }
			)
		);	
	}

	/// <summary>
	/// Posts a form field "data" holding JSON with the state, device id, system info and, when
	/// obb_version is 0 or more, the version. The default -1 leaves the version out. Errors are
	/// only logged.
	/// </summary>
	public IEnumerator obbSendStat(string state, int obb_version = -1) {
		string url = "http://stats.example/obb_stat";
		WWWForm form = new WWWForm();
		Dictionary<string, object> data = new Dictionary<string, object>();
		data.Add("state", state);
		data.Add("uid", SystemInfo.deviceUniqueIdentifier);
		data.Add("system_info", DeviceUtils.GetSystemInfo());
		if (obb_version >= 0) {
			data.Add("obb_version", obb_version);
		}

		string json = JsonWriter.Serialize(data);
		form.AddField("data", json);

		WWW w = new WWW(url, form);

		// Waits until the WWW request finishes, so the error check below sees the final result.
		yield return w;

		if (w.error != null) {
			fxLog.Error(this, "Error publishing obb stat: " + w.error);
		}
	}

	/// <summary>
	/// Each obb hook starts its own coroutine and returns at once; the callers never learn whether
	/// the post succeeded.
	/// </summary>
	public void obbDownloaderAwake() {
		StartCoroutine(obbSendStat("awake"));
	}

	public void obbDownloaderStart() {
		StartCoroutine(obbSendStat("start"));
	}

	public void obbDownloaderNotAnAndroid() {
		StartCoroutine(obbSendStat("not_an_android"));
	}

	public void obbDownloaderNoExternalStorageFromCheck() {
		StartCoroutine(obbSendStat("no_external_storage_from_check"));
	}

	/// <summary>
	/// From here on the hooks pass the expansion file version, so these states include
	/// "obb_version" in their JSON.
	/// </summary>
	public void obbDownloaderNoExternalStorageFromWait(int obb_version) {
		StartCoroutine(obbSendStat("no_external_storage_from_wait", obb_version));
	}

	public void obbDownloaderStartFetch(int obb_version) {
		StartCoroutine(obbSendStat("start_fetch", obb_version));
	}

	public void obbDownloaderStartWait(int obb_version) {
		StartCoroutine(obbSendStat("start_wait", obb_version));
	}

	public void obbDownloaderDone(int obb_version) {
		StartCoroutine(obbSendStat("done", obb_version));
	}
}
