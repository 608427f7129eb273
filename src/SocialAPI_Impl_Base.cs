/*
 * Handles the Facebook and Twitter side of the game's social features: it fetches the player's
 * profile and picture, turns incoming Facebook app requests into invites or replay launches, and
 * reads and posts achievements and leaderboard scores. It also builds the parameters for share and
 * invite dialogs and calls an Android helper for the message dialog. Coroutines wait on
 * callback-driven requests by polling a local flag once per frame. Instance flags stop request
 * processing and achievement fetching from running twice at once. Replay identifiers and invite
 * data pass through ProtocolCipher encryption and URL-friendly base64 in both directions.
 */
using System.Text.RegularExpressions;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;
using UnityEngine;
using Pathfinding.Serialization.JsonFx;
using Prime31;

public class SocialAPI_Impl_Base:MonoBehaviour
{
    /// <summary>
    /// Facebook permission names for reading the profile and for publishing; hasPublishPermissions
    /// checks the granted session permissions separately.
    /// </summary>
    public readonly string[] read_permissions    = new string[] {"email", "user_birthday"};
    public readonly string[] publish_permissions = new string[] {"publish_actions"};

    /// <summary>
    /// Largest number of ids joined into one comma-separated "ids" query by fetchAchievementsData;
    /// parts splits the id list into chunks of this size.
    /// </summary>
    private const int IDS_REQUEST_COUNT = 50;
    /// <summary>
    /// Set by processFbAppRequests so only one fetch of app requests runs at a time. It is cleared
    /// on an error response, on an exception, or in the finally block of
    /// processFbAppRequestsResult.
    /// </summary>
    private bool processingFbRequests = false;
    /// <summary>
    /// Quest ids already on Facebook, filled from fetched achievement URLs and from successful
    /// posts. postFbAchievement checks it so a quest is not posted again.
    /// </summary>
    private List<string> postedFbAchievements = new List<string>();
    /// <summary>
    /// Becomes true after the first fetchFbAchievements run gets past the permission check, whether
    /// or not its requests succeeded, so later calls return at once.
    /// </summary>
    private bool achievements_fetched = false;
    private bool achievements_fetching = false;
    /// <summary>
    /// Tri-state cache: null means not yet read from the session, otherwise the last computed
    /// answer. Only ClearPermissionsCache resets it.
    /// </summary>
    private bool? _hasPublishPermissions = null;
    /// <summary>
    /// Replay ident of the latest replay share, stored by fbWithShareReplayFbParam and read by
    /// processFbDialogLink when the dialog reports a post_id.
    /// </summary>
    private string _replayIdentToShare = string.Empty;

    /// <summary>
    /// Coroutine that asks the Graph API for the player's profile fields and spins one frame at a
    /// time until the request callback clears in_progress. It then passes the error and the
    /// dictionary result to cb. A result that is not a dictionary reaches cb as null.
    /// </summary>
    public virtual IEnumerator fetchMe(socApiFbUserInfoCallback cb)
    {
        bool in_progress = true;
        string error = null;
        Dictionary<string, object> result = null;
        // The lambda writes the captured locals; the loop below reads them, which turns the
        // callback into a value the coroutine can wait for.
        P31Facebook.instance.graphRequest(
            "/v2.2/me", 
            Prime31.HTTPVerb.GET, 
            SocialAPI.FACEBOOK_PROFILE_PARAMS, 
            delegate(string err, object res)
            {
                error = err;
                result = res as Dictionary<string, object>;
                in_progress = false;
            });

        while (in_progress) yield return null;

        if (error != null || result == null)
        {
            cb(error, result);
            yield break;
        }
        
        cb(error, result);
    }

    /// <returns>Url or null if silhouette.</returns> 
    public string fetchPicUrlFromUserData(IDictionary result)
    {
        // Walks picture.data.url. The nested entries are cast with "as", so a wrapper without
        // "data" makes the next indexer throw rather than return null.
        if (result["picture"] != null)
        {
            IDictionary picture_data_wrapper = result["picture"] as IDictionary;
            IDictionary picture_data = picture_data_wrapper["data"] as IDictionary;
            string url = picture_data["url"] as string;
            bool is_silhouette = false;
            // is_silhouette is optional; when it is missing the picture counts as a real photo.
            if (picture_data.Contains("is_silhouette"))
            {
                is_silhouette = (bool) picture_data["is_silhouette"];
            }

            // A silhouette is the default avatar, so it reports no URL and callers such as
            // fetchPicFromUserData call back with null.
            if (is_silhouette)
            {
                return null;
            }
            else
            {
                return url;
            }
        }

        return null;
    }

    /// <summary>
    /// Coroutine that resolves the picture URL and downloads it, waiting for the download to
    /// finish. cb gets null at once when there is no usable URL, for example a silhouette.
    /// </summary>
    public IEnumerator fetchPicFromUserData(
        IDictionary result, 
        Action<Texture2D> cb)
    {
        string url = fetchPicUrlFromUserData(result);

        if (string.IsNullOrEmpty(url))
        {
            cb(null);
            yield break;
        }

        yield return StartCoroutine(fetchPicFromUrl(url, cb));
    }

    /// <summary>
    /// Downloads the image through WebUtils.fetchImageAtUrl and forwards the texture, or null on
    /// failure, to cb. An empty or null URL calls cb(null) without starting a download.
    /// </summary>
    public IEnumerator fetchPicFromUrl(string url, Action<Texture2D> cb)
    {
        if (!string.IsNullOrEmpty(url))
        {
            yield return StartCoroutine(WebUtils.fetchImageAtUrl(
                url, 
                delegate(Texture2D new_texture)
                {
                    if (new_texture == null)
                    {
                        fxLog.Debug(this, "Error while loading profile image for user");
                    }
                    cb(new_texture);
                }));
        }
        else
        {
            cb(null);
            yield break;
        }
    }
    
    public void executeSocialTokensAction(string fb_token)
    {
        // Returns without sending the token while LibModel exists and its StreamingDefence flag is
        // set.
        if (LibModel.isInstantinated && LibModel.get.StreamingDefence)
        {
            return;
        }
      
        fxLog.Debug(this, "Executing action SocialTokens");
        // Only the Facebook token is passed; the other four arguments are null.
        new SocialTokens(null, null, fb_token, null, null).ExecuteImmediatelyIfChanges();
    }

