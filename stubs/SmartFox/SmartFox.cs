// Stand-in for the SmartFoxServer 2X C# client (Sfs2X.SmartFox), talking to the in-process ChatServer; events are queued and dispatched in ProcessEvents.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using Sfs2X.Core;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Logging;
using Sfs2X.Requests;
using Sfs2X.Util;

namespace Sfs2X
{
	/// <summary>
	/// The client. Requests go to the in-process server at once; the server's answers come back
	/// through an event queue and change the client's state (connected, logged in, joined rooms,
	/// room user lists) only when ProcessEvents takes them, like answers arriving over the network.
	/// Events queued while ProcessEvents dispatches wait for the next call.
	/// </summary>
	public class SmartFox
	{
		private readonly object queueLock = new object();
		private readonly List<Func<SmartFox, BaseEvent>> queue = new List<Func<SmartFox, BaseEvent>>();
		private readonly Dictionary<string, List<EventListenerDelegate>> listeners = new Dictionary<string, List<EventListenerDelegate>>();
		private readonly Dictionary<LogLevel, List<EventListenerDelegate>> logListeners = new Dictionary<LogLevel, List<EventListenerDelegate>>();
		private readonly Dictionary<int, SFSRoom> roomsById = new Dictionary<int, SFSRoom>();
		private readonly Dictionary<int, SFSUser> usersById = new Dictionary<int, SFSUser>();

		private bool connected;
		private bool connecting;
		private bool joining;
		private SFSUser mySelf;

		private bool lagMonitorOn;
		private int lagMonitorInterval;
		private readonly Stopwatch lagClock = new Stopwatch();
		private readonly Queue<int> lagValues = new Queue<int>();
		private const int LagQueueSize = 10;

		public SmartFox()
		{
			ThreadSafeMode = true;
		}

		public bool Debug { get; set; }

		/// <summary>
		/// Kept as set; events are always queued for ProcessEvents, as with thread-safe mode in Unity.
		/// </summary>
		public bool ThreadSafeMode { get; set; }

		public bool IsConnected
		{
			get { return connected; }
		}

		public bool IsConnecting
		{
			get { return connecting; }
		}

		public bool IsJoining
		{
			get { return joining; }
		}

		/// <summary>
		/// The rooms the client's user is in, a new list each call.
		/// </summary>
		public List<Room> JoinedRooms
		{
			get
			{
				List<Room> joined = new List<Room>();
				foreach (SFSRoom room in roomsById.Values)
				{
					if (room.IsJoined)
					{
						joined.Add(room);
					}
				}
				return joined;
			}
		}

		public void AddEventListener(string eventType, EventListenerDelegate listener)
		{
			List<EventListenerDelegate> list;
			if (!listeners.TryGetValue(eventType, out list))
			{
				list = new List<EventListenerDelegate>();
				listeners[eventType] = list;
			}
			list.Add(listener);
		}

		public void RemoveAllEventListeners()
		{
			listeners.Clear();
		}

		public void AddLogListener(LogLevel logLevel, EventListenerDelegate eventListener)
		{
			List<EventListenerDelegate> list;
			if (!logListeners.TryGetValue(logLevel, out list))
			{
				list = new List<EventListenerDelegate>();
				logListeners[logLevel] = list;
			}
			list.Add(eventListener);
		}

		public void Connect(ConfigData cfg)
		{
			if (connected || connecting)
			{
				Log(LogLevel.WARN, "Already connected or connecting");
				return;
			}
			connecting = true;
			Log(LogLevel.INFO, "Connecting to " + cfg.Host + ":" + cfg.Port);
			ChatServer.Instance.Connect(this, cfg.Zone);
		}

		public void Disconnect()
		{
			if (!connected && !connecting)
			{
				return;
			}
			connected = false;
			connecting = false;
			ResetSession();
			ChatServer.Instance.Disconnect(this, ClientDisconnectionReason.MANUAL);
		}

		public void Send(IRequest request)
		{
			if (!connected)
			{
				Log(LogLevel.WARN, "You are not connected. Request cannot be sent: " + request);
				return;
			}
			if (Debug)
			{
				Log(LogLevel.DEBUG, "Sending request: " + request);
			}
			((BaseRequest)request).Execute(ChatServer.Instance, this);
		}

		/// <summary>
		/// Once logged in, measures the round trip to the server every interval seconds and raises
		/// PING_PONG with the mean of the last measures, in milliseconds.
		/// </summary>
		public void EnableLagMonitor(bool enabled, int interval)
		{
			lagMonitorOn = enabled;
			lagMonitorInterval = interval;
			lagValues.Clear();
			lagClock.Reset();
			if (enabled)
			{
				lagClock.Start();
			}
		}

		/// <summary>
		/// Dispatches the events queued so far to their listeners.
		/// </summary>
		public void ProcessEvents()
		{
			MeasureLag();
			Func<SmartFox, BaseEvent>[] items;
			lock (queueLock)
			{
				items = queue.ToArray();
				queue.Clear();
			}
			foreach (Func<SmartFox, BaseEvent> item in items)
			{
				BaseEvent evt = item(this);
				if (evt != null)
				{
					Dispatch(evt);
				}
			}
		}

		private void Dispatch(BaseEvent evt)
		{
			List<EventListenerDelegate> list;
			LoggerEvent logEvent = evt as LoggerEvent;
			if (logEvent != null)
			{
				logListeners.TryGetValue((LogLevel)Enum.Parse(typeof(LogLevel), evt.Type), out list);
			}
			else
			{
				listeners.TryGetValue(evt.Type, out list);
			}
			if (list == null)
			{
				return;
			}
			foreach (EventListenerDelegate listener in list.ToArray())
			{
				listener(evt);
			}
		}

