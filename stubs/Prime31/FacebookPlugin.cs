// Stand-in for the Prime31 Facebook plug-in (global namespace): signed out; calls do nothing, no event is ever raised.
using System;
using System.Collections.Generic;
using Prime31;

public class P31Facebook
{
	private static P31Facebook _instance;

	public static P31Facebook instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new P31Facebook();
			}
			return _instance;
		}
	}

	public string accessToken { get; set; }

	public void graphRequest(string path, Action<string, object> completionHandler)
	{
	}

	public void graphRequest(string path, HTTPVerb verb, Dictionary<string, object> parameters, Action<string, object> completionHandler)
	{
	}

	public void graphRequestBatch(IEnumerable<FacebookBatchRequest> requests, Action<string, object> completionHandler)
	{
	}
}

public class FacebookBatchRequest
{
	public FacebookBatchRequest(string relativeUrl, string method)
	{
	}
}

public static class FacebookAndroid
{
	public static void init()
	{
	}

	public static void setAppVersion(string version)
	{
	}

	public static bool isSessionValid()
	{
		return false;
	}

	public static string getAccessToken()
	{
		return string.Empty;
	}

	public static void logout()
	{
	}

	public static void showDialog(string dialogType, Dictionary<string, string> options)
	{
	}
}

public static class FacebookCombo
{
	public static bool isSessionValid()
	{
		return false;
	}

	/// <summary>
	/// The permissions of the session; null with no session.
	/// </summary>
	public static List<object> getSessionPermissions()
	{
		return null;
	}

	public static void logout()
	{
	}

	public static void logEvent(string logEvent, Dictionary<string, object> parameters = null)
	{
	}

	public static void logEvent(string logEvent, double valueToSum, Dictionary<string, object> parameters = null)
	{
	}
}

public static class FacebookManager
{
	public static event Action<P31Error> loginFailedEvent;
	public static event Action<P31Error> reauthorizationFailedEvent;
	public static event Action<string> dialogCompletedWithUrlEvent;
	public static event Action<P31Error> dialogFailedEvent;
	public static event Action<P31Error> graphRequestFailedEvent;
	public static event Action<Dictionary<string, object>> shareDialogSucceededEvent;
	public static event Action<P31Error> shareDialogFailedEvent;
}

/// <summary>
/// Runs an action once the user is signed in to Facebook (with publish permissions when asked).
/// </summary>
public class FacebookAuthHelper
{
	private readonly bool requiresPublishPermissions;
	private readonly Action afterAuthAction;

	public FacebookAuthHelper(bool requiresPublishPermissions, Action afterAuthAction)
	{
		this.requiresPublishPermissions = requiresPublishPermissions;
		this.afterAuthAction = afterAuthAction;
	}

	/// <summary>
	/// With a valid session the action runs at once. Signing in needs the Facebook app, which is
	/// not here, so otherwise nothing follows.
	/// </summary>
	public void start()
	{
		if (FacebookCombo.isSessionValid() && afterAuthAction != null)
		{
			afterAuthAction();
		}
	}
}
