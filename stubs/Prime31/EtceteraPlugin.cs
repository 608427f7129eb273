// Stand-in for the Prime31 Etcetera plug-in for Android (global namespace): calls do nothing, no event is ever raised.
using System;

public static class EtceteraAndroid
{
	public static void inlineWebViewShow(string url, int x, int y, int width, int height)
	{
	}

	public static void showWebView(string url)
	{
	}

	public static void checkForNotifications()
	{
	}
}

public static class EtceteraAndroidManager
{
	public static event Action<string> notificationReceivedEvent;
}
