/*
 * Keeps device identifiers in static properties and chooses one for callers. initialize asks each
 * platform getter for a value and stores only non-empty ones, so it never clears a value already
 * known; ODIN2 then returns the first available identifier in platform order, falling back to
 * Unity's SystemInfo.deviceUniqueIdentifier. Only the Android ODIN getter calls into native code;
 * the other getters return whatever is already stored.
 */
using UnityEngine;
using System;

public class UIDHelper: MonoSingleton<UIDHelper>
{
	public static readonly string IOS7_ODIN = "2f5672cb76691b989bbd2022a5349939a2d7b952";

	public static string ODIN { get; private set; }
	public static string IDFA { get; private set; }
    public static string VENDOR_ID { get; private set; }

	/** Public API: Get use ODIN, if impossible -> uniqueIdentifier */
    public string ODIN2()
    {
        // On iPhone the order is VENDOR_ID, then ODIN, then the Unity device identifier; elsewhere
        // ODIN comes first.
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            if (!String.IsNullOrEmpty(VENDOR_ID))
                return VENDOR_ID;

            if (!String.IsNullOrEmpty(ODIN))
                return ODIN;

			return SystemInfo.deviceUniqueIdentifier;
        }
        else
        {
            if (!String.IsNullOrEmpty(ODIN))
                return ODIN;

            return SystemInfo.deviceUniqueIdentifier;
        }
    }


	/* initialization is called from the native engine */
	public void initialize()
	{
		// On Android getOdin already writes its result into ODIN, so the IOS7_ODIN check below
		// only decides the reassignment and the log line.
		string odin = this.getOdin();
		string vendorId = this.getVendorID();
        string idfa = this.getIDFA();

		// Getting actual ODIN from from device
		if (!String.IsNullOrEmpty(odin) && odin != IOS7_ODIN)
		{
			ODIN = odin;
			fxLog.Debug(this, "Got ODIN: " + ODIN);
		}

		if (!String.IsNullOrEmpty(vendorId))
		{
			VENDOR_ID = vendorId;
			fxLog.Debug(this, "Got VendorID: " + VENDOR_ID);
		}

		if (!String.IsNullOrEmpty(idfa))
		{
			IDFA = idfa;
			fxLog.Debug(this, "Got IDFA: " + IDFA);
		}
	}
    
	//------------------------------------//
	//  Platform specific getters        //
	//------------------------------------//
	private string getOdin()
	{
		// Fetches only while ODIN is empty, so once found the value stays cached in the static
		// property for the life of the process.
		if (String.IsNullOrEmpty(ODIN))
		{
			if (Application.platform == RuntimePlatform.Android)
			{
				// The Java class's static instance() accessor supplies the object whose getOdin
				// result becomes ODIN; the using blocks dispose both JNI references.
				using(var fxSupport = new AndroidJavaClass("gl.fx.galaxycontrol.fxSupport"))
				{
					if(fxSupport != null)
					{
						using(var instance = fxSupport.CallStatic<AndroidJavaObject>("instance"))
						{
							if(instance != null)
							{
								ODIN = instance.Call<string>("getOdin");
							} else {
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
			else if (Application.platform == RuntimePlatform.IPhonePlayer)
			{
				// OBSOLETE
			}
		}

		return ODIN;
	}

	private string getIDFA()
	{
        // No platform fetches here, so the result is the stored IDFA, which only initialize
        // assigns.
        if (String.IsNullOrEmpty(IDFA))
        {
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                // OBSOLETE
            }
        }

        return IDFA;
	}

	// On iOS0-iOS6, VENDOR_ID is same as ODIN
	private string getVendorID()
	{
        // Likewise returns the stored VENDOR_ID unchanged.
        if (String.IsNullOrEmpty(VENDOR_ID))
        {
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                // OBSOLETE
            }
        }

        return VENDOR_ID;
	}
}
