/*
 * Turns incoming app URLs into app state changes. URLs arrive through update, which
 * checkSavedInNativeUrl also feeds from the Android activity on resume, or as a raw query string
 * through OnQueryString; both parse parameters into a dictionary and call processQuery. An
 * encrypted, URL-friendly base64 "data" parameter is decrypted by ProtocolCipher into JSON
 * URLParams, and processParams may switch the server or admin uid, apply flags, run
 * ProcessUrlAction and then either restart the app or reprocess pending requests.
 * generateReplayUrl goes the other way, encrypting a replay ident into a server link.
 */
using System;
using System.Text.RegularExpressions;

using System.Collections.Generic;
using UnityEngine;
using Pathfinding.Serialization.JsonFx;

/**  Handling APP_URL_SCHEME   
* At the moment only app native engine notificating us, 
* that URL is have been opened in 2 cases (disregarding the UnityEditor)
*   - ios: Inside app delegate function:  - (BOOL)application: openURL:... (while app is off)
*   - android: Incoming intent from another application (while app is off)
*
* In the foreground URL can be send to Application.load..LevelAsync:
*   string url = galaxycontrol://?server=...#admin_uid=...
*/

public class URLSchemeManager : MonoSingleton<URLSchemeManager>
{
	/// <summary>
	/// The this app's URL scheme. 
	/// Used in app_url_scheme.template for Android manifest generation.
	/// </summary>
	public static readonly string APP_URL_SCHEME = "galaxycontrol";

	/// <summary>
	/// Application.srcValue handler
	/// Triggered at two cases:
	///  1) Application.absoluteURL function called by js script http://unity3d.com/support/documentation/ScriptReference/Application.OpenURL.html  (buggy on android)
	///  2) Native app has shared incoming url (if galaxy control app is closed while url shared) http://unity3d.com/support/documentation/ScriptReference/Application.SetStackTraceLogType.html
	/// </summary>
	/// <param name="value"></param>
	void OnQueryString(string value)
	{
		fxLog.Internal(this, "Processing query string: " + value);
		processQuery(value, WebUtils.parse_query(value));
		// The flag is set whatever processQuery found, even when the query was empty or invalid.
		WebParamsParsed = true;
	}

    /// <summary>
    /// Deserialized from the decrypted JSON as the flags member of URLParams.
    /// </summary>
    public class URLParamsFlags
    {
        public bool dip;
        public bool stage_pay;    // real payments on stagings
        public bool mem_in_logs;

        /* Добавлено для РУТОВ, т.к. почти невозможно подключится к устройству через Android IDE */
        public bool all_logs_to_console; 

        public override string ToString()
        {
            // Only dip and stage_pay appear in the text; the other two flags are left out.
            return string.Format ("[URLSchemeManager dip={0}, stage_pay={1}]", dip, stage_pay);
        }
    }

    public bool RealPaymentsOnStage;
    public string WebJSAssetsVersion;

    public class URLParams
    {
        public string server;
        public string admin_uid;

        // The optional <flags> variable allows adding partners’ service variables 
        public URLParamsFlags flags;

        public override string ToString()
        {
            return string.Format ("[URLParams server={0}, admin_uid={1}, flags={2}]", server, admin_uid, flags);
        }
    }


	/// <summary>
	/// Set only by OnQueryString; update never changes it.
	/// </summary>
	public bool WebParamsParsed;
	public void tryParseWebData()
	{
	}


	// Fields
	string previous_url = string.Empty;

	// Public API
	public void update(string url)
	{
		// A URL equal to the last one handled is ignored, so one delivered again, for example on
		// each resume, is not processed twice in a row.
		if(string.IsNullOrEmpty(url) || url == this.previous_url)
			return;

		this.previous_url = url;

		var query_result = new Dictionary<string, string>();

        try
        {
            // Uri throws on malformed input; the catch logs it and leaves query_result empty so
            // the fallback below still gets a chance.
            var full_url = new Uri(url);

            if (!string.IsNullOrEmpty(full_url.Query))
            {
                query_result = WebUtils.parse_query(full_url.Query);
            }
            else if (full_url.Scheme.StartsWith("fb") && full_url.Fragment.Contains("target_url="))
            {
                // Facebook deeplink http://developers.facebook.com/docs/ios/deep-linking/#iossdk

                Match res = Regex.Match(full_url.Fragment, "target_url=(?<url>.+)");
                // The regex takes everything after target_url= in the fragment, which is unescaped
                // and parsed as its own URL whose query is used.
                if (res.Success)
                {
                    var target_url = new Uri(WWW.UnEscapeURL(res.Groups["url"].Value));
                    query_result = WebUtils.parse_query(target_url.Query);                    
                }
            }
        }
        catch (Exception ex)
        {
            fxLog.Error(this, "Url parsing error: " + ex.ToString());
        }


		// The galaxycontrol://?server=...&#admin_uid=... url form is invalid at the moment
		if(query_result.Count == 0) 
			query_result = WebUtils.parseURL(url);

		// The replay ident in LibModel is cleared before each newly accepted URL is processed.
		ClassSingleton<LibModel>.get.ReplayIdent = String.Empty;
		
		processQuery(url, query_result);
	}