    /// <summary>
    /// Starts a Facebook login through FacebookAuthHelper, asking for publish permissions too when
    /// requested. cb runs once the helper signals that the read-permission step is done.
    /// </summary>
    public void authenticateFacebook(bool requestPublishPermissions, Callback cb)
    {
        Action doneRequestingReadPermissions = delegate
        {
            fxLog.Debug(this, "Done requesting read permissions");
            cb();
        };
        fxLog.Debug(this, "Logging in with permissions: " + requestPublishPermissions);
        new FacebookAuthHelper(requestPublishPermissions, doneRequestingReadPermissions).start();
    }
    
    /// <summary>
    /// Parse json string like {"t":"i","u":"<uid>"}
    /// Suppose the data is json with next fields:
    ///   t (type): could be "i" or "r"
    ///   u (uid): the uid of the user that sent the request
    ///   ri (replay_ident): could be only satisfyed if type == r
    /// </summary>
    private void parseRawData(string data, FBRequestInternalStructure fb_struct)
    {
        try
        {
            fxLog.Internal(this, "Data to parse: " + data);
            // Any exception in deserializing or reading the fields is logged and swallowed,
            // leaving fb_struct with whatever fields were set before the failure.
            var data_hash = JsonReader.Deserialize<Dictionary<string, object>>(data);
            
            // Each key is optional; a missing or null value becomes an empty string and leaves the
            // matching fb_struct field unchanged. Example: {"t":"r","u":"42","ri":"abc"} gives
            // type SHARE_REPLAY, data_uid "42" and data_replayId "abc".
            string t_field = data_hash.ContainsKey("t") 
                && data_hash["t"] != null 
                ? data_hash["t"].ToString() 
                : string.Empty;
            if (!string.IsNullOrEmpty(t_field))
            {
                // Any other non-empty type keeps the type set by the caller, which parseRequest
                // sets to UNKNOWN.
                switch(t_field)
                {
                case "i":
                    fb_struct.type = EFBRequestsTypes.INVITE;
                    break;
                case "r":
                    fb_struct.type = EFBRequestsTypes.SHARE_REPLAY;
                    break;
                }
            }
            
            string u_field = data_hash.ContainsKey("u") 
                && data_hash["u"] != null 
                ? data_hash["u"].ToString() 
                : string.Empty;
            if (!string.IsNullOrEmpty(u_field))
            {
                fb_struct.data_uid = u_field;
            }
            
            string ri_field = data_hash.ContainsKey("ri") 
                && data_hash["ri"] != null 
                ? data_hash["ri"].ToString() 
                : string.Empty;;
            if (!string.IsNullOrEmpty(ri_field))
            {
                fb_struct.data_replayId = ri_field;
            }
        }
        catch (Exception e)
        {
            fxLog.Error(e);
        }
    }
    
    /// <summary>
    /// Coroutine that builds an FBRequestInternalStructure from one Graph API request object: id,
    /// sender id, and a type from the request's data payload. The finally block hands fb_struct to
    /// cb when the iterator finishes or is disposed, even after an exception.
    /// processFbAppRequestsResult relies on this to clear its wait flag.
    /// </summary>
    private IEnumerator parseRequest(IDictionary request, Action<FBRequestInternalStructure> cb)
    {
        FBRequestInternalStructure fb_struct = new FBRequestInternalStructure();
        // UNKNOWN stays the type unless the data payload names a known type, or there is no
        // payload at all.
        fb_struct.type = EFBRequestsTypes.UNKNOWN;
        
        try
        {
            string request_id = request["id"] as string;
            if (!string.IsNullOrEmpty(request_id))
            {
                fb_struct.request_id = request_id;
            }
                
            IDictionary from = request["from"] as IDictionary;
            if (from != null)
            {
                string id = from["id"] as string;
                if (!string.IsNullOrEmpty(id))
                {
                    fb_struct.from = id;
                }
            }

            // A request with no data or empty data counts as a plain invite. The emptiness check
            // here also makes the data_from_request[0] index below safe.
            if (!request.Contains("data") || string.IsNullOrEmpty(request["data"].ToString()))
            {
                fb_struct.type = EFBRequestsTypes.INVITE;
            }
            else
            {
                string data_from_request = request["data"].ToString();
                // if '{' - data is raw, otherwise - base64 UrlFriendly encoded.
                if (data_from_request[0] == '{')
                {
                    parseRawData(data_from_request, fb_struct);
                }
                else
                {
                    // Encrypted payload: undo the URL-friendly base64 form, decrypt through
                    // ProtocolCipher, then parse the plaintext JSON. This is the reverse of
                    // FbSerializeRequestData.
                    bool processing = true;
                    ProtocolCipher.get.waitForProtocolOrExecuteImmediately(delegate()
                    {
                        try
                        {
                            fxLog.Debug(this, "Data: " + CryptoUtils.ConvertBase64FromUrlFriendly(data_from_request));
                            ProtocolCipher.get.Decrypt(Convert.FromBase64String(CryptoUtils.ConvertBase64FromUrlFriendly(data_from_request)), delegate(string data)
                            {
                                try
                                {
                                    if (!string.IsNullOrEmpty(data))
                                    {
                                        parseRawData(data, fb_struct);
                                    }
                                    else
                                    {
                                        fxLog.Debug(this, "No data in request: " + fb_struct.request_id);
                                    }
                                }
                                catch (Exception e)
                                {
                                    fxLog.Error(e);
                                }
                                finally
                                {
                                    processing = false;
                                }
                            });
                        }
                        catch (Exception e)
                        {
                            fxLog.Error(e);
                        }
                        finally
                        {
                            processing = false;
                        }
                    });
                    // Waits, one frame at a time, until a finally block in the cipher callbacks
                    // clears processing.
                    while (processing)
                    {
                        yield return null;
                    }
                }
            }
            yield return null;
        }
        finally
        {
            cb(fb_struct);
        }
    }
    
