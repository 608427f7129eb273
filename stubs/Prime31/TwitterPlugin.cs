// Stand-in for the Prime31 Twitter plug-in (global namespace): signed out; calls do nothing, no event is ever raised.
using System;

public static class TwitterCombo
{
	public static void init(string consumerKey, string consumerSecret)
	{
	}

	public static bool isLoggedIn()
	{
		return false;
	}

	public static void showLoginDialog()
	{
	}

	public static void postStatusUpdate(string status)
	{
	}
}

public static class TwitterManager
{
	public static event Action<string> loginSucceededEvent;
	public static event Action<string> loginFailedEvent;
	public static event Action<object> requestDidFinishEvent;
	public static event Action<string> requestDidFailEvent;
}
