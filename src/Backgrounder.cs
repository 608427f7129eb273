/*
 * Gets the Android fxSupport Java class's static instance and calls sendToBackground on it, after
 * leaving a Bugsnag breadcrumb, and logs an error if the class or the instance comes back null.
 */
using System;
using UnityEngine;

public static class Backgrounder {
	public static void getToBackground() {
		Bugsnag.leaveBreadcrumb("Backgrounder -> getToBackground");
		using (AndroidJavaClass klass = new AndroidJavaClass("gl.fx.galaxycontrol.fxSupport")) {
			if (null != klass) {
				using (AndroidJavaObject instance = klass.CallStatic<AndroidJavaObject>("instance")) {
					if (null != instance) {
						instance.Call("sendToBackground");
					} else {
                        fxLog.Error(new Exception("instance is null!"));
					}
				}
			} else {
				fxLog.Error(new Exception("klass is null!"));
			}
		}
	}
}
