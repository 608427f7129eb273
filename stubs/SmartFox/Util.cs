// Stand-in for the SmartFoxServer 2X C# client (Sfs2X.Util): connection settings and disconnection reasons.
namespace Sfs2X.Util
{
	public class ConfigData
	{
		public string Host;
		public int Port = 9933;
		public int HttpPort = 8080;
		public bool UseBlueBox = true;
		public string Zone;
	}

	public static class ClientDisconnectionReason
	{
		public const string MANUAL = "manual";
		public const string KICK = "kick";
		public const string BAN = "ban";
	}
}
