// Stand-in for the SmartFoxServer 2X C# client (Sfs2X.Logging): log levels and the log event.
using System.Collections;
using Sfs2X.Core;

namespace Sfs2X.Logging
{
	public enum LogLevel
	{
		DEBUG = 100,
		INFO = 200,
		WARN = 300,
		ERROR = 400
	}

	/// <summary>
	/// A log line of the client, with the text in Params["message"].
	/// </summary>
	public class LoggerEvent : BaseEvent
	{
		public LoggerEvent(LogLevel level, string message) : base(level.ToString(), new Hashtable { { "message", message } })
		{
		}
	}
}