		private void MeasureLag()
		{
			if (!lagMonitorOn || !connected || mySelf == null || lagClock.ElapsedMilliseconds < lagMonitorInterval * 1000L)
			{
				return;
			}
			lagClock.Reset();
			lagClock.Start();
			Stopwatch roundTrip = Stopwatch.StartNew();
			if (!ChatServer.Instance.Ping(this))
			{
				return;
			}
			int lag = (int)roundTrip.ElapsedMilliseconds;
			lagValues.Enqueue(lag);
			if (lagValues.Count > LagQueueSize)
			{
				lagValues.Dequeue();
			}
			int sum = 0;
			foreach (int value in lagValues)
			{
				sum += value;
			}
			int average = sum / lagValues.Count;
			Deliver(c => new SFSEvent(SFSEvent.PING_PONG, new Hashtable { { "lagValue", average } }));
		}

		private void Log(LogLevel level, string message)
		{
			if (level == LogLevel.DEBUG && !Debug)
			{
				return;
			}
			Deliver(c => new LoggerEvent(level, message));
		}

		private void ResetSession()
		{
			joining = false;
			mySelf = null;
			roomsById.Clear();
			usersById.Clear();
			lagValues.Clear();
		}

		internal void StartJoining()
		{
			joining = true;
		}

		/// <summary>
		/// Queues an answer from the server. It runs in ProcessEvents: it updates the client's state
		/// and gives the event to dispatch (or null).
		/// </summary>
		internal void Deliver(Func<SmartFox, BaseEvent> answer)
		{
			lock (queueLock)
			{
				queue.Add(answer);
			}
		}

		private SFSRoom RoomEntity(int id, string name)
		{
			SFSRoom room;
			if (!roomsById.TryGetValue(id, out room))
			{
				room = new SFSRoom(id, name);
				roomsById[id] = room;
			}
			return room;
		}

		private SFSUser UserEntity(int id, string name)
		{
			SFSUser user;
			if (!usersById.TryGetValue(id, out user))
			{
				user = new SFSUser(id, name);
				usersById[id] = user;
			}
			return user;
		}

		internal BaseEvent OnConnected()
		{
			if (!connecting)
			{
				// disconnected before the answer came
				return null;
			}
			connecting = false;
			connected = true;
			return new SFSEvent(SFSEvent.CONNECTION, new Hashtable { { "success", true } });
		}

		internal BaseEvent OnConnectionLost(string reason)
		{
			// A manual disconnection has reset the client already, and the client may be
			// connecting again by now.
			if (reason != ClientDisconnectionReason.MANUAL)
			{
				connected = false;
				connecting = false;
				ResetSession();
			}
			return new SFSEvent(SFSEvent.CONNECTION_LOST, new Hashtable { { "reason", reason } });
		}

		internal BaseEvent OnLogin(int userId, string userName, string zone)
		{
			if (!connected)
			{
				return null;
			}
			mySelf = UserEntity(userId, userName);
			return new SFSEvent(SFSEvent.LOGIN, new Hashtable { { "user", mySelf }, { "zone", zone }, { "data", new SFSObject() } });
		}

		internal BaseEvent OnLoginError(string message, short code)
		{
			return new SFSEvent(SFSEvent.LOGIN_ERROR, new Hashtable { { "errorMessage", message }, { "errorCode", code } });
		}

		internal BaseEvent OnRoomJoin(int roomId, string roomName, List<KeyValuePair<int, string>> members)
		{
			if (!connected)
			{
				return null;
			}
			joining = false;
			SFSRoom room = RoomEntity(roomId, roomName);
			room.UserList.Clear();
			foreach (KeyValuePair<int, string> member in members)
			{
				room.UserList.Add(UserEntity(member.Key, member.Value));
			}
			room.IsJoined = true;
			return new SFSEvent(SFSEvent.ROOM_JOIN, new Hashtable { { "room", room } });
		}

		internal BaseEvent OnRoomJoinError(string message, short code)
		{
			joining = false;
			return new SFSEvent(SFSEvent.ROOM_JOIN_ERROR, new Hashtable { { "errorMessage", message }, { "errorCode", code } });
		}

		internal BaseEvent OnUserEnterRoom(int roomId, int userId, string userName)
		{
			SFSRoom room;
			if (!connected || !roomsById.TryGetValue(roomId, out room))
			{
				return null;
			}
			SFSUser user = UserEntity(userId, userName);
			if (!room.UserList.Contains(user))
			{
				room.UserList.Add(user);
			}
			return new SFSEvent(SFSEvent.USER_ENTER_ROOM, new Hashtable { { "user", user }, { "room", room } });
		}

		internal BaseEvent OnUserExitRoom(int roomId, int userId, string userName)
		{
			SFSRoom room;
			if (!connected || !roomsById.TryGetValue(roomId, out room))
			{
				return null;
			}
			SFSUser user = UserEntity(userId, userName);
			room.UserList.Remove(user);
			if (user == mySelf)
			{
				room.IsJoined = false;
			}
			return new SFSEvent(SFSEvent.USER_EXIT_ROOM, new Hashtable { { "user", user }, { "room", room } });
		}

		internal BaseEvent OnPublicMessage(int roomId, int senderId, string senderName, string message, SFSObject data)
		{
			SFSRoom room;
			if (!connected || !roomsById.TryGetValue(roomId, out room))
			{
				return null;
			}
			return new SFSEvent(SFSEvent.PUBLIC_MESSAGE, new Hashtable {
				{ "room", room },
				{ "sender", UserEntity(senderId, senderName) },
				{ "message", message },
				{ "data", data }
			});
		}
	}
}
