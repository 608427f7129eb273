/*
 * GCM-backed implementation: local notification work is delegated to the shared Android base.
 * Remote registration runs as a coroutine that waits for a GCM success or failure event and passes
 * the token, or null, to the callback. Received remote notifications are only logged and are not
 * forwarded to Push.
 */
using System.Collections;
using UnityEngine;
using System;
using System.Collections.Generic;
using Pathfinding.Serialization.JsonFx;

public class PushImpl_Android : PushAndroidBase, PushImplInterface
{
    private const string PREFS_LOCAL_NOTIFICATIONS = "prefs_local_notifications";

    public event CallbackS ChannelUriUpdated;

    private void Awake()
    {
        GoogleCloudMessagingManager.notificationReceivedEvent += onRemoteNotificationReceived;

        init();
    }

    public void checkForLocalNotifications()
    {
        checkForLocalNotificationAndroid();
    }

    public void checkForRemoteNotifications()
    {
        GoogleCloudMessaging.checkForNotifications();
    }

    public void registerLocalPush(PushMessage push)
    {
        registerLocalPushAndroid(push);
    }

    public void registerMultiplePushes(List<PushMessage> pushes)
    {
        registerMultiplePushesAndroid(pushes);
    }

    public void removeAllLocalPushes()
    {
        removeAllLocalPushesAndroid();

        // Runs after the stored local ids have been cancelled and cleared, asking GCM to cancel
        // everything as well.
        GoogleCloudMessaging.cancelAll();

    }

    public void registerForRemotePushes(CallbackS cb)
    {
        if (!onPlatform())
        {
            // Off Android the callback gets null at once, which Push reports as a registration
            // error.
            cb(null);
            return;
        }

        StartCoroutine(_startNoficationRegistration(cb));
    }

    IEnumerator _startNoficationRegistration(CallbackS cb)
    {

        fxLog.Debug(this, "Registering for Android remote pushes");


        string token = null, error = null;
        bool waiting = true;

        // Declared as null first so the lambda can refer to itself and unsubscribe after its first
        // event.
        Action<string> _on_token = null;
        _on_token = (string obj) =>
        {
            GoogleCloudMessagingManager.registrationSucceededEvent -= _on_token;
            token = obj;
            waiting = false;
        };
        GoogleCloudMessagingManager.registrationSucceededEvent += _on_token;

        Action<string> _on_error = null;
        _on_error = (string obj) =>
        {
            GoogleCloudMessagingManager.registrationFailedEvent -= _on_error;
            error = obj;
            waiting = false;
        };
        GoogleCloudMessagingManager.registrationFailedEvent += _on_error;

        GoogleCloudMessaging.register("YOUR_GCM_PROJECT_ID");

        // Either handler ends the wait; there is no timeout, so the coroutine waits until GCM
        // reports one outcome.
        while (waiting)
        {
            yield return null;
        }

        if (!string.IsNullOrEmpty(error))
        {
            fxLog.Warn(this, "Error registering for remote pushes: " + error);
        }

        // Called in both outcomes; after a failure, token is still null.
        cb(token);
    }

    void onRemoteNotificationReceived(Dictionary<string, object> data)
    {

        try
        {

            if (data == null)
            {
                fxLog.Debug(this, "Received remote notice without data");
            }
            else
            {
                // The payload is serialized only for the log; nothing is passed on to
                // processIncomingPush.
                fxLog.Debug(this, "Received remote notice with data: " + JsonWriter.Serialize(data));
            }
        }catch(Exception exc)
        {
            fxLog.Error(exc);
        }

    }


}
