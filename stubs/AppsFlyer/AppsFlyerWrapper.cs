// Stand-in for the AppsFlyer plug-in wrapper (global AppsFlyerWrapper): plain, no event is sent.
public static class AppsFlyerWrapper
{
	public static void setUserId(string userId)
	{
	}

	public static void sendEvent(string eventName, string eventValue)
	{
	}
}
