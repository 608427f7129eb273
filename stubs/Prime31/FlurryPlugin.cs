// Stand-in for the Prime31 Flurry analytics plug-in for Android (global namespace): calls do nothing.
public static class FlurryAndroid
{
	public static void onStartSession(string apiKey, bool initializeInAppPurchaseTracking, bool enableTestAds)
	{
	}

	public static void setUserID(string userId)
	{
	}

	public static void logEvent(string eventName)
	{
	}

	public static void logEvent(string eventName, bool isTimed)
	{
	}

	public static void endTimedEvent(string eventName)
	{
	}

	public static void setCaptureUncaughtExceptions(bool shouldCapture)
	{
	}
}