    /// <summary>
    /// Coroutine that handles a Graph API apprequests response one request at a time: it parses
    /// each one, acts on invites, and keeps the last replay-share request. After the loop it starts
    /// that replay and deletes every handled request id. The finally block clears
    /// processingFbRequests, even if the response is malformed and an exception ends the coroutine.
    /// </summary>
    private IEnumerator processFbAppRequestsResult(object result)
    {
        try
        {
            var data = result as IDictionary;
            // Throws if result is not a dictionary holding a "data" list; the finally block still
            // releases the processing guard.
            var requests = data["data"] as IList;
            var requests_ids = new List<string>();
            FBRequestInternalStructure shareReplay = null;
            foreach (IDictionary request in requests)
            {
                fxLog.Internal(this, "Processing request: " + Prime31.Json.encode(request));
                bool processing_request = true;
                // parseRequest runs as its own job; this loop waits for its callback, so requests
                // are handled strictly in order.
                Job.make(parseRequest(request, delegate(FBRequestInternalStructure request_struct)
                {
                    try
                    {
                        fxLog.Internal(this, "Got request struct: " + Prime31.Json.encode(request_struct));
                        switch (request_struct.type)
                        {
                        case EFBRequestsTypes.INVITE:
                            StatUtils.get.fbInviteRequest();
                            // SPECIAL_CASE: if user has received invite he must set referrer replay on first visit
                            if (!string.IsNullOrEmpty(request_struct.data_uid)
                                && LibModel.get.GetFromOurWorldNoDry("user", "soc", "ref") == 0)
                            {
                                new SetReferrerAction(request_struct.data_uid).ExecuteImmediatelyIfChanges();
                            }
                            break;
                        case EFBRequestsTypes.SHARE_REPLAY:
                            // Only the last replay-share request is kept, so when several arrive
                            // only one replay starts, after all requests are handled.
                            shareReplay = request_struct;
                            break;
                        default:
                            StatUtils.get.fbUnknownRequest();
                            break;
                        }
                        // Ids of every type are collected, unknown ones included, so all handled
                        // requests get deleted.
                        requests_ids.Add(request_struct.request_id);
                    }
                    catch (Exception e)
                    {
                        fxLog.Error(e);
                    } finally
                    {
                        processing_request = false;
                    }
                }), true);

                while (processing_request)
                {
                    yield return null;
                }
                
                fxLog.Internal(this, "Done processing request: " + Prime31.Json.encode(request));
            }
           
            if (shareReplay != null)
            {
                StatUtils.get.fbShareReplayRequest();
                // Starts the replay after the loop so that request parsing is finished before the
                // replay action runs.
                StartReplay(shareReplay.data_replayId);
            }

            deleteRequests(requests_ids);
        }
        finally
        {
            fxLog.Debug(this, "Done processing requests");
            processingFbRequests = false;
        }
    }

    /// <summary>
    /// Encrypts {"replay_ident": ...} as JSON, turns the ciphertext into URL-friendly base64 and
    /// runs a ProcessUrlAction with that string as both arguments. The replay then opens as if it
    /// came from a link.
    /// </summary>
    private void StartReplay(string replay_ident)
    {
        var param = new Dictionary<string, string>
        {
            { "replay_ident", replay_ident }
        };
        ProtocolCipher.get.waitForProtocolOrExecuteImmediately(
            delegate
            {
                ProtocolCipher.get.Encrypt(
                    JsonWriter.Serialize(param),
                    delegate(byte[] ciphertext)
                    {
                        string encrypted_param = CryptoUtils.ConvertBase64ToUrlFriendly(
                            Convert.ToBase64String(ciphertext));

                        var action = new ProcessUrlAction(encrypted_param, encrypted_param);
                        action.Execute(false, true, true, true);
                    });
            });  
    }

    /// <summary>
    /// Errors are logged and dropped. processingFbRequests is cleared when an error arrives or an
    /// exception is thrown here, or by processFbAppRequestsResult once it finishes.
    /// </summary>
    protected void processFbResponseOnAppRequests(string error, object result)
    {
        try
        {
            if (!string.IsNullOrEmpty(error))
            {
                fxLog.Warn(this, "Error getting facebook requests: " + error);
                processingFbRequests = false;
                return;
            }

            // On success the guard stays set and the processFbAppRequestsResult job clears it when
            // it ends.
            Job.make(processFbAppRequestsResult(result), true);
        }
        catch (Exception e)
        {
            fxLog.Error(e);
            processingFbRequests = false;
        }

    }    
   
    /// <summary>
    /// Fetches the player's pending app requests and passes them to processFbResponseOnAppRequests.
    /// The canvas build uses the FB SDK and deserializes the text response itself; other platforms
    /// use P31Facebook, whose callback already has the (error, result) shape. A call while a fetch
    /// is running returns at once.
    /// </summary>
    protected void processFbAppRequests()
    {
        try
        {
            if (processingFbRequests) { return; }
            processingFbRequests = true;
            
            if (PlatformHelper.currentPlatform() == Platforms.canvas)
            {
                FB.API("/v2.2/me/apprequests", Facebook.HttpMethod.GET, delegate (FBResult fb_result) 
                {
                    if (!string.IsNullOrEmpty(fb_result.Error))
                    {
                        processFbResponseOnAppRequests(fb_result.Error, null);
                    } 
                    else 
                    {
                        processFbResponseOnAppRequests(fb_result.Error, JsonReader.Deserialize<Dictionary<string, object>>(fb_result.Text));
                    }
                });
            }
            else
            {
                P31Facebook.instance.graphRequest(
                    "/v2.2/me/apprequests",
                    processFbResponseOnAppRequests);
            }
        }
        catch (Exception e)
        {
            fxLog.Error(e);
            processingFbRequests = false;
        }

    }
    
    /// <summary>
    /// Collects achievement ids from pages of /me/achievements: each page's "data" list holds
    /// entries whose data.achievement.id is read. Entries without an id are logged and skipped. An
    /// exception stops parsing but still returns the ids gathered so far.
    /// </summary>
    private List<string> GetIds(List<IDictionary> data)
    {
        List<string> ids = new List<string>();
        try 
        {
            foreach (IDictionary item in data)
            {
                var item_data = item["data"] as IList;
                foreach (IDictionary obj in item_data)
                {
                    var result = obj["data"] as Dictionary<string, object>;
                    var achievement = result["achievement"] as Dictionary<string, object>;
                    if (achievement != null &&
                        achievement.ContainsKey("id"))
                    {
                        ids.Add(achievement["id"].ToString());
                    }
                    else
                    {
                        fxLog.Error(this, "Achievement without id: " + obj.ToFxJson());
                    }
                }
            }
        }
        catch (Exception e)
        {
            fxLog.Error(this, "Error parsing data");
            fxLog.Error(e);
        }
        return ids;
    }
    
