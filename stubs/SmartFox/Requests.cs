// Stand-in for the SmartFoxServer 2X C# client (Sfs2X.Requests): the requests the client sends to the (in-process) server.
using System;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;

namespace Sfs2X.Requests
{
	public interface IRequest
	{
	}

	public abstract class BaseRequest : IRequest
	{
		/// <summary>
		/// Hands the request to the server for the sending client's session.
		/// </summary>
		internal abstract void Execute(ChatServer server, SmartFox client);
	}

	public class LoginRequest : BaseRequest
	{
		private readonly string userName;
		private readonly string password;
		private readonly string zoneName;
		private readonly ISFSObject parameters;

		public LoginRequest(string userName, string password, string zoneName, ISFSObject parameters)
		{
			this.userName = userName;
			this.password = password;
			this.zoneName = zoneName;
			this.parameters = parameters;
		}

		internal override void Execute(ChatServer server, SmartFox client)
		{
			server.Login(client, userName, zoneName);
		}
	}

	public class JoinRoomRequest : BaseRequest
	{
		private readonly object id;
		private readonly string password;
		private readonly int roomIdToLeave;

		/// <param name="id">The room's name (string) or id (int).</param>
		/// <param name="roomIdToLeave">A joined room to leave on joining; negative leaves none.</param>
		public JoinRoomRequest(object id, string pass, int roomIdToLeave)
		{
			if (!(id is string) && !(id is int))
			{
				throw new ArgumentException("Room id must be a room name or a room id.");
			}
			this.id = id;
			password = pass;
			this.roomIdToLeave = roomIdToLeave;
		}

		internal override void Execute(ChatServer server, SmartFox client)
		{
			client.StartJoining();
			server.JoinRoom(client, id, roomIdToLeave);
		}
	}

	public class LeaveRoomRequest : BaseRequest
	{
		private readonly Room room;

		public LeaveRoomRequest(Room room)
		{
			this.room = room;
		}

		internal override void Execute(ChatServer server, SmartFox client)
		{
			if (room != null)
			{
				server.LeaveRoom(client, room.Id);
			}
		}
	}

	public class PublicMessageRequest : BaseRequest
	{
		private readonly string message;
		private readonly ISFSObject parameters;
		private readonly Room targetRoom;

		public PublicMessageRequest(string message, ISFSObject parameters, Room targetRoom)
		{
			if (string.IsNullOrEmpty(message))
			{
				throw new ArgumentException("Public message is empty.");
			}
			if (targetRoom == null)
			{
				throw new ArgumentException("Public message has no target room.");
			}
			this.message = message;
			this.parameters = parameters;
			this.targetRoom = targetRoom;
		}

		internal override void Execute(ChatServer server, SmartFox client)
		{
			server.PublicMessage(client, targetRoom.Id, message, parameters as SFSObject);
		}
	}

	/// <summary>
	/// A call to a server-side extension. The in-process server runs no extension code, so the
	/// request reaches the server and goes unanswered.
	/// </summary>
	public class ExtensionRequest : BaseRequest
	{
		private readonly string extCmd;
		private readonly ISFSObject parameters;

		public ExtensionRequest(string extCmd, ISFSObject parameters)
		{
			this.extCmd = extCmd;
			this.parameters = parameters;
		}

		internal override void Execute(ChatServer server, SmartFox client)
		{
			server.Extension(client, extCmd);
		}
	}
}
