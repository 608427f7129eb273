// Stand-in for the SmartFoxServer 2X C# client (Sfs2X.Core): events, their names and the listener delegate.
using System.Collections;

namespace Sfs2X.Core
{
	public delegate void EventListenerDelegate(BaseEvent evt);

	public class BaseEvent
	{
		private readonly string type;
		private readonly IDictionary arguments;

		public BaseEvent(string type, IDictionary args)
		{
			this.type = type;
			arguments = args ?? new Hashtable();
		}

		public string Type
		{
			get { return type; }
		}

		/// <summary>
		/// The event's arguments by name; a missing name reads as null.
		/// </summary>
		public IDictionary Params
		{
			get { return arguments; }
		}

		public override string ToString()
		{
			return type + " " + arguments.Count + " params";
		}
	}

	public class SFSEvent : BaseEvent
	{
		public const string CONNECTION = "connection";
		public const string CONNECTION_LOST = "connectionLost";
		public const string CONNECTION_RETRY = "connectionRetry";
		public const string CONNECTION_RESUME = "connectionResume";
		public const string CONNECTION_ATTEMPT_HTTP = "connectionAttemptHttp";
		public const string SOCKET_ERROR = "socketError";
		public const string LOGIN = "login";
		public const string LOGIN_ERROR = "loginError";
		public const string LOGOUT = "logout";
		public const string ROOM_ADD = "roomAdd";
		public const string ROOM_CREATION_ERROR = "roomCreationError";
		public const string ROOM_JOIN = "roomJoin";
		public const string ROOM_JOIN_ERROR = "roomJoinError";
		public const string PUBLIC_MESSAGE = "publicMessage";
		public const string USER_ENTER_ROOM = "userEnterRoom";
		public const string USER_EXIT_ROOM = "userExitRoom";
		public const string EXTENSION_RESPONSE = "extensionResponse";
		public const string PING_PONG = "pingPong";

		public SFSEvent(string type, IDictionary args) : base(type, args)
		{
		}
	}
}