    /// <summary>
    /// Splits data into consecutive chunks of at most count items, yielding a new list each time.
    /// Example: 120 ids with count 50 give chunks of 50, 50 and 20. An empty list yields nothing,
    /// so no empty chunk is ever produced.
    /// </summary>
    private IEnumerable parts(List<string> data, int count)
    {
        int counter = 0;
        var part = new List<string>();
        for (int i = 0; i < data.Count; ++i)
        {
            ++counter;
            part.Add(data[i]);
            
            // The second condition flushes the final, shorter chunk.
            if (counter == count || i == data.Count - 1) //end of data
            {
                yield return part;
                counter = 0;
                part = new List<string>();
            }
        }
    }
    
    /// <summary>
    /// For each chunk of up to IDS_REQUEST_COUNT achievement ids, runs one paginated Graph API
    /// request for their "data" field, limited to the stage or prod app id. Each object in the
    /// response is passed to parseFbAchievements. A failed chunk is logged and skipped, and the
    /// later chunks are still requested.
    /// </summary>
    private IEnumerator fetchAchievementsData(List<string> ids_list)
    {
        string ids;
        var data = ids_list;
        foreach (List<string> ids_part in parts(data, IDS_REQUEST_COUNT))
        {
            // Joins the chunk with commas, e.g. ["a","b","c"] becomes "a,b,c". Aggregate throws on
            // an empty sequence, but parts never yields one.
            ids = ids_part.Aggregate((part_res, part_item) => part_res + "," + part_item);
            fxLog.Debug(this, "Requesting ids: " + ids);
            var paginator = new FbPaginator(
                "/v2.2/",
                new Dictionary<string, string>
                {
                    { "ids", ids },
                    { "fields", "data" },
                    { "limit", "500"},
                    { "app_id_filter", Feature.IsItStage() || Feature.IsItFBStageApp() 
                        ? GlobalConstants.FB_ID_STAGE
                        : GlobalConstants.FB_ID_PROD }
                });
            yield return StartCoroutine(paginator.request());
            fxLog.Debug(this, "Parsing response");
            
            if (!paginator.Success)
            {
                fxLog.Warn(this, "Request failed, skipping to next request");
                continue;
            }
            
            foreach (IDictionary response_item in paginator.response)
            {
                var response_data = response_item as Dictionary<string, object>;
                // Each response object maps a requested id to that achievement's data, so the keys
                // are ignored and only the values are parsed.
                foreach (KeyValuePair<string, object> pair in response_data)
                {
                    parseFbAchievements(pair.Value as Dictionary<string, object>);
                }
            }
        }
    }
    
    /// <summary>
    /// Fills postedFbAchievements once: it lists the player's achievements for this app, then
    /// fetches each achievement's data to learn its quest id. A call made while a fetch is running
    /// waits for it and then sees achievements_fetched set. Without publish permissions it returns
    /// without setting the flag, so a later call can try again after permissions change.
    /// </summary>
    protected IEnumerator fetchFbAchievements()
    {
        if (achievements_fetching) {
            while (achievements_fetching) {
                yield return null;
            }
        }
        
        if (!hasPublishPermissions()) {
            fxLog.Debug(this, "Will not fetch fb achievements. Because no write permissions");
            yield break;
        }
        
        if (achievements_fetched) {
            yield break;
        }
        
        fxLog.Debug(this, "Fetching fb achievement");
        bool fetching = true;
        achievements_fetching = true;
        var request_params = new Dictionary<string, string>
        {
            { "fields", "data" },
            { "limit", "500" },
            { "app_id_filter", Feature.IsItStage() || Feature.IsItFBStageApp()
                    ? GlobalConstants.FB_ID_STAGE
                    : GlobalConstants.FB_ID_PROD }
        };
        var paginator = new FbPaginator("/v2.2/me/achievements", request_params);
        // Waits for all pages of the achievements list before resolving ids.
        yield return StartCoroutine(paginator.request());

        if (paginator.Success)
        {
            var ids = GetIds(paginator.response);
            yield return StartCoroutine(fetchAchievementsData(ids));
        }
        
        // Set even when the listing request failed, so this run counts as done and later calls do
        // not retry.
        achievements_fetched = true;
        achievements_fetching = false;
        yield return null;
    }
    
    /// <summary>
    /// Reads each entry of fb_data["data"], parses its achievement URL and adds the URL's "id"
    /// query value to postedFbAchievements. Null input or a missing "data" key is logged and
    /// ignored. An exception stops the loop but keeps the ids added before it. The list is not
    /// checked for duplicates.
    /// </summary>
    protected void parseFbAchievements(Dictionary<string, object> fb_data)
    {
        try
        {
            if (fb_data == null || !fb_data.ContainsKey("data")) 
            {
                fxLog.Error(this, "Unknown achievements format. Doing nothing");
                return;
            }
          
            var list = fb_data["data"] as IList;
            foreach (IDictionary item in list)
            {
                var result = item["data"] as Dictionary<string, object>;
                var achievement = result["achievement"] as Dictionary<string, object>;
                var achievement_params = WebUtils.parseURL(achievement["url"].ToString());
                
                if (Feature.IsItStage()) {
                    fxLog.Debug(this, "Parsing achievement url: " + achievement["url"]);
                    fxLog.Debug(this, "Got parsed url: " + achievement_params.ToPrettyString());
                }
                
                if (achievement_params != null &&
                    achievement_params.ContainsKey("id")) 
                {
                    postedFbAchievements.Add(achievement_params["id"]);
                }
                else
                {
                    fxLog.Error(this, "Achievement without id: " + fb_data.ToPrettyString());
                }
            }
        }
        catch (Exception e)
        {
            fxLog.Error(this, "Error parsing achievements");
            fxLog.Error(e);
        }
        
        if (Feature.IsItStage()) {
            fxLog.Debug(this, "Parsed and got posted achievements: " + postedFbAchievements.ToPrettyString());
        }
    }

