/*
 * Shared Android layer for local notifications: each one is scheduled through the static
 * currentActivity of a Java activity class, which returns an id. Those ids are kept in PlayerPrefs
 * as one comma-separated string, so removal can pass them all back for cancelling; the string is
 * then emptied. Subclasses must call init from their Awake so that notifications reported by
 * EtceteraAndroidManager reach onLocalNotificationReceived, which turns the JSON payload into an
 * IncomingPush for Push.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;
using Pathfinding.Serialization.JsonFx;

public class PushAndroidBase : MonoBehaviour
{
    const string PREFS_LOCAL_NOTIFICATIONS = "prefs_local_notifications";

    protected void init()
    {
        // Without this subscription, received local notifications are never parsed or counted.
        EtceteraAndroidManager.notificationReceivedEvent += onLocalNotificationReceived;
    }

    /// <summary>
    /// There is no platform check here; any failure of the Java lookup or call is caught and
    /// logged.
    /// </summary>
    protected void checkForLocalNotificationAndroid()
    {

        fxLog.Debug(this, "Starting local pushes check");

        EtceteraAndroid.checkForNotifications();

        // call directly "CheckForNotifications" routine from the fxActivity and thus bypass the intent flag bugs!

        try
        {

            // find the plugin class
            using (var jc = new AndroidJavaClass("gl.fx.galaxycontrol.fxActivity"))
            {   
                if(jc != null)
				{
					// find the plugin instance

		            using (var obj = jc.GetStatic<AndroidJavaObject>("currentActivity"))
		            {
		                if (obj != null)
		                {
		                    // call the method
		                    obj.Call("checkForNotifications");
		                }else{
		                    fxLog.Error(new Exception("currentActivity is null!"));
		                }
		            }
		            
				}else{
					fxLog.Warn(this, "Klass is null");
				}

            }



        }
        catch (Exception exc)
        {
            fxLog.Error(exc);
        }
    }

    protected void registerLocalPushAndroid(PushMessage push)
    {
        if (!onPlatform())
        {
            return;
        }

        var id = registerAndroidPush(push);

		// The returned id is stored even when scheduling failed, in which case it is 0.
		appendIDS(new List<string>(){id.ToString()});
    }


    protected void removeAllLocalPushesAndroid()
    {
        if (!onPlatform())
        {
            return;
        }

        try
        {

            // find the plugin class
            using (var jc = new AndroidJavaClass("gl.fx.galaxycontrol.fxActivity"))
            {
                if (jc != null)
                {
                    // find the plugin instance

                    using (var obj = jc.GetStatic<AndroidJavaObject>("currentActivity"))
                    {
                        if (obj != null)
                        {
                            // call the method
                            obj.Call("cancelAllLocalNotifications", registeredIDS().ToArray());
                        }
                        else
                        {
                            fxLog.Error(new Exception("instance is null!"));
                        }
                    }

                }
                else
                {
                    fxLog.Error(new Exception("klass is null!"));
                }

            }



        }
        catch (Exception exc)
        {
            fxLog.Error(exc);
        }

        // Runs after the catch, so the stored ids are emptied even when the Java call failed.
        clearIDS();
    }

    protected void registerMultiplePushesAndroid(List<PushMessage> pushes)
    {
        if (!onPlatform())
        {
            return;
        }

        var ids = new List<string>();

        foreach (var push in pushes)
        {
            ids.Add(registerAndroidPush(push).ToString());
        }

        appendIDS(ids);
    }

	protected bool onPlatform(){
		return Application.platform == RuntimePlatform.Android;
	}

	protected void appendIDS(List<string> new_ids){

		List<string> ids = null;

		if(PlayerPrefsManager.HasKey(PREFS_LOCAL_NOTIFICATIONS)){
			// After clearIDS the stored value is empty, and splitting it yields one empty entry:
			// stored empty plus id 5 saves ,5, and registeredIDS skips the empty entry.
			ids = PlayerPrefsManager.GetString(PREFS_LOCAL_NOTIFICATIONS).Split(',').ToList();
		}

		if(ids == null){
			ids = new List<string>();
		}

		ids.AddRange(new_ids);

		fxLog.Debug(this, "Saving push ids: " + LogUtils.ToPrettyString(ids));

		PlayerPrefsManager.SetString(PREFS_LOCAL_NOTIFICATIONS, string.Join(",", ids.ToArray()));
	}

	protected void clearIDS(){

		fxLog.Debug(this, "Clearing ids");

		PlayerPrefsManager.SetString(PREFS_LOCAL_NOTIFICATIONS, string.Empty);
	}

	protected List<int> registeredIDS(){

		var ids = new List<int>();

		if(PlayerPrefsManager.HasKey(PREFS_LOCAL_NOTIFICATIONS)){

			var decoded = PlayerPrefsManager.GetString(PREFS_LOCAL_NOTIFICATIONS);

			if(!string.IsNullOrEmpty(decoded)){
				fxLog.Debug(this, "Parsing string: " + decoded);

				// Empty entries are filtered out before parsing; any other non-integer entry makes
				// int.Parse throw to the caller.
				ids.AddRange(decoded.Split(',').Where((x) => !string.IsNullOrEmpty(x)).Select((x) => int.Parse(x)).ToList());
			}

		}

		fxLog.Debug(this, "Returning registered ids: " + LogUtils.ToPrettyString(ids));

		return ids;
	}

    protected int registerAndroidPush(PushMessage push)
    {

        // Seconds from now until time_at, truncated toward zero: 90.7 s becomes 90, and a time
        // already passed gives a negative count.
        var ts = (long)Math.Truncate((push.time_at).Subtract(DateTime.Now).TotalSeconds);

        fxLog.Debug(this, "Schelduling local notification in " + ts);

        // Stays 0 if the class or activity is missing or the call throws, and callers store that
        // value.
        var id = 0;

        try
        {

            // find the plugin class
            using (var jc = new AndroidJavaClass("gl.fx.galaxycontrol.fxActivity"))
            {
                if (jc != null)
                {
                    // find the plugin instance

                    using (var obj = jc.GetStatic<AndroidJavaObject>("currentActivity"))
                    {
                        if (obj != null)
                        {
                            // call the method
                            id = obj.Call<int>("scheduleNotification", ts, push.title ?? String.Empty, push.subtitle ?? String.Empty, push.body ?? String.Empty, push.data ?? string.Empty);
                        }
                        else
                        {
                            fxLog.Error(new Exception("currentActivity is null!"));
                        }
                    }

                }
                else
                {
                    fxLog.Error(new Exception("klass is null!"));
                }

            }
            
        }
        catch (Exception exc)
        {
            fxLog.Error(exc);
        }

        return id;

    }

private void onLocalNotificationReceived(string data)
    {
        try
        {

            fxLog.Debug(this, "Checking local push: "+data);

            Dictionary<string, object> obj = null;

            var push_info = new Push.IncomingPush();

            if (!string.IsNullOrEmpty(data))
            {
                try
                {
                    // Invalid JSON only logs a warning; obj stays null, and the defaults (type
                    // unknown, id -1) are reported.
                    obj = JsonReader.Deserialize<Dictionary<string, object>>(data);
                }catch(Exception){
                    fxLog.Warn(this, "Can't deserialize json from local push: "+data);
                }
            }

            if (obj != null && obj.ContainsKey("type"))
            {

                // Example: a payload with type x12 and i 7 gives type x12 and id 7; i is read
                // through ToString, so a quoted number parses the same way.
                push_info.type = obj["type"].ToString();


                int val = -1;

                // Without a valid i the id stays -1, so Push counts the type with the old_ prefix.
                if (obj.ContainsKey("i") && int.TryParse(obj["i"].ToString(), out val))
                {
                    push_info.id = val;
                }
            }

            // Always reported as local, even when no payload or type was found.
            Push.get.processIncomingPush(push_info, false);

        }
        catch (Exception exc)
        {
            fxLog.Debug(this, "Error working with local pushes");
            fxLog.Error(exc);
        }
    }
}
