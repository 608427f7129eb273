/*
 * Front end for notifications: Awake attaches the Android implementation, and every public call
 * forwards to it with debug logging. Remote registration returns a token, which is sent on as the
 * Android token through SocialTokens. The implementation reports incoming pushes here. Each push
 * is counted in StatUtils once per id per session, and a push whose type starts with 'x' triggers
 * a campaign action once config is available.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using Pathfinding.Serialization.JsonFx;

public class Push : MonoSingleton<Push>
{
    private PushImplInterface _pushImpl;
    /// <summary>
    /// Ids already counted since this component was created; the list lives only in memory, so the
    /// same id is counted again after a restart.
    /// </summary>
    private List<int> _idsGotInThisSession = new List<int>();

    private void Awake()
    {
        // Always the Android implementation, whatever the platform; its own platform checks decide
        // whether anything is scheduled.
        _pushImpl = gameObject.AddComponent<PushImpl_Android>();
    }

    public void registerLocalPush(PushMessage push)
    {
        _pushImpl.registerLocalPush(push);
        fxLog.Debug(this, "Scheduled local notification: " + push.ToString());
    }

    public void registerMultiplePushes(List<PushMessage> pushes)
    {
        _pushImpl.registerMultiplePushes(pushes);

        fxLog.Debug(this, "Scheduled local notifications: " + LogUtils.ToPrettyString(pushes));
    }

    public void removeAllLocalPushes()
    {
        fxLog.Debug(this, "Removing all local pushes");
        _pushImpl.removeAllLocalPushes();
    }
    public void checkPushes()
    {
        fxLog.Debug(this, "Checking pushes");
        _pushImpl.checkForLocalNotifications();
        _pushImpl.checkForRemoteNotifications();
    }

    public void registerForRemotePushes()
    {
        fxLog.Debug(this, "Registering for remote pushes");

        _pushImpl.registerForRemotePushes(_onRemotePushes);
    }


    /// <summary>
    /// Callback from registerForRemotePushes; a null or empty token means registration failed, and
    /// the Android implementation passes null off Android or after a registration error.
    /// </summary>
    private void _onRemotePushes(string token)
    {

        if (string.IsNullOrEmpty(token))
        {
            fxLog.Debug(this, "Error registering for remote pushes");
            return;
        }

        fxLog.Debug(this, "Got token to send to server: " + token);

        string win_mpns_url = null;
        string android_c2dm_id = null;
        string ios_apn_id = null;
        string amazon_adm_id = null;

        // Every non-empty token is treated as the Android one; the other three stay null.
        android_c2dm_id = token;

        if (!string.IsNullOrEmpty(win_mpns_url) || !string.IsNullOrEmpty(android_c2dm_id) || !string.IsNullOrEmpty(ios_apn_id) || !string.IsNullOrEmpty(amazon_adm_id))
        {
            new SocialTokens(win_mpns_url, android_c2dm_id, null, ios_apn_id, amazon_adm_id).ExecuteImmediatelyIfChanges();
            return;
        }

        fxLog.Error(this, "Not a ios or android or amazon or wp8 token! " + token);

    }

    public void processIncomingPush(IncomingPush push, bool remote = false)
    {
        try
        {

            // An id of -1 means the payload carried none, so no duplicate check is possible and
            // the type is recorded with an old_ prefix.
            if (push.id != -1)
            {
                if (_idsGotInThisSession.IndexOf(push.id) == -1)
                {
                    _idsGotInThisSession.Add(push.id);

                    if (remote)
                    {
                        StatUtils.get.pushRemoteOfType(push.type);
                    }
                    else
                    {
                        StatUtils.get.pushLocalOfType(push.type, string.Empty);
                    }
                }
                else
                {
                    fxLog.Debug(this, "Duplicate push with id: " + push.id);
                }
            }
            else
            {
                if (remote)
                {
                    StatUtils.get.pushRemoteOfType("old_" + push.type);
                }
                else
                {
                    StatUtils.get.pushLocalOfType("old_" + push.type, string.Empty);
                }
            }

            // Campaign pushes run even for duplicate ids; an empty type throws here, and the catch
            // below logs it.
            if (push.type[0] == 'x')
            {
                fxLog.Debug(this, "Push campaing for push type: " + push.type);

                // Example: type x12 splits into an empty string and 12, giving push_campaign_12;
                // anything after a second x is dropped.
                var parts = push.type.Split(new char[] { 'x' });
                var campaign_action = ("push_campaign_" + parts[1]);

                fxLog.Debug(this, "Executing campaign action: " + campaign_action);
                // Deferred until config is loaded, so the action may run later than this push
                // arrives.
                Config.get.waitForConfigOrExecuteImmediately(() =>
                {
                    new BasicAction(
                        40101,
                        1,
                        -1,
                        null,
                        campaign_action
                        ).ExecuteImmediatelyIfChanges();
                });
            }
        }
        catch (Exception e)
        {
            fxLog.Error(e);
        }
    }

    public class IncomingPush
    {
        public string type = "unknown";
        public int id = -1;
    }
}
