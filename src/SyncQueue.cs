/*
 * Batches queued game actions into one JSON POST, sends it through a chosen HTTP transport, and
 * handles the reply, retry backoff, error forms and server-time tracking. SendAction adds a
 * Request to _actionsQueue and then picks one of three paths: restart the whole sync when a
 * world-fetching request is in flight, send now through SendRequests, or arm the
 * ActionsQueueTimer, whose callback is also SendRequests. SendRequestsRoutine waits a Fibonacci
 * backoff, builds the batch, marks queued entries Sent, saves the queue to a per-user file and
 * starts Send. Send stamps request numbers, posts, polls until the transport calls back, then
 * checks the echoed number, applies server time and errors, removes sent entries and clears
 * _syncIsInProgress. That flag gates every new send until a reply is handled or StopAll runs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Text;
using Pathfinding.Serialization.JsonFx;
using System.Threading;

public class SyncQueue : MonoSingleton<SyncQueue>
{
  /// <summary>
  /// protocolRoute turns this into "/v1", followed by a security suffix and a user query.
  /// </summary>
  public static readonly int PROTOCOL_VERSION = 1;

  /// <summary>
  /// Once the queue holds this many entries, NeedSync forces an immediate send instead of waiting
  /// for the timer.
  /// </summary>
  private const int MaxCounter = 30;
  /// <summary>
  /// The ActionsQueueTimer is reset to this many seconds when the queue holds no urgent entry but
  /// does hold a user-type action.
  /// </summary>
  private const int RequestsTimerTime = 60; //sec
  /// <summary>
  /// Upper bound in seconds on the delay returned by GetResendTime.
  /// </summary>
  private const int MaxTimeBetweenAttempts = 20; //sec

  /// <summary>
  /// No more than this many leading characters of the user identifier are appended to a route as a
  /// query string.
  /// </summary>
  private const int USER_UID_SYMBOLS_COUNT_IN_REQUEST = 6;

  /// <summary>
  /// CheckLastSync runs its inactivity send no more often than once per this many seconds.
  /// </summary>
  private const float ActivitiCheckTime = 120f; //sec
  /// <summary>
  /// CheckLastSync treats the last request as overdue once this many seconds have passed since it
  /// was posted.
  /// </summary>
  private const double ExpectedResponseTime = 60; //sec
  /// <summary>
  /// A touch later than this many seconds after the last request counts as user activity that has
  /// not been synced yet.
  /// </summary>
  private const double ExpectedTouchTime = 5; //sec
  /// <summary>
  /// Once this many seconds pass since the last request with nothing pending, CheckLastSync shows
  /// the restart form.
  /// </summary>
  private const double ForceRestartFormTimeOut = 240; //sec

  /// <summary>
  /// Picks the "g" route suffix and ZSecureHttpTransport when true, or "x" and SecureHttpTransport
  /// when false. It has no effect while UseInsecureProtocol is set.
  /// </summary>
  public bool UseZSecureProtocol = true;

  /// <summary>
  /// Holds the number the next Send will stamp. StopAll sets it to -1, so the first batch after a
  /// stop carries -1 and the one after it carries 0.
  /// </summary>
  public int CurrentRequestNumber
  {
    get { return _requestNumber; }
  }

  /// <summary>
  /// Calculated server time given by server in timestamp milliseconds
  /// </summary>
  public long serverTime
  {
    // _timeSinceLastSync2 moves only when IncrementServerTime runs, so between calls this value
    // stays frozen.
    get { return _serverTime + _timeSinceLastSync2; }
  }

  /// <summary>
  /// Calculated Legacy.Time as Unix UTC1970 time (seconds)
  /// </summary>
  public int serverTimeSec
  {
    // Integer division truncates the milliseconds, so for example 12345 ms gives 12.
    get { return (int)(serverTime / 1000); }
  }
  /// <summary>
  /// Seconds until timestamp
  /// </summary>
  /// <param name="at"></param>
  /// <returns>Seconds since time given timestamp Uses CurrentServerTime in seconds</returns>
  public int secondsFrom(int at)
  {
    // The result is positive while at is still ahead: at = 1000 against a serverTimeSec of 940
    // gives 60.
    return at - serverTimeSec;
  }

  /// <summary>
  /// When this is set, UpdateServerTime ignores server replies, while UpdateServerTimeTESTONLY
  /// still applies its value.
  /// </summary>
  public static bool DontUpdateServerTimeTESTONLY = false;
  /// <summary>
  /// Raw, unscaled milliseconds since the last ResetSyncTime, recomputed by each
  /// IncrementServerTime call.
  /// </summary>
  public long _timeSinceLastSync = 0;
  public bool DoNotSendRestartApp = false;
  public bool DoNotShowInfoForm = false;
  public bool DoNotFlushActions = false;
  public bool UseInsecureProtocol = false;

  /// <summary>
  /// Unlike _requestNumber, StopAll never resets this counter, so it keeps counting across stops
  /// for the whole session.
  /// </summary>
  private int _lifetimeRequestNumber = 0;
  private int _requestNumber = 0;
  /// <summary>
  /// Time.realtimeSinceStartup at the last reset; elapsed sync time is measured from here.
  /// </summary>
  private float _lastSyncTime = 0;
  /// <summary>
  /// Millisecond timestamp taken from the download_time of the last reply that was allowed to
  /// update the clock.
  /// </summary>
  private long _serverTime = 0;
  /// <summary>
  /// Pending requests. Entries flagged Sent stay here until a handled reply removes them, so a
  /// retry batch includes them again.
  /// </summary>
  private List<Request> _actionsQueue = new List<Request>();

  /// <summary>
  /// The previous raw reading, kept so that IncrementServerTime can compute the delta between two
  /// calls.
  /// </summary>
  private long _previousTimeSinceLastSync = 0;
  /// <summary>
  /// Speed-scaled elapsed milliseconds added onto _serverTime. A value of 0 means "just reset" and
  /// selects the first-call branch.
  /// </summary>
  private long _timeSinceLastSync2 = 0;
  /// <summary>
  /// The last raw delta in milliseconds between two IncrementServerTime calls, returned by
  /// ServerDeltaTime.
  /// </summary>
  private long _difference;
  /// <summary>
  /// Coroutine factory that OnServerResponse runs as a Job with each reply and its status.
  /// </summary>
  public CallbackSync ServerResponse = null;

  /// <summary>
  /// Keeps at most one response handler alive, because the previous job is killed before a new one
  /// starts.
  /// </summary>
  private Job _serverResponseJob;

  private int _successfulRequests = 0;
  private int _failedAttempts = 0;

  /// <summary>
  /// Runs Send. debugCheckRunning is called on it before each replacement.
  /// </summary>
  private Job _sendJob = null;
  /// <summary>
  /// Runs SendRequestsRoutine, started either by SendRequests or by Retry.
  /// </summary>
  private Job _sendRequestsJob = null;
  /// <summary>
  /// Set by SendRequests and cleared by Send (after a handled reply or a serialization failure) and
  /// by StopAll. While it is true, CheckAndSend and SendAllRequestsImmediately start nothing.
  /// </summary>
  private bool _syncIsInProgress = false;
  /// <summary>
  /// True while the request in flight asked for a world. ResendAllIfNeeded reads it.
  /// </summary>
  private bool _waitingForWorld = false;

  private bool _isOffline = false;

  /// <summary>
  /// Both times come from realtimeSinceStartup. Each is 0 until the first request or the first
  /// transport callback.
  /// </summary>
  private double _lastRequestTime = 0;
  private double _lastResponseTime = 0;
  /// <summary>
  /// Records whether the last Send planned to process its reply, meaning it waited and did not
  /// skip.
  /// </summary>
  private bool _requestWaitForResponse = true;

  /// <summary>
  /// Length in characters of the last response text, or 0 when that text was empty.
  /// </summary>
  public int LastResponseSize = 0;
  public bool DontSendActionsTestOnly = false; 
  public Callback NotifyOnlyErrorsCallback = null;

  /// <summary>
  /// In the Builder state, failures beyond this count bring up the restart form, so it first
  /// appears on the sixth consecutive failure.
  /// </summary>
  private int MaxAttemptsBeforePromptToRestart = 5;

  /// <summary>
  /// Keeps CheckLastSync from showing its restart form more than once until ResetMissingDialog
  /// clears this flag.
  /// </summary>
  private bool _missingDialogAppeared = false;
  /// <summary>
  /// int.MinValue is a sentinel for "not started". CheckLastSync replaces it with the current time
  /// on its first call.
  /// </summary>
  private float _lastActivityCheck = int.MinValue;

  /// <summary>
  /// Primes the server-time counters, then subscribes SendRequests to the timer, so an expiring
  /// timer sends the queue and waits for the reply.
  /// </summary>
  private void Start()
  {
    IncrementServerTime();
    MonoSingleton<ActionsQueueTimer>.get.TimerCallback += SendRequests;
  }

  /// <summary>
  /// Each call adds another RestartHandler subscription to the form's ClickedCallback and hides the
  /// form.
  /// </summary>
  public void InitRestartHandler()
  {
    FormRestartApp restartFormRefresh = MonoSingleton<GUIBehaviour>.get.FindForm<FormRestartApp>();
    if (restartFormRefresh != null)
    {
      restartFormRefresh.ClickedCallback += RestartHandler;
      restartFormRefresh.Widget.Active = false;
    }
  }

  /// <summary>
  /// Sets a new base and restarts elapsed tracking, so serverTime equals time until
  /// IncrementServerTime runs again.
  /// </summary>
  public void UpdateServerTime(long time)
  {
    if (DontUpdateServerTimeTESTONLY)
    {
      return;
    }

    _serverTime = time;
    ResetSyncTime();
  }

  public void UpdateServerTimeTESTONLY(long time)
  {
    _serverTime = time;
    ResetSyncTime();
  }

  public void IncrementServerTime()
  {
    // Nothing changes outside play mode. The first call after a reset takes the raw elapsed value,
    // and later calls add the raw delta scaled by App.get.Speed. For example, reset, then a call
    // at 100 ms gives 100; a call at 150 ms with Speed 2 gives a delta of 50 and adds 100, for
    // 200. A first reading of exactly 0 leaves the field at 0, so the next call takes the
    // raw-value branch again.
    if (Application.isPlaying)
    {
      _timeSinceLastSync = (long)((Time.realtimeSinceStartup - _lastSyncTime) * 1000);

      if (_timeSinceLastSync2 == 0) 
      {
        _timeSinceLastSync2 = _timeSinceLastSync;
        _difference = 0;
      }
      else 
      {
        _difference = _timeSinceLastSync - _previousTimeSinceLastSync;
        _timeSinceLastSync2 += (_difference * App.get.Speed);
      }
      _previousTimeSinceLastSync = _timeSinceLastSync;
    }
  }

  /// <summary>
  /// Calls to this empty method are kept only where UNITY_EDITOR is defined.
  /// </summary>
  [System.Diagnostics.Conditional("UNITY_EDITOR")]
  public void AITime()
  {
  }

  /// <summary>
  /// Raw, unscaled milliseconds. The value is 0 right after the first call that follows a reset.
  /// </summary>
  public long ServerDeltaTime()
  {
    return _difference;
  }
  
  private void ResetSyncTime()
  {
    // Zeroing _timeSinceLastSync2 sends the next IncrementServerTime call into its first-call
    // branch.
    _lastSyncTime = Time.realtimeSinceStartup;
    _timeSinceLastSync2 = 0;
  }

  private void OnServerResponse(SyncData data, QueueStatus status)
  {
    // data may be null when parsing failed. The handler still runs, with the Failed status.
    ObjectsPool.instance.stop_pre_instantiating();
    if (ServerResponse != null)
    {
      App.get.StopReReceiveResponse();
      JobHelper.kill_job(_serverResponseJob);
      _serverResponseJob = new Job(ServerResponse(data, status));
    }
  }

  public void StopServerResponse()
  {
    JobHelper.kill_job(_serverResponseJob);
  }

  // do not use for production build!
  public void AdminFakeResponse(SyncData data, QueueStatus status)
  {
    // Mirrors Send's success bookkeeping (reset failures, clear the in-progress flag, count a
    // success) but leaves _actionsQueue and its Sent flags untouched.
    FailedAttempts = 0;
    _syncIsInProgress = false;
    SuccessfulRequests++;

    fxLog.Warn(this, "Running admin fake response. Check that this is intended!");
    fxLog.Warn(this, "Fake request: " + FormatJson(JsonWriter.Serialize(data)));
    OnServerResponse(data, status);
  }

  #region Actions Queue Logic

  /// <summary>
  /// Counts consecutive failed sends. Any handled reply and StopAll reset it to 0, and
  /// GetResendTime derives the backoff from it.
  /// </summary>
  public int FailedAttempts
  {
    get
    {
      return _failedAttempts;
    }
    private set
    {
      _failedAttempts = value;
    }
  }

  public int SuccessfulRequests
  {
    get
    {
      return _successfulRequests;
    }
    private set
    {
      _successfulRequests = value;
    }
  }

    public int actionQueueCount()
  {
    return _actionsQueue.Count;
  } 

  public bool SyncIsInProgress
  {
    get
    {
      return _syncIsInProgress;
    }
  }

  /// <summary>
  /// Set by Send when the transport reports an error, and cleared by a reply without error or by
  /// StopAll.
  /// </summary>
  public bool IsOffline
  {
    get
    {
      return _isOffline;
    }
    private set
    {
      _isOffline = value;
    }
  }

  /// <summary>
  /// Returns 0 with no failures, otherwise Fibonacci(failures + 4) capped at 20. One failure gives
  /// F(5) = 5 s, two give 8, three give 13, and four give F(8) = 21, which is capped to 20.
  /// </summary>
  private int GetResendTime()
  {
    int val = 0;

    if (FailedAttempts > 0)
    {
      val = Fibonacci(FailedAttempts + 4);
    }

    if (val > MaxTimeBetweenAttempts)
    {
      val = MaxTimeBetweenAttempts;
    }

    return val;
  }

  /// <summary>
  /// Plain recursion with F(0) = 0 and F(1) = 1. Any n below 2 is returned unchanged.
  /// </summary>
  private int Fibonacci(int n)
  {
    if (n < 2)
    {
      return n;
    }
    else
    {
      return Fibonacci(n - 1) + Fibonacci(n - 2);
    }
  }

  public List<Dictionary<string, object>> FilterActionsForType(List<Dictionary<string, object>> req_actions, List<ActionType> skip_types = null)
  {
    // With a null skip_types the input list itself is returned. Otherwise a new list keeps the
    // actions whose type is not skipped, plus any flagged tutorial_battle. Every action must have
    // a "cmd" key, because the dictionary indexer throws when it is absent, and a null or empty
    // cmd drops the action.
    if (skip_types != null)
    {
      List<Dictionary<string, object>> actions_to_send = new List<Dictionary<string, object>>();
      for (int i = 0; i < req_actions.Count; i++)
      {
        Dictionary<string, object> action = req_actions[i];
        string cmd = action["cmd"] as string;
        // The cast requires that a stored "tutorial_battle" value be a bool.
        bool tutorialBattleAction = (bool)DictionaryUtils.GetValueOrDefault(action, "tutorial_battle", false);

        if (!string.IsNullOrEmpty(cmd))
        {
          ActionType actionType = LibProcessor.get.GetActionType(cmd);
          if (skip_types.IndexOf(actionType) == -1 || tutorialBattleAction)
          {
            actions_to_send.Add(action);
          }
        }
      }

      return actions_to_send;
    }

    return req_actions;
  }

  public void LoadSavedActions(Action<SyncData.SystemRequest> cb)
  {
    // The file name is built from an MD5 of uniqueIdentifier, so each user reads the same file
    // that FlushActions writes for them.
    string savedFileName = Application.persistentDataPath + string.Format("/actions_v3.{0}.json", StringUtils.GetMD5FromString(UserInfo.get.uniqueIdentifier));

    fxStorage.DeserializaJSONFromStorage<SyncData.SystemRequest>(savedFileName, (SyncData.SystemRequest req) =>
    {
      cb(req);
    }
    );
  }

  /// <summary>
  /// Saves a snapshot of the whole queue, sent and unsent entries alike, to the per-user file. When
  /// the queue or its batch is empty, null is passed instead of a batch. The write runs as a
  /// coroutine and may finish after this method returns.
  /// </summary>
  public void FlushActions(List<ActionType> skip_types = null)
  {
    if (DoNotFlushActions)
    {
      return;
    }

    fxLog.Debug(this, string.Format("===FlushActions=== actions.Count = {0}", _actionsQueue.Count));

    if (skip_types == null)
    {
      // By default, server-type actions are left out of the saved file, but only once the config
      // is loaded; before that the batch is saved unfiltered.
      skip_types = new List<ActionType>() { ActionType.server, };
    }

    string savedFileName = Application.persistentDataPath + string.Format("/actions_v3.{0}.json", StringUtils.GetMD5FromString(UserInfo.get.uniqueIdentifier));

    object o = null;
    if (_actionsQueue.Count > 0)
    {
      SyncData.SystemRequest actionsToFlush = BatchActions();
      if (actionsToFlush.actions.Count > 0)
      {
        if (Config.get.ConfigLoaded &&
            skip_types != null)
        {
          actionsToFlush.actions = FilterActionsForType(actionsToFlush.actions, skip_types);
        }
        o = actionsToFlush;
      }
    }

    StartCoroutine(fxStorage.SerializeJSONToStorage(savedFileName, o));
  }

  public void RemoveSentActionsFromQueue()
  {
    // Removal happens in a second pass so that _actionsQueue is not changed while it is being
    // walked.
    List<Request> actionsToRemove = new List<Request>();
    for (int i = 0; i <  _actionsQueue.Count; i++)
    {
      var action = _actionsQueue[i];
      if (action.Sent)
      {
        actionsToRemove.Add(action);
      }
    }

    for (int i = 0; i < actionsToRemove.Count; i++)
    {
      _actionsQueue.Remove(actionsToRemove[i]);
    }
  }

  /// <summary>
  /// Enqueues first, so both ResendAllIfNeeded and CheckAndSend see the new entry in their batch.
  /// </summary>
  public void SendAction(SyncData.SystemRequest obj, ActionType type = ActionType.user)
  {
    _actionsQueue.Add(new Request(obj, type));
    if (ResendAllIfNeeded() == false)
    {
      CheckAndSend();
    }
  }

  private bool ResendAllIfNeeded()
  {
    // In case when Sync is in progress and we want to send immediate and need_world requests
    // Stop current sync and send all immediately
    if (_syncIsInProgress && _waitingForWorld)
    {
      StopAll();
      SendAllRequestsImmediately();
      return true;
    }
    return false;
  }

  private void CheckAndSend()
  {
    // Does nothing during a sync; a finished Send calls this again. A queue holding only non-user,
    // non-urgent entries arms no timer and waits for the next trigger.
    if (!_syncIsInProgress)
    {
      if (NeedSync())
      {
        MonoSingleton<ActionsQueueTimer>.get.KillTimer();
        SendRequests();
      }
      else if (_actionsQueue.Count > 0 && AtLeastOneUserCommand())
      {
        MonoSingleton<ActionsQueueTimer>.get.ResetTimer(RequestsTimerTime);
      }
    }
  }

  private bool AtLeastOneUserCommand()
  {
    for (int i = 0; i < _actionsQueue.Count; i++)
    {
      if (_actionsQueue[i].Type == ActionType.user)
      {
        return true;
      }
    }
    return false;
  }

  private void SendRequests(bool wait_for_response = true)
  {
    // The flag is set before the job starts, so any CheckAndSend call that follows does not start
    // a second routine.
    _syncIsInProgress = true;
    Job.debugCheckRunning(_sendRequestsJob, "sendRequests");
    _sendRequestsJob = new Job(SendRequestsRoutine(wait_for_response), true);
  }

  /// <summary>
  /// Returns true at 30 or more entries, for any immediate_request, or for any server-type entry
  /// while Feature.TutorialLessRequests() is false.
  /// </summary>
  private bool NeedSync()
  {
    if (_actionsQueue.Count >= MaxCounter)
    {
      return true;
    }
    for (int i = 0; i < _actionsQueue.Count; i++)
    {
      Request request = _actionsQueue[i];
      if (request.Data.immediate_request ||
          (request.Type == ActionType.server && !Feature.TutorialLessRequests()))
      {
        return true;
      }
    }

    return false;
  }

  private SyncData.SystemRequest BatchActions(List<Request> actions = null)
  {
    // Builds the envelope from user, opponent, session and build data, then appends the actions of
    // the given list, or of the whole queue, entries already marked Sent included.
    SyncData.SystemRequest system = new SyncData.SystemRequest();
    system.user_id = UserInfo.get.uniqueIdentifier;

    if (UserInfo.get.userName != null)
    {
      system.name = UserInfo.get.userName;
    }

    if (LibModel.get.OpponentUid != null)
    {
      system.last_opponent_uid = LibModel.get.OpponentUid;
      system.last_opponent_is_bot = LibModel.get.OpponentIsBot;
    }

    // pve is true unless LastScanMission is -1.
    system.pve = (LibProcessor.get.LastScanMission != -1);

    system.session_id = LibModel.get.SessionId;
    if (!String.IsNullOrEmpty(LibModel.get.SessionToken))
    {
      system.session_token = LibModel.get.SessionToken;
    }
    system.platform = PlatformHelper.currentPlatform();
    system.build = BuildSettings.VERSION_NUMBER;
    system.game_version = BuildSettings.VERSION;
    system.build_timestamp = App.BUILD_TIME;
    system.ai_version = 12;
    // The locale is lowercased, and an empty or null localization falls back to "en".
    system.locale = string.IsNullOrEmpty(L10N.Localization) ? "en" : L10N.Localization.ToLower();
    system.actions = new List<Dictionary<string, object>>();
    List<Request> actionsToSend = actions != null ? actions : _actionsQueue;
    for (int i = 0; i < actionsToSend.Count; i++)
    {
      CreateRequest(system, actionsToSend[i].Data);
    }

    return system;
  }

  private void CreateRequest(SyncData.SystemRequest system, SyncData.SystemRequest obj)
  {
    // Flags are merged like a logical OR: any request that carries a flag sets it on the batch,
    // and nothing clears it. For streaming_defence_world_id, the last nonzero value wins.
    system.min_ai_version = 12;
    if (obj.immediate_request)
    {
      system.immediate_request = true;
    }
    if (obj.streaming_defence_playing)
    {
      system.streaming_defence_playing = true;
    }
    if (obj.streaming_defence_world_id != 0)
    {
      system.streaming_defence_world_id = obj.streaming_defence_world_id;
    }
    if (obj.need_world == 1)
    {
      system.need_world = 1;
    }
    if (obj.saved_commands)
    {
      system.saved_commands = true;
    }
    if (obj.last_command)
    {
      system.last_command = true;
    }

    if(obj.actions != null)
    {
      foreach(var action in obj.actions)
      {
        system.actions.Add(action);
      }
    }
  }

  private static void PastToRequestReplayCheckData(SyncData.SystemRequest system)
  {
  }
  private void addCollectedStats(SyncData.SystemRequest system)
  {
    // Reports the total action count across the whole queue, then drains the pending stats into
    // system.stats, appending when a list already exists.
    int count = 0;
    foreach (var req in _actionsQueue)
    {
      if(req.Data.actions != null)
      {
        count += req.Data.actions.Count;
      }
    }
    if (count > 0)
    {
      StatUtils.get.sendBatchSent(count);
    }

    List<Stat> stats = StatUtils.get.getAndFlushStats();

    if (stats.Count > 0)
    {
      if (system.stats == null)
      {
        system.stats = new List<Stat>(stats);
      }
      else
      {
        system.stats.AddRange(stats);
      }
    }
  }

  private IEnumerator SendRequestsRoutine(bool wait_for_reponse = true)
  {
    // The wait uses real time, unaffected by game time scale. Because the batch is built after the
    // wait, actions queued during the backoff are included.
    int resendTime = GetResendTime();
    float targetTime = Time.realtimeSinceStartup + resendTime;
    while (Time.realtimeSinceStartup < targetTime)
    {
      yield return null;
    }

    SyncData.SystemRequest system = BatchActions();

    addCollectedStats(system);

    addSystemInfo(system);

    // Sent is marked only after batching, so entries queued later stay unsent and remain for the
    // next batch.
    for (int i = 0; i < _actionsQueue.Count; i++)
    {
      _actionsQueue[i].Sent = true;
    }
    // Saves the queue, just-sent entries included, so they are still on disk if the app stops
    // before a reply arrives.
    FlushActions();

    Job.debugCheckRunning(_sendJob, "send");
    _sendJob = new Job(Send(new SendParams() { 
      request= system, 
      waitForResponse = wait_for_reponse}), true);
  }

  private void addSystemInfo(SyncData.SystemRequest system)
  {
    system.system_info = DeviceFeatures.GetSystemInfo();
  }

  #endregion

  private string protocolRoute()
  {
    // With default settings and an identifier such as "abcdefgh", the result is "/v1g?abcdef".
    string route = "/v" + PROTOCOL_VERSION.ToString();
    return setRouteSecurity(route);
  }

  public string setRouteSecurity(string route)
  {
    // The insecure protocol adds no suffix. This choice must stay in step with fetchHttpTransport.
    if (!UseInsecureProtocol)
    {
      if (UseZSecureProtocol)
      {
        route += "g";
      }
      else
      {
        route += "x";
      }
    }

    if (UserInfo.isInstantinated && !string.IsNullOrEmpty(UserInfo.get.uniqueIdentifier))
    {
      // Identifiers shorter than six characters are used whole; for example "abc" gives "?abc".
      string unique_user_id = string.Format("?{0}", UserInfo.get.uniqueIdentifier.Substring(0, Mathf.Min(USER_UID_SYMBOLS_COUNT_IN_REQUEST, UserInfo.get.uniqueIdentifier.Length)));
      route += unique_user_id;
    }
    return route;
  }

  public IHttpTransport fetchHttpTransport()
  {
    // Plain for insecure, ZSecure for "g" and Secure for "x", matching the suffix that
    // setRouteSecurity picks.
    IHttpTransport transport = null;

    if (UseInsecureProtocol)
    {
      transport = new PlainHttpTransport();
    }
    else if (UseZSecureProtocol)
    {
      transport = new ZSecureHttpTransport();
    }
    else
    {
      transport = new SecureHttpTransport();
    }

    return transport;
  }

  public double LastResponseWaitingTime {
    get 
    {
      // Returns 0 during a sync or when the last callback is older than the last request.
      // Otherwise the gap is rounded to milliseconds, for example 10.0 to 10.4567 gives 0.457.
      if (_syncIsInProgress || _lastResponseTime < _lastRequestTime)
      {
        return 0;
      }
      return Math.Round(_lastResponseTime - _lastRequestTime,3);
    }
  }

  public double LastResponseTime 
  {
    get 
    {
      return _lastResponseTime;
    }
  }

  public bool ShouldResyncAfterPause()
  {
    // The default threshold is 190 s. A loaded config constant replaces it, and the cast requires
    // that constant to be an int. Before any reply LastResponseTime is 0, so the check compares
    // against the time since startup.
    int sync_time = 190;
    if(Config.isInstantinated && Config.get.ConfigLoaded)
    {
      Dictionary<string, object> reply = LibProcessor.GetConfigConstantByCode("expected_server_lock_time_on_pause");
      object value = ConfigConstants.GetConstantValue(reply);
      sync_time = (value == null ? sync_time : (int)value);
    }
    float now_time = Time.realtimeSinceStartup;
    bool result = (now_time - LastResponseTime) > sync_time;
    fxLog.Debug(this, string.Format("ShouldResyncAfterPause. res: {0}. LastResponse: {1}, Time: {2}, lock_time:{3}", result, this.LastResponseTime, now_time, sync_time));
    return result;
  }

  public SetDaysInRowCounterAction UpdateUserActivity()
  {
    SetDaysInRowCounterAction action = null;
    // Runs only after at least one transport callback, with the config loaded and our world
    // present, and otherwise returns null. A second Execute with false as its first argument runs
    // only when the first returns an empty string.
    if (_lastResponseTime > 0 && 
        Config.isInstantinated && Config.get.ConfigLoaded &&
      LibModel.get.our_world != null)
    {
      LibModel.get.ExecuteOnWorld(LibModel.get.our_world, delegate ()
        {
          action = new SetDaysInRowCounterAction();
          string outp = action.Execute(true, true, true, true); 
          if (string.IsNullOrEmpty(outp))
          {
            action.Execute(false, true, true, true);
          }
        });
      
    }
    return action;
  }

  public bool LastRequestWaitResponseState 
  {
    get
    {
      return _requestWaitForResponse;
    }
  }

  private IEnumerator Send(SendParams params_)
  {
    // A test switch: a world request clears the switch and goes through, while any other request
    // stops everything, clears the queue and ends the send.
    if (DontSendActionsTestOnly)
    {
      if (params_.request.need_world == 1)
      {
        DontSendActionsTestOnly = false;
      }
      else
      {
        StopAll(true, true);

        yield break;
      }
    }

    string json = string.Empty;
    QueueStatus status = QueueStatus.Executing;
    SyncData response = null;
    string current_server_url = App.get.serverUrl;

    // Set before posting, so ResendAllIfNeeded can see that a world request is in flight.
    _waitingForWorld = (params_.request.need_world == 1);

    // The number is stamped, then the counter advances. The reply must echo request_num, or the
    // batch is retried.
    params_.request.request_num = _requestNumber;
    _requestNumber++;

    params_.request.lifetime_request_num = _lifetimeRequestNumber;
    _lifetimeRequestNumber++;

    try
    {
      json = JsonWriter.Serialize(params_.request);
      // The session token is masked only in the logged copy; json is sent unchanged.
      string log_json = string.IsNullOrEmpty(params_.request.session_token) ? json : json.Replace(params_.request.session_token, "***");
      if (App.get.AppState == AppState.Replay && params_.request.actions.Count > 0)
      {
        fxLog.Internal(this, "ATTENTION: action sent during replay. " + log_json);
      }

      string my_string = FormatJson(log_json);
      fxLog.Internal(this, "WWW Request (" + current_server_url + "):\n" + my_string);
    }
    catch (Exception e)
    {
      // A serialization failure unmarks every entry so the next batch treats them as unsent, and
      // it clears the in-progress flag. Nothing reschedules a send here.
      status = QueueStatus.Failed;
      fxLog.Error(e);
      for (int i = 0; i < _actionsQueue.Count; i++)
      {
        _actionsQueue[i].Sent = false;
      }
      _syncIsInProgress = false;
      yield break;
    }

    RequestOptions request_options = new RequestOptions();
    // skipResponse skips the wait and turns off the response callback, and syncWait is set when
    // the caller does not wait for the response.
    request_options.skipWait = params_.skipResponse;
    request_options.doResponseCallback = !params_.skipResponse;
    request_options.syncWait = !params_.waitForResponse;

    HttpRequest request = new HttpRequest(RequestType.POST, new System.Uri(App.get.serverUrl + protocolRoute()), request_options);
    request.setContentType(HttpRequest.MIME_JSON);
    request.post_data = new System.Text.UTF8Encoding().GetBytes(json);

    IHttpTransport transport = fetchHttpTransport();

    bool got_response = false;
    string response_error = string.Empty;
    string response_text = string.Empty;

    _lastRequestTime = Time.realtimeSinceStartup;
    _requestWaitForResponse = params_.waitForResponse && !params_.skipResponse;
    // The callback only fills the locals. The loop below polls once per frame and stays there
    // until the callback runs.
    transport.sendRest(request, (string err, string resp) =>
      {
        response_error = err;
        response_text = resp;
        got_response = true;
      });

    while (!got_response)
    {
      yield return null;
    }

    _lastResponseTime = Time.realtimeSinceStartup;
    fxLog.Debug(this, "Got response at: " + _lastResponseTime);
    // An empty reply is replaced with a marker string for logging and parsing, and
    // LastResponseSize is set to 0.
    if (string.IsNullOrEmpty(response_text))
    {
      response_text = "(client error resolution) Response is empty";
      LastResponseSize = 0;
    }
    else
    {
      LastResponseSize = response_text.Length;
    }

    // Replies that are skipped or not awaited stop here, for example onQuit's send. In that case
    // the queue, its Sent flags and _syncIsInProgress are left as they are.
    if (params_.waitForResponse && !params_.skipResponse)
    {
      if (string.IsNullOrEmpty(response_error))
      {
        IsOffline = false;
        HideTryAgainForm();

        string my_string = FormatJson(response_text);
        bool retry = false;
        bool restart = false;

        fxLog.Internal(this, "WWW Response (" + current_server_url + "):\n" + my_string);

        try
        {
          // The reply is handled only if the server URL is unchanged. Otherwise it is logged,
          // status stays Executing, and finally still removes the sent entries.
          if (current_server_url == App.get.serverUrl)
          {

            // Any exception while parsing or handling lands in the catch below, which marks the
            // status Failed; finally still completes the send.
            response = JsonReader.Deserialize<SyncData>(response_text);

            List<SyncData.SystemResponse.Errors> errors = response.system.errors;

            if (response.opponent != null) 
            {
              LibModel.get.ResponseTextWithOpponent = response_text;
            }

            // A mismatched echo triggers Retry, which starts a new routine that resends the
            // still-queued entries with an unchanged backoff. The retry flag keeps finally from
            // completing this send, even though yield break runs finally.
            if (response.system.request_num != params_.request.request_num)
            {
              Retry(params_);
              retry = true;
              yield break;
            }

            // Server time is taken only in the Builder state, for replies that carry a world or
            // opponent, or for world requests.
            if (App.get.AppState == AppState.Builder ||
                response.world != null ||
                _waitingForWorld ||
                response.opponent != null)
            {
              UpdateServerTime(response.system.download_time);
            }

            status = QueueStatus.Completed;

            // The session check is skipped for a new session. A mismatch is reported, and a
            // matching battle session is reported as in battle.
            if (LibModel.get.SessionId != LibModel.NEW_SESSION_ID)
            {
              if (LibModel.get.SessionId != response.system.session_id)
              {
                StatUtils.get.sendSessionInvalid();
              }
              else
              {
                if (LibModel.get.SessionId == LibModel.BATTLE_SESSION_ID)
                {
                  StatUtils.get.sendInBattle();
                }
              }
            }

            if (errors != null && errors.Count > 0)
            {
              // Any error drops the whole queue and overwrites the saved file, so the actions that
              // caused the errors are neither resent nor restored.
              _actionsQueue.Clear();
              FlushActions();
              StringBuilder sb = new StringBuilder();
              bool notify_only_errors = true;
              bool ignore_all = true;
              // For world requests, or with DoNotShowInfoForm set, this loop does not run and
              // notify_only_errors stays true, so the restart below is also skipped.
              if (params_.request.need_world != 1 && !DoNotShowInfoForm)
              {
                foreach (SyncData.SystemResponse.Errors error in errors)
                {
                  if (!error.notify_only)
                  {
                    notify_only_errors = false;
                  }

                  if (!error.ignore)
                  {
                    ignore_all = false;
                  }

                  if (error.show_message && 
                      App.isInstantinated && 
                      App.get.CityMapView != null && 
                      App.get.CityMapView.ActiveTool != null)
                  {
                    App.get.CityMapView.ActiveTool.ShowMessage(L10N.GetLocalizedL10NInfo(error.message_code), MessageDetailsType.Critical);
                  }
                  sb.Append((error.code == "changes_does_not_match" ? "You are out of synchronization with server" : error.code));
                  sb.Append(Environment.NewLine);
                  fxLog.Warn(this, "Error, code: " + error.code);
                }

                FormProblemReportRefresh formReport = MonoSingleton<GUIBehaviour>.get.FindForm<FormProblemReportRefresh>();
                if (formReport != null)
                {
                  // When all errors are notify-only, the form is filled and the callback fires,
                  // and the form is shown only if some error is not ignorable. Otherwise the
                  // default error is always shown.
                  if (notify_only_errors)
                  {
                    formReport.InitErrors(errors);
                    OnNotifyOnlyError();
                    if (!ignore_all)
                    {
                      formReport.Widget.Active = true;
                      App.get.DisableBlurScreen3DRenderer();
                    }
                  }
                  else
                  {
                    formReport.InitDefaultError();
                    formReport.Widget.Active = true;
                    App.get.DisableBlurScreen3DRenderer();
                  }
                }
              }

              // Restart only when some error is not notify-only and no world came back.
              // Notify-only errors show the report form, or no form when all are ignorable, and
              // let the session go on. The restart waits until this reply is done with (below), so
              // the reply is not handed to the restart's own handler.
              if (response.world == null &&
                  !DoNotSendRestartApp && 
                  !notify_only_errors)
              {
                restart = true;
              }
            }
          }
          else
          {
            fxLog.Error(this, string.Format("current url is not equals to url in request. current = {0}; in request = {1}", current_server_url, App.get.serverUrl));
          }
        }
        catch (Exception e)
        {
          status = QueueStatus.Failed;
          fxLog.Error(e);
        }
        finally
        {
          // Clearing _syncIsInProgress before CheckAndSend lets it start the next batch right away
          // for actions queued in the meantime. That batch may start before OnServerResponse hands
          // this reply on.
          if (!retry)
          {
            RemoveSentActionsFromQueue();
            FailedAttempts = 0;
            _syncIsInProgress = false;
            CheckAndSend();
            SuccessfulRequests++;
            OnServerResponse(response, status);
          }
        }
        if (restart)
        {
          App.get.RestartApp();
        }
      }
      else
      {
        // The routine job that started this Send is killed, while this coroutine runs under
        // _sendJob and continues to Retry.
        status = QueueStatus.Failed;
        FailedAttempts++;
        IsOffline = true;

        fxLog.Info(this, "Error: " + response_error);
        if (_sendRequestsJob != null)
        {
          _sendRequestsJob.killWithDebug();
        }

        // Any error text that contains "503" counts as maintenance.
        bool maintenance = response_error.IndexOf("503") != -1 || response_error == "503_error_from_www_headers";

        fxLog.Debug(this, String.Format("Maintenance?: {0}, Failed Attempts: {1}", maintenance, FailedAttempts));

        if (!DoNotShowInfoForm)
        {
          // The restart form is offered only in the Builder state, on maintenance or on the sixth
          // and later consecutive failure.
          if (App.get.AppState == AppState.Builder)
          {
            if (maintenance || FailedAttempts > MaxAttemptsBeforePromptToRestart)
            {
              Dictionary<string, string> messages = GlobalConstants.HintsStrings.GetPreloaderMessages();
              if (maintenance)
              {
                App.get.ShowRestartAppForm(
                    messages["maintenance_message"],
                    messages["maintenance_title"],
                    messages["try_again"]
                    );
              }
              else
              {
                App.get.ShowRestartAppForm(
                    messages["network_error_message"],
                    messages["network_error_title"],
                    messages["restart"]
                    );
              }
            }
          }
        }
        // Always retries. The higher FailedAttempts lengthens the wait in the next routine, and
        // _syncIsInProgress stays true throughout.
        Retry(params_);
      }
    }
  }

  private void OnNotifyOnlyError()
  {
    if (NotifyOnlyErrorsCallback != null)
    {
      NotifyOnlyErrorsCallback();
    }
  }

  public bool IsFormProblemReportOrTryAgainOpened()
  {
    // Returns false until the GUI exists and is initialized. After that it is true if either the
    // report form or the restart form is active.
    if (MonoSingleton<GUIBehaviour>.isInstantinated && MonoSingleton<GUIBehaviour>.get.Initialized)
    {
      bool formProblemReportAcive = false;
      FormProblemReportRefresh problemReportForm = MonoSingleton<GUIBehaviour>.get.FindForm<FormProblemReportRefresh>();
      if (problemReportForm != null)
      {
        formProblemReportAcive = problemReportForm.Widget.Active;
      }
      FormRestartApp restartFormRefresh = MonoSingleton<GUIBehaviour>.get.FindForm<FormRestartApp>();
      if (restartFormRefresh != null)
      {
        formProblemReportAcive = formProblemReportAcive || restartFormRefresh.Widget.Active;
      }
      return formProblemReportAcive;
    }
    return false;
  }

  public bool IsFormTryAgainOpened()
  {
    if (MonoSingleton<GUIBehaviour>.isInstantinated && MonoSingleton<GUIBehaviour>.get.Initialized)
    {
      FormRestartApp restartFormRefresh = MonoSingleton<GUIBehaviour>.get.FindForm<FormRestartApp>();
      if (restartFormRefresh != null)
      {
        return restartFormRefresh.Widget.Active;
      }
    }
    return false;
  }

  private void Retry(SendParams params_)
  {
    // Unlike SendRequests, this does not touch _syncIsInProgress, which is still set from the
    // failed send.
    Job.debugCheckRunning(_sendRequestsJob, "sendRequests");
    _sendRequestsJob = new Job(SendRequestsRoutine(params_.waitForResponse));
  }

  public void HideTryAgainForm()
  {
    if (MonoSingleton<GUIBehaviour>.isInstantinated && MonoSingleton<GUIBehaviour>.get.Initialized)
    {
      FormRestartApp restartFormRefresh = MonoSingleton<GUIBehaviour>.get.FindForm<FormRestartApp>();
      if (restartFormRefresh != null)
      {
        restartFormRefresh.Widget.Active = false;
      }
    }
  }

  private void RestartHandler()
  {
    // The queue is saved before StopAll kills the jobs, so pending actions survive the restart.
    ResetMissingDialog();
    FlushActions();
    StopAll();
    if (App.isInstantinated && !DoNotSendRestartApp)
    {
      App.get.RestartApp();
    }
  }

  public void ResetMissingDialog()
  {
    _missingDialogAppeared = false;
  }

  public void StopAll(bool clearQueue = false, bool drop_flushed_actions = false)
  {
    fxLog.Debug(this, string.Format("===STOP ALL=== clearQueue: {0} drop_flushed_actions: {1}", clearQueue, drop_flushed_actions));

    // Resetting to -1 means the next stamped request_num is -1, so a reply to a request made
    // before the stop no longer matches.
    _requestNumber = -1;
    FailedAttempts = 0;

    if (MonoSingleton<ActionsQueueTimer>.isInstantinated)
    {
      MonoSingleton<ActionsQueueTimer>.get.KillTimer();
    }
    JobHelper.kill_job(_serverResponseJob);
    JobHelper.kill_job(_sendRequestsJob);
    JobHelper.kill_job(_sendJob);
    _syncIsInProgress = false;
    _isOffline = false;

    // The first flush saves the queue before it is cleared. With drop_flushed_actions a second
    // flush runs on the empty queue and passes null instead.
    if (clearQueue)
    {
      FlushActions();
      _actionsQueue.Clear();
      if (drop_flushed_actions)
      {
        FlushActions();
      }
    }
  }

  public void SendAllRequestsImmediately(bool waitForResponse = true, bool sendEmpty = false)
  {
    // Ignored during a sync. sendEmpty still sends the envelope and stats with an empty action
    // list.
    if (!_syncIsInProgress)
    {
      StopAll();
      FlushActions();
      if (_actionsQueue.Count > 0 || sendEmpty)
      {
        SendRequests(waitForResponse);
      }
    }
  }

  public void onQuit()
  {
    // A last send with last_command set and its reply skipped. It does not wait for backoff and
    // does not mark entries Sent. It is skipped only when the queue is empty during Battle.
    UpdateUserActivity();

    StopAll();
    FlushActions();
    SyncData.SystemRequest system = BatchActions();

    if (!DeviceFeatures.ShouldNotSendCollectStats)
    {
      addCollectedStats(system);
    }

    system.last_command = true;

    if (_actionsQueue.Count > 0 ||
        App.get.AppState != AppState.Battle)
    {
      Job.debugCheckRunning(_sendJob, "send");
      _sendJob = new Job(Send(new SendParams() { request = system, skipResponse = true }), true);
    }

    // Sometimes changes are not written to PlayerPrefs (this is slow, but needed once in a while)
    PlayerPrefs.Save();
  }

  void OnApplicationQuit()
  {
  }

  /// <summary>
  /// Pretty-prints JSON for logs character by character, with no notion of quoted strings, so a
  /// comma, colon or brace inside a string value is laid out the same way. For example, {"a":1}
  /// becomes "{", a newline, a tab and "a": 1, then a newline and "}".
  /// </summary>
  public static string FormatJson(string json)
  {
    if (string.IsNullOrEmpty(json))
    {
      return string.Empty;
    }

    StringBuilder stringBuilder = new StringBuilder();
    int indentWidth = 0;
    bool addIndent = false;

    for (int i = 0; i < json.Length; i++)
    {
      if (!addIndent)
      {
        for (int j = 0; j < indentWidth; j++)
        {
          stringBuilder.Append("\t");
        }
        addIndent = true;
      }

      stringBuilder.Append(json[i]);

      if (json[i] == '{')
      {
        addIndent = false;
        stringBuilder.Append("\n");
        indentWidth++;
      }
      if (json[i] == '}')
      {
        // A newline is inserted before the closing brace. Tabs are added only at depth above 1,
        // where a brace at depth 2 gets two tabs, one more than the line that opened it.
        stringBuilder.Insert(stringBuilder.Length - 1, "\n");
        if (indentWidth > 1)
        {
          for (int j = 0; j < indentWidth; j++)
          {
            stringBuilder.Insert(stringBuilder.Length - 1, "\t");
          }
        }

        addIndent = true;

        indentWidth--;
      }
      if (json[i] == ',')
      {
        addIndent = false;
        stringBuilder.Append("\n");
      }
      if (json[i] == ':')
      {
        stringBuilder.Append(" ");
      }
    }

    return stringBuilder.ToString();
  }

  public IEnumerator requestRoute(string route, string json, Action<string, string> cb, bool immediately = false)
  {
    // Uses the current serverUrl.
    return requestRoute(App.get.serverUrl, route, json, cb, immediately);
  }

  public IEnumerator requestRoute(string server_url, string route, string json, Action<string, string> cb, bool immediately = false)
  {
    // A standalone POST with the same route suffix and transport. It does not touch the queue, the
    // request numbers or the timing fields, and cb receives the error and text once the transport
    // callback runs.
    HttpRequest request = new HttpRequest(RequestType.POST, new System.Uri(server_url + SyncQueue.get.setRouteSecurity(route)));
    request.setContentType(HttpRequest.MIME_JSON);
    request.post_data = new System.Text.UTF8Encoding().GetBytes(json);

    if (immediately)
    {
      request.options.syncWait = true;
      request.options.doResponseCallback = false;
    }

    IHttpTransport transport = SyncQueue.get.fetchHttpTransport();

    bool got_response = false;
    string response_error = string.Empty;
    string response_text = string.Empty;
    transport.sendRest(request, (string err, string resp) =>
    {
      response_error = err;
      response_text = resp;
      got_response = true;
    });

    while (!got_response)
    {
      yield return null;
    }

    cb(response_error, response_text);
  }

  public void CheckLastSync()
  {
    // Before any request _lastRequestTime is 0, so lastReqeustTime equals the time since startup.
    if (_lastActivityCheck == int.MinValue)
    {
      _lastActivityCheck = Time.realtimeSinceStartup;
    }
    double lastReqeustTime = Time.realtimeSinceStartup - _lastRequestTime;
    // True while a timer is armed or a sync is running, and either one blocks both actions below.
    bool showDontForgetMeForm = MonoSingleton<ActionsQueueTimer>.get.TimerIsActive() || _syncIsInProgress;
    bool waitForMinActivity = Time.realtimeSinceStartup - _lastActivityCheck > ActivitiCheckTime;
    bool waitForLastRequest = lastReqeustTime > ExpectedResponseTime;
    bool waitForLastSync = MonoSingleton<TouchControl>.get.LastTouchTime > _lastRequestTime + ExpectedTouchTime;

    if (!_missingDialogAppeared && waitForMinActivity) 
    {
      if (MonoSingleton<TouchControl>.isInstantinated &&
          waitForLastRequest &&
          waitForLastSync &&
          !showDontForgetMeForm)
      {
        // The check window restarts even when Feature.LastTouchCheck() is off, so the next try
        // comes 120 s later. When the feature is on, SendRequests runs whether or not anything is
        // queued.
        _lastActivityCheck = Time.realtimeSinceStartup;
        if (Feature.LastTouchCheck())
        {
          SendRequests();
          return;
        }
      }
    }
    // The form appears once after 240 s without a request while nothing is pending, and only
    // ResetMissingDialog allows it again.
    if (lastReqeustTime > ForceRestartFormTimeOut && !MonoSingleton<ActionsQueueTimer>.get.TimerIsActive() && !_syncIsInProgress && !_missingDialogAppeared)
    {
      _missingDialogAppeared = true;
      App.get.ShowRestartAppForm(
          GlobalConstants.DialogStrings.MaybeOutOfSync,
          GlobalConstants.DialogStrings.AreYouHereTitle,
          GlobalConstants.DialogStrings.Restart
          );
    }
  }
}
