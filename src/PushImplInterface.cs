using System.Collections.Generic;

/// <summary>
/// A push notification implementation behind Push (PushImpl_Android, PushImpl_Amazon).
/// </summary>
public interface PushImplInterface
{
	event CallbackS ChannelUriUpdated;

	void checkForLocalNotifications();
	void checkForRemoteNotifications();
	void registerLocalPush(PushMessage push);
	void registerMultiplePushes(List<PushMessage> pushes);
	void removeAllLocalPushes();
	void registerForRemotePushes(CallbackS cb);
}
