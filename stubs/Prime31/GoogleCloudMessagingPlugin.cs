// Stand-in for the Prime31 Google Cloud Messaging plug-in (global namespace): calls do nothing, no event is ever raised.
using System;
using System.Collections.Generic;

public static class GoogleCloudMessaging
{
	public static void register(string gcmSenderId)
	{
	}

	public static void checkForNotifications()
	{
	}

	public static void cancelAll()
	{
	}
}

public static class GoogleCloudMessagingManager
{
	public static event Action<Dictionary<string, object>> notificationReceivedEvent;
	public static event Action<string> registrationSucceededEvent;
	public static event Action<string> registrationFailedEvent;
}
