/*
 * Amazon variant of the push implementation: local notifications go through the shared Android
 * base, while remote registration waits for an ADM id from AmazonHelper and hands it to the
 * callback. Remote checks do nothing.
 */
using System.Collections;
using UnityEngine;
using System;
using System.Collections.Generic;
using Pathfinding.Serialization.JsonFx;

public class PushImpl_Amazon : PushAndroidBase, PushImplInterface
{
    
    public event CallbackS ChannelUriUpdated;

    string adm_id = null;

    private void Awake()
    {
        AmazonHelper.ADMRegistered += onADMRegistered;
        AmazonHelper.ADMRegistrationError += onADMRegistrationError;

        AmazonHelper.get.InitializeADM();

        init();
    }

    private void onADMRegistered(string id)
    {
        fxLog.Debug(this, "ADM id received: " + id);

        adm_id = id;
    }

    private void onADMRegistrationError(string errorId)
    {
        fxLog.Error(this, "ADM registration error: " + errorId);

        // The _error_ prefix marks a failure while keeping the field non-empty, which ends the
        // wait loop below.
        adm_id = "_error_" + errorId;
    }

    public void checkForLocalNotifications()
    {
        checkForLocalNotificationAndroid();
    }

    public void checkForRemoteNotifications()
    {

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
    }

    public void registerForRemotePushes(CallbackS cb)
    {
        Job.make(_startNoficationRegistration(cb), true);
    }

    IEnumerator _startNoficationRegistration(CallbackS cb)
    {

        fxLog.Debug(this, "Registering for Amazon remote pushes");

        // Polls once per frame, with no timeout, until either ADM callback has set the id.
        while (string.IsNullOrEmpty(adm_id))
        {
            yield return null;
        }

        if (adm_id.StartsWith("_error"))
        {
            fxLog.Error(this, "Error registering for adm: " + adm_id);
            // On failure the callback is never invoked.
            yield break;
        }


        cb(adm_id);

    }

}
