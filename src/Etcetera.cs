/*
 * Static wrappers that pass web-view calls to EtceteraAndroid and reach native Java classes
 * through AndroidJavaClass. The two boolean queries return true without any native call.
 */
using UnityEngine;

public class Etcetera
{

	public static void inlineWebViewShow( string url, int x, int y, int width, int hieght )
	{
		EtceteraAndroid.inlineWebViewShow( url, x, y, width, hieght );
	}

	
	public static void SetApplicationLoaded() 
	{
		using (AndroidJavaClass jc = new AndroidJavaClass ("gl.fx.galaxycontrol.fxActivity")) 
		{
			jc.CallStatic ("SetApplicationLoaded");
		}
	}

	public static void showWebView( string url )
	{
		EtceteraAndroid.showWebView( url );
	}

	public static bool canOpenURL( string url )
	{
		return true;
	}
	
	public static int? GetFreeDiskSpace ()
	{
		// On any platform other than Android the result stays null, so callers must read null as
		// unknown rather than as zero free space.
		int? size = null;
		if (Application.platform != RuntimePlatform.Android)
			return size;
		using (var supp = new AndroidJavaClass("gl.fx.galaxycontrol.fxSupport"))
			size = supp.CallStatic<int>("getFreeDiskSpace");
		if (size != null)
			fxLog.Debug ("Etcetera -> GetFreeDiskSpace", "Freed disk space: " + size);
		return size;
	}

	public static bool isRemoteNotificationsEnabled()
	{
		return true;
	}
}