    /// <summary>
    /// Forces the next hasPublishPermissions call to read the session permissions again, e.g. after
    /// a new login grants more.
    /// </summary>
    protected void ClearPermissionsCache()
    {
        _hasPublishPermissions = null;        
    }

    /// <summary>
    /// Reads the session permissions once and caches whether publish_stream or publish_actions is
    /// among them. With no valid session it still returns a value cached earlier, or false if none
    /// exists. A session with null permissions caches false.
    /// </summary>
    protected virtual bool hasPublishPermissions()
    {
        if (FacebookCombo.isSessionValid())
        {
            if (!_hasPublishPermissions.HasValue)
            {
                var permissions = FacebookCombo.getSessionPermissions();
                if (permissions != null)
                {
                    _hasPublishPermissions = permissions.Contains("publish_stream") || permissions.Contains("publish_actions");
                }
                else
                {
                    _hasPublishPermissions = false;
                }
            }
        }
            
        return _hasPublishPermissions ?? false;
    }
    
    /// <summary>
    /// Posts a quest as a Facebook achievement when its config has a non-zero score_fb, the player
    /// has publish permissions and the quest is not in postedFbAchievements. The quest id is
    /// recorded only in the success callback. A score_fb that is not a boxed int makes the cast
    /// throw, and the catch below logs it.
    /// </summary>
    protected void postFbAchievement(string quest_id, Dictionary<string, object> quest_config)
    {
        try
        {
            if (!quest_config.ContainsKey("score_fb") || ((int) quest_config["score_fb"]) == 0) { return; }

            if (!hasPublishPermissions() || postedFbAchievements.Contains(quest_id)) { return; }

            string url = fbAchievementUrl(quest_id);
            fxLog.Debug(this, "Posting achievement " + quest_id + " to facebook: " + url);
            
            // The canvas build goes through the FB SDK with string parameters; other platforms use
            // P31Facebook graphRequest with an object dictionary.
            if (PlatformHelper.currentPlatform() == Platforms.canvas)
            {
                var param = new Dictionary<string, string>
                {
                    { "achievement", url }
                };
                fxLog.Debug(this, "Posting facebook achievement. Url: " + url
                    + ". AppId: " + FB.AppId
                    + ", AccessTokenExpiration: " + FB.AccessTokenExpiresAt
                    + ", IsLoggedIn: " + FB.IsLoggedIn
                    + ", UserId: " + FB.UserId);
                FB.API("/v2.2/me/achievements", Facebook.HttpMethod.POST, delegate (FBResult result) 
                {
                    fxLog.Debug(this, "Facebook achievement " + quest_id + " posted with result " + result.Error + ", " + result.Text);                
                    if (string.IsNullOrEmpty(result.Error))
                    {
                        postedFbAchievements.Add(quest_id); 
                    } 
                    else
                    {
                        fxLog.Error("postFbAchievement", "Error: " + result.Error);
                    }
                }, param);
            }
            else
            {
                var p = new Dictionary<string, object>();
                p["achievement"] = url;

                P31Facebook.instance.graphRequest(
                    "/v2.2/me/achievements",
                    Prime31.HTTPVerb.POST,
                    p,
                    delegate(string error, object fb_result)
                    {
                        fxLog.Debug(this, "Facebook achievement " + quest_id + " posted with result " + error + ", " + (fb_result ?? string.Empty));
                        if (string.IsNullOrEmpty(error))
                        {
                            postedFbAchievements.Add(quest_id);
                        }
                    });
            }
        }
        catch (Exception e)
        {
            fxLog.Error(e);
        }
    }
    
    /// <summary>
    /// Posts score only for the one leaderboard named by config facebook.leaderboard_to_post_score,
    /// and only with publish permissions. Other ids, or an empty config value, return without a
    /// request. The results are only logged.
    /// </summary>
    protected void postFbLeaderboard(string leaderboard_id, long score)
    {
        try
        {
            var leaderboardForScoreToPost = 
                MonoSingleton<Config>.get
                .Value<Dictionary<string, object>>("facebook")
                .GetValueOrDefault("leaderboard_to_post_score", string.Empty).ToString();
            if (string.IsNullOrEmpty(leaderboardForScoreToPost)
                || leaderboard_id != leaderboardForScoreToPost)
            {
                fxLog.Debug(this, "Would not post to facebook leaderboard: " + leaderboard_id + " becausee != " + leaderboardForScoreToPost ?? string.Empty);
                return;
            }

            if (!hasPublishPermissions())
            {
                fxLog.Debug(this, "Would not post to facebook leaderboard: " + leaderboard_id + " no permissions");
                return; 
            }
            
            if (PlatformHelper.currentPlatform() == Platforms.canvas)
            {
                var param = new Dictionary<string, string>
                {
                    { "score", score.ToString() }   
                };
                fxLog.Debug(this, "Posting score to facebook: " + param.ToPrettyString());
                FB.API("/v2.2/me/scores", Facebook.HttpMethod.POST, delegate (FBResult result) 
                {
                    fxLog.Debug(this, "Facebook score " + score + " posted with result " + result.Error + ", " + result.Text);                
                }, param);
            }
            else
            {
                var p = new Dictionary<string, object>();
                p["score"] = score.ToString();
                fxLog.Debug(this, "Posting score to facebook: " + p.ToPrettyString());
                P31Facebook.instance.graphRequest(
                    "/v2.2/me/scores",
                    Prime31.HTTPVerb.POST,
                    p,
                    delegate(string error, object fb_result)
                    {
                        fxLog.Debug(this, "Facebook score " + score + " posted with result " + error + ", " + (fb_result ?? string.Empty));
                    });
            }
        }
        catch (Exception e)
        {
            fxLog.Error(e);
        }
    }
    
