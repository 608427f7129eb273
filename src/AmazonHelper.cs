/*
 * Singleton that passes ADM registration results to static event subscribers. Two handlers, named
 * for calls from the Java side, log the received ID or error and fire ADMRegistered or
 * ADMRegistrationError. InitializeADM does not register anything here: it only logs a debug line
 * and a warning.
 */
using System;
using UnityEngine;
using Prime31;

public class AmazonHelper : MonoSingleton<AmazonHelper>
{
	public static event Action<string> ADMRegistered;
	public static event Action<string> ADMRegistrationError;
	
	
	
	
	public void InitializeADM()
	{
		fxLog.Debug(this, "InitializeADM");	
		fxLog.Warn(this, "Adm available only on amazon");
	}
	
	void __java_onAdmIDReceived(string id)
	{
		fxLog.Debug(this, "Received ID: " + id);
		ADMRegistered.fire(id);
	}
	
	void __java_onADMRegistrationError(string errorId)
	{
		fxLog.Debug(this, "Received Error: " + errorId);	
		ADMRegistrationError.fire(errorId);
	}
}