	#region PARSING
	private void processQuery(string url, Dictionary<string, string> query)
	{
		if(string.IsNullOrEmpty(url))
		{
			fxLog.Debug(this, "URL empty");
			return;
		}

		// A URL with no parameters changes nothing, including the js_assets value below.
		if(query.Count == 0)
		{
			fxLog.Debug(this, "Query did't parsed");
			return;
		}

		fxLog.Debug(this, "Processing query: " + LogUtils.ToPrettyString(query));

        // The data value is URL-friendly base64 of ciphertext: it is mapped back to standard
        // base64, decoded, then decrypted once ProtocolCipher is ready.
        string data = DictionaryUtils.GetValueOrDefault(query, "data", String.Empty);
        if(!String.IsNullOrEmpty(data))
        {
            // This work may run after the rest of processQuery, so js_assets below can be applied
            // before the params are.
            MonoSingleton<ProtocolCipher>.get.waitForProtocolOrExecuteImmediately(() => {
                byte[] decoded = CryptoUtils.ConvertFromBase64Safely(CryptoUtils.ConvertBase64FromUrlFriendly(data));
                // A decoding failure gives null and only a log line; no params are processed.
                if(decoded != null)
                {
                    MonoSingleton<ProtocolCipher>.get.Decrypt(decoded, (string obj) => {
                        fxLog.Debug(this, "Got json: " + obj);

                        URLParams obj_answered = null;
                        try
                        {
                            obj_answered = JsonReader.Deserialize<URLParams>(obj);
                        }
                        catch(Exception ex)
                        {
                            fxLog.Debug(this, "URL var inside is invalid!\nReason: " + ex.Message);
                        }

                        // processParams also receives null when the JSON was not valid, and then
                        // stops after logging.
                        this.processParams(url, data, obj_answered);
                    });
                }
                else
                {
                    fxLog.Debug(this, "URL var is invalid");
                }
            });
        }
        else
        {
            fxLog.Debug(this, "URL is invalid");
        }


		// js_assets is read independently of data, so it is honored even when data is missing or
		// invalid.
		string assets_version = DictionaryUtils.GetValueOrDefault(query, "js_assets", String.Empty);
		if(!String.IsNullOrEmpty(assets_version))
		{
			fxLog.Debug (this, "Set js assets_version to " + assets_version);
			WebJSAssetsVersion = assets_version;
		}
	}


	private void processParams(string url, string original_data, URLParams url_params)
	{
		if(url_params == null)
		{
			fxLog.Debug(this, "Can't process null params");
			return;
		}

		fxLog.Debug(this, "Processing query params: " + url_params.ToString());
        // Becomes true only when the server or admin uid changes after the first sync, which
        // forces the full restart below.
        bool currentApiOnceWasChanged = false;

		// Compared against the stored server, which is kept unescaped.
		if (!String.IsNullOrEmpty(url_params.server) && url_params.server != App.customServerUrlFromURLSCHEME)
		{
            if(MonoSingleton<App>.get.FirstSyncSent)
            {
                currentApiOnceWasChanged = true;
            }

            MonoSingleton<Config>.get.ResetLoadedFlags();
            // Before the first sync, config jobs stop here and no restart follows; after it, they
            // are stopped just before the restart instead.
            if (!currentApiOnceWasChanged)
            {
                MonoSingleton<App>.get.StopConfigJobs();   
            }

			App.customServerUrlFromURLSCHEME = WWW.UnEscapeURL(url_params.server);
			fxLog.Debug(this, "URLScheme server: " + App.customServerUrlFromURLSCHEME);
		}

		// A uid equal to the user's own identifier is ignored.
		if (!String.IsNullOrEmpty (url_params.admin_uid) && MonoSingleton<UserInfo>.get.uniqueIdentifier != url_params.admin_uid)
		{
			if(MonoSingleton<App>.get.FirstSyncSent)
			{
				currentApiOnceWasChanged = true;
            }

            fxLog.Debug(this, "URLScheme uid: " + url_params.admin_uid);
            MonoSingleton<UserInfo>.get.admin_id = url_params.admin_uid;
		}

		if (url_params.flags != null)
		{
			fxLog.Debug(this, "URLScheme flags: " + url_params.flags);
			processFlags(url_params.flags);
		}


		DeviceFeatures.resetDeviceStatSent(); // "U" (device already exist) sends once. We have to resend it because db already switched to another
        new ProcessUrlAction(url, original_data).Execute(false, true, true, true);


		// A restart takes the place of the LibProcessor reprocessing done in the other branch.
		if (currentApiOnceWasChanged)
		{
            DeviceFeatures.resetDeviceStatSent(); // To sent "N" (new user on the device) yet once

            MonoSingleton<App>.get.StopConfigJobs();
            MonoSingleton<App>.get.RestartApp(true);
		}
		else
		{
			// No api change - just reprocess pending libmodel requests
			ClassSingleton<LibProcessor>.get.ProcessRequests(true);
		}
	}

