// Stand-in for the SmartFoxServer 2X chat server behind the Sfs2X client: an in-process server with zones, users and rooms.
using System.Collections.Generic;
using Sfs2X.Entities.Data;
using Sfs2X.Util;

namespace Sfs2X
{
	/// <summary>
	/// One server for every client in the process. It does the server's side of the calls the
	/// client makes: sessions, login (a second login under the same name in a zone kicks the first
	/// session), joining rooms (a room named in a join is created when missing and removed when the
	/// last user leaves), leaving rooms, and public messages sent to every user in the room, the
	/// sender included. Its answers reach a client through that client's event queue. It runs no
	/// zone or room extension, so extension requests go unanswered.
	/// </summary>
	internal class ChatServer
	{
		private class ServerUser
		{
			public int Id;
			public string Name;
			public string Zone;
			public SmartFox Client;
			public readonly List<ServerRoom> Rooms = new List<ServerRoom>();
		}

		private class ServerRoom
		{
			public int Id;
			public string Name;
			public string Zone;
			public readonly List<ServerUser> Users = new List<ServerUser>();
		}

		private class Session
		{
			public string Zone;
			public ServerUser User;
		}

		// SFS2X error codes of the answers below
		private const short ErrorZoneMissing = 2;
		private const short ErrorAlreadyLoggedIn = 6;
		private const short ErrorRoomMissing = 19;
		private const short ErrorAlreadyInRoom = 21;
		private const short ErrorNotLoggedIn = 28;

		public static readonly ChatServer Instance = new ChatServer();

		private readonly object sync = new object();
		private readonly Dictionary<SmartFox, Session> sessions = new Dictionary<SmartFox, Session>();
		private readonly List<ServerRoom> rooms = new List<ServerRoom>();
		private int nextUserId = 1;
		private int nextRoomId = 1;

		public void Connect(SmartFox client, string zone)
		{
			lock (sync)
			{
				sessions[client] = new Session { Zone = zone };
			}
			client.Deliver(c => c.OnConnected());
		}

		/// <summary>
		/// Ends a session: its user leaves every room (the others in them are told) and the client is
		/// told the connection is lost, for the given reason.
		/// </summary>
		public void Disconnect(SmartFox client, string reason)
		{
			lock (sync)
			{
				Session session;
				if (!sessions.TryGetValue(client, out session))
				{
					return;
				}
				sessions.Remove(client);
				if (session.User != null)
				{
					foreach (ServerRoom room in session.User.Rooms.ToArray())
					{
						RemoveFromRoom(session.User, room, false);
					}
				}
			}
			client.Deliver(c => c.OnConnectionLost(reason));
		}

		public void Login(SmartFox client, string userName, string zone)
		{
			lock (sync)
			{
				Session session;
				if (!sessions.TryGetValue(client, out session))
				{
					return;
				}
				if (session.User != null)
				{
					client.Deliver(c => c.OnLoginError("User already logged in: " + session.User.Name, ErrorAlreadyLoggedIn));
					return;
				}
				if (string.IsNullOrEmpty(zone))
				{
					zone = session.Zone;
				}
				if (string.IsNullOrEmpty(zone))
				{
					client.Deliver(c => c.OnLoginError("No zone given", ErrorZoneMissing));
					return;
				}
				int id = nextUserId++;
				if (string.IsNullOrEmpty(userName))
				{
					userName = "Guest#" + id;
				}
				SmartFox older = null;
				foreach (KeyValuePair<SmartFox, Session> other in sessions)
				{
					if (other.Value.User != null && other.Value.User.Zone == zone && other.Value.User.Name == userName)
					{
						older = other.Key;
					}
				}
				if (older != null)
				{
					// the same user logging in again: the older session is kicked out
					Disconnect(older, ClientDisconnectionReason.KICK);
				}
				session.User = new ServerUser { Id = id, Name = userName, Zone = zone, Client = client };
				string name = userName;
				string zoneName = zone;
				client.Deliver(c => c.OnLogin(id, name, zoneName));
			}
		}

