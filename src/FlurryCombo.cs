using UnityEngine;


static public class FlurryCombo {
	public static void startSession() {

        #if UNITY_ANDROID
		FlurryAndroid.onStartSession("YOUR_FLURRY_API_KEY",false,false);
		#endif
	}
	
	public static void setUserId(string userId) {
		#if UNITY_ANDROID
		FlurryAndroid.setUserID(userId);
		#endif
	}
	
	public static void logEvent(string event_name) {
		#if UNITY_ANDROID
		FlurryAndroid.logEvent(event_name);
		#endif
	}
	public static void logTimedEvent(string event_name) {
		#if UNITY_ANDROID
		FlurryAndroid.logEvent(event_name,true);
		#endif
	}
	public static void endTimedEvent(string event_name) {
		#if UNITY_ANDROID
		FlurryAndroid.endTimedEvent(event_name);
		#endif
	}
}