    /// <summary>
    /// Deletes handled app requests so the next processFbAppRequests call does not see them again.
    /// A null or empty list does nothing. Canvas sends one DELETE per id; other platforms send a
    /// single batch of DELETE requests and log one result for all of them.
    /// </summary>
    private void deleteRequests(List<string> requests_ids)
    {
        if (requests_ids == null || requests_ids.Count == 0)
        {
            fxLog.Debug(this, "No requests to delete");
            return;
        }
        // fb_canvas
        if (PlatformHelper.currentPlatform() == Platforms.canvas)
        {
            foreach (string item in requests_ids)
            {
                // Copied into a local declared inside the loop so each callback logs its own id.
                string id = item;
                FB.API("/v2.2/" + id, Facebook.HttpMethod.DELETE, delegate (FBResult fb_result) 
                {
                    if (!String.IsNullOrEmpty(fb_result.Error))
                    {
                        fxLog.Warn(this, "Error deleting request: " + fb_result.Error);
                    }
                    else
                    {
                        fxLog.Debug(this, "Deleted request: " + id);
                    }
                });
            }
        }
        // other
        else
        {
            var batch_requests = new List<FacebookBatchRequest>();

            foreach (var request_id in requests_ids)
            {
                batch_requests.Add(new FacebookBatchRequest(request_id, "DELETE"));
            }
            P31Facebook.instance.graphRequestBatch(
                batch_requests, 
                delegate(string error, object data) 
                {
                    if (!string.IsNullOrEmpty(error))
                    {
                        fxLog.Warn(this, "Error deleting " + requests_ids.Count + " requests: " + error);
                    } else
                    {
                        fxLog.Debug(this, "Deleted: " + requests_ids.Count + " request");
                    }
                });
        }
    }

    /// <summary>
    /// Serializes data to JSON, encrypts it and passes cb the ciphertext as URL-friendly base64,
    /// the form parseRequest decodes. The work waits until ProtocolCipher is ready, so cb may run
    /// later than this method returns.
    /// </summary>
    protected void FbSerializeRequestData(FBRequestData data, Action<string> cb)
    {
        ProtocolCipher.get.waitForProtocolOrExecuteImmediately(
            delegate
            {
                ProtocolCipher.get.Encrypt(
                    JsonWriter.Serialize(data),
                    delegate(byte[] cipher)
                    {
                        cb(CryptoUtils.ConvertBase64ToUrlFriendly(Convert.ToBase64String(cipher)));
                    });
            });
    }

    /// <summary>
    /// Builds the Facebook feed dialog parameters for sharing a replay: the link is FBShareURL
    /// filled with the encrypted replay ident, and the caption includes shareString. It also
    /// records replay_ident so processFbDialogLink can mark it shared. callback runs only after
    /// encryption finishes.
    /// </summary>
    protected void fbWithShareReplayFbParam(string shareString, string replay_ident, Action<Dictionary<string, string>> callback)
    {
        _replayIdentToShare = replay_ident;

        var param = new Dictionary<string, string>
        {
            { "replay_ident", replay_ident }
        };
        ProtocolCipher.get.waitForProtocolOrExecuteImmediately(
            delegate
            {
                ProtocolCipher.get.Encrypt(
                    JsonWriter.Serialize(param),
                    delegate(byte [] ciphertext)
                    {
                        string encrypted_param = CryptoUtils.ConvertBase64ToUrlFriendly(
                            Convert.ToBase64String(ciphertext));
                        string url = string.Format(GlobalConstants.ShareStrings.FBShareURL, encrypted_param);

                        var action = new Dictionary<string, string> {
                            { "name", GlobalConstants.ShareStrings.FBShareActionName },
                            { "link", url }
                        };
                        // The dialog takes "actions" as a JSON string holding a one-element list
                        // of name/link pairs.
                        var actions = new List<Dictionary<string, string>> { action };

                        var fb_param = new Dictionary<string, string>
                        { 
                            { "name",        GlobalConstants.ShareStrings.FBShareTitle },
                            { "link",        url },
                            { "caption",     string.Format(GlobalConstants.ShareStrings.FBShareCaption, shareString) },
                            { "description", GlobalConstants.ShareStrings.FBShareDescription },
                            { "picture",     GlobalConstants.ShareStrings.FBSharePicURL },
                            { "actions",     JsonWriter.Serialize(actions) },
                            { "ref",         "replay" }
                        };

                        callback(fb_param);
                    });
            });
    }

    /// <summary>
    /// Posts a Twitter status with the same caption and encrypted replay link used for Facebook. It
    /// reports through cb: an empty string on success, the error text on failure. The success
    /// statistic is sent only when cb is not null.
    /// </summary>
    protected void twitterShareReplay(string shareString, string replay_ident, Action<string> cb)
    {
        fxLog.Debug(this, string.Format("twitterShareReplay. shareString: {0}, replay_ident: {1}",
            shareString,
            replay_ident));
        var param = new Dictionary<string, string>
        {
            { "replay_ident", replay_ident }
        };
        ProtocolCipher.get.waitForProtocolOrExecuteImmediately(
            delegate
            {
                ProtocolCipher.get.Encrypt(
                    JsonWriter.Serialize(param),
                    delegate(byte[] ciphertext) 
                    {
                        string encrypted_param =  CryptoUtils.ConvertBase64ToUrlFriendly(
                            Convert.ToBase64String(ciphertext));
                        string url = string.Format(GlobalConstants.ShareStrings.FBShareURL, encrypted_param);
                        string status = string.Format(GlobalConstants.ShareStrings.ShareTwitterFormat, string.Format(GlobalConstants.ShareStrings.FBShareCaption, shareString), url);
                        // Both handlers are declared first and assigned afterwards, so each can
                        // remove the other. The first finish or fail event detaches both, and cb
                        // runs at most once for this post.
                        Action<object> onReguestFinish = null;
                        Action<string> onRequestFailed = null;
                        onReguestFinish = delegate (object res)
                        {
                            TwitterManager.requestDidFinishEvent -= onReguestFinish;
                            TwitterManager.requestDidFailEvent -= onRequestFailed;
                            if (cb != null) {
                                cb(string.Empty);
                                StatUtils.get.sendTwitterShareReplay();
                            }
                        };
                        onRequestFailed = delegate(string error) 
                        {
                            TwitterManager.requestDidFinishEvent -= onReguestFinish;
                            TwitterManager.requestDidFailEvent -= onRequestFailed;
                            if (cb != null) {
                                cb(error);
                            }
                        };
                        TwitterManager.requestDidFinishEvent += onReguestFinish;        
                        TwitterManager.requestDidFailEvent += onRequestFailed;
                        TwitterCombo.postStatusUpdate(status);
                    });
            });
    }
        
