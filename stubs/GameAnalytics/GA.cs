// Stand-in for the GameAnalytics Unity SDK v0.x (global GA and GA_Queue): plain, the settings are kept and no event is sent.
using UnityEngine;

public static class GA
{
	public static class API
	{
		public static class Design
		{
			public static void NewEvent(string eventName, float eventValue)
			{
			}
		}

		public static class Debugging
		{
			public static void HandleLog(string logString, string stackTrace, LogType type)
			{
			}
		}
	}

	public static class SettingsGA
	{
		public static string GameKey;
		public static string SecretKey;

		private static string customUserId;
		private static string customArea;

		public static void SetCustomUserID(string customID)
		{
			customUserId = customID;
		}

		public static void SetCustomArea(string customArea)
		{
			SettingsGA.customArea = customArea;
		}
	}
}

public static class GA_Queue
{
	/// <summary>
	/// Nothing is queued, so there is nothing to submit.
	/// </summary>
	public static void ForceSubmit()
	{
	}
}