    /// <summary>
    /// Flags only switch features on; a false flag never turns one off.
    /// </summary>
    public void processFlags(URLSchemeManager.URLParamsFlags flags)
    {
        if (flags.dip)
        {
            fxLog.Debug (this, "Enabling debug panel");
            MonoSingleton<DebugInfo>.get.Init ();
        }

        if (flags.stage_pay)
        {
            fxLog.Debug (this, "Enabling real payments on stage");
            RealPaymentsOnStage = true;
        }

        if (flags.mem_in_logs)
        {
            fxLog.Debug (this, "Enabling memory in log");

            fxLogProvider.SHOW_MEMORY_USAGE = true;
        }

        if (flags.all_logs_to_console)
        {
            fxLog.Debug (this, "Enabling all logs to console");
            fxLog.addConsoleLoggers();
        }
    }
    #endregion


	#region REPLAY URL
    public class ReplayIdentReq
    {
        public string replay_ident;
    }

	public void generateReplayUrl(string replay_ident, Action<string> cb)
	{
		// An empty ident becomes "unknown", so the link always carries a value.
		if(string.IsNullOrEmpty(replay_ident)) 
			replay_ident = "unknown";

		ReplayIdentReq obj = new ReplayIdentReq();
		obj.replay_ident = replay_ident;

		// The chain below is the reverse of processQuery's decoding: encrypt, base64-encode, then
		// make URL-friendly.
		string json = JsonWriter.Serialize(obj);
		MonoSingleton<ProtocolCipher>.get.waitForProtocolOrExecuteImmediately(()=>{
			MonoSingleton<ProtocolCipher>.get.Encrypt(json, (ciphertext) => {
				// The encoded value follows /go? directly with no parameter name; cb runs only
				// after encryption completes.
				string url = MonoSingleton<App>.get.serverUrl +
						"/go?" + CryptoUtils.ConvertBase64ToUrlFriendly(Convert.ToBase64String(ciphertext));
				cb(url);
			});
		});
	
	}
	#endregion


	private void OnApplicationPause(bool pause)
	{
		// Unity calls this with false when the app resumes, so each return to the foreground
		// rechecks the stored Android URL.
		if(!pause) checkSavedInNativeUrl();
	}


	public void checkSavedInNativeUrl()
	{
        if (Application.platform != RuntimePlatform.Android)
            return;

		fxLog.Debug(this, "Checking saved url");
		var url = string.Empty;
		try 
		{
			using(var fxSupport = new AndroidJavaClass("gl.fx.galaxycontrol.fxActivity"))
			{
				if(fxSupport != null)
				{
					// The static Java call returns the stored URI string; any exception is logged
					// and leaves url empty.
					url = fxSupport.CallStatic<string>("getLastUriAndClean");
				} else {
					fxLog.Error(new Exception("klass is null!"));
				}
			}
		}
		catch(Exception ex)
		{
			fxLog.Error(ex);
		}

		if(!string.IsNullOrEmpty(url))
		{
			// update still drops the URL if it equals the last one processed.
			this.update(url);
		}
		else
		{
			fxLog.Warn(this, "Url is empty");
		}
	}
}