    /// <summary>
    /// Tells processFbDialogLink which kind of share produced a completed feed dialog.
    /// </summary>
    public enum ShareType
    {
        Replay  = 0,
        InGame  = 1
    }
    /// <summary>
    /// Fixed feed dialog parameters for the in-game share; unlike the replay share it needs no
    /// encryption and returns at once.
    /// </summary>
    protected Dictionary<string, string> fbGenerateShareInGameDialogOpts()
    {
        Dictionary<string, string> fb_param = new Dictionary<string, string> 
        { 
            { "name",        GlobalConstants.ShareStrings.FBInGameTitle },
            { "link",        GlobalConstants.ShareStrings.FBInGameURL },
            { "caption",     GlobalConstants.ShareStrings.FBInGameCaption },
            { "description", GlobalConstants.ShareStrings.FBInGameDescription},
            { "picture",     GlobalConstants.ShareStrings.FBInGamePicURL},
            { "ref",         "ingame"}
        };
        
        return fb_param;
    }
    
    /// <summary>
    /// Builds app-request dialog parameters for inviting friends. It encrypts a payload of type "i"
    /// with the player's unique identifier and adds it as "data", which parseRequest later decodes
    /// on the receiving side. callback runs after encryption finishes.
    /// </summary>
    protected void fbWithInviteDialogFbParam(Action<Dictionary<string, string>> callback)
    {
        fxLog.Debug(this, "Starting fb invite dialog");
        Dictionary<string, string> parameters = new Dictionary<string, string>
        {
            { "message", GlobalConstants.ShareStrings.FBInviteFriendsMessage },
            { "ref",     "invite" }
        };
        parameters.Add("title", GlobalConstants.ShareStrings.FBInviteTitle);
        
        FBRequestData data_struct = new FBRequestData();
        data_struct.type = "i";
        data_struct.uid = UserInfo.get.uniqueIdentifier;
        FbSerializeRequestData(
            data_struct,
            delegate(string data_str)
            {
                parameters.Add("data", data_str);
                // Added after "data" so the dialog excludes friends who already have the game
                // installed.
                AddExcludeIdsParameterForFriendsWithInstalledGame(parameters);
                fxLog.Debug(this, "Showing fb invite dialog");
                callback(parameters);
                Bugsnag.leaveBreadcrumb("Facebook invitation dialog opened");
        });
    }

    /// <summary>
    /// Adds "exclude_ids" as a JSON array of Facebook ids of friends with the game installed,
    /// skipping friends without an fb_id. Nothing is added when no such friend exists. Errors, such
    /// as an existing "exclude_ids" key making Add throw, are logged.
    /// </summary>
    protected void AddExcludeIdsParameterForFriendsWithInstalledGame(Dictionary<string, string> parameters)
    {
        try
        {
            var ids = new List<string>();
            var friends = SocialAPI.get.friends;
            foreach (var friend in friends)
            {
                if (!string.IsNullOrEmpty(friend.fb_id)
                    && friend.installed)
                {
                    ids.Add(friend.fb_id);
                }
            }
            if (ids.Count > 0)
            {
                parameters.Add("exclude_ids", JsonWriter.Serialize(ids.ToArray()));
            }
        }
        catch (Exception exp)
        {
            fxLog.Error(exp);
        }
    }

    /// <summary>
    /// Reads the completion URL or message of a Facebook dialog. A message containing "request" is
    /// an invite result, one containing "post_id" is a feed share, and anything else is ignored.
    /// The "request" check comes first, so a message with both counts as an invite.
    /// </summary>
    protected void processFbDialogLink(ShareType currentShareType, string message)
    {
        try
        {
            fxLog.Warn(this, "processFbDialogLink " + message);
            if (message.IndexOf("request") != -1)
            {
                fxLog.Debug(this, "Setting fb invites");
                // Each "to...=<digits>" match is one invited recipient; e.g. "to[0]=111&to[1]=222"
                // gives 2 matches. With no match no invite is recorded.
                MatchCollection mc = Regex.Matches(message, "(to.*?[=])(?<id>(\\d+))");
                if (mc.Count == 0)
                {
                    Bugsnag.leaveBreadcrumb(
                        "onFbDialogCompletedWithUrlEvent parsing error: mc.Count = 0");
                    return;
                }

                // Recorded with the fixed value 1 whatever the number of recipients; the count
                // appears only in the breadcrumb.
                var action = new SetFBInvites(1);
                action.ExecuteImmediatelyIfChanges();
                Bugsnag.leaveBreadcrumb(
                    L10N.GetPluralized(
                        "{0:facebook invitation was sent,facebook invitations were sent}.",
                        new[] { mc.Count.ToString() }
                    )
                );
            }
            else if (message.IndexOf("post_id") != -1)
            {
                switch (currentShareType)
                {
                case ShareType.Replay:
                    StatUtils.get.sendFbShareReplay();
                    DailyReplayShared();
                    break;
                case ShareType.InGame:
                    StatUtils.get.sendFbShareInGame();
                    var action = new SetFBSharedInGame();
                    action.ExecuteImmediatelyIfChanges();
                    break;
                }
                // Runs for both share types and uses whichever ident fbWithShareReplayFbParam
                // stored last.
                if (!string.IsNullOrEmpty(_replayIdentToShare))
                {
                    SocialAPI.get.RememberReplayAsShared(_replayIdentToShare);
                }
            }
            else
            {
                fxLog.Debug(this, "Not an request dialog");
                return;
            }
        }
        catch (Exception e)
        {
            fxLog.Error(e);
        }
    }

    protected void DailyReplayShared()
    {
        var action = new SetDailyReplayShared();
        action.ExecuteImmediatelyIfChanges();
    }

    /// <summary>
    /// Builds an achievement URL by formatting FbAchievementsUrl with the app endpoint and the
    /// quest id. The endpoint comes from config facebook.graph_api_endpoints, keyed "stage" for the
    /// stage app and "prod" otherwise, with a fixed fallback. parseFbAchievements reads the "id"
    /// query value back from such URLs.
    /// </summary>
    protected string fbAchievementUrl(string id)
    {
        string facebook_url = MonoSingleton<Config>.get
            .Value<Dictionary<string, object>>("facebook", "graph_api_endpoints")
            .GetValueOrDefault(
                Feature.IsItFBStageApp () ? "stage" : "prod", 
                "http://apps.facebook.com/galaxycontrol_stage").ToString();
        return string.Format(GlobalConstants.FBAchievementsStrings.FbAchievementsUrl,
            facebook_url, id);
    }
    