		/// <param name="roomId">A room name (a missing room of that name is created) or a room id.</param>
		public void JoinRoom(SmartFox client, object roomId, int roomIdToLeave)
		{
			lock (sync)
			{
				ServerUser user = UserOf(client);
				if (user == null)
				{
					client.Deliver(c => c.OnRoomJoinError("Not logged in", ErrorNotLoggedIn));
					return;
				}
				ServerRoom room = roomId is int ? FindRoom(user.Zone, (int)roomId) : FindRoom(user.Zone, (string)roomId);
				if (room == null && roomId is string)
				{
					room = new ServerRoom { Id = nextRoomId++, Name = (string)roomId, Zone = user.Zone };
					rooms.Add(room);
				}
				if (room == null)
				{
					client.Deliver(c => c.OnRoomJoinError("The requested room does not exist: " + roomId, ErrorRoomMissing));
					return;
				}
				if (room.Users.Contains(user))
				{
					string roomName = room.Name;
					client.Deliver(c => c.OnRoomJoinError("User " + user.Name + " is already in room " + roomName, ErrorAlreadyInRoom));
					return;
				}
				if (roomIdToLeave >= 0)
				{
					ServerRoom left = FindRoom(user.Zone, roomIdToLeave);
					if (left != null && left.Users.Contains(user))
					{
						RemoveFromRoom(user, left, true);
					}
				}

				foreach (ServerUser other in room.Users)
				{
					int otherRoomId = room.Id;
					int userId = user.Id;
					string userName = user.Name;
					other.Client.Deliver(c => c.OnUserEnterRoom(otherRoomId, userId, userName));
				}
				room.Users.Add(user);
				user.Rooms.Add(room);

				List<KeyValuePair<int, string>> members = new List<KeyValuePair<int, string>>();
				foreach (ServerUser member in room.Users)
				{
					members.Add(new KeyValuePair<int, string>(member.Id, member.Name));
				}
				int joinedId = room.Id;
				string joinedName = room.Name;
				client.Deliver(c => c.OnRoomJoin(joinedId, joinedName, members));
			}
		}

		public void LeaveRoom(SmartFox client, int roomId)
		{
			lock (sync)
			{
				ServerUser user = UserOf(client);
				if (user == null)
				{
					return;
				}
				ServerRoom room = FindRoom(user.Zone, roomId);
				if (room != null && room.Users.Contains(user))
				{
					RemoveFromRoom(user, room, true);
				}
			}
		}

		/// <summary>
		/// Sends the message to every user in the room, the sender included, each with its own copy
		/// of the parameters. A sender who is not in the room is ignored.
		/// </summary>
		public void PublicMessage(SmartFox client, int roomId, string message, SFSObject parameters)
		{
			lock (sync)
			{
				ServerUser sender = UserOf(client);
				if (sender == null)
				{
					return;
				}
				ServerRoom room = FindRoom(sender.Zone, roomId);
				if (room == null || !room.Users.Contains(sender))
				{
					return;
				}
				foreach (ServerUser member in room.Users)
				{
					SFSObject data = parameters == null ? new SFSObject() : parameters.Clone();
					int senderId = sender.Id;
					string senderName = sender.Name;
					member.Client.Deliver(c => c.OnPublicMessage(roomId, senderId, senderName, message, data));
				}
			}
		}

		/// <summary>
		/// No extension runs on this server, so the command has no handler and no answer.
		/// </summary>
		public void Extension(SmartFox client, string command)
		{
		}

		/// <summary>
		/// A round trip to the server, for the lag monitor.
		/// </summary>
		public bool Ping(SmartFox client)
		{
			lock (sync)
			{
				return sessions.ContainsKey(client);
			}
		}

		private void RemoveFromRoom(ServerUser user, ServerRoom room, bool tellLeaver)
		{
			int roomId = room.Id;
			int userId = user.Id;
			string userName = user.Name;
			foreach (ServerUser member in room.Users)
			{
				if (member != user || tellLeaver)
				{
					member.Client.Deliver(c => c.OnUserExitRoom(roomId, userId, userName));
				}
			}
			room.Users.Remove(user);
			user.Rooms.Remove(room);
			if (room.Users.Count == 0)
			{
				rooms.Remove(room);
			}
		}

		private ServerUser UserOf(SmartFox client)
		{
			Session session;
			return sessions.TryGetValue(client, out session) ? session.User : null;
		}

		private ServerRoom FindRoom(string zone, string name)
		{
			return rooms.Find(r => r.Zone == zone && r.Name == name);
		}

		private ServerRoom FindRoom(string zone, int id)
		{
			return rooms.Find(r => r.Zone == zone && r.Id == id);
		}
	}
}
