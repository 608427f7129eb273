/*
 * Keeps one SmartFox realtime connection for squad chat, a locale-selected global chat room and
 * squad unit-donation traffic, and turns server events into static C# events for the rest of the
 * game. Connect starts a coroutine that builds a fresh client, registers every callback and opens
 * the socket. OnConnection then logs in, and OnLogin fires onLoggedIn. Room joins go one at a time
 * through _roomsJoinQueue, with OnRoomJoin and OnRoomJoinError sending the next request. Incoming
 * public messages, extension commands and our own sends all pass through parseAndAddMessage or
 * parseAndAddDonateMessage into squad_messages or global_chat_messages, which messagesLocker
 * guards. The client runs in thread-safe mode, so its callbacks only run when Update calls
 * ProcessEvents.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Prime31;
using Sfs2X.Entities.Data;
using UnityEngine;

/// <summary>
/// Singleton component. All network callbacks reach it through smartFox.ProcessEvents in Update, so
/// they run inside Unity's frame loop rather than on socket threads.
/// </summary>
public class SmartFoxManager : MonoSingleton<SmartFoxManager> {
	/// <summary>
	/// Static events, each raised with Prime31's fire helper. Subscribers are shared across the
	/// whole app, and they persist after the manager reconnects or creates a new client.
	/// </summary>
	public static event Action                   onLoggedIn;
	public static event Action<SyncData.ChatMessage>      onNewPublicMessage;
	public static event Action<SyncData.ChatMessage>      onNewGlobalChatPublicMessage; 
	public static event Action<SyncData.ChatMessage>      onDonateRequest;
	public static event Action                   onHistoryLoaded;
	public static event Action                   onKickedFromSquad;
	public static event Action                   onSquadChanged;
	public static event Action<Sfs2X.Entities.User>        onUserEnter;
	public static event Action<Sfs2X.Entities.User>        onUserLeave;
	public static event Action<string, string, int> onDonateLimitReached;
	public static event Action<onUnitDonatedStruct> onUnitDonated;
	public static event Action<string, string, int> onDonateUnit;
	public static event Action<string, string, string> onInfoUnitDonated;
	public static event Action<string>			    onDonateRequestDeleted;
	public static event Action                   onDisconnect;
	
	/// <summary>
	/// Payload of onUnitDonated, copied field by field from a "squad_unit_donated" extension
	/// response.
	/// </summary>
	public class onUnitDonatedStruct {
		public string donor_uid;
		public string donor_name;
		public string unit_code;
		public int action_id;
	}
	
	/// <summary>
	/// Current client. It is null before the first connect and after DisconnectAndReleaseSmartFox,
	/// and it is replaced, never reused, on every connect attempt.
	/// </summary>
	Sfs2X.SmartFox smartFox;
	/// <summary>
	/// Room names, not ids. They are compared against JoinedRooms by name to resolve the live room
	/// objects. currentSquadRoomId is set to null when the server reports a kick from that squad.
	/// </summary>
	string currentSquadRoomId, globalChatRoomId;
	/// <summary>
	/// Set only by OnLogin. It is cleared on every new connect, lost connection, logout, login
	/// error and release. The ConnectToSFOr… methods use it to decide whether to join now, wait or
	/// reconnect.
	/// </summary>
	bool isLoggedIn = false;
	/// <summary>
	/// Counters that only go up. They are stamped into outgoing SFSObjects, and neither is reset on
	/// reconnect.
	/// </summary>
	int _message_id = 0;
	int _donate_id = 0;
	/// <summary>
	/// Running totals from OnLag, used by AverageLag. They are never reset, so the average covers
	/// the whole app session.
	/// </summary>
	int sumLag  = 0;
	int lagMeasureCount = 0;
	List<SyncData.ChatMessage> squad_messages = new List<SyncData.ChatMessage>();
	List<SyncData.ChatMessage> global_chat_messages = new List<SyncData.ChatMessage>();
	/// <summary>
	/// Guards both message lists and the scans of smartFox.JoinedRooms.
	/// </summary>
	object messagesLocker = new object();
	/// <summary>
	/// Coroutine job for the current connect attempt. Connect and Disconnect kill it first, so at
	/// most one connect loop runs at a time.
	/// </summary>
	Job _connectToSmarfoxJob;
	/// <summary>
	/// Backoff interval for a refused connection. Null means no failure since the last successful
	/// connect.
	/// </summary>
	int? _errorReconnectIntervalSeconds;
	/// <summary>
	/// Time a room join up to its first "current_history" response, for logging only.
	/// </summary>
	System.Diagnostics.Stopwatch connection_to_squad_history_stopWatch = new System.Diagnostics.Stopwatch();
	System.Diagnostics.Stopwatch connection_to_global_chat_history_stopWatch = new System.Diagnostics.Stopwatch();

	/// <summary>
	/// Rooms waiting to be joined, in order. Index 0 is the request in flight or about to be sent,
	/// and a name is never queued twice.
	/// </summary>
	List<string> _roomsJoinQueue = new List<string>();

	/// <summary>
	/// Time of the last lag log and stat report. It is compared with LOG_LAG_REPORTING_INTERVAL_SEC
	/// so reports go out at most once per 30 seconds.
	/// </summary>
	DateTime _last_log_lag_repoting = DateTime.UtcNow;
	readonly int LOG_LAG_REPORTING_INTERVAL_SEC = 30;
	
	/// <summary>
	/// Post-increment, so the first message id is 0, then 1, and so on.
	/// </summary>
	private int fetch_message_id() {
	    return _message_id++;
	}
    
    private int fetch_donate_id() {
        return _donate_id++;
    }
    
    /// <summary>
    /// Mean of every PING_PONG lag value received so far. For example, lags 40 and 60 give 100 / 2
    /// = 50. Before any sample arrives, the float division is 0 / 0 and yields NaN.
    /// </summary>
    public float AverageLag { get { return sumLag / (float)lagMeasureCount; } }
    
	/// <summary>
	/// Tears down the connection and raises onDisconnect before the singleton itself is destroyed.
	/// </summary>
	protected override void OnDestroy() {
		Disconnect();
		base.OnDestroy();
	}
	
	/// <summary>
	/// The client is created in ThreadSafeMode, so its events are queued until this call drains
	/// them on the main thread. An exception thrown by any handler is logged here, which keeps one
	/// bad event from stopping later frames.
	/// </summary>
	void Update() {
		if (smartFox != null) {
			try {
				smartFox.ProcessEvents();
			} catch (Exception ex) {
				fxLog.Error(ex);
			}
		}
	}

	/// <summary>
	/// A room counts as available only while it appears in JoinedRooms. A stored name alone is not
	/// enough.
	/// </summary>
	public bool isSquadChatAvailable() {
		return smartFox != null && smartFox.IsConnected && currentSquadRoom() != null;
	}

	public bool isGlobalChatAvailable() {
		return smartFox != null && smartFox.IsConnected && currentGlobalChatRoom() != null;
	}

	/// <summary>
	/// Entry point for every connect and reconnect. A pending attempt is killed first, so a later
	/// call with a new delay replaces an earlier backoff. A delay of 0 still waits one frame.
	/// </summary>
	public void Connect(int reconnectIndervalSec=0) 
	{
        ReleaseConnectToSmartfoxJob();
        _connectToSmarfoxJob             = Job.make(ConnectionToSmartfoxRoutine(reconnectIndervalSec), true);
	}

    /// <summary>
    /// Waits reconnectIndervalSec real seconds and then retries ConnectToSmarfox until it returns
    /// true. It returns true as soon as the connect call was issued, not when the server accepted.
    /// A server-side refusal comes back later through OnConnection, which applies its own backoff.
    /// </summary>
    IEnumerator ConnectionToSmartfoxRoutine(int reconnectIndervalSec) 
    {
        if( reconnectIndervalSec==0)
        {
            yield return null;
        }else{
            var  start_time = Time.realtimeSinceStartup;
            // Uses realtimeSinceStartup, so the wait is not affected by Time.timeScale.
            while(Time.realtimeSinceStartup-start_time<reconnectIndervalSec) { yield return null; }//skip reconnectInterval
        }

        // Only an exception while building or configuring the client makes this loop retry, at the
        // fixed base interval each time.
        while( !ConnectToSmarfox() ){
            var  start_time = Time.realtimeSinceStartup;
            while(Time.realtimeSinceStartup-start_time<ConfigConstants.smartfox_reconnect_interval_seconds) { yield return null; }// if we are here -> it means that we failed to connect to smartfox
        }
    }

	/// <summary>
	/// Always builds a new client from scratch. The old one loses its listeners and is dropped
	/// first, so events from a stale connection can no longer reach this manager.
	/// </summary>
	bool ConnectToSmarfox() {
		try {
			fxLog.Debug(this, "Removing stale smartfox instance");
			// This also empties both message lists, so any reconnect starts with no chat history
			// until "current_history" arrives again.
			DisconnectAndReleaseSmartFox();
			
			CreateSmartFoxInstance();
			RegisterSmartfoxCallbacks();
			
			isLoggedIn = false;
			// Join requests queued for the previous client are dropped. The new connection has no
			// rooms until something calls JoinRoom again.
			_roomsJoinQueue.Clear();

			// Reads host, ports and zone from the "realtime" config, taking the stage or live
			// section from configSection. Any missing key falls back to the literal default beside
			// it.
			var config_section = MonoSingleton<Config>.get.Value<Dictionary<string, object>>("realtime", configSection());
			string ip =        config_section.GetValueOrDefault("ip",      "203.0.113.10").ToString();
			int port =      int.Parse(config_section.GetValueOrDefault("port",      "9933").ToString());
			int http_port = int.Parse(config_section.GetValueOrDefault("http_port", "8080").ToString());
			string zone =                config_section.GetValueOrDefault("zone",      "GalaxyControl").ToString();
            
            fxLog.Internal(this, string.Format("SF Connecting to {0}:{1}", ip, port));
            
            Sfs2X.Util.ConfigData cfg = new Sfs2X.Util.ConfigData();
            cfg.Host = ip;
            cfg.Port = port;
            // Lets the library fall back to HTTP tunnelling on http_port when the socket cannot be
            // opened. OnConnectionAttemptHttp reports when that happens.
            cfg.UseBlueBox = true;
            cfg.HttpPort = http_port;
            cfg.Zone = zone;
            
			smartFox.Connect(cfg);
			return true;
		} catch (Exception ex) {
			fxLog.Error(ex);
			return false;
		}
	}

    void ReleaseConnectToSmartfoxJob()
    {
        if( _connectToSmarfoxJob!=null && _connectToSmarfoxJob.running) 
        {
            _connectToSmarfoxJob.kill();
        }
    }

	/// <summary>
	/// Three cases. If connected and logged in, it joins the squad room now. If a connect or login
	/// is still in progress, it does nothing, and squad_id is not stored, so the squad join must be
	/// asked for again later. In any other case, such as no client or a lost connection, it starts
	/// a new connect.
	/// </summary>
	public void ConnectToSFOrChangeSquadRoom(int squad_id) {
		fxLog.Debug(this, "ConnectToSFOrChangeSquadRoom: " + squad_id);
		if (smartFox != null && smartFox.IsConnected && isLoggedIn) {
			ConnectToSquad(squad_id);
            return;
		}
		if (smartFox != null && (smartFox.IsConnecting || smartFox.IsConnected && !isLoggedIn)) {
			fxLog.Debug(this, "Wait until smartFox in connected and logged in");
			return;
		}
		Connect();
	}
	
	/// <summary>
	/// Builds the room name from the squad id, so squad 42 gives "squad_42", or "stage_squad_42" on
	/// stage. It then leaves every other joined room, including the global chat room, before it
	/// joins.
	/// </summary>
	public void ConnectToSquad(int squad_id) {
		currentSquadRoomId = "squad_" + squad_id;
		if (Feature.IsItStage()) {
			currentSquadRoomId = "stage_squad_" + squad_id;
		}
		
		// Returns the target room if it is already joined. In that case the leave requests for the
		// other rooms have still been sent.
		Sfs2X.Entities.SFSRoom already_joined_room = leaveAllRoomsExcept (currentSquadRoomId);
		if (already_joined_room != null) {
			fxLog.Debug(this, "Already joined to room: " + currentSquadRoomId +  ". Doing nothing");
			return;
		}
		connection_to_squad_history_stopWatch.Start();
		fxLog.Internal(this, "Connecting to squad: " + squad_id);
        JoinRoom(currentSquadRoomId);
	}

	/// <summary>
	/// Same three-way choice as ConnectToSFOrChangeSquadRoom, for the global chat room.
	/// </summary>
	public void ConnectToSFOrJoinGlobalChat() {
		fxLog.Debug(this, "ConnectToSFOrJoinGlobalChat");
		if (smartFox != null && smartFox.IsConnected && isLoggedIn) {
			ConnectToGlobalChat();
            return;
		}
		if (smartFox != null && (smartFox.IsConnecting || smartFox.IsConnected && !isLoggedIn)) {
			fxLog.Debug(this, "Wait until smartFox in connected and logged in");
			return;
		}
		Connect();
	}

	/// <summary>
	/// Recomputes the room name from the current locale on each call. The early return only happens
	/// when a room with that name is already joined.
	/// </summary>
	public void ConnectToGlobalChat() {
		globalChatRoomId = GetGlobalChatRoomIdByMap("global_chat");
		if (currentGlobalChatRoom() != null) {
			fxLog.Debug(this, "Already connected to global chat. Doing nothing");
			return;
		}
		connection_to_global_chat_history_stopWatch.Start();
		fxLog.Internal(this, "Connecting to global chat: " + globalChatRoomId);
		JoinRoom(globalChatRoomId);
	}

	/// <summary>
	/// Picks the global chat room for the player's locale from the "global_chat_map" config. The
	/// locale is lowercased before lookup. If it has no entry, the "other" entry is used, and if
	/// that is empty too, the default name. With no map at all, the default is returned unchanged.
	/// </summary>
	string GetGlobalChatRoomIdByMap(string defaultRoomId) {
		var room_id = defaultRoomId;
		
		var city_map_to_global_chat_map = MonoSingleton<Config>.get.Value<Dictionary<string, object>>("realtime", "global_chat_map");
		if (city_map_to_global_chat_map!=null) {
			room_id = city_map_to_global_chat_map.GetValueOrDefault(MonoSingleton<Config>.get.CurrentLocale.ToLower(), string.Empty).ToString();
			var other_code = city_map_to_global_chat_map.GetValueOrDefault("other", string.Empty).ToString();
			if (string.IsNullOrEmpty(room_id)) {
				room_id = string.IsNullOrEmpty(other_code)==false ? other_code : defaultRoomId;
			}
		}
		return room_id;
	}

	/// <summary>
	/// Sends the leave request only. globalChatRoomId is kept, so a later ConnectToGlobalChat will
	/// join the same or a recomputed room.
	/// </summary>
	public void LeaveGlobalChat() 
	{
		if (isGlobalChatAvailable() == false) {
			fxLog.Warn(this, "Trying to leave global chat but it not available!");
			return;
		}
		smartFox.Send(new Sfs2X.Requests.LeaveRoomRequest(currentGlobalChatRoom()));
	}
	
	/// <summary>
	/// Public shutdown. Besides releasing the client, it cancels any pending reconnect and always
	/// raises onDisconnect, even when no client existed.
	/// </summary>
	public void Disconnect() {
	    ReleaseConnectToSmartfoxJob();
		fxLog.Internal(this, "Disconnecting");
		
		DisconnectAndReleaseSmartFox();
		Prime31.ActionExtensions.fire(onDisconnect);
	}
	
	/// <summary>
	/// Listeners are removed before the socket is closed, so this manager's handlers do not run for
	/// this disconnect. That includes OnConnectionLost and its automatic reconnect. Exceptions are
	/// logged and swallowed, and smartFox may stay non-null if one is thrown before the assignment.
	/// </summary>
	void DisconnectAndReleaseSmartFox() {
		try {
			// The lists are cleared before the null check, so they are emptied even when there is
			// no client.
			ClearSquadMessages();
			ClearGlobalChatMessages();
			if (smartFox == null) {
				fxLog.Internal(this, "Smarfox is null. Doing nothing");
				return;
			}
			
			_roomsJoinQueue.Clear();

			isLoggedIn = false;
			smartFox.RemoveAllEventListeners();
			if (smartFox.IsConnected)
				smartFox.Disconnect();
			smartFox = null;
		} catch (Exception ex) {
			fxLog.Error(this, ex.ToString());
		}
    }
    
	/// <summary>
	/// Returns the room's own UserList when the squad chat is available. Otherwise it returns a
	/// fresh empty list.
	/// </summary>
	public List<Sfs2X.Entities.User> SquadRoomUsers () {
		if (!isSquadChatAvailable()) {
			fxLog.Internal(this, "[WARN] Someone asking users before it initialized. Returning empty list.\n ");
			return new List<Sfs2X.Entities.User>();
		}
		
		List<Sfs2X.Entities.User> count = currentSquadRoom().UserList;
		return count;
	}

	/// <summary>
	/// Returns the live list, not a copy. Callers see later additions and clears, and should not
	/// change it outside messagesLocker.
	/// </summary>
	public List<SyncData.ChatMessage> SquadMessages () {
		return squad_messages;
	}
	
	public List<SyncData.ChatMessage> GlobalChatMessages () {
		return global_chat_messages;
	}

	/// <summary>
	/// If the squad room is not joined, sendPublicMessageToRoom gets a null room, logs it and sends
	/// nothing.
	/// </summary>
	public void SendChatMessageToSquad(string message) {
		sendPublicMessageToRoom (message, currentSquadRoom(), null);
	}

	public void SendChatMessageToGlobalChat(string message) {
		// The processor overrides the default "type" so receivers file the message as a global
		// chat entry.
		sendPublicMessageToRoom (message, currentGlobalChatRoom(), req_params => { req_params.PutInt("type", (int)ChatMessageMode.GlobalChatMessage); });
	}
	
	/// <summary>
	/// Sent as the "squad_donate_units" extension command. Each call takes the next donate_id, so
	/// the server can order donations from this client.
	/// </summary>
	public void SendUnitDonated (string requester_uid, int id, string unit_code, int unit_limit, int action_id) {
        fxLog.Internal(this, String.Format("SendDonateRequest. requester_uid: {0}, id {1}, unit_code: {2}, unit_limit: {3}", requester_uid, id, unit_code, unit_limit));
        SFSObject data = new SFSObject();
        data.PutUtfString("requester_uid", requester_uid);
        data.PutUtfString("unit_code", unit_code);
        data.PutInt("unit_limit", unit_limit);
        data.PutInt("id", id);
        // addDefaultFieldsForMessage below also writes "id" with a message counter value, and
        // SFSObject puts replace an existing key.
        data.PutInt("donate_id", fetch_donate_id());
        data.PutInt("action_id", action_id);
        addDefaultFieldsForMessage (data); 
        var request = new Sfs2X.Requests.ExtensionRequest("squad_donate_units", data);
        smartFox.Send(request);
	}
    
    /// <summary>
    /// The only payload field is the limit. addDefaultFieldsForMessage adds sender and squad
    /// fields.
    /// </summary>
    public void SendActualLimitLeft(int actual_limit_left) {
        fxLog.Internal(this, String.Format("SendActualLimit. actual_limit: {0} ", actual_limit_left));
        
        SFSObject data = new SFSObject();
        data.PutInt("actual_limit_left", actual_limit_left);
        
        addDefaultFieldsForMessage (data); 
        var request = new Sfs2X.Requests.ExtensionRequest("squad_set_actual_limit", data);
        smartFox.Send(request);
        
        fetch_donate_id(); // this is necessary to determine actuality of latest set_actual_limit request
    }
    
	/// <summary>
	/// Unlike chat sends, nothing is added locally here. Donate entries enter squad_messages only
	/// through parseAndAddDonateMessage when extension responses arrive.
	/// </summary>
	public void SendCreateNewDonateRequest (string message, int squad_size, int limit, int user_limit, int request_timeout) {
		fxLog.Internal(this, "SendCreateNewDonateRequest");
		SFSObject data = new SFSObject();
		data.PutInt("type", (int)ChatMessageMode.DonateMessage);
		data.PutInt("squad_size", squad_size);
		data.PutInt("limit", limit);
		data.PutInt("user_limit", user_limit);
		data.PutInt("request_timeout", request_timeout);
		data.PutUtfString("message", message);
		addDefaultFieldsForMessage (data); 
		var request = new Sfs2X.Requests.ExtensionRequest("squad_create_units_request_from_client", data);
		smartFox.Send(request);
	}
	
	/// <summary>
	/// Encrypts the replay ident and posts it to the squad room as a ShareReplayMessage, with the
	/// battle summary in the message params. The unavailable-squad check only logs. Execution
	/// continues, and the null room then makes sendPublicMessageToRoom drop the message.
	/// </summary>
	public void ShareReplay(string attacker, string defender, string replay_ident, 
							string attacker_name = "", string attacker_squad = "", SyncData.Badge attacker_squad_badge = null, 
							int percent = 0, int stars = 0, int trophy_count = 0,
							bool is_attack = true, int damage_percent = 0) {
		fxLog.Debug(this, "Starting sharing replay in squad");
		if (!isSquadChatAvailable()) {
			fxLog.Error(this, "Not in squad room. Doing nothing");
		}
		var share_string = ShareUtils.generateReplayShareString(attacker, defender);
		var param = new Dictionary<string, string>();
		param.Add("replay_ident", replay_ident);
		
		// Encryption waits until ProtocolCipher is ready, so the message may be sent frames later.
		// It resolves the squad room at that moment, not at call time.
		MonoSingleton<ProtocolCipher>.get.waitForProtocolOrExecuteImmediately(() => {
			// The plaintext is the JSON of {"replay_ident": replay_ident}. The ciphertext is
			// base64-encoded and made URL-friendly before it goes into the message.
			MonoSingleton<ProtocolCipher>.get.Encrypt(Pathfinding.Serialization.JsonFx.JsonWriter.Serialize(param), ciphertext => {
				if (ciphertext == null) {
					return;
				}
				sendPublicMessageToRoom (share_string, currentSquadRoom(), req_params => {
					req_params.PutInt("type", (int)ChatMessageMode.ShareReplayMessage);
					req_params.PutUtfString("replay_ident", CryptoUtils.ConvertBase64ToUrlFriendly(Convert.ToBase64String(ciphertext)));
					req_params.PutUtfString("attacker_squad", string.IsNullOrEmpty(attacker_squad) ? string.Empty : attacker_squad);
					if (attacker_squad_badge == null) {
						// A missing badge is replaced with the default badge, so receivers can
						// always deserialize "attacker_squad_badge".
						attacker_squad_badge = SyncData.Badge.GetDefaultBage();
					}
					req_params.PutUtfString("attacker_squad_badge", Pathfinding.Serialization.JsonFx.JsonWriter.Serialize(attacker_squad_badge) );
					req_params.PutUtfString("attacker_name", attacker_name);
					req_params.PutUtfString("defender_name", defender);
					req_params.PutInt("percent", percent);
					req_params.PutInt("stars", stars);
					req_params.PutInt("trophy_count", trophy_count);
					req_params.PutInt("ai_version", 12);
					req_params.PutBool("is_attack", is_attack);
					req_params.PutInt("damage_percent", damage_percent);
				});
			});
		});
	}
	
	/// <summary>
	/// Resolves the stored squad room name to the joined room object, or null if no client, no name
	/// or no matching joined room. Scanning happens under messagesLocker so it does not overlap the
	/// other JoinedRooms scans.
	/// </summary>
	Sfs2X.Entities.SFSRoom currentSquadRoom() {
		if (smartFox == null || string.IsNullOrEmpty(currentSquadRoomId) || smartFox.JoinedRooms == null) {
			return null;
		}

		lock (messagesLocker) {
			Sfs2X.Entities.Room squad_room = smartFox.JoinedRooms.Find(room => { return room.Name == currentSquadRoomId; } );
			return squad_room == null ? null : (Sfs2X.Entities.SFSRoom)squad_room;
		}
	}

	/// <summary>
	/// Same lookup as currentSquadRoom, using globalChatRoomId.
	/// </summary>
	Sfs2X.Entities.SFSRoom currentGlobalChatRoom() {
		if (smartFox == null || string.IsNullOrEmpty(globalChatRoomId) || smartFox.JoinedRooms == null) {
			return null;
		}
		
		lock (messagesLocker) {
			Sfs2X.Entities.Room squad_room = smartFox.JoinedRooms.Find(room => { return room.Name == globalChatRoomId; } );
			return squad_room == null ? null : (Sfs2X.Entities.SFSRoom)squad_room;
		}
	}
    
    /// <summary>
    /// Sends a public message and also appends it to the local list, raising the matching event
    /// right away. The sender therefore sees their own message without waiting for the server. A
    /// later echo with the same ident is dropped by addChatMessageUniq.
    /// </summary>
    private void sendPublicMessageToRoom(string message, Sfs2X.Entities.SFSRoom room, Action<Sfs2X.Entities.Data.SFSObject> params_processor = null) {
		if (smartFox == null) {
			fxLog.Error(this, "smartFox is null, but trying to sendPublicMessageToRoom");
			return;
		}
        fxLog.Internal(this, "Sending chat message: " + message);
        if (room == null) {
            fxLog.Debug(this, "Can't send message - not in room");
            return;
        }
        
		Sfs2X.Entities.Data.SFSObject obj = new Sfs2X.Entities.Data.SFSObject();
		// Every message starts as a plain Message; params_processor runs afterwards and may
		// overwrite type and other fields.
		obj.PutInt("type", (int)ChatMessageMode.Message);
		addDefaultFieldsForMessage (obj); 
		
		if (params_processor != null) {
			params_processor(obj);
		}
		
		var msg = new Sfs2X.Requests.PublicMessageRequest(message, obj, room);
		smartFox.Send (msg);

		// Any room other than the current squad room is treated as global chat. The same
		// comparison picks which event fires below.
		List<SyncData.ChatMessage> target_messages_queue = room == currentSquadRoom() ? squad_messages : global_chat_messages;
		// The sender name passed is the local user name. parseAndAddMessage then takes sender_name
		// from the object's "name" field set in addDefaultFieldsForMessage.
		var new_message = parseAndAddMessage (target_messages_queue, MonoSingleton<UserInfo>.get.userName, message, obj);
		if (new_message != null) {
			if (room == currentSquadRoom())
				Prime31.ActionExtensions.fire(onNewPublicMessage, new_message);
			else
				Prime31.ActionExtensions.fire(onNewGlobalChatPublicMessage, new_message);
		}
    }
	
	/// <summary>
	/// Picks the config section for stage or live builds. ConnectToSmarfox and Login both read host
	/// and zone from it.
	/// </summary>
	string configSection() {
		if (Feature.IsItStage()) {
			return "sf_connection_stage";
		}
		return "sf_connection";
	}
	
    private void CreateSmartFoxInstance() {
        smartFox = new Sfs2X.SmartFox();
        // Required by the Update loop. Without it, events would be dispatched on the library's own
        // threads instead of waiting for ProcessEvents.
        smartFox.ThreadSafeMode = true;
        smartFox.Debug = ShouldRunInDebugMode();
        fxLog.Internal(this, "Smartfox created");
    }
    
    /// <summary>
    /// Library debug logging is on only in stage builds with the SF debug feature enabled.
    /// </summary>
    public bool ShouldRunInDebugMode() {
        return Feature.IsItStage() && Feature.SFDebug();
    }
    
    /// <summary>
    /// Wires every client event and log level to a handler on this manager. It must run on each new
    /// client, since DisconnectAndReleaseSmartFox strips all listeners from the old one.
    /// </summary>
    void RegisterSmartfoxCallbacks() {
		if (smartFox == null) {
			fxLog.Error(this, "smartFox is null, but trying to RegisterSmartfoxCallbacks");
			return;
		}
		
		smartFox.AddEventListener(Sfs2X.Core.SFSEvent.CONNECTION,           OnConnection);
        smartFox.AddEventListener(Sfs2X.Core.SFSEvent.CONNECTION_ATTEMPT_HTTP, OnConnectionAttemptHttp);
        smartFox.AddEventListener(Sfs2X.Core.SFSEvent.CONNECTION_LOST,      OnConnectionLost);
        smartFox.AddEventListener(Sfs2X.Core.SFSEvent.CONNECTION_RESUME,    OnConnectionResume);
        smartFox.AddEventListener(Sfs2X.Core.SFSEvent.CONNECTION_RETRY,     OnConnectionRetry);
        smartFox.AddEventListener(Sfs2X.Core.SFSEvent.SOCKET_ERROR,         OnSocketError);
        smartFox.AddEventListener(Sfs2X.Core.SFSEvent.LOGIN, 				OnLogin);
        smartFox.AddEventListener(Sfs2X.Core.SFSEvent.LOGIN_ERROR, 			OnLoginError );
        smartFox.AddEventListener(Sfs2X.Core.SFSEvent.LOGOUT, 				OnLogout );
        smartFox.AddEventListener(Sfs2X.Core.SFSEvent.PUBLIC_MESSAGE, 		OnPublicMessage);
        smartFox.AddEventListener(Sfs2X.Core.SFSEvent.ROOM_ADD,             OnRoomAdd);
        smartFox.AddEventListener(Sfs2X.Core.SFSEvent.ROOM_JOIN,            OnRoomJoin);
        smartFox.AddEventListener(Sfs2X.Core.SFSEvent.ROOM_JOIN_ERROR,      OnRoomJoinError);
        smartFox.AddEventListener(Sfs2X.Core.SFSEvent.ROOM_CREATION_ERROR,  OnRoomCreationError);
        smartFox.AddEventListener(Sfs2X.Core.SFSEvent.USER_ENTER_ROOM,      OnUserEnterRoom);
		smartFox.AddEventListener(Sfs2X.Core.SFSEvent.USER_EXIT_ROOM, 		OnUserExitRoom);
		smartFox.AddEventListener(Sfs2X.Core.SFSEvent.EXTENSION_RESPONSE, 	OnExtensionResponse);
		smartFox.AddEventListener(Sfs2X.Core.SFSEvent.PING_PONG, OnLag);

		smartFox.AddLogListener(Sfs2X.Logging.LogLevel.DEBUG, OnDebugMessage);
		smartFox.AddLogListener(Sfs2X.Logging.LogLevel.INFO, OnInfoMessage);
		smartFox.AddLogListener(Sfs2X.Logging.LogLevel.WARN, OnWarnMessage);
		smartFox.AddLogListener(Sfs2X.Logging.LogLevel.ERROR, OnErrorMessage);
		
		fxLog.Internal(this, "Callbacks registered");
    }
    
	/// <summary>
	/// Sends a leave request for every joined room whose name differs from the one given, and
	/// returns the matching room if it is joined. The leave requests are only queued. JoinedRooms
	/// still lists those rooms until the server confirms.
	/// </summary>
	Sfs2X.Entities.SFSRoom leaveAllRoomsExcept(string room_name_to_except) {
		Sfs2X.Entities.SFSRoom room_res = null;
		if (smartFox != null && smartFox.JoinedRooms != null) {
			lock (messagesLocker) {
				foreach (var room in smartFox.JoinedRooms) {
					if (room.Name != room_name_to_except) {
						smartFox.Send( new Sfs2X.Requests.LeaveRoomRequest(room) );
					} else {
						room_res = (Sfs2X.Entities.SFSRoom)room;
					}
				}
			}
		}
		return room_res;
	}
	
	/// <summary>
	/// The null check guards a field that is always initialised. The clear itself runs under
	/// messagesLocker.
	/// </summary>
	void ClearSquadMessages() {
		if (squad_messages != null) {
			lock (messagesLocker) {
				squad_messages.Clear();
			}
		}
	}
	
	void ClearGlobalChatMessages() {
		if (global_chat_messages != null) {
			lock (messagesLocker) {
				global_chat_messages.Clear();
			}
		}
	}

    /// <summary>
    /// Stamps sender identity, a fresh message id and server time onto an outgoing object. Writing
    /// "id" here replaces any "id" already on obj. Squad role, id and name are added only when the
    /// player is in a squad with a non-empty name, and the squad room name only when that room is
    /// joined.
    /// </summary>
    void addDefaultFieldsForMessage (Sfs2X.Entities.Data.SFSObject obj) {
        obj.PutUtfString("uid", MonoSingleton<UserInfo>.get.uniqueIdentifier);
        obj.PutUtfString("name", MonoSingleton<UserInfo>.get.userName);
        obj.PutInt("level", MonoSingleton<UserInfo>.get.level);
        obj.PutInt("id", fetch_message_id());
        // Timestamp comes from the server clock kept by SyncQueue, not the device clock, so every
        // client's messages sort consistently.
        obj.PutInt("timestamp", MonoSingleton<SyncQueue>.get.serverTimeSec);

		if (ClassSingleton<LibModel>.get.IsInSquad && ClassSingleton<LibModel>.get.OurSquadBasicInfo != null) {
			if (string.IsNullOrEmpty(ClassSingleton<LibModel>.get.OurSquadBasicInfo.name)) {
				fxLog.Error(this, "Error adding default fields: squad name is empty!");
			} else {
                obj.PutInt("role", ClassSingleton<LibModel>.get.OurSquadBasicInfo.role);
                obj.PutInt("squad_id", ClassSingleton<LibModel>.get.squadId);
                obj.PutUtfString("squad_name", ClassSingleton<LibModel>.get.OurSquadBasicInfo.name);
			}
        }
        if (isSquadChatAvailable()) {
			if (string.IsNullOrEmpty(currentSquadRoom().Name)) {
				fxLog.Error(this, "Error adding default fields: squad room name is empty!");
			} else {
                obj.PutUtfString("squad_room_name", currentSquadRoom().Name);
			}
        }
    }
	
	/// <summary>
	/// Result of smartFox.Connect. Success logs in and resets the backoff. Failure schedules a new
	/// connect with a growing delay.
	/// </summary>
	void OnConnection(Sfs2X.Core.BaseEvent evt) {
		if (evt == null || evt.Params == null) {
			fxLog.Error (this, "OnConnection: Empty event");
			return;
		}
				
		bool success = (bool)evt.Params["success"];
		string error = (string)evt.Params["errorMessage"];
		fxLog.Internal(this, "On Connection callback got: " + success + " (error : <" + error + ">)");
	
        if (success)
        {
            Login();
            _errorReconnectIntervalSeconds = null;
        }else{
            // Backoff. The first failure waits the base interval, and each later one multiplies
            // the previous wait by the coefficient, clamped between base and max. With a base of
            // 5, a coefficient of 2 and a max of 60, the waits run 5, 10, 20, 40, 60, 60.
            _errorReconnectIntervalSeconds = _errorReconnectIntervalSeconds==null  
                                             ? ConfigConstants.smartfox_reconnect_interval_seconds 
                                             : Mathf.Clamp(_errorReconnectIntervalSeconds.Value*ConfigConstants.smartfox_reconnect_multiplication_coef,
                                                           ConfigConstants.smartfox_reconnect_interval_seconds, 
                                                           ConfigConstants.smartfox_reconnect_max_interval_seconds);
            fxLog.Warn(this, "OnConnection -> _errorReconnectIntervalSeconds = " + _errorReconnectIntervalSeconds);
            Connect(_errorReconnectIntervalSeconds.Value);
        }
	}
	
	/// <summary>
	/// Sends a LoginRequest for the configured zone with the user's unique id as user name. The
	/// second argument is the current UNIX timestamp string, and the SF login password travels in
	/// the "pass" parameter. If that password is still null, it only logs an error and sends
	/// anyway.
	/// </summary>
	void Login() {
		if (smartFox == null) {
			fxLog.Error(this, "smartFox is null, but trying to Login");
			return;
		}

		if (ClassSingleton<LibModel>.get.SFLoginPassword == null) {
			fxLog.Error(this, "Logging before recieved password! This is undefined behaviour!");
		}

		var config_section = MonoSingleton<Config>.get.Value<Dictionary<string, object>>("realtime", configSection());
		string zone =                config_section.GetValueOrDefault("zone",      "GalaxyControl").ToString();
		
		Sfs2X.Entities.Data.SFSObject obj = new Sfs2X.Entities.Data.SFSObject();
		obj.PutUtfString("pass", ClassSingleton<LibModel>.get.SFLoginPassword);
        obj.PutUtfString("name", MonoSingleton<UserInfo>.get.uniqueIdentifier);
		var request = new Sfs2X.Requests.LoginRequest(MonoSingleton<UserInfo>.get.uniqueIdentifier, DateTimeUtils.GetCurrentUNIXTimestamp().ToString(), zone, obj);
		smartFox.Send(request);
		fxLog.Internal(this, "LoginRequest sent");
	}
	
	/// <summary>
	/// Clears local state and tells listeners, then chooses by reason. Any reason other than
	/// MANUAL, BAN or KICK triggers an immediate reconnect. KICK means another device logged in, so
	/// the app disconnects and shows a blocking popup. MANUAL and BAN end here with no reconnect.
	/// </summary>
	void OnConnectionLost(Sfs2X.Core.BaseEvent evt) {
		if (evt == null || evt.Params == null) {
			fxLog.Error (this, "OnConnectionLost: Empty event");
			return;
		}
		fxLog.Internal(this, "OnConnectionLost: reason: " + evt.Params["reason"]);
		
		ClearSquadMessages();
		ClearGlobalChatMessages();
		isLoggedIn = false;
            
		Prime31.ActionExtensions.fire(onDisconnect);

		List<string> manual_disconnection_reasons = new List<string>() {
			Sfs2X.Util.ClientDisconnectionReason.MANUAL,
			Sfs2X.Util.ClientDisconnectionReason.BAN,
			Sfs2X.Util.ClientDisconnectionReason.KICK
		};
		var disconnection_reason = evt.Params ["reason"].ToString ();

		if (manual_disconnection_reasons.IndexOf(disconnection_reason) == -1) {//if reason is unknown -> it's not menual disconnection -> reconnect
			Connect();
		} else if (disconnection_reason == Sfs2X.Util.ClientDisconnectionReason.KICK) {
			fxLog.Error(this, "Already logged in from another device!");
			// Disconnect raises onDisconnect a second time and cancels any reconnect job, so the
			// kicked session stays offline.
			Disconnect();
			ShowGameIsRunningOnAnotherDevicePopup();
		}
	}

	/// <summary>
	/// Shows a popup with no close button and one button whose action is "restart", so the player
	/// can only leave by restarting.
	/// </summary>
	void ShowGameIsRunningOnAnotherDevicePopup() {
		MonoSingleton<App>.get.ShowPopups(new PopupParameters() {
			popup_type = "info",
			no_close = true,
			description = "server_popup_game_is_running_on_another_device_desc",
			title = "server_popup_game_is_running_on_another_device_title",
			buttons = new PopupButton[1] {
				new PopupButton () {
					text = "ds_restart",
					action = "restart"
				}
			}
		});
	}

    void OnConnectionAttemptHttp(Sfs2X.Core.BaseEvent evt) {
        fxLog.Internal(this, "[WARN] SF Connecting through http");
        // Reports to stats each time the client falls back to HTTP.
        MonoSingleton<StatUtils>.get.sendSFConnectionHttp();
    }
    
    void OnConnectionResume(Sfs2X.Core.BaseEvent evt) {
        fxLog.Internal(this, "OnConnectionResume");
    }
    
    void OnConnectionRetry(Sfs2X.Core.BaseEvent evt) {
        fxLog.Internal(this, "OnConnectionRetry");
    }

    void OnSocketError(Sfs2X.Core.BaseEvent evt) {
        if (evt == null || evt.Params == null) {
            fxLog.Error (this, "OnSocketError: Empty event");
            return;
        }
        fxLog.Internal(this, "OnSocketError: " + evt.Params["errorMessage"].ToString() + "; code: " + evt.Params["errorCode"].ToString());
    }
	
    /// <summary>
    /// Marks the session as logged in, turns on lag monitoring if configured, then raises
    /// onLoggedIn. Listeners of onLoggedIn can join rooms at this point because isLoggedIn is
    /// already true.
    /// </summary>
    void OnLogin(Sfs2X.Core.BaseEvent evt) {
		if (evt == null || evt.Params == null) {
			fxLog.Error (this, "OnLogin: Empty event");
			return;
		}
		
		fxLog.Internal(this, "Logged in successfully");
	    isLoggedIn = true;
	    
	    var lag_monitor_enabled_cfg = LibProcessor.GetConfigConstantByCode("lag_monitor_enabled");
	    object lag_monitor_enabled_raw = ConfigConstants.GetConstantValue(lag_monitor_enabled_cfg);
	    // Any non-null value for the constant turns the monitor on. Its actual content is not
	    // inspected.
	    var lag_monitor_enabled = lag_monitor_enabled_raw == null ? false : true;
	    
	    var lag_monitor_interval_cfg = LibProcessor.GetConfigConstantByCode("lag_monitor_interval");
	    object lag_monitor_interval_raw = ConfigConstants.GetConstantValue(lag_monitor_interval_cfg);
	    // If the interval constant is missing, it falls back to 4. That value is passed to
	    // EnableLagMonitor, which sends a PING_PONG at that interval, and each reply reaches
	    // OnLag.
	    var lag_monitor_interval = lag_monitor_interval_raw == null ? 4 : (int)lag_monitor_interval_raw;
	    
	    if (lag_monitor_enabled) {
		    fxLog.Internal(this, "Enabling lag monitoring with interval: " + lag_monitor_interval);
			try {
		        smartFox.EnableLagMonitor(true, lag_monitor_interval);
			} catch (System.UnauthorizedAccessException e) {
				fxLog.Error(e);
			}
	    }
	    
		// Only UnauthorizedAccessException from subscribers is caught here. Anything else reaches
		// the try block in Update.
		try {
		    Prime31.ActionExtensions.fire(onLoggedIn);
		} catch (System.UnauthorizedAccessException e) {
			fxLog.Error(e);
		}
	}
	
	/// <summary>
	/// Only clears the flag. No retry is scheduled, so the connection stays open but unusable until
	/// something calls Connect.
	/// </summary>
	void OnLoginError(Sfs2X.Core.BaseEvent evt) {
		if (evt == null || evt.Params == null) {
			fxLog.Error (this, "OnLoginError: Empty event");
			return;
		}
		
		fxLog.Internal(this, "Login error: " + evt.Params["errorMessage"].ToString() + "; code: " + evt.Params["errorCode"].ToString());
	    isLoggedIn = false;
	}
	
	/// <summary>
	/// A list is cleared only if its room is still joined at logout time.
	/// </summary>
	void OnLogout(Sfs2X.Core.BaseEvent evt) {
		if (evt == null || evt.Params == null) {
			fxLog.Error (this, "OnLogout: Empty event");
			return;
		}
		
		fxLog.Internal(this, "OnLogout");
        if (currentSquadRoom() != null)
            ClearSquadMessages();
        if (currentGlobalChatRoom() != null)
            ClearGlobalChatMessages();
	    isLoggedIn = false;
	}
	
	/// <summary>
	/// Registered so ROOM_ADD has a listener. No action is taken.
	/// </summary>
	void OnRoomAdd(Sfs2X.Core.BaseEvent evt) {
	}
    
    void OnRoomCreationError(Sfs2X.Core.BaseEvent evt) {
		if (evt == null || evt.Params == null) {
			fxLog.Error (this, "OnRoomCreationError: Empty event");
			return;
		}
		
        fxLog.Internal(this, "OnRoomCreationError: " + evt.Params["errorMessage"].ToString() + "; code: " + evt.Params["errorCode"].ToString());
    }
    
    /// <summary>
    /// Adds each PING_PONG lag value to the running totals. At most once per
    /// LOG_LAG_REPORTING_INTERVAL_SEC it logs the latest value and sends the session average to
    /// stats. For example, samples of 80 and 120 inside one window produce a single report of 100.
    /// </summary>
    void OnLag(Sfs2X.Core.BaseEvent evt) {
		if (evt == null || evt.Params == null) {
			fxLog.Error (this, "OnLag: Empty event");
			return;
		}
		
        int val = (int)evt.Params["lagValue"];
        sumLag += val;
        lagMeasureCount += 1;
        if (_last_log_lag_repoting.AddSeconds(LOG_LAG_REPORTING_INTERVAL_SEC) < DateTime.UtcNow) {
	        _last_log_lag_repoting = DateTime.UtcNow;
	        fxLog.Internal(this, "Current lag: " + val);
	        
	        MonoSingleton<StatUtils>.get.sendSFLag(AverageLag);
        }
    }
	
	/// <summary>
	/// Linear scan comparing getIdent strings, so its cost grows with the list length. It takes
	/// messagesLocker again, which is fine because C# locks are re-entrant on the same thread.
	/// </summary>
	bool messageIdentInMessages(List<SyncData.ChatMessage> messages, SyncData.ChatMessage message) {
		bool found = false;
		lock (messagesLocker) {
			string message_ident = message.getIdent();
			foreach (var m in messages) {
				if (m.getIdent() == message_ident) {
					found = true;
					break;
				}
			}
		}
		return found;
	}
	
    /// <summary>
    /// Dispatches server extension commands by "cmd". Commands tied to a room are first resolved
    /// with CurrentContextForEvent, which picks the source room and its message list. Donation
    /// commands are passed on as events without touching the lists, except for donate-request
    /// messages and deletions. Unknown commands are logged and ignored.
    /// </summary>
    void OnExtensionResponse(Sfs2X.Core.BaseEvent evt) {
		if (evt == null || evt.Params == null) {
			fxLog.Error (this, "OnExtensionResponse: Empty event");
			return;
		}
		
		string cmd = evt.Params["cmd"].ToString();
		if (!string.IsNullOrEmpty (cmd)) {
			fxLog.Internal(this, "Got extension cmd: " + cmd);
			Sfs2X.Entities.Data.SFSObject data_sf_obj = (Sfs2X.Entities.Data.SFSObject)evt.Params["params"];
			if (cmd != "current_history") {
				// History payloads are not dumped, which keeps large histories out of the log.
				fxLog.Internal(this, "Got extension data: " + data_sf_obj.GetDump(true));
			} else {
				fxLog.Internal(this, "Got history");
			}
			
			// Built for every command, but only "current_history" and "message_to_room" check
			// is_error and use its queue.
			var event_context = new CurrentContextForEvent(evt, currentSquadRoom(), currentGlobalChatRoom(), squad_messages, global_chat_messages);
			if (cmd == "current_history") {
				if (event_context.is_error) {
					fxLog.Debug(this, "Can't evaluate current context for this event");
					return;
				}
				if (connection_to_squad_history_stopWatch.IsRunning) {
					connection_to_squad_history_stopWatch.Stop();
					fxLog.Internal(this, "Time from connection to squad history: " 
									   + connection_to_squad_history_stopWatch.ElapsedMilliseconds);
				}
				if (connection_to_global_chat_history_stopWatch.IsRunning) {
					connection_to_global_chat_history_stopWatch.Stop();
					fxLog.Internal(this, "Time from connection to global chat history: " 
									   + connection_to_global_chat_history_stopWatch.ElapsedMilliseconds);
				}

				// Replays the stored history into the list chosen by event_context. Entries
				// already present are skipped by ident. No per-message events fire; only
				// onHistoryLoaded fires once at the end.
				var historyArr = data_sf_obj.GetSFSArray("history");
				ISFSObject donate_reqs = data_sf_obj.ContainsKey("donate_requests") ? data_sf_obj.GetSFSObject("donate_requests") : new SFSObject();
				if (isGlobalChatAvailable() && event_context.sourceRoom.Id == currentGlobalChatRoom().Id) {
					donate_reqs = new SFSObject();//we are not processing donate requests in global chat -> then we are not send them. We are putting empty object in order not to mess with following logic
				}
				// Each history entry holds the text under "message" and the metadata object under
				// "data". The sender name comes from that object's "name".
				for (int i = 0, count = historyArr.Size(); i < count; i++) {
					var arrObj = historyArr.GetSFSObject(i);
					var obj = (SFSObject)arrObj.GetSFSObject("data");
					var message = arrObj.GetUtfString("message");
					parseAndAddMessage (event_context.current_messages_queue, obj.GetUtfString("name"), message, obj);
				}
				// Each donate request is merged through parseAndAddDonateMessage, which keeps at
				// most one donate entry per sender in squad_messages.
				foreach (string key in donate_reqs.GetKeys()) {
					parseAndAddDonateMessage ((SFSObject)donate_reqs.GetSFSObject(key));
				}
				fxLog.Internal(this, "Loaded history: " + squad_messages.Count);
				Prime31.ActionExtensions.fire(onHistoryLoaded);
			} else if (cmd == "kicked_from_clan") {
				// Ignored unless it names the squad room we currently track. Clearing
				// currentSquadRoomId makes currentSquadRoom and isSquadChatAvailable report no
				// squad straight away.
				var squad_room_name = data_sf_obj.GetUtfString("squad_room_name");
				if (currentSquadRoomId == squad_room_name) {
					currentSquadRoomId = null;
					ClearSquadMessages();
					Prime31.ActionExtensions.fire(onKickedFromSquad);
				}
			} else if (cmd == "message_to_room") {
				if (event_context.is_error) {
					fxLog.Debug(this, "Can't evaluate current context for this event");
					return;
				}
				var message = data_sf_obj.GetUtfString("message");
				// Relayed messages carry no SmartFox sender, so an empty name is passed and
				// sender_name comes from the data object's "name".
				var parsed_message = parseAndAddMessage (event_context.current_messages_queue, string.Empty, message, (SFSObject)data_sf_obj.GetSFSObject("data"));
				if (parsed_message != null) {

					if (event_context.sourceRoom == currentSquadRoom())
						Prime31.ActionExtensions.fire(onNewPublicMessage, parsed_message);
					else
						Prime31.ActionExtensions.fire(onNewGlobalChatPublicMessage, parsed_message);
				}
			} else if (cmd == "squad_updated") {
				Prime31.ActionExtensions.fire(onSquadChanged);
			} else if (cmd == "squad_donate_request_message") {
				// Returns null when the update is skipped, and then no event fires. See
				// parseAndAddDonateMessage.
				var parsed_message = parseAndAddDonateMessage(data_sf_obj);
				if (parsed_message != null) {
					Prime31.ActionExtensions.fire(onDonateRequest, parsed_message);
				}
			} else if (cmd == "donate_unit") {
				var unit_code   = data_sf_obj.GetUtfString("unit_code");
				var recipient_uid = data_sf_obj.GetUtfString("recipient_uid");
				var action_id = data_sf_obj.GetInt ("action_id");
				Prime31.ActionExtensions.fire(onDonateUnit, recipient_uid, unit_code, action_id);
			} else if (cmd == "squad_donate_limit_reached") {
                var unit_code = data_sf_obj.GetUtfString ("unit_code");
                var recipient_uid = data_sf_obj.GetUtfString("recipient_uid");
                var action_id = data_sf_obj.GetInt ("action_id");
				Prime31.ActionExtensions.fire(onDonateLimitReached, recipient_uid, unit_code, action_id);
			} else if (cmd == "squad_unit_donated") {
				var donor_uid   = data_sf_obj.GetUtfString("donor_uid");
				var donor_name 	= data_sf_obj.GetUtfString("donor_name");
				var unit_code   = data_sf_obj.GetUtfString("unit_code");
				// Copied into the struct unchanged. Subscribers compare it with the action_id from
				// "donate_unit".
				var action_id   = data_sf_obj.GetInt ("action_id"); //action_id of "squad_unit_donated" should be equals to action_id of "donate_unit". It is necessary in order to check if this donation belongs to latest service request
				var donated = new onUnitDonatedStruct();
				donated.donor_uid = donor_uid;
				donated.donor_name = donor_name;
				donated.unit_code = unit_code;
				donated.action_id = action_id;
				Prime31.ActionExtensions.fire(onUnitDonated, donated);
			} else if (cmd == "info_unit_donated_by_someone_in_squad") {
				var donor_uid = data_sf_obj.GetUtfString("donor_uid");
				var recipient_uid = data_sf_obj.GetUtfString("recipient_uid");
				var unit_code = data_sf_obj.GetUtfString("unit_code");
				Prime31.ActionExtensions.fire(onInfoUnitDonated, donor_uid, recipient_uid, unit_code);
			} else if (cmd == "squad_request_deleted") {
				// The event fires only if a donate entry from that uid was actually present and
				// removed.
				var uid = data_sf_obj.GetUtfString("uid");
				if (deleteUserUnitsRequestFromMessages(uid)) {
					fxLog.Internal(this, "Deleted users units request: " + uid);
					Prime31.ActionExtensions.fire(onDonateRequestDeleted, uid);
				}
			} else {
				fxLog.Internal(this, "[WARN] Unknown command: " + cmd );
			}
		} else {
			fxLog.Error(this, "Got extension response without cmd");
		}
    }
	
	/// <summary>
	/// Chat from other users, and possibly our own echo, arriving as a SmartFox public message. The
	/// room decides which list and event are used. A duplicate, judged by ident, is not added and
	/// fires no event.
	/// </summary>
	void OnPublicMessage(Sfs2X.Core.BaseEvent evt) {
		if (evt == null || evt.Params == null) {
			fxLog.Error (this, "OnPublicMessage: Empty event");
			return;
		}

		string message = (string)evt.Params["message"];
		Sfs2X.Entities.User sender = (Sfs2X.Entities.User)evt.Params["sender"];
		Sfs2X.Entities.Data.SFSObject obj = (Sfs2X.Entities.Data.SFSObject)evt.Params["data"];
		Sfs2X.Entities.Room room = (Sfs2X.Entities.Room)evt.Params["room"];
		fxLog.Internal(this, "Got new public message: " + message + " in room " + room.Name);
		
		// If the room cannot be matched to our squad or global chat, the message is dropped.
		var event_context = new CurrentContextForEvent(evt, currentSquadRoom(), currentGlobalChatRoom(), squad_messages, global_chat_messages);
		if (event_context.is_error) {
			return;
		}

		var parsed_message = parseAndAddMessage (event_context.current_messages_queue, sender.Name, message, obj);
		if (parsed_message != null) {
			if (event_context.sourceRoom == currentSquadRoom())
				Prime31.ActionExtensions.fire(onNewPublicMessage, parsed_message);
			else
				Prime31.ActionExtensions.fire(onNewGlobalChatPublicMessage, parsed_message);
		}
	}

	/// <summary>
	/// Presence events fire only for the squad room. Joins to global chat are ignored.
	/// </summary>
	void OnUserEnterRoom(Sfs2X.Core.BaseEvent evt) {
		if (evt == null || evt.Params == null) {
			fxLog.Error (this, "OnUserEnterRoom: Empty event");
			return;
		}
		
		Sfs2X.Entities.User user = (Sfs2X.Entities.User)evt.Params["user"];
		if (user != null) {
			var event_context = new CurrentContextForEvent(evt, currentSquadRoom(), currentGlobalChatRoom(), squad_messages, global_chat_messages);
			if (event_context.is_error) {
				return;
			}
			if (event_context.sourceRoom == currentSquadRoom()) {
				fxLog.Internal(this, "OnUserEnterRoom: " + user.Name);
				Prime31.ActionExtensions.fire(onUserEnter, user);
			}
		} else {
			fxLog.Internal(this, "[WARN] Unknown user enter");
		}
	}

	/// <summary>
	/// Mirror of OnUserEnterRoom for users leaving. Only the squad room raises onUserLeave.
	/// </summary>
	void OnUserExitRoom(Sfs2X.Core.BaseEvent evt) {
		if (evt == null || evt.Params == null) {
			fxLog.Error (this, "OnUserExitRoom: Empty event");
			return;
		}
		
		Sfs2X.Entities.User user = (Sfs2X.Entities.User)evt.Params["user"];
		if (user != null) {
			var event_context = new CurrentContextForEvent(evt, currentSquadRoom(), currentGlobalChatRoom(), squad_messages, global_chat_messages);
			if (event_context.is_error) {
				return;
			}
			if (event_context.sourceRoom == currentSquadRoom()) {
				fxLog.Internal(this, "OnUserExitRoom: " + user.Name);
				Prime31.ActionExtensions.fire(onUserLeave, user);
			}
		} else {
			fxLog.Internal(this, "[WARN] Unknown user leave");
		}
	}
	
	/// <summary>
	/// The four log handlers forward SmartFox library log lines, tagged by level, into the app log.
	/// </summary>
	void OnDebugMessage(Sfs2X.Core.BaseEvent evt) {
		if (evt == null || evt.Params == null) {
			fxLog.Error (this, "OnDebugMessage: Empty event");
			return;
		}

		string message = (string)evt.Params["message"];
		fxLog.Internal(this, "[SFS DEBUG] " + message);
	}
	
	void OnInfoMessage(Sfs2X.Core.BaseEvent evt) {
		if (evt == null || evt.Params == null) {
			fxLog.Error (this, "OnInfoMessage: Empty event");
			return;
		}

		string message = (string)evt.Params["message"];
		fxLog.Internal(this, "[SFS INFO] " + message);
	}

	void OnWarnMessage(Sfs2X.Core.BaseEvent evt) {
		if (evt == null || evt.Params == null) {
			fxLog.Error (this, "OnWarnMessage: Empty event");
			return;
		}

		string message = (string)evt.Params["message"];
		fxLog.Internal(this, "[SFS WARN] " + message);
	}

	void OnErrorMessage(Sfs2X.Core.BaseEvent evt) {
		if (evt == null || evt.Params == null) {
			fxLog.Error (this, "OnErrorMessage: Empty event");
			return;
		}

		string message = (string)evt.Params["message"];
		fxLog.Internal(this, "[SFS ERROR] " + message);
	}
	
	/// <summary>
	/// Builds a ChatMessage from the text and the metadata object and appends it unless it is a
	/// duplicate. It returns the added message, or null for a duplicate or for any exception while
	/// reading fields, which is logged. With null data, only the text is set.
	/// </summary>
	private SyncData.ChatMessage parseAndAddMessage(List<SyncData.ChatMessage> messages, string sender_name, string message, Sfs2X.Entities.Data.SFSObject data)
	{
		SyncData.ChatMessage message_res = null;
		try {
			SyncData.ChatMessage new_message = new SyncData.ChatMessage ();
			if (data != null) {
				new_message.id = data.GetInt ("id");
				new_message.type = (ChatMessageMode)(data.GetInt ("type"));
				new_message.sender_uid = data.GetUtfString ("uid");
				new_message.sender_name = data.GetUtfString ("name");
				new_message.sender_level = data.GetInt ("level");
				new_message.timestamp = data.GetInt ("timestamp");
				// Squad fields are optional because addDefaultFieldsForMessage only writes them
				// when the sender is in a squad.
				if (data.ContainsKey ("squad_id")) {
					new_message.squad_id = data.GetInt ("squad_id");
				}
				if (data.ContainsKey ("role")) {
					new_message.sender_squad_role = data.GetInt ("role");
				}
				if (data.ContainsKey ("squad_name")) {
					new_message.sender_squad_name = data.GetUtfString ("squad_name");
				}
                if (data.ContainsKey ("damage_percent")) {
                    new_message.damage_percent = data.GetInt("damage_percent");
                }else{
                    new_message.damage_percent = -1;//undefined
                }
                // Replay fields are read only when "replay_ident" is present. All of them except
                // the two attacker_squad keys are then required, and a missing one throws and is
                // caught below.
                if (data.ContainsKey ("replay_ident")) {
                    new_message.replay_ident = data.GetUtfString ("replay_ident");
                    if (data.ContainsKey ("attacker_squad")) {
                        new_message.attacker_squad = data.GetUtfString ("attacker_squad");
                    }
                    if (data.ContainsKey ("attacker_squad_badge")) {
                        new_message.attacker_squad_badge = Pathfinding.Serialization.JsonFx.JsonReader.Deserialize<SyncData.Badge>(data.GetUtfString ("attacker_squad_badge"));
                    }
                    new_message.attacker_name = data.GetUtfString ("attacker_name");
                    new_message.defender_name = data.GetUtfString ("defender_name");
                    new_message.percent = data.GetInt ("percent");
                    new_message.stars = data.GetInt ("stars");
                    new_message.trophy_count = data.GetInt ("trophy_count");
                    new_message.is_attack = data.GetBool("is_attack");
                    new_message.ai_version = data.GetInt ("ai_version");
                }
            }
            if (!string.IsNullOrEmpty(message)) {
                new_message.message = message;
                if (data != null && data.ContainsKey ("message_params")) {
                    var message_params_str = data.GetUtfString ("message_params");
                    if (!string.IsNullOrEmpty (message_params_str)) {
                        // A comma-separated "message_params" value becomes an array. "a,b" gives
                        // ["a", "b"], and an empty value leaves message_params unset.
                        new_message.message_params = message_params_str.Split (new char[] { ',' });
                    }
                }
            }
            message_res = addChatMessageUniq(messages, new_message);
		} catch (Exception e) {
			fxLog.Error (e);
		}
        return message_res;
	}
	
    /// <summary>
    /// Turns a server donate-request object into a DonateMessage and merges it into squad_messages.
    /// Each sender has at most one donate entry. It is added if new, replaced by a newer one, and
    /// left alone if the incoming one is older or only adds the user to users_limits. It returns
    /// null in the last case and the parsed message otherwise, and exceptions are logged with the
    /// message built so far returned.
    /// </summary>
    private SyncData.ChatMessage parseAndAddDonateMessage(Sfs2X.Entities.Data.SFSObject data) {
		SyncData.ChatMessage message_res = null;
		try {
			SyncData.ChatMessage new_message = new SyncData.ChatMessage ();
			if (data != null) {
				new_message.type = ChatMessageMode.DonateMessage; // donate
				new_message.sender_name = data.GetUtfString ("name");
				new_message.sender_uid = data.GetUtfString ("uid");
				new_message.sender_level = data.GetInt ("level");
				new_message.sender_squad_role = data.GetInt ("role");
				new_message.timestamp = data.GetInt ("timestamp");
                new_message.sf_timestamp = data.GetLong ("sf_timestamp");
				new_message.limit_left = data.GetInt("limit_left");
				new_message.limit = data.GetInt("limit");
				new_message.message = data.GetUtfString("msg");
				new_message.expiration_time = data.GetLong("expire");
				new_message.id = data.GetInt("id");
                new_message.is_expired = data.GetBool("is_expired");
                new_message.user_limit = data.GetInt("user_limit");
                new_message.squad_size = data.GetInt("squad_size");
                
                if (data.ContainsKey("actual_limit_left")) {
                    new_message.actual_limit_left = data.GetInt("actual_limit_left");
                    new_message.actual_limit_left_set_timstamp = data.GetLong("al_timestamp");
                }else{
                    // Fallback for requests without an actual limit. It is taken to equal
                    // limit_left, and al_timestamp stays unset.
                    new_message.actual_limit_left = new_message.limit_left;
                    fxLog.Debug(this, "Obosole request. Setting actual_limit ourself: " 
                                        + new_message.actual_limit_left 
                                        + "; " + data.GetDump(true));
                }

                if (data.ContainsKey("min_limit_left")) {
                    new_message.min_limit_left = data.GetInt("min_limit_left");
                } else {
                    // Fallback minimum. For example, with limit_left 5 and actual_limit_left 3,
                    // min_limit_left becomes 3.
                    new_message.min_limit_left = Math.Min(new_message.limit_left, new_message.actual_limit_left);
                    fxLog.Debug(this, "Obsolete request. Setting minimum ourself: " 
                                        + new_message.limit_left 
                                        + ", " + new_message.actual_limit_left 
                                        + ", " + new_message.min_limit_left 
                                        + "; " + data.GetDump(true));
                }
                
                if (data.ContainsKey("can_be_forced")) {
                    new_message.can_be_forced = data.GetBool("can_be_forced");
                }else{
                    new_message.can_be_forced = false;
                }
                
                if (data.ContainsKey("left_seconds")) {
                  new_message.left_seconds = data.GetLong("left_seconds");
                }

                // Copies the per-user remaining limits into a plain dictionary. A missing object
                // gives an empty one.
                SFSObject users_limits_sfs = (SFSObject)data.GetSFSObject ("users_limits");
                Dictionary<string, int> users_limits_dict = new Dictionary<string, int>();
                if (users_limits_sfs != null) {
                    foreach (string key in users_limits_sfs.GetKeys()) {
                        users_limits_dict.Add (key, users_limits_sfs.GetInt (key));
                    }
                }
				if (data.ContainsKey("action_id")) {
					new_message.action_id = data.GetInt ("action_id");
				}
                new_message.users_limits_left = users_limits_dict;
            }
			message_res = new_message;
			lock(message_res) {
                bool is_request_new = true;
				// Matching is by sender uid only, so a new request from the same user replaces
				// their old one instead of appearing twice.
				foreach (var message in squad_messages) {
					if (message.type == ChatMessageMode.DonateMessage && message.sender_uid == new_message.sender_uid) {
                        is_request_new = false;
                        // sf_timestamp orders the versions of one sender's request. An older
                        // version never overwrites a newer one.
                        if (message.sf_timestamp > new_message.sf_timestamp) {
                            fxLog.Warn(this, "Received message from the past. Doing nothing");
                        }else{
                            if (message.min_limit_left == new_message.min_limit_left 
                                && message.user_limit == new_message.user_limit
                                && new_message.users_limits_left != null
                                && new_message.users_limits_left.Count > 0) { // So we are updating our request to add ourself into update_limits
                                    return null;
                            } else {
                                fxLog.Internal(this, "Updating message");
                                squad_messages.Remove(message);
                                squad_messages.Add(new_message);
                            }
                        }
						// Leaving the loop right after Remove and Add stops the enumerator from
						// moving on over the changed list, which would throw.
						break;
					}
				}
                if (is_request_new) {
                    fxLog.Internal(this, "Adding message");
					squad_messages.Add(new_message);	
				}
			}
		} catch (Exception e) {
			fxLog.Error (e);
		}
        return message_res;
	}
    
    /// <summary>
    /// Removes the first donate entry from that sender and reports whether one was found. A null or
    /// empty uid returns false without scanning.
    /// </summary>
    bool deleteUserUnitsRequestFromMessages(string uid) {
        if (string.IsNullOrEmpty(uid)) {
            return false;
        }
        lock (messagesLocker) {
            SyncData.ChatMessage found = squad_messages.Find(m => m.type == ChatMessageMode.DonateMessage && m.sender_uid == uid);
            if (found != null) {
                squad_messages.Remove(found);
                return true;
            }
        }
        return false;
    }
    
    /// <summary>
    /// An id of -1 bypasses the duplicate check. Every other message is appended only if no message
    /// in the list has the same ident. It returns the added message, or null when it was skipped.
    /// </summary>
    SyncData.ChatMessage addChatMessageUniq(List<SyncData.ChatMessage> messages, SyncData.ChatMessage chat_message) {
        lock(messagesLocker) {
            if (chat_message.id == -1 || !messageIdentInMessages(messages, chat_message)) {
                messages.Add (chat_message);
                return chat_message;
            }
        }
        return null;
    }

	/// <summary>
	/// Queues the room and sends a join only when the client is not already joining. The request
	/// sent is for the head of the queue, which may be an earlier room. For example, while
	/// "squad_42" is joining, JoinRoom("global_chat") only queues it, and OnRoomJoin sends it after
	/// "squad_42" completes.
	/// </summary>
	void JoinRoom (string roomName) {
		fxLog.Internal(this, "Joining room: " + roomName);
		if (_roomsJoinQueue.FindIndex(rn => rn == roomName) == -1 ) {//if the roomName in not presented in joinQueue -> we can safelly join this room
			_roomsJoinQueue.Add(roomName);
		}else {//if this roomName is presented in the joinQueue -> we are already trying to connect to this room -> no need to do anything
			fxLog.Debug(this, "Already trying to connect to this room");
		}
			
		if (smartFox == null) {
			fxLog.Error(this, "smartFox is null, but trying to JoinRoom");
			return;
		}
		if (smartFox.IsJoining == false) {
			sendJoinRoomRequest(_roomsJoinQueue[0]);
		} else {
			fxLog.Debug(this, "Awating other join request to complete: " + _roomsJoinQueue[0]);
		}
	}
	
	void sendJoinRoomRequest(string room_name) {
		if (smartFox == null) {
			fxLog.Error(this, "smartFox is null, but trying to sendJoinRoomRequest");
			return;
		}
		
		fxLog.Internal(this, "Sending join room request: " + room_name);
		// No password is given. A negative room-to-leave id tells the library not to leave any
		// joined room, so squad and global chat can stay joined together.
		smartFox.Send(new Sfs2X.Requests.JoinRoomRequest(room_name, null, -1));
	}
	
	/// <summary>
	/// The failed head is dropped and the next queued room is tried. The failed room is not retried
	/// automatically.
	/// </summary>
	void OnRoomJoinError(Sfs2X.Core.BaseEvent evt) {
		if (evt == null || evt.Params == null) {
			fxLog.Error (this, "OnRoomJoinError: Empty event");
			return;
		}
		
		fxLog.Internal(this, "OnRoomJoinError: " + evt.Params["errorMessage"].ToString() + "; code: " + evt.Params["errorCode"].ToString());
		
		if (_roomsJoinQueue.Count > 0) {
			_roomsJoinQueue.RemoveAt (0);
		}
		
		if (smartFox==null){
			fxLog.Error(this, "smartFox is null -> OnRoomJoinError");
			return;
		}
		if (smartFox.IsJoining == false && _roomsJoinQueue.Count > 0) {
			sendJoinRoomRequest(_roomsJoinQueue[0]);
		}
	}

	/// <summary>
	/// Clears the list of the joined room so its "current_history" reload starts empty. Any room
	/// that is not the current global chat room clears squad_messages. It then removes the
	/// completed head and sends the next queued join.
	/// </summary>
	void OnRoomJoin(Sfs2X.Core.BaseEvent evt) {
		if (evt == null || evt.Params == null) {
			fxLog.Error (this, "OnRoomJoin: Empty event");
			return;
		}
		
		Sfs2X.Entities.Room room = (Sfs2X.Entities.Room)evt.Params["room"];
		fxLog.Internal(this, "Room " + room.Name + " joined successfully");
		
        if (room == currentGlobalChatRoom()) {
            ClearGlobalChatMessages();
        }else{
            ClearSquadMessages();
        }
		
		if (_roomsJoinQueue.Count > 0) {
			_roomsJoinQueue.RemoveAt (0);
		}
		if (_roomsJoinQueue.Count > 0) {
			sendJoinRoomRequest(_roomsJoinQueue[0]);
		}
	}
}