    public void logFbEvent(string eventName, double? valueToSum, Dictionary<string, object> parameters)
    {
        // A value to sum selects the logEvent overload that takes a number; without one the event
        // carries only its parameters.
        if (valueToSum != null)
        {
            FacebookCombo.logEvent(eventName, (double) valueToSum, parameters);
        }
        else
        {
            FacebookCombo.logEvent(eventName, parameters);
        }
    }
    
    /// <summary>
    /// Builds the replay-share parameters with empty text and ident and asks the Android helper
    /// whether a message dialog can be shown for them. result is set inside the callback, and the
    /// method returns whatever value it holds when fbWithShareReplayFbParam returns.
    /// </summary>
    protected bool canPresentMessageDlg()
    {
        var result = false;

        this.fbWithShareReplayFbParam("", "", fb_param =>
        {
            if (this.canPresentMessageDialog(
                    fb_param["link"],
                    fb_param["name"],
                    fb_param["caption"],
                    fb_param["description"],
                    fb_param["picture"]
                ))
            {
                result = true;
            }
            else
            {
                result = false;
            }
        });
        return result;
    }

    /// <summary>
    /// Asks the Android support class's singleton, reached through JNI, whether it can show a
    /// message dialog. The editor always answers false, and any JNI failure is logged and answered
    /// false. The using blocks release the Java references when the call ends.
    /// </summary>
    protected bool canPresentMessageDialog(
        string link,
        string name,
        string caption,
        string desc,
        string pic_url)
    {
        fxLog.Debug(this, "canPresentMessageDialog");
        Bugsnag.leaveBreadcrumb("canPresentMessageDialog");
        if (PlatformHelper.currentPlatform() == Platforms.editor)
        {
            return false;
        }

        var result = false;
        
        try
        {
            using (var evilKlass = new AndroidJavaClass("gl.fx.galaxycontrol.fxSupport"))
            { 
                if (evilKlass != null) 
                { 
                    using (var evilInstance = evilKlass.CallStatic<AndroidJavaObject>("instance")) 
                    { 
                        if (evilInstance != null)
                        {
                            result = evilInstance.Call<bool>(
                                "canPresentMessageDialog");
                        }
                        else
                        {
                            fxLog.Error(new Exception("instance is null!"));
                        } 
                    } 
                } else 
                { 
                    fxLog.Error(new Exception("klass is null!")); 
                } 
            }
        }
        catch(Exception e)
        {
            fxLog.Error(e);
        }

        fxLog.Debug(this, "canPresentMessageDialog: " + result);
        return result;
    }

    /// <summary>
    /// Asks the same Android singleton to open its message dialog with the given link, title,
    /// caption, description and picture URL. The editor does nothing, and failures are only logged.
    /// </summary>
    protected void shareWithMessages(
        string link,
        string name,
        string caption,
        string desc,
        string pic_url)
    {
        fxLog.Debug(this, "shareWithMessageDialog");
        Bugsnag.leaveBreadcrumb("shareWithMessageDialog");
        if (PlatformHelper.currentPlatform() == Platforms.editor)
        {
            return;
        }
        
        try
        {
            using (var evilKlass = new AndroidJavaClass("gl.fx.galaxycontrol.fxSupport"))
            {
                if (evilKlass != null) 
                {
                    using (var evilInstance = evilKlass.CallStatic<AndroidJavaObject>("instance"))
                    {
                        if (evilInstance != null)
                        {                                 
                            evilInstance.Call(
                                "shareWithMessageDialog",
                                link,
                                name,
                                caption,
                                desc,
                                pic_url);
                        }
                        else
                        {
                            fxLog.Error(new Exception("instance is null!"));
                        }
                    }
                } else 
                {
                    fxLog.Error(new Exception("klass is null!"));
                }
            }
        }
        catch(Exception e)
        {
            fxLog.Error(e);
        }
    }

    /// <summary>
    /// Reads the Twitter consumer key and secret from config twitter.&lt;current environment&gt;
    /// and starts TwitterCombo only when both are present. Otherwise Twitter stays uninitialized.
    /// </summary>
    protected void twitterInit()
    {
        var twitter_conf = MonoSingleton<Config>.get
            .Value<Dictionary<string, object>>("twitter", Feature.Env());
        var consumer_key = twitter_conf.GetValueOrDefault("consumer_key", string.Empty).ToString();
        var consumer_secret = twitter_conf.GetValueOrDefault("consumer_secret", string.Empty).ToString();

        //validate + init twitter
        if (!string.IsNullOrEmpty(consumer_key) && !string.IsNullOrEmpty(consumer_secret))
        {
            TwitterCombo.init(consumer_key, consumer_secret);
        }
    }

    /// <summary>
    /// Shows the Twitter login dialog and reports through cb: an empty string on success, the error
    /// text on failure. Like twitterShareReplay, the first success or failure event removes both
    /// handlers, so cb runs at most once per call.
    /// </summary>
    protected void showTwitterLoginDialog(Action<string> cb)
    {
        Action<string> onLoginSuccess = null;
        Action<string> onLoginFailed = null;
        onLoginSuccess = delegate (string result) 
        {
            fxLog.Debug(this, "Twitter login success: " + result);
            TwitterManager.loginSucceededEvent -= onLoginSuccess;
            TwitterManager.loginFailedEvent -= onLoginFailed;

            if (cb != null) {
                cb(string.Empty);
            }
        };
        onLoginFailed = delegate(string error) 
        {
            fxLog.Debug(this, "Twitter login failed: " + error);
            TwitterManager.loginSucceededEvent -= onLoginSuccess;
            TwitterManager.loginFailedEvent -= onLoginFailed;
            if (cb != null) {
                cb(error);
            }
        };
        TwitterManager.loginSucceededEvent += onLoginSuccess;
        TwitterManager.loginFailedEvent += onLoginFailed;
        TwitterCombo.showLoginDialog();
    }

    protected bool twitterIsLoggedIn()
    {
        return TwitterCombo.isLoggedIn();
    }
}
