/*
 * Boots and runs the game client as one scene-wide component, carrying it from launch through
 * server sync, config and locale loading, scene switching, and pause/resume. Awake registers
 * logging and creates early helpers. Start shows the preloader, builds the GUI forms, then
 * launches FirstSync once the protocol and stored identifier are ready. Synchronize sends a "need
 * world" request whose reply goes to OnAuthResult; FirstSync and OnAuthResult hand off through
 * _FirstSyncInProcess and GameIsReadyToStart. FirstTimeLoadScene then switches the SyncQueue
 * handler to OnResponse, which rebuilds the builder or battle view for each later reply. State
 * shared across these steps includes _lastResponse, _formPreloader, IsSyncInProgress and the two
 * map view instances.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Prime31;
using UnityEngine;
using Object = UnityEngine.Object;
using Path = Pathfinding.Serialization.JsonFx.JsonWriter;
using Reader = Pathfinding.Serialization.JsonFx.JsonReader;
using LogType = UnityEngine.LogType;

/// <summary>
/// Singleton component reached elsewhere through App.instance. It owns the sync handlers, the
/// current AppState and the live builder or battle map view.
/// </summary>
public class App : MonoSingleton<App>
{   
    public const int TARGET_FPS = 30;
    

    private const string CITY_SCENE_NAME = "CityScene";
    private const string BATTLE_SCENE_NAME = "BattleScene";
    private const string ENTRY_SCENE_NAME = "EntryScene";
    private const float DO_NOT_RESYNC_INTERVAL = 30f;
    
    
    public static bool CHECK_MODE = false;

    /// <summary>
    /// Holds Time.realtimeSinceStartup as read in StartApp, which runs only after the GUI forms
    /// have finished initializing during FirstSync.
    /// </summary>
    public static float TIME_Z = 0f;
    /// <summary>
    /// Unix timestamp taken when the class's static fields initialize at run time, the first time
    /// App is touched in a session.
    /// </summary>
    public static readonly double BUILD_TIME = DateTimeUtils.GetCurrentUNIXTimestamp();
    public static float INSTANTIATE_VIEW_OBJECTS_TIME = 0f;
    public static float LOADING_COMPLETE_TIME = 0f;
    
    /// <summary>
    /// When this is non-null, serverUrl returns it in place of BuildSettings.SERVER_URL, and
    /// IsOnBuildSettingsServer then compares the two strings.
    /// </summary>
    [HideInInspector]
    public static string customServerUrlFromURLSCHEME = null;
        
    /// <summary>
    /// Raised through OnTutorialCompleted. InitApp subscribes the stats tracker and
    /// setHTMLWrapperTutorialCompleted to it.
    /// </summary>
    public static event Action TutorialCompleted;
    /// <summary>
    /// Raised when the page script calls externaljs__onApplicationLeaving.
    /// </summary>
    public static event Action OnApplicationLeaving;
    /// <summary>
    /// Resources paths for the two map view prefabs that InstantiateView and InstantiateBattleView
    /// load.
    /// </summary>
    private string BattleMapViewPrefabName = "BattleMapView";
    private string BuilderMapViewPrefabName = "BuilderMapView";
    /// <summary>
    /// At most one of these instances is expected to be live at a time. Both instantiation routines
    /// wait until both are null before creating a new view, and DisableViews destroys whichever
    /// exists.
    /// </summary>
    private BattleMapView BattleMapViewInst;
    private BuilderMapView BuilderMapViewInst;
    
    /// <summary>
    /// Set at the end of FirstSync. OnAuthResult waits on it, so a server reply that arrives before
    /// GUI and app init finish is held back until they are done.
    /// </summary>
    private bool GameIsReadyToStart = false;
    /// <summary>
    /// True from the start of FirstSync until OnAuthResult receives the first reply. While it is
    /// set, Synchronize leaves the preloader alone, because FirstSync drives the preloader states
    /// itself.
    /// </summary>
    private bool _FirstSyncInProcess = false;
    public bool FirstSyncInProcess { get { return _FirstSyncInProcess; } }
    private bool _FirstSyncSent = false;
    public bool FirstSyncSent { get { return _FirstSyncSent; } }

    /// <summary>
    /// Backing value for Speed. InitApp sets it to 1.
    /// </summary>
    private int _speed = 1;
    public string customServerUrl = string.Empty;
    /// <summary>
    /// Starts true, so SetBlurScreen does nothing until a scene load (LoadCityBuilderScene,
    /// LoadBattleScene or LoadTestBattleScene) first sets IsSyncInProgress to false.
    /// </summary>
    private bool _syncIsInProgress = true;

    public bool isFbFormShowing = false;

    public string force_ident_for_replay_checker;

    /// <summary>
    /// Guards DownloadSound. NONE allows a download, DOWNLOADING makes later callers wait, and DONE
    /// makes them return at once.
    /// </summary>
    private enum ESoundDownloadStats {NONE, DOWNLOADING, DONE}
    private ESoundDownloadStats _soundsDownloaded = ESoundDownloadStats.NONE;

    /// <summary>
    /// Loading-screen form. ShowFormPreloader creates it lazily and DestroyPreloader destroys it,
    /// so every other user null-checks it first.
    /// </summary>
    private FormPreloader _formPreloader;

    /// <summary>
    /// Fires TutorialCompleted and then starts the squad top preloader as an independent job.
    /// </summary>
    public static void OnTutorialCompleted()
    {
        TutorialCompleted.fire();
        Job.make(TopHelper.instance.SquadTopPreloader(5), true);
    }

    /// <summary>
    /// Invoked by CatchAndroidBackButton on each frame in which Escape goes down, and only if a
    /// handler is attached.
    /// </summary>
    public Callback AndroidBackButtonPressed;

    /// <summary>
    /// Set in Awake and consumed once by StatsAppActivated, so only the first activation after
    /// launch sends an activate stat.
    /// </summary>
    private bool startAfterAwake = false;
    /// <summary>
    /// Set on the first pause. It makes StatsAppActivated report an interrupted launch instead of a
    /// clean one.
    /// </summary>
    private bool wasInPauseInThisSession = false;

    private AtlasManager _atlasesList = null;
    /// <summary>
    /// Lazily fetches the AtlasManager component from the App object and caches it once found. If
    /// the component is absent, every access retries GetComponent.
    /// </summary>
    public AtlasManager AtlasesList
    {
        get
        {
            if (_atlasesList == null)
            {
                _atlasesList = App.instance.GetComponent<AtlasManager>();
            }
            return _atlasesList;
        }
    }

    /// <summary>
    /// Both camera toggles do nothing until GameCamera exists, so they are safe to call during
    /// loading.
    /// </summary>
    public static void DisableCamera()
    {
        if (GameCamera.isInstantinated) GameCamera.instance.viewControl.SetEnableStateForSceneCameras(false);
    }
    
    public static void EnableCamera()
    {
        if (GameCamera.isInstantinated) GameCamera.instance.viewControl.SetEnableStateForSceneCameras(true);
    }
    
    public AppState AppState { get; set; }

    /// <summary>
    /// True for Builder, Visit and BaseEditor. GetCurrentMapView uses it to return the builder view
    /// in all three.
    /// </summary>
    public bool BuilderOrVisit()
    {
        return AppState == AppState.Builder || AppState == AppState.Visit || AppState == AppState.BaseEditor;
    }

    /// <summary>
    /// True for Battle and Replay. Several paths use it to skip config and locale checks and to
    /// pick the battle screen-timeout mode.
    /// </summary>
    public bool BattleOrReplay()
    {
        return AppState == AppState.Battle || AppState == AppState.Replay;
    }

    /// <summary>
    /// Setting it also sets Unity's Time.timeScale, so 2 makes game time run at double speed and 0
    /// freezes scaled time.
    /// </summary>
    public int Speed
    {
        get { return _speed; }
        set
        {
            _speed = value;
            Time.timeScale = value;    
        }
    }

    /// <summary>
    /// Uses the URL-scheme override when one is set, otherwise the build-time server URL. Config
    /// and locale downloads use this value.
    /// </summary>
    public string serverUrl
    {
        get
        {
            return customServerUrlFromURLSCHEME ?? BuildSettings.SERVER_URL;
        }
    }

    /// <summary>
    /// True when there is no override, or when the override equals the build URL exactly.
    /// </summary>
    public bool IsOnBuildSettingsServer()
    {
        return BuildSettings.SERVER_URL == serverUrl;
    }
    
    /// <summary>
    /// The last response that carried an opponent. It is set by FillModel and rebuilt by the
    /// CreateResponseWith* methods for ReReceiveLastResponse.
    /// </summary>
    private SyncData _lastResponseWithOpponent;
    /// <summary>
    /// The last response that carried our world. It is the base copied by the tutorial and campaign
    /// response builders and mutated by CreateResponseWithOurWorld.
    /// </summary>
    private SyncData _lastResponseWithWorld;
    private SyncData _lastResponse;

    /// <summary>
    /// OnError forwards failed-status messages from OnResponse to this callback, if one is
    /// attached.
    /// </summary>
    public CallbackS ServerResponseErrorCallback;
    /// <summary>
    /// Null before the first InstantiateView, so the first forced collection uses GC.MaxGeneration.
    /// After that collection it is set to GC.MaxGeneration.
    /// </summary>
    private int? _lastGeneration = null;

    private void OnError(string msg)
    {
        if (ServerResponseErrorCallback != null) ServerResponseErrorCallback(msg);
    }

    /// <summary>
    /// Registered in Awake as Unity's log callback, so every Unity log line, including exceptions,
    /// goes to the GA debugging handler and then to fxLog.
    /// </summary>
    public static void GlobalLogHandler(string logString, string stackTrace, LogType type)
    {
        GA.API.Debugging.HandleLog(logString, stackTrace, type);
        fxLog.GlobalLogHandler(logString, stackTrace, type);
    }

    public Callback IntroCompletedCallback;

    /// <summary>
    /// Moves the camera to its default position if the camera exists, notifies
    /// IntroCompletedCallback, then clears FlyBy.
    /// </summary>
    private void IntroCompleted()
    {
        fxLog.Debug(this, "Intro completed");
        if (GameCamera.isInstantinated) GameCamera.instance.dragControl.CameraToDefaultPosition();
        if (IntroCompletedCallback != null) IntroCompletedCallback();
        if (FlyBy.isInstantinated) FlyBy.instance.Clear();
    }

    /// <summary>
    /// Runs before Start. The log callback is registered first so that failures in the rest of
    /// Awake are captured. JobManager is created before the canvas branch issues any Job.make call
    /// in this method. startAfterAwake arms the one-time activate stat.
    /// </summary>
    private void Awake()
    {   
        Application.RegisterLogCallback(GlobalLogHandler);
        ShaderPropertyIDHolder.InitPropertyID();

        Bugsnag.initBugsnag();
        
        startAfterAwake = true;
        fxLogHolder.BuildVersion = BuildSettings.VERSION;
        fxLogHolder.BuildVersionNumber = BuildSettings.VERSION_NUMBER;
        TextGeneratorMono.Create();
        StatUtils.instance.trackLaunchStart();
        UIDHelper.Create();
        UIDHelper.instance.initialize();
        StatUtils.instance.sendAppActivateStartedImmediately();
        ScreenTimeout.instance.Loading();
        JobManager.Create();
        // On the web canvas platform, JS wrapper injection runs as a background job that first
        // waits for the page parameters.
        if(PlatformHelper.currentPlatform() == Platforms.canvas) {
            Job.make(InjectFacebookJSWrapper(), true);
        }
        FlurryCombo.startSession();

        // Mint/Bugsnag breadcrumb hooks are set up only on Android and iPhone, and initMint checks
        // the platform again.
        if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer) initMint();
        
        FacebookAndroid.setAppVersion(BuildSettings.VERSION_NUMBER.ToString());
        FlurryAndroid.setCaptureUncaughtExceptions(true);
        
        // The flag ends up false, and that value is what setAndroidPluginDebugMode receives.
        bool debug_mode = true;
            debug_mode = false;        

        setAndroidPluginDebugMode(debug_mode);

        readCommandLineArgs();

        // Gives Unity's asynchronous loads low thread priority, so they take less time per frame
        // from the main loop.
        Application.backgroundLoadingPriority = ThreadPriority.Low;
    }

    private void readCommandLineArgs()
    {   
    }

    private void onWebFbLoggedIn()
    {
    }

    /// <summary>
    /// Coroutine start-up. It lets two frames pass after the preloader is shown, then creates the
    /// GUI and starts form initialization as a job. FirstSync starts only after the protocol cipher
    /// is ready and the preferred identifier has been restored, and those two callbacks are nested
    /// in that order. The back-button watcher starts at once and runs independently.
    /// </summary>
    private IEnumerator Start()
    {   
        fxLog.Debug(this, "Starting app");
        ResourcesManager.Create();
        ShowFormPreloader();
        
        // Two empty frames pass between showing the preloader and setting the InitializingGUI
        // state.
        for (int i = 0; i < 2; i++)
            yield return null;

        _formPreloader.SetState(PreloaderState.InitializingGUI);
        GUIBehaviour.Create();
        Job.make(GUIBehaviour.instance.InitializeForms(), true);
        // _appStartDoneCriticalSteps turns true only inside the innermost callback. Until then,
        // OnApplicationPause ignores resume events on the canvas platform.
        ProtocolCipher.instance.waitForProtocolOrExecuteImmediately(() => {
            UserInfo.instance.restorePreferedIdentifier(() => {
                _appStartDoneCriticalSteps = true;
                GA.SettingsGA.SetCustomUserID(UserInfo.instance.uniqueIdentifier);                
                setHTMLWrapperLanguage();
                Job.make(FirstSync(), true);
            });
        });
        Job.make(CatchAndroidBackButton(), true);
    }

    private void setHTMLWrapperLanguage()
    {
    }

    private void setHTMLWrapperTutorialCompleted()
    {
    }

    /// <summary>
    /// Waits until URLSchemeManager has parsed the web parameters, then downloads the JS wrapper
    /// and evaluates it in the page. The version query uses the page-supplied assets version, or
    /// the build version number when that is empty. A download error is logged and nothing is
    /// evaluated. Exceptions from ExternalEval are caught and logged.
    /// </summary>
    private IEnumerator InjectFacebookJSWrapper()
    {
        while(!URLSchemeManager.instance.WebParamsParsed) {
            yield return null;
        }
        
        string assets_version = string.IsNullOrEmpty(URLSchemeManager.instance.WebJSAssetsVersion) ? BuildSettings.VERSION_NUMBER.ToString() : URLSchemeManager.instance.WebJSAssetsVersion;

        fxLog.Debug(this, "Injecting JS Wrapper ver: " + assets_version);

        string js_url = GlobalConstants.staticsUrl + "fb_inject/fb_inject.js?ver=" + assets_version;

        // Stage builds and the stage Facebook app load the wrapper from a fixed development host
        // instead of the statics URL.
        if (Feature.IsItStage() || Feature.IsItFBStageApp())
        {
            js_url = "http://static-dev.example/fb_inject_dev/fb_inject.js?ver=" + assets_version;
        }
        
        WWW www = new WWW(js_url);
        yield return www;
        if(www.error != null) {
            fxLog.Error(this, "Error downloading js wrapper: " + www.error );
        }

        else {
            try {
                fxLog.Debug(this, "Evaling js from server");
                Application.ExternalEval(www.text);
            }catch(Exception e) {
                fxLog.Error(e);
            }
        }
    }

    private bool IsWebPlayer()
    {
        return PlatformHelper.currentPlatform() == Platforms.canvas;
    }

    /// <summary>
    /// Loads MasterAudio once per app. A caller that arrives while a download is running waits for
    /// it to end and then returns without loading anything, even if that download failed. On the
    /// web player the prefabs come from an asset bundle; elsewhere they come from Resources. The
    /// volume setup and stats at the end run after either branch, including after a failed bundle
    /// download.
    /// </summary>
    private IEnumerator DownloadSound()
    {   
        // Polls each frame until the other download ends with DONE or NONE, then stops without
        // doing its own load.
        if (_soundsDownloaded == ESoundDownloadStats.DOWNLOADING)
        {
            fxLog.Warn(this, "Sounds already downloadeding. Waiting");
            while (_soundsDownloaded == ESoundDownloadStats.DOWNLOADING)
            {
                yield return null;
            }
            yield break;
        }
        if(_soundsDownloaded == ESoundDownloadStats.DONE) {
            fxLog.Warn(this, "Sounds already downloaded");
            yield break;
        };
        
        _soundsDownloaded = ESoundDownloadStats.DOWNLOADING;
        
        fxLog.Debug(this, "Starting downloading sounds");
        if (IsWebPlayer())
        {
            string local = string.Format("file://{0}/build/bundles/MasterAudio.unity3d", Application.dataPath.Replace("/Assets", string.Empty));
            // The bundle URL template comes from config urls.static.bundles, with a built-in
            // default. Its {0}, {1} and {2} are filled with platform, build version number and
            // file name. For example, "…/{0}/{1}/{2}" becomes
            // "…/canvas/<version>/MasterAudio.unity3d".
            string web = Config.instance.Value<Dictionary<string, object>>("urls", "static").GetValueOrDefault("bundles", "http://cdn.example/bundles/{0}/{1}/{2}").ToString();
            
            web = string.Format(web, PlatformHelper.currentPlatform(), BuildSettings.VERSION_NUMBER, "MasterAudio.unity3d");
            
            string url = (Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.OSXEditor) ? local : web; 
        
            // The download completes through a callback. This flag lets the coroutine wait below
            // until the callback has run, whichever way the download ended.
            bool download_in_progress = true;
        
            fxLog.Debug(this, "LOADING FROM ASSET BUNDLE FROM URL " + url);
            ResourcesManager.instance.Download(url, delegate(ResourceDownloadHandle handler)
            {   
                // On success the playlist controller is created before the MasterAudio and
                // DynamicSGC prefabs, and all three status flags are set. Only this branch sets
                // MasterAudioInited.
                if (handler.State == ResourceDownloadState.Success)
                {   
                    fxLog.Debug(this, "MasterAudio downloaded");
                    fxLog.Debug(this, "Instantiating Playlistcontroller");
                    CreateMasterAudioPlayListController();

                    Instantiate(handler.Asset.Load("MasterAudioPrefab", typeof(GameObject)));
                    Instantiate(handler.Asset.Load("DynamicSGC", typeof(GameObject)));
                    MasterAudioInited = true;
                    AudioBundleLoaded = true;
                    _soundsDownloaded = ESoundDownloadStats.DONE;
                }
                else
                {
                    // Setting the state back to NONE lets a later DownloadSound call try again.
                    fxLog.Warn(this, "MasterAudio download failed. Url=" + url);
                    _soundsDownloaded = ESoundDownloadStats.NONE;    
                }
                
                download_in_progress = false;
            }, BuildSettings.VERSION_NUMBER);
            
            while (download_in_progress)
            {
                yield return null;             
            }
            fxLog.Debug(this, "Assetbundle with sounds downloaded");
        }
        
        else
        {
            // Non-web platforms load the MasterAudio prefab directly from Resources, and
            // DynamicSGC is not instantiated. The state is set to DONE at once.
            CreateMasterAudioPlayListController();

            Instantiate(Resources.Load("MasterAudioPrefab"));
            _soundsDownloaded = ESoundDownloadStats.DONE;
            AudioBundleLoaded = true;
            yield return null;        
        }
        
        //set pref sound volumes
        SetVolume();
        // SetVolume runs just before this line, and it returns early when no MasterAudio instance
        // exists, for example after a failed bundle download.
        fxLog.Debug(this, "Done downloading sounds");
        
        StatUtils.instance.sendPlaylistMasterVolume();
        StatUtils.instance.sendGlobalSFXValue();
        
        yield break;
    }
    
    /// <summary>
    /// Set by CreateMasterAudioPlayListController. It stays null if the prefab instance has no
    /// PlaylistController.
    /// </summary>
    [HideInInspector]
    public PlaylistController AudioPlayListController;
    /// <summary>
    /// Both flags are set by DownloadSound. AudioBundleLoaded is set on every successful path, and
    /// MasterAudioInited only by the web bundle path.
    /// </summary>
    public bool AudioBundleLoaded = false;
    public bool MasterAudioInited = false;

    /// <summary>
    /// Instantiates the playlist controller prefab from Resources and keeps its PlaylistController
    /// component. DownloadSound calls this before instantiating the MasterAudio prefab.
    /// </summary>
    private void CreateMasterAudioPlayListController()
    {
        var pl_ctlrObj = (GameObject) Instantiate(Resources.Load("MasterAudio - PlaylistController"));
        if (pl_ctlrObj != null)
        {
            AudioPlayListController = pl_ctlrObj.GetComponent<PlaylistController>();
        }
    }

    /// <summary>
    /// Created once by CreateDownloadSoundJob and never recreated, so the DownloadSound iterator
    /// runs through this job at most once. FirstSync starts it on native platforms, and
    /// OnAuthResult starts it on the web player after config has loaded.
    /// </summary>
    Job _downloadSoundJob = null;
    Job _loadCurrentLocaleJob = null;
    /// <summary>
    /// Kept so that StopConfigJobs can kill an in-flight config or locale download.
    /// </summary>
    Job _loadMainConfigJob = null;
    /// <summary>
    /// Replaced by every builder or battle scene load. StopAll kills it so that a new view load
    /// does not race an old one.
    /// </summary>
    Job _instantiateViewJob = null;

    /// <summary>
    /// Starts a font download and polls FontsManager's state each frame while it is InProgress. The
    /// font is applied only if the final state is Success and apply is true.
    /// </summary>
    private IEnumerator LoadFont(string url, string name, bool apply = true)
    {
        FontsManager.instance.LoadFont(url, name);

        while (FontsManager.instance.State == FontDownloadState.InProgress)
        {
            yield return null;
        }

        if (FontsManager.instance.State == FontDownloadState.Success && apply)
        {
            FontsManager.instance.Apply();
        }
    }

    /// <summary>
    /// Reads the stored volumes as strings through float.TryParse. A parsable value is applied as
    /// is. A missing or unparsable music volume falls back to 0.5 and SFX to 1.0. For example,
    /// "0.8" gives 0.8, and an empty string gives 0.5 music and 1.0 SFX. Nothing happens without a
    /// MasterAudio instance.
    /// </summary>
    private void SetVolume()
    {
        if (MasterAudio.Instance == null)
        {
            return;
        }
        
        float playlist_volume = 1.0f;
        if (float.TryParse(PlayerPrefsManager.GetString("Music_Volume"), out playlist_volume))
        {
            MasterAudio.PlaylistMasterVolume = playlist_volume;
        } else
        {
            MasterAudio.PlaylistMasterVolume = 0.5f;
        }
        float sfx_volume = 1.0f;
        if (float.TryParse(PlayerPrefsManager.GetString("SFX_Volume"), out sfx_volume))
        {
            MasterAudioConstants.SetGlobalSFXValue(sfx_volume);
        }
        else
        {
            MasterAudioConstants.SetGlobalSFXValue(1.0f);
        }
    }
    
    /// <summary>
    /// Called once from FirstSync right after InitApp. It stamps TIME_Z, clears pending local push
    /// notifications (logging the notification state before and after), hands the user and device
    /// ids to the analytics services, and sends the app-activated stats.
    /// </summary>
    private void StartApp()
    {
        TIME_Z = Time.realtimeSinceStartup;
        Push.instance.checkPushes();
        PushManager.instance.debugLocalNotificationsInfo();
        Push.instance.removeAllLocalPushes();
        PushManager.instance.debugLocalNotificationsInfo();

        AppsFlyerWrapper.setUserId(UIDHelper.instance.ODIN2());
        FpsCounter.instance.Init();

        SyncQueue.instance.InitRestartHandler();

        FlurryCombo.setUserId(UserInfo.instance.uniqueIdentifier);
        StatUtils.instance.trackDebugFlurry();
        
        StatUtils.instance.sendAppActivatedImmediately();
        StatUtils.instance.sendCurrentIME();
    }
    
    /// <summary>
    /// Called from FirstSync after the GUI forms are initialized. It resets Speed to 1, sets
    /// AppState to Loading, turns off running in the background, and creates the remaining
    /// singleton services in sequence. FullScreenManager is created only on the canvas platform.
    /// The SmartFox login hook and the two TutorialCompleted handlers are subscribed here, so a
    /// second call would subscribe them twice.
    /// </summary>
    private void InitApp() 
    {
        Speed = 1;
        AppState = AppState.Loading;
        Application.runInBackground = false;

        ProtocolCipher.Create();
        
        StatUtils.Create();
        ScreenTimeout.Create();
        SocialAPI.Create();
        Push.Create();
        TextureDownloadManager.Create();
        EmailManager.Create();
        Payments.Create();
        TouchControl.Create();
        FpsCounter.Create();
        DebugInfo.Create();
        fxSupportManager.Create();
        SupportEventListener.Create();
        MusicManager.Create();
        SocialConnectionHelper.Create();
        SocialConnectionHelper.instance.Initialize();
        PerformanceMonitor.Create();

        if (PlatformHelper.currentPlatform() == Platforms.canvas)
        {
            FullScreenManager.Create();
        }
        
        TutorialMusicManager.Create();
        FlyBy.Create();
        GZipHelper.Create();
        
        SmartFoxManager.Create();

        // After a realtime login, onRealtimeSquadManagerLogin reconnects to the squad room if the
        // player belongs to a squad.
        SmartFoxManager.onLoggedIn += onRealtimeSquadManagerLogin;

        //subsystems
        SubsystemMgrBase<LostDeviceCheckerMgr>.instance.Start();

        TutorialCompleted += StatUtils.instance.tutorialComplete;
        TutorialCompleted += setHTMLWrapperTutorialCompleted;
    }

    /// <summary>
    /// Joins the squad room using the squad id held in LibModel. If the player has no squad, it
    /// does nothing.
    /// </summary>
    private void onRealtimeSquadManagerLogin()
    {
        if (LibModel.instance.IsInSquad)
        {
            fxLog.Debug(this, "Connecting to squad after login");
            SmartFoxManager.instance.ConnectToSquad(LibModel.instance.squadId);
        }
    }

    /// <summary>
    /// True only on Android and iPhone. initMint and setBugsnagData both return early elsewhere.
    /// </summary>
    public static bool isMintPlatform() {
        return Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer; 
    }

    /// <summary>
    /// Routes the GUI snapshot layer's breadcrumb messages into Bugsnag and records the base user
    /// ids.
    /// </summary>
    private void initMint() {
        if (!isMintPlatform()) return;
        PureGUI.PureCamera_Snapshot.SendMintBreadcrumbMessage += Bugsnag.leaveBreadcrumb;

        setBugsnagData();
    }
    
    /// <summary>
    /// Always records the unique identifier and the device identifier. With with_user_data it also
    /// adds a display name, gc_id and fb_id, replacing null ids with empty strings. The name is the
    /// user name, or the device identifier when the user name is empty, cut to 32 characters; a
    /// 40-character name keeps its first 32.
    /// </summary>
    public void setBugsnagData(bool with_user_data = false) {
        if (!isMintPlatform()) return;
        Bugsnag.AddToTab("user", "uid", UserInfo.instance.uniqueIdentifier);
        Bugsnag.AddToTab("user", "original_uid", SystemInfo.deviceUniqueIdentifier);

        string name = null;
        
        if (with_user_data) {
            name = SystemInfo.deviceUniqueIdentifier;
            if (!string.IsNullOrEmpty(UserInfo.instance.userName)) name = UserInfo.instance.userName;
            name = name.Substring(0, Math.Min(name.Length, 32));
        }
        
        if (with_user_data)  {
            Bugsnag.AddToTab("user", "name", name);
            Bugsnag.AddToTab("user", "gc_id", UserInfo.instance.gc_id ?? string.Empty);
            Bugsnag.AddToTab("user", "fb_id", UserInfo.instance.fb_id ?? string.Empty);
        }
    }
    
    /// <summary>
    /// Tears down the running session and starts a fresh sync without reloading the scene. In order
    /// it mutes sound, destroys the views, clears the SyncQueue response handler so a pending reply
    /// is not processed by the old handler, flushes LibProcessor, closes forms and starts a new
    /// session id. It then resets the preloader and Bugsnag data and calls Synchronize, which
    /// installs OnAuthResult again. drop_saved_actions is passed through to SyncQueue.StopAll.
    /// </summary>
    public void RestartApp(bool drop_saved_actions = false)
    {
        MasterAudioConstants.DisableSounds();

        DisableViews();
        SyncQueue.instance.ServerResponse = null;
        LibProcessor.instance.ProcessRequests(true);
        LibProcessor.instance.ClearQuestsHash();
        if (GUIBehaviour.isInstantinated) GUIBehaviour.instance.CloseAllForms();

        fxLog.Debug(this, "APP is restarting! All queues are cleared");

        LibModel.instance.ResetSessionIdToNewSession();

        if (_formPreloader != null) _formPreloader.ReloadData();
        
        setBugsnagData(true);
        
        //we need relocalize after restart cause we're use math.format for hour/minutes texts
        setHTMLWrapperLanguage();
        
        Synchronize(drop_saved_actions);
    }

    /// <summary>
    /// Kills both config-related jobs held here and asks Config to kill its own load jobs too.
    /// </summary>
    public void StopConfigJobs()
    {
        JobHelper.kill_job(_loadMainConfigJob);
        JobHelper.kill_job(_loadCurrentLocaleJob);
        Config.instance.KillLoadConfigAndLocaleJobs();
    }

    /// <summary>
    /// Does nothing while IsSyncInProgress is already true, so a second call cannot stack on the
    /// first; because the flag starts true, it is also inert before the first scene load. Otherwise
    /// it marks sync in progress, flushes requests, optionally destroys the current view and mutes
    /// GUI sounds, then shows the blur form once the GUI exists. The return-home button appears
    /// only when showButton is true and the tutorial is complete.
    /// </summary>
    public void SetBlurScreen(string text, bool disableCurrentView = true, bool showButton = true, bool isScan = false)
    {
        if (IsSyncInProgress) return;

        IsSyncInProgress = true;
        LibProcessor.instance.ProcessRequests(true);
        if(disableCurrentView) DisableViews();
        GuiSoundController.PlayGuiSounds = false;
        if(GUIBehaviour.isInstantinated)
        {
            fxLog.Debug(this, "Blur screen enabled");
            FormBlurScreen blurScreen = GUIBehaviour.instance.FindForm<FormBlurScreen>();
            blurScreen.IsScan = isScan;
            blurScreen.SetText(text);
            blurScreen.ReturnHomeButton.Active = LibModel.instance.TutorialCompleted() && showButton;
            blurScreen.Widget.Active = true;
            ScreenTimeout.instance.Loading();
        }
    }

    /// <summary>
    /// Hides the blur form and turns GUI sounds back on, but leaves IsSyncInProgress unchanged. The
    /// screen-timeout mode is set to battle during Battle or Replay and to builder otherwise.
    /// </summary>
    public void DisableBlurScreen()
    {
        GuiSoundController.PlayGuiSounds = true;
        
        if(GUIBehaviour.isInstantinated)
        {
            fxLog.Debug(this, "Blur screen disabled");
            FormBlurScreen blurScreen = GUIBehaviour.instance.FindForm<FormBlurScreen>();
            blurScreen.Widget.Active = false;

            if (BattleOrReplay())
                ScreenTimeout.instance.InBattle();
            else
                ScreenTimeout.instance.InBuilder();
        }
    }

    /// <summary>
    /// Creates the sound job only once and does not start it here. FirstSync and OnAuthResult call
    /// start() on it.
    /// </summary>
    void CreateDownloadSoundJob()
    {
        if (_downloadSoundJob == null)
        {
            _downloadSoundJob = new Job(DownloadSound(), false);
        }
    }

    /// <summary>
    /// The first call loads the preloader form synchronously from the
    /// FormsThatCanBeUnload/FormPreloader.1 resource and instantiates it. Later calls reuse the
    /// same instance. Each call resets the form, sets the Initializing state and activates the
    /// widget.
    /// </summary>
    public void ShowFormPreloader()
    {   
        fxLog.Warn(this, "ShowPreloader");
        
        if (_formPreloader == null)
        {
            string resource_name = string.Format("{0}{1}.{2}", "FormsThatCanBeUnload/", "FormPreloader", "1");
            string resource_asset = string.Format("{0}{1}.{2}", "FormsThatCanBeUnload/", "FormPreloader", "1");
            ResourceDownloadHandle handler = ResourcesManager.instance.DownloadSync(resource_name, resource_asset);
            _formPreloader = ((GameObject) Instantiate(handler.RequestedAsset)).GetComponent<FormPreloader>();
        }
        
        _formPreloader.Reset();
        _formPreloader.SetState(PreloaderState.Initializing);
        _formPreloader.Widget.Active = true;
    }

    /// <summary>
    /// The first session's sync. Synchronize is called before the GUI wait, so the network request
    /// runs while the forms finish initializing. InitApp and StartApp follow, and then the sound
    /// job starts on native platforms. The loop that waits on _FirstSyncInProcess ends when
    /// OnAuthResult clears it; setting GameIsReadyToStart then releases OnAuthResult, which has
    /// been waiting for that flag.
    /// </summary>
    private IEnumerator FirstSync()
    {
        // A new session id is created before the first request is queued.
        LibModel.instance.ResetSessionIdToNewSession();
        _FirstSyncSent = true;
        _FirstSyncInProcess = true;
        ObjectsPool.instance.preload_objects();
        Synchronize();
        
        //wait for form ready
        while (!GUIBehaviour.instance.Initialized)
        {
            yield return null;
        }
        
        InitApp();
        StartApp();
        
        if (_formPreloader == null)
        {
            fxLog.Warn(this, "FormPreloader is null");
            ShowFormPreloader();
        }
        
        CreateDownloadSoundJob();
        
        if (!IsWebPlayer())
        {
            _downloadSoundJob.start();
        }

        _formPreloader.SetState(PreloaderState.WaitingForServerData);
        
        while (_FirstSyncInProcess)
        {
            yield return null;
        }
        GameIsReadyToStart = true;
      
        yield return null;
    }

    /// <summary>
    /// Besides the flag itself, the setter tells PerformanceMonitor to update its status only while
    /// no sync is in progress.
    /// </summary>
    public bool IsSyncInProgress {
        get { return _syncIsInProgress; }
        private set {
            _syncIsInProgress = value;
            if (PerformanceMonitor.isInstantinated) {
            	PerformanceMonitor.instance.ChangeStatusInUpdateStatus = !_syncIsInProgress;
            }
        }
    }
    
    /// <summary>
    /// Starts a full world sync. It stops views and response handling, resets the social
    /// connection, mutes sound and marks sync in progress. The preloader is shown in
    /// WaitingForServerData state unless the first sync is running. The queue is then stopped, with
    /// drop_saved_actions passed through, and OnAuthResult becomes the response handler. The
    /// need-world request loads saved actions from file and is sent as an immediate server action.
    /// </summary>
    private void Synchronize(bool drop_saved_actions = false)
    {
        StopAll();
        if (SocialConnectionHelper.isInstantinated) {
            SocialConnectionHelper.instance.Reset();
        }
        MasterAudioConstants.DisableSounds();

        IsSyncInProgress = true;
        GuiSoundController.PlayGuiSounds = false;

        if (!_FirstSyncInProcess)
        {
            ShowFormPreloader();
            _formPreloader.SetState(PreloaderState.WaitingForServerData);
        }
        
        SyncQueue.instance.StopAll(true, drop_saved_actions);
        SyncQueue.instance.ServerResponse = OnAuthResult;
        GetNeedWorldRequest(true, delegate(SyncData.SystemRequest request) {
            request.immediate_request = true;
            SyncQueue.instance.SendAction(request, ActionType.server);
        });
    }
    
    /// <summary>
    /// Copies one server response into LibModel, UserInfo and related singletons. The world fields
    /// are replaced only when the response carries a world. Most other fields, such as opponent,
    /// visit_world and the replay fields, are overwritten on every call, null included. The
    /// transaction id and login password are kept when the response leaves them empty. Delayed
    /// actions are applied only when state is Builder.
    /// </summary>
    public void FillModel(SyncData response, AppState state)
    {   

        if (response.world != null) {
            _lastResponseWithWorld = response;
            LibModel.instance.world = response.world;
            LibModel.instance.our_world = response.world;
        }

        if (response.opponent != null) {
            _lastResponseWithOpponent = response;
            
            // A streaming defence response with no world gets a placeholder world containing an
            // empty "user" dictionary. our_world points at the same object, and the opponent world
            // id is saved from the system block.
            if (response.streaming_defence && response.world == null) {
                LibModel.instance.world = new Dictionary<string, object>();
                LibModel.instance.world["user"] = new Dictionary<string, object>();
                LibModel.instance.our_world = LibModel.instance.world;
                LibModel.instance.OpponentWorldIdFromLastResponseWithOpponent = response.system.opponent_world_id;
            }
        }

        LibModel.instance.opponent = response.opponent;
        LibModel.instance.battle_trophies = response.battle_trophies;
        LibModel.instance.visit_world = response.visit_world;
        LibModel.instance.OpponentUid = response.system.opponent_uid;
        LibModel.instance.OpponentIsBot = response.opponent_is_bot;
        LibModel.instance.ReplayId = response.replay_id;
        LibModel.instance.HasReplay = response.system.has_replay;
        LibModel.instance.RevengeId = response.system.revenge_id;
        LibModel.instance.RevengeDay = response.system.revenge_day;
        
        LibModel.instance.ReplayLength = response.system.replay_length;
        LibModel.instance.ReplayAIVersion = response.replay_ai_version;
        LibModel.instance.DeployedUnits = response.deployed_units;
        LibModel.instance.BattleLog = response.battle_log;
        LibModel.instance.FullLog = response.full_replay;
        LibModel.instance.StreamingDefence = response.streaming_defence;
        LibModel.instance.CameraWaypoints = response.camera_waypoints;
        
        LibModel.instance.SessionId = response.system.session_id;
        LibModel.instance.DemoBattle = response.system.demo_battle;
        LibModel.instance.ReplayIdent = response.replay_ident;
        LibModel.instance.ReplayFixedCollect = response.replay_fixed_collect;
        LibModel.instance.ReplayAttackerUid = response.replay_attacker_uid; 
        LibModel.instance.ReplayDefenderUid = response.replay_defender_uid;
        LibModel.instance.ReplayAttackerName = response.replay_attacker_name;
        LibModel.instance.ReplayDefenderName = response.replay_defender_name;
        LibModel.instance.ReplayDamagePercent = response.replay_damage_percent;
        LibModel.instance.ReplayAttackerEarnedFame = response.replay_attacker_fame;
        LibModel.instance.ReplayDefenderEarnedFame = response.replay_defender_fame;
        LibModel.instance.ReplayAttackerFameBeforeBattle = response.replay_attacker_fame_before_battle;
        LibModel.instance.ReplayDefenderFameBeforeBattle = response.replay_defender_fame_before_battle;
        LibModel.instance.ReplayAttackerLevel = response.replay_attacker_level;
        LibModel.instance.ReplayDefenderLevel = response.replay_defender_level;
        LibModel.instance.ReplayAttackerCCLevel = response.replay_attacker_cc_level;
        LibModel.instance.ReplayAttackerStats = response.replay_attacker_stats;
        LibModel.instance.ReplayMinerals = response.replay_minerals;
        LibModel.instance.ReplayUranium = response.replay_uranium;
        LibModel.instance.ReplayGoldOre = response.replay_gold_ore;
        LibModel.instance.ReplayEarnedMinerals = response.replay_attacker_minerals;
        LibModel.instance.ReplayEarnedUranium = response.replay_attacker_uranium;
        LibModel.instance.ReplayEarnedGoldOre = response.replay_attacker_gold_ore;
        LibModel.instance.ReplayLostUnits = response.replay_attack_info_destroyed;
        LibModel.instance.ReplayDay = response.replay_day;
        LibModel.instance.ReplayEarnedCrystal = FormUtility.ConvertStringToCrystalType(response.replay_crystal);
        LibModel.instance.ReplayEarnedStars = response.replay_stars;

        LibModel.instance.ReplayAttackerSquadName = response.replay_attacker_squad_name;
        LibModel.instance.ReplayDefenderSquadName = response.replay_defender_squad_name;
        LibModel.instance.ReplayAttackerSquadBadge = response.replay_attacker_squad_badge;
        LibModel.instance.ReplayDefenderSquadBadge = response.replay_defender_squad_badge;
        
        // The inbox and the set of processed delayed-action ids are cleared before
        // AddDelayedActions runs. Ids seen in an earlier response therefore execute again when
        // they arrive in this one.
        LibModel.instance.ClearInboxMessages();
        LibModel.instance.ProcessedDelayedActions.Clear();

        if (state == AppState.Builder) {
            AddDelayedActions(response);
        }

        if (response.attacks != null)
        {
            LibModel.instance.Attacks = response.attacks;
        }

        FillSquadInfo(response);

        LibModel.instance.OpponentWorldId = response.system.opponent_world_id;
        LibModel.instance.OpponentWorldCreatedAt = response.system.opponent_world_created_at;
        LibModel.instance.DownloadTime = response.system.download_time;

        if (!string.IsNullOrEmpty(response.last_transaction_id))
        {
            LibModel.instance.LastPaymentTransactionId = response.last_transaction_id;
        }

        if (!string.IsNullOrEmpty(response.login_password))
        {
            LibModel.instance.SFLoginPassword = response.login_password;
        }

        // User stats are read from the visited world when one is present, otherwise from our own
        // world.
        FillUserInfo(response, LibModel.instance.visit_world ?? LibModel.instance.world);
        DeviceFeatures.SetFeatures(response.perf_settings);

        // Mobile platforms other than Windows skip the atlas texture switch and only log. Windows
        // mobile switches atlas textures according to the low-memory flag, and desktop and web do
        // neither.
        if (PlatformHelper.IsMobilePlatform && !PlatformHelper.IsWindowsPlatform)
        {
            fxLog.Info(this, "IGNORE setup TRUE_COLOR GUI (#GI-7966)");
        }
        else if (PlatformHelper.IsMobilePlatform)
        {
            AtlasesList.ChangeTexture(DeviceFeatures.IsLowMemoryDevice);
        }
        
        // Leaderboard reposting, Bugsnag user data and the Android quest load run only for
        // responses that carry our world.
        if (SocialAPI.isInstantinated && response.world != null) {
            SocialAPI.instance.repostAllLeaderboards();
            setBugsnagData(true);
            SocialAPI.instance.android_loadAllQuests();
        }

    }

    /// <summary>
    /// Applies the response's actions_to_execute list. Null entries are skipped. An action with a
    /// nonzero action_id already in ProcessedDelayedActions is skipped, while an id of 0 runs every
    /// time. Inbox actions are queued as inbox messages instead of executed. Everything else goes
    /// through ExecuteDelayedAction. For example, [{action_id:5, inbox:true}, {action_id:0, cmd:…}]
    /// adds one inbox message and executes one action.
    /// </summary>
    private void AddDelayedActions(SyncData response)
    {
        if (response.actions_to_execute != null)
        {
            bool model_inited = LibModel.isInstantinated;
            bool no_inbox_actions = true;
            bool inbox_actions_were_added = false;
            
            for (int i = 0; i < response.actions_to_execute.Length; i++)
            {
                Dictionary<string, object> action = response.actions_to_execute[i];

                if (action == null)
                {
                    continue;
                }
                    
                // The id is parsed from its string form, so a non-numeric action_id throws
                // FormatException and ends the whole loop.
                int action_id = int.Parse(action.GetValueOrDefault("action_id", 0).ToString());
                
                //has no id - need to execute every time
                if (action_id != 0 && model_inited && LibModel.instance.ProcessedDelayedActions.Contains(action_id))
                {
                    continue;
                }
                
                bool inbox = bool.Parse(action.GetValueOrDefault("inbox", false).ToString());

                if (inbox)
                {
                    if (model_inited)
                    {
                        LibModel.instance.AddInboxMessage(action);
                        inbox_actions_were_added = true;
                    }
                    continue;
                }
                
                // Any executed non-inbox action triggers UpdateActualLimit after the loop.
                no_inbox_actions = false;
                ExecuteDelayedAction(action);
            }
            
            //process resident and temporary barracks creations
            LibProcessor.instance.ProcessRequests(true);

            // Inbox messages are added, and the actual limit and inbox order updated, only when
            // LibModel already exists. Without it, inbox actions are dropped.
            if (model_inited)
            {
                if (!no_inbox_actions)
                {
                    LibModel.instance.UpdateActualLimit();
                }
                LibModel.instance.SortInboxActions();
            }

            if (inbox_actions_were_added)
            {
                UpdateInboxCounter();
            }
        }
    }

    /// <summary>
    /// Refreshes the inbox badge only in Builder state and only while the builder's active tool is
    /// the main builder tool.
    /// </summary>
    private void UpdateInboxCounter()
    {
        if (AppState == AppState.Builder && CityMapView != null && CityMapView.ActiveTool is MainBuilderTool)
        {
            (CityMapView.ActiveTool as MainBuilderTool).UpdateInboxCounter();
        }
    }
    
    //return error if actions completely incorrect
    public string ExecuteDelayedAction(Dictionary<string, object> action)
    {
        // Returns an empty string both on success and for actions it ignores: "battle" commands,
        // and actions with an empty cmd or an object_code of 0. A missing object_id defaults to 1.
        // Any other result is the error string returned by the first Execute call.
        string cmd = action.GetValueOrDefault("cmd", string.Empty).ToString();

        if(cmd == "battle")
        {
            return string.Empty;
        }
        
        int object_id = int.Parse(action.GetValueOrDefault("object_id", 1).ToString());     
        int code = int.Parse(action.GetValueOrDefault("object_code", 0).ToString());     
                
        if (string.IsNullOrEmpty(cmd) || code == 0)
        {
            return string.Empty;
        }
        
        // Stamps the action with the current server time in seconds before it is wrapped and
        // executed.
        action["at"] = SyncQueue.instance.serverTimeSec;
        BasicAction act = new BasicAction(code, object_id, -1, action, cmd);
        // The first Execute call passes true as its first argument, and a non-empty string it
        // returns is handed back as the error without the second call running. A second call with
        // false then performs the action.
        string preparation_result = act.Execute(true, true, true, true);
        
        if (!string.IsNullOrEmpty(preparation_result))
        {
            return preparation_result;
        }
        
        int action_id = int.Parse(action.GetValueOrDefault("action_id", 0).ToString());
        
        // Id 0 executes every time. A nonzero id executes only if LibModel exists and the id is
        // not yet recorded, and it is recorded before executing, so a duplicate within one
        // response runs once.
        if (action_id == 0)
        {
            act.Execute(false, true, true, true);
        }
        else if (LibModel.isInstantinated && !LibModel.instance.ProcessedDelayedActions.Contains(action_id))
        {
            LibModel.instance.ProcessedDelayedActions.Add(action_id);
            act.Execute(false, true, true, true);
        }
        
        return string.Empty;
    }
    
    /// <summary>
    /// Clears the stored timestamp of the last chat message.
    /// </summary>
    public static void ResetLastChatMessageTimestamp()
    {
        PlayerPrefsManager.SetInt("chat_last_msg", 0);
    }
    
    /// <summary>
    /// Updates squad state from a response. Our squad info is reset when the squad id changes or a
    /// full world arrives. A squad id of 0 also clears the chat timestamp. Squad lists are replaced
    /// only when present. Search results are cleared only when a world arrives without them.
    /// OurSquadInfo is then looked up in response.squads by our squad id as a string.
    /// </summary>
    private void FillSquadInfo(SyncData response)
    {
        bool squad_resetting = LibModel.instance.squadId != response.system.squad_id || response.world != null;
        
        LibModel.instance.squadId = response.system.squad_id;
        if (response.system.squad_id == 0)
        {
            ResetLastChatMessageTimestamp();
        }
        
        if (squad_resetting)
        {
            LibModel.instance.ResetOurSquadInfo();
        }
        
        if (response.squad != null)
        {
            LibModel.instance.OurSquadBasicInfo = response.squad;
        }
        if (response.squads != null)
        {
            LibModel.instance.Squads = response.squads;
        }
        if (response.squad_search_results != null)
        {
            LibModel.instance.SquadSearchResults = response.squad_search_results;
        } else if (response.world != null)
        {
            LibModel.instance.ResetSquadsSearchResults();
        }

        if (response.squad_search_results_random != null)
        {
            LibModel.instance.SquadSearchResultsRandom = response.squad_search_results_random;
        }
        
        if (response.squads != null && LibModel.instance.OurSquadBasicInfo != null && response.squads.ContainsKey(LibModel.instance.OurSquadBasicInfo.id.ToString()))
        {
            LibModel.instance.OurSquadInfo = response.squads[LibModel.instance.OurSquadBasicInfo.id.ToString()];
        }
    }
    
    private static void FillUserInfo(SyncData response, Dictionary<string, object> world)
    {   
        // The delegate's LibModel.Get reads run inside ExecuteOnWorld with the world FillModel
        // chose, which is the visited world when present, otherwise our own.
        LibModel.instance.ExecuteOnWorld(world,
            delegate
            {
                //---Stats---
                UserInfo.instance.userName = response.system.name;
                UserInfo.instance.visitUserName = response.system.visit_username;
                UserInfo.instance.visitUserLevel = response.system.visit_userlevel;
                UserInfo.instance.visitSquadBadge = response.system.visit_squad_badge;
                UserInfo.instance.visitSquadName = response.system.visit_squad_name;
                UserInfo.instance.global_chat_banned = response.system.global_chat_banned;
            
                //---Limits---
                UserInfo.instance.uraniumLimit = LibModel.instance.Get(ModelArea.USER, "limits", "uranium");
                UserInfo.instance.goldOreLimit = LibModel.instance.Get(ModelArea.USER, "limits", "gold_ore");
                UserInfo.instance.mineralsLimit = LibModel.instance.Get(ModelArea.USER, "limits", "minerals");
                UserInfo.instance.buildersLimit = LibModel.instance.Get(ModelArea.USER, "limits", "builders");
            
                //---Resources---
                UserInfo.instance.minerals = LibModel.instance.Get(ModelArea.USER, "resources", "minerals");
                UserInfo.instance.uranium = LibModel.instance.Get(ModelArea.USER, "resources", "uranium");
                UserInfo.instance.gold_ore = LibModel.instance.Get(ModelArea.USER, "resources", "gold_ore");
                UserInfo.instance.energy = LibModel.instance.Get(ModelArea.USER, "resources", "energy");
                UserInfo.instance.spice = LibModel.instance.Get(ModelArea.USER, "resources", "spice");
                UserInfo.instance.builders = LibModel.instance.Get(ModelArea.USER, "resources", "builders");
            
                UserInfo.instance.experience = LibModel.instance.Get(ModelArea.USER, "stats", "exp");
                UserInfo.instance.level = LibModel.instance.Get(ModelArea.USER, "stats", "level");
                UserInfo.instance.fame = LibModel.instance.Get(ModelArea.USER, "stats", "fame");
                UserInfo.instance.win_attacks = LibModel.instance.Get(ModelArea.USER, "stats", "win_attacks");
            
                //Check first CrystalType on availability
                UserInfo.instance.entity_fr = LibModel.instance.Get(ModelArea.USER, "resources", CrystalType.entity_fr.ToString());
                UserInfo.instance.entity_sh = LibModel.instance.Get(ModelArea.USER, "resources", CrystalType.entity_sh.ToString());
                UserInfo.instance.entity_cr = LibModel.instance.Get(ModelArea.USER, "resources", CrystalType.entity_cr.ToString());
            
                //Check second CrystalType on availability
                UserInfo.instance.impulse_fr = LibModel.instance.Get(ModelArea.USER, "resources", CrystalType.impulse_fr.ToString());
                UserInfo.instance.impulse_sh = LibModel.instance.Get(ModelArea.USER, "resources", CrystalType.impulse_sh.ToString());
                UserInfo.instance.impulse_cr = LibModel.instance.Get(ModelArea.USER, "resources", CrystalType.impulse_cr.ToString());
            
                //Check third CrystalType on availability
                UserInfo.instance.spirit_fr = LibModel.instance.Get(ModelArea.USER, "resources", CrystalType.spirit_fr.ToString());
                UserInfo.instance.spirit_sh = LibModel.instance.Get(ModelArea.USER, "resources", CrystalType.spirit_sh.ToString());
                UserInfo.instance.spirit_cr = LibModel.instance.Get(ModelArea.USER, "resources", CrystalType.spirit_cr.ToString());
            
                //Add support fourth CrystalType
                UserInfo.instance.shadow_fr = LibModel.instance.Get(ModelArea.USER, "resources", CrystalType.shadow_fr.ToString());
                UserInfo.instance.shadow_sh = LibModel.instance.Get(ModelArea.USER, "resources", CrystalType.shadow_sh.ToString());
                UserInfo.instance.shadow_cr = LibModel.instance.Get(ModelArea.USER, "resources", CrystalType.shadow_cr.ToString());

                //statues
                UserInfo.instance.statue_booster = LibModel.instance.Get(ModelArea.USER, "resources", CrystalType.statue_booster.ToString());
            });
    }

    /// <summary>
    /// Builds a need-world request with need_world = 1, the unique identifier and the user name,
    /// then passes it to cb. With loadActionsFromFile, the saved action batch is reused and marked
    /// saved_commands when it has actions; a null or empty batch is replaced with a fresh request.
    /// cb may run later from LoadSavedActions, which is why NeedWorldRequestRoutine polls for it.
    /// </summary>
    private void GetNeedWorldRequest(bool loadActionsFromFile, Action<SyncData.SystemRequest> cb)
    {
        Action<SyncData.SystemRequest> prepare_request = delegate(SyncData.SystemRequest request)
        {
            request.need_world = 1;
            request.user_id = UserInfo.instance.uniqueIdentifier;
            request.name = UserInfo.instance.userName;
            cb(request);
        };
        
        if (loadActionsFromFile)
        {
            SyncQueue.instance.LoadSavedActions(delegate(SyncData.SystemRequest req)
                {
                    if (req == null || req.actions.Count == 0)
                    { 
                        prepare_request(new SyncData.SystemRequest());
                    }
                    else
                    {
                        req.saved_commands = true;
                        prepare_request(req);
                    }
               });
        } else
        {
            prepare_request(new SyncData.SystemRequest());
        }
    }

    /// <summary>
    /// Localizes the string constants in each listed GlobalConstants type, then rebuilds the
    /// code-to-text dictionaries for the error-code and enum-value types. OnAuthResult calls it
    /// only after both config and locale have loaded.
    /// </summary>
    public static void LocalizeConstantMessages()
    {
        L10N.LocalizeMessagesInTypes(new[] {
                                           typeof(GlobalConstants.ObjectsManipulationStrings),
                                           typeof(GlobalConstants.LoadingTextStrings),
                                           typeof(GlobalConstants.QuestsTitles),
                                           typeof(GlobalConstants.FactoryStrings),
                                           typeof(GlobalConstants.DialogStrings),
                                           typeof(GlobalConstants.ShareStrings),
                                           typeof(GlobalConstants.TaskNames),
                                           typeof(GlobalConstants.BattleString),
                                           typeof(GlobalConstants.ShopStrings),
                                           typeof(GlobalConstants.FormFriendsStrings),
                                           typeof(GlobalConstants.FormSelectedObjectConstants),
                                           typeof(GlobalConstants.FormSettingsConstants),
                                           typeof(GlobalConstants.FormLoginInputConstants),
                                           typeof(GlobalConstants.FormProblemReportRefreshConstants),
                                           typeof(GlobalConstants.FormScanAndHistoryConstants),
                                           typeof(GlobalConstants.PushManagerMessages),
                                           typeof(GlobalConstants.FormEarnRedminsConstants),
                                           typeof(GlobalConstants.FormSquadControlConstants),
                                           typeof(GlobalConstants.FormSearchJoinCreateSquadConstants),
                                           typeof(GlobalConstants.FormBuildingUpgradeConstants),
                                           typeof(GlobalConstants.AskForReviewConstants),
                                           typeof(GlobalConstants.FormTopConstants),
                                           typeof(GlobalConstants.FormDonateUnitsConstants),
                                           typeof(GlobalConstants.FormTaskManagerConstants),
                                           typeof(GlobalConstants.FormCampaignConstants),
                                           typeof(GlobalConstants.GuiButtons),
                                           typeof(GlobalConstants.GuiHintsButtons),
                                           typeof(GlobalConstants.SquadItemWidgetConstants),
                                           typeof(GlobalConstants.FormResourcesInBattleConstants),
                                           typeof(GlobalConstants.FormAttackTimerConstants),
                                           typeof(GlobalConstants.FormBattleButtonsConstants),
                                           typeof(GlobalConstants.FormBattleResultConstants),
                                           typeof(GlobalConstants.FormDeployUnitsConstants),
                                           typeof(GlobalConstants.FormPlayingReplayConstants),
                                           typeof(GlobalConstants.BubblesStrings),
                                           typeof(GlobalConstants.FormUtilityConstants),
                                           typeof(GlobalConstants.FormScienceFacilityConstants),
                                           typeof(GlobalConstants.FormLaboratoryResearchConstants),
                                           typeof(GlobalConstants.FormInboxConstants),
                                           typeof(GlobalConstants.SelectedItemMenuConstants),
                                           typeof(GlobalConstants.FormReinforceConfirmationConstants),
                                           typeof(GlobalConstants.FormOrderUnitsConstants),
                                           typeof(GlobalConstants.SquadErrorCodes),
                                           typeof(GlobalConstants.FormVisitConstants),
                                           typeof(GlobalConstants.FormSharingReplayConstants),
                                           typeof(GlobalConstants.FormLastAttacksConstants),
                                           typeof(GlobalConstants.FormGPConnectConstants),
                                           typeof(GlobalConstants.FormTechLabConstants),
                                           typeof(GlobalConstants.FormAccountSelectConstants),
                                           typeof(GlobalConstants.FormConnectMessageStrings),
                                           typeof(GlobalConstants.FormBaseEditorConstants),
                                           typeof(GlobalConstants.FormSkipTutorialConstants)
                                       });
        GlobalConstants.ActionsErrorsCodes.LocalizationCodes =
            L10N.LocalizeMessagesInLocalizeCodesDictionary(typeof(GlobalConstants.ActionsErrorsCodes));
        GlobalConstants.ResourceTypeLocalizationValues.LocalizationCodes =
            L10N.LocalizeEnumValuesInLocalizeCodesDictionary(typeof(GlobalConstants.ResourceTypeLocalizationValues));
        GlobalConstants.MapObjectTypeLocalizationValues.LocalizationCodes =
            L10N.LocalizeEnumValuesInLocalizeCodesDictionary(typeof(GlobalConstants.MapObjectTypeLocalizationValues));
        GlobalConstants.ShopCategoryLocalizationValues.LocalizationCodes =
            L10N.LocalizeEnumValuesInLocalizeCodesDictionary(typeof(GlobalConstants.ShopCategoryLocalizationValues));
        GlobalConstants.SquadMemberRoleLocalizationValues.LocalizationCodes =
            L10N.LocalizeEnumValuesInLocalizeCodesDictionary(typeof(GlobalConstants.
                                                            SquadMemberRoleLocalizationValues));
        GlobalConstants.SquadTypeLocalizationValues.LocalizationCodes =
            L10N.LocalizeEnumValuesInLocalizeCodesDictionary(typeof(GlobalConstants.
                                                            SquadTypeLocalizationValues));
        GlobalConstants.DeployHeroControlResultLocalizationValues.LocalizationCodes =
            L10N.LocalizeEnumValuesInLocalizeCodesDictionary(typeof(GlobalConstants.DeployHeroControlResultLocalizationValues));

    }
    
    /// <summary>
    /// Reads the GA game and secret keys from the config section for the current environment, and
    /// only once config has loaded. If either key is empty, a warning is logged that shows the game
    /// key but only whether the secret is set, and GA settings are left unchanged.
    /// </summary>
    private void InitializeGAIfNeeded()
    {
        if (Config.isInstantinated && Config.instance.ConfigLoaded)
        {
            string ga_game_key = Config.instance.Value<Dictionary<string, object>>("ga", Feature.Env()).GetValueOrDefault("game_key", string.Empty).ToString();
            string ga_secret_key = Config.instance.Value<Dictionary<string, object>>("ga", Feature.Env()).GetValueOrDefault("secret_key", string.Empty).ToString();
            
            if (string.IsNullOrEmpty(ga_game_key) || string.IsNullOrEmpty(ga_secret_key))
            {
                fxLog.Warn(this, string.Format("GA Either game_key ({0}) or secret_key ({1}) is empty.", ga_game_key, string.IsNullOrEmpty(ga_secret_key) ? "empty" : "set"));
            }
            else
            {
                GA.SettingsGA.GameKey = ga_game_key;
                GA.SettingsGA.SecretKey = ga_secret_key;
            }
        }
    }
    
    /// <summary>
    /// Shows one info popup when the reported free disk space is below
    /// ConfigConstants.min_disk_space. A null reading means the platform reported no value, and
    /// nothing happens.
    /// </summary>
    private void CheckForFreeDiskSpace()
    {
        fxLog.Debug(this, "CheckForFreeDiskSpace");
        int? free_space_on_disk = Etcetera.GetFreeDiskSpace();

        if (!free_space_on_disk.HasValue)
        {
            return;
        }

        if (free_space_on_disk.HasValue && free_space_on_disk.Value < ConfigConstants.min_disk_space) 
        {
            string locale = MonoSingleton<App>.instance.GetCurrentLocaleNotSafe();        
            // The locale is kept only if HintsStrings.Hints has it, otherwise "en". The preloader
            // message table for that locale falls back to "en" when it lacks the popup title key.
            string cur_locale = GlobalConstants.HintsStrings.Hints.ContainsKey(locale) ? locale : "en";
            
            Dictionary<string, string> data = GlobalConstants.HintsStrings.PreloaderMessages[cur_locale];
            if (!data.ContainsKey("low_disk_space_popup_title"))
            {
                data = GlobalConstants.HintsStrings.PreloaderMessages["en"];
            }
            
            PopupParameters popup = new PopupParameters();
            popup.popup_type = "info";
            popup.description = data["low_disk_space_popup_warning"];
            popup.title = data["low_disk_space_popup_title"];
            popup.buttons = new PopupButton[1] { new PopupButton() { text = data["low_disk_space_popup_button_text"] } };
            
            ShowPopups(new PopupParameters[]{popup});
        }
    }
    
    /// <summary>
    /// Response handler installed by Synchronize for the first reply of a session. It clears
    /// _FirstSyncInProcess, which lets FirstSync finish, then waits for GameIsReadyToStart. On
    /// Completed status it reloads config and locale when needed, initializes subsystems, fills the
    /// model and loads the first scene. Failed status shows an error on the preloader and restarts
    /// the sync, repeating until a reply completes.
    /// </summary>
    private IEnumerator OnAuthResult(SyncData response, QueueStatus status)
    {
        _FirstSyncInProcess = false;
        
        while (!GameIsReadyToStart) yield return null;

        CheckForFreeDiskSpace();
        
        SendStatsIfWorldInResponseAndActionsInQueue(response);
        
        if (status == QueueStatus.Completed)
        {
            // CheckConfig compares the reply's config md5 with the loaded config hash and clears
            // ConfigLoaded on a mismatch, which forces the reload below.
            LastResponse = response;
            CheckConfig();
            
            //load config and localization
            if (!Config.instance.ConfigLoaded)
            {
                _formPreloader.SetState(PreloaderState.UpdatingConfig);
                _loadMainConfigJob = new Job(Config.instance.LoadMainConfig(serverUrl, response.system.files.config.url, response.system.files.config.md5));

                while (_loadMainConfigJob.running)
                {
                    yield return null;
                }
                
                // Config-derived constants are initialized only after a fresh config download.
                ConfigConstants.InitConstants();
            }
            
            if (!Config.instance.LocaleLoaded)
            {
                _loadCurrentLocaleJob = new Job(Config.instance.LoadCurrentLocale(serverUrl, GetCurrentLocale(), response.system.locale_files));

                while (_loadCurrentLocaleJob.running)
                {
                    yield return null;
                }
            }
            
            // The handler is cleared before scene loading. FirstTimeLoadScene later installs
            // OnResponse for all following replies.
            if(SyncQueue.isInstantinated) SyncQueue.instance.ServerResponse = null;

            if (Config.instance.ConfigLoaded && Config.instance.LocaleLoaded)
            {   
                URLSchemeManager.instance.checkSavedInNativeUrl();
                
                yield return null;
                
                // The web player starts the sound download only here, because the bundle URL
                // template is read from config.
                if (IsWebPlayer())
                {
                    _downloadSoundJob.start();
                    while (_downloadSoundJob.running)
                    {
                        yield return null;
                    }
                }

                SubsystemMgrBase<SceneRenderMgr>.instance.InitMgr();
                SubsystemMgrBase<BoostGameObjectRenderMgr>.instance.Create();


                PureGUI.PureCamera.Instance.SetHighlightFeature(Feature.DesktopUI());
                LocalizeConstantMessages();
                Breadcrumb.InitBreadcrumbActions();
                LibModel.instance.ReadNumberOfSavedOppenentsID();
                
                InitializeGAIfNeeded();         

                ResetTimers();
                // Battle is chosen only when the reply carries both opponent and world; FillModel
                // applies delayed actions only in Builder state. The scene choice below depends on
                // opponent alone.
                AppState state = AppState.Builder;

                if (response.opponent != null && response.world != null)
                {
                    state = AppState.Battle;
                }

                FillModel(response, state);
                
                if(PlatformHelper.currentPlatform() == Platforms.canvas)
                    MouseOutOfScreenListener.instance.StartListen();

                
                // SmartFox connects only when CanConnectToSmartFox allows it: config loaded, no
                // streaming defence, and either squad membership or a high enough command center
                // level.
                if(CanConnectToSmartFox())
                    SmartFoxManager.instance.Connect();

                Payments.instance.init();

                setBugsnagData(true);
                
                if(Feature.TwitterEnabled())
                    SocialAPI.instance.InitializeTwitter();

                FlurryCombo.setUserId(UserInfo.instance.uniqueIdentifier);

                if (LibModel.instance.TutorialCompleted())
                {
                    Job.make(TopHelper.instance.SquadTopPreloader(5), true);
                }
                
                //===================================
                //GI-27183 check default on xdevice
                //IF symbol is empty - reset locale to en      
                {
                    // For "ko", "ja" and "zh", one locale-specific character is tested against the
                    // default font. If the font lacks it, the locale is forced to "en" and the app
                    // restarts, ending this handler without loading a scene.
                    string locale = MonoSingleton<App>.instance.GetCurrentLocaleNotSafe();
                    if (locale == "ko" || locale == "ja" || locale == "zh")
                    {
                        char checkChar;
                        switch (locale)
                        {
                            case "ko":
                                checkChar = char.ConvertFromUtf32(54616)[0];
                                break;
                    
                            case "ja":
                                checkChar = '兄';
                                break;
                    
                            case "zh":
                                checkChar = '鱀';
                                break;
                    
                            default:
                                checkChar = char.ConvertFromUtf32(48)[0];
                                break;
                        }
                    
                        if (!SubsystemMgrBase<FXF_FontMgr>.instance.CheckDefaultFontContainChar(checkChar))
                        {
                            fxLog.Warn(this, "FXF !!!char is empty!!!  ForceReloadLocaleAndRestart en");
                            ForceReloadLocaleAndRestart("en");
                            yield break;
                        }
                    }
                }
                //===================================
                
                
                //===================================
                //GI-102486 setup CJK-specific Quad-Space-Expand logic
                {
                    // CJK space expansion in labels is enabled for "ko", "ja" and "zh" and
                    // disabled for every other locale.
                    string locale = MonoSingleton<App>.instance.GetCurrentLocaleNotSafe();
                    if (locale == "ko" || locale == "ja" || locale == "zh")
                    {
                        PureGUI.PureFXFLabelWidget.NeedSpaceExpandCjkText = true;
                    }
                    else
                    {
                        PureGUI.PureFXFLabelWidget.NeedSpaceExpandCjkText = false;
                    }
                }
                //===================================
                                
                if (response.opponent != null)
                {
                    // A reply with an opponent loads the battle scene. A world or visit world
                    // loads the builder. With neither, no scene is loaded.
                    FirstTimeLoadScene(false);
                }
                else if (response.world != null || response.visit_world != null)
                {
                    FirstTimeLoadScene(true);
                }
                
                Payments.instance.requestPriceForItemsWithIapCodes();
                
                InitSecChecks();
            }
            else
            {
                // If config or locale still failed to load, the restart dialog is shown instead of
                // continuing.
                fxLog.Error(this, "Could not load configuration file");
                ShowRestartAppForm(GlobalConstants.DialogStrings.ConnectionLost, GlobalConstants.DialogStrings.NetworkError, GlobalConstants.DialogStrings.Restart);
            }
            
            // Popups are shown from _lastResponse, which was set to this reply above on the
            // Completed path.
            if (_lastResponse.system != null && _lastResponse.system.popups != null)
            {
                ShowPopups(_lastResponse.system.popups);
            }
            
            // Product ids to consume are passed on together with the in-game ids, which default to
            // an empty list when absent or empty.
            if (Payments.instance != null && response.products_to_consume != null && response.products_to_consume.Length > 0)
            {
                List<string> products_to_consume = new List<string>(response.products_to_consume);
                List<string> ingame_id_products_to_consume = new List<string>();

                if (response.ingame_id_products_to_consume != null && response.ingame_id_products_to_consume.Length > 0)
                {
                    ingame_id_products_to_consume = new List<string>(response.ingame_id_products_to_consume);
                }
                
                Payments.instance.consumeProducts(products_to_consume, ingame_id_products_to_consume);
            }
        }
        else
        {
            if(_formPreloader != null)
            {
                _formPreloader.SetLoadingText("Failed to process server response");
            }
            // With a SyncQueue, a failed first reply stops the queue and runs Synchronize again,
            // which installs this handler once more. Without one, it throws.
            if(SyncQueue.isInstantinated)
            {
                SyncQueue.instance.StopAll(true);
                Synchronize();
            } else
            {
                throw new Exception("error loading");
            }
        }
    }

    /// <summary>
    /// Looks up the salt for the current platform in config sec.salts, defaulting to an empty
    /// string, and passes it to SecUtils.check_classes.
    /// </summary>
    private void InitSecChecks()
    {
        string salt = Config.instance.Value<Dictionary<string, object>>("sec", "salts").GetValueOrDefault(PlatformHelper.currentPlatform().ToString(), "").ToString();
        SecUtils.check_classes(salt);
    }

    /// <summary>
    /// Sends the stat only when the reply carries a world, SyncQueue and StatUtils both exist, and
    /// at least one action is still queued.
    /// </summary>
    private void SendStatsIfWorldInResponseAndActionsInQueue(SyncData response)
    {
        if(    !(response.world != null)
            || !SyncQueue.isInstantinated
            || !StatUtils.isInstantinated
            ||  SyncQueue.instance.actionQueueCount() <= 0 )
        {
            return;
        }
        
        StatUtils.instance.sendWorldInResponseAndActionsInQueue();
    }


    /// <summary>
    /// Hides the game camera's GameObject during the first scene load. From here on, OnResponse
    /// replaces the response handler, so every later reply is handled by it. The preloader is
    /// unpaused and moved to the LoadingScene state.
    /// </summary>
    private void FirstTimeLoadScene(bool builder = true)
    {
        GameCamera.instance.gameObject.SetActive(false); // Disabled while loading scene to avoid nasty flashbangs

        if(SyncQueue.isInstantinated) SyncQueue.instance.ServerResponse = null;

        if (_formPreloader != null)
        {
            _formPreloader.PauseProgress = false;//run progress bar
            _formPreloader.SetState(PreloaderState.LoadingScene);
        }
        if(SyncQueue.isInstantinated) SyncQueue.instance.ServerResponse = OnResponse;
        
        if (builder)
        {   
            LoadCityBuilderScene();
        }   
        else
            LoadBattleScene();
        ResetObjectsPool = false;
        
        StatUtils.instance.trackLaunchDone();

        if (TouchControl.isInstantinated) TouchControl.instance.LastTouchTime = Time.realtimeSinceStartup;
    }

    /// <summary>
    /// Moves the preloader to the InitializingGUI state, which the inline comment marks as the done
    /// state.
    /// </summary>
    public void SetProgressDone()
    {
        if (_formPreloader != null)
        {
            _formPreloader.SetState(PreloaderState.InitializingGUI);//Done
        }       
    }

    /// <summary>
    /// Turns GUI sounds back on, destroys the preloader form and hides the blur screen.
    /// </summary>
    public void DisablePreloaderAndBlur()
    {
        GuiSoundController.PlayGuiSounds = true;

            DestroyPreloader();

        DisableBlurScreen();
    }
    
    /// <summary>
    /// Cleared by FirstTimeLoadScene. It is public static, so other code can set it.
    /// </summary>
    public static bool ResetObjectsPool = false;

    /// <summary>
    /// Picks Visit when a visit world is loaded and Builder otherwise. It then destroys the old
    /// views, locks the camera, starts the builder view job and clears IsSyncInProgress. On canvas,
    /// onStartCheck always runs; elsewhere it and push registration run only after the tutorial.
    /// </summary>
    private void LoadCityBuilderScene() // private to enforce job completion before showing cm
    {
        MasterAudioConstants.DisableSounds();
        Bugsnag.leaveBreadcrumb("load_city_builder_scene");
        DisableViews();
        ScreenTimeout.instance.InBuilder();
        GameCamera.instance.LockCamera();
        
        if (LibModel.instance.visit_world != null)
        {
            AppState = AppState.Visit;
        }
        else
        {
            AppState = AppState.Builder;
        }

        if (PlatformHelper.currentPlatform() == Platforms.canvas)
        {
            SocialAPI.instance.onStartCheck();
        }

        _instantiateViewJob = new Job(InstantiateView(true));
        
        IsSyncInProgress = false;
        
        if (LibModel.instance.TutorialCompleted())
        {
            Push.instance.registerForRemotePushes();
            setHTMLWrapperTutorialCompleted();
        }

        if (PlatformHelper.currentPlatform() != Platforms.canvas && LibModel.instance.TutorialCompleted())
        {
            SocialAPI.instance.onStartCheck();
        }

        GA.SettingsGA.SetCustomArea("builder");
        Bugsnag.Context = "builder";
    }

    public delegate void OnBattleViewInstantiated(BattleMapView battle);
    
    /// <summary>
    /// Picks Replay when LibModel.HasReplay is nonzero and Battle otherwise, then destroys old
    /// views, locks the camera, starts the battle view job and clears IsSyncInProgress.
    /// </summary>
    private void LoadBattleScene() // private to enforce job completion before showing bm
    {
        MasterAudioConstants.DisableSounds();
        Bugsnag.leaveBreadcrumb("load_battle_scene. uid: " + (LibModel.instance.OpponentUid ?? "n/a"));
        DisableViews();
        ScreenTimeout.instance.InBattle();
        GameCamera.instance.LockCamera();
                
        if (LibModel.instance.HasReplay != 0)
        {
            AppState = AppState.Replay;
        }
        else
        {
            AppState = AppState.Battle;
        }

        _instantiateViewJob = new Job(InstantiateView(false));
        
        IsSyncInProgress = false;

        GA.SettingsGA.SetCustomArea("battle");
        Bugsnag.Context = "battle";
    }

    /// <summary>
    /// Called by InstantiateBattleView once a test battle view has finished initializing.
    /// </summary>
    public OnBattleViewInstantiated OnBattleInstantiated;
    
    /// <summary>
    /// Swaps in a new map view. For a tutorial replay it first captures a screen snapshot and
    /// clears it at the end. If the blur screen is showing, it hides the return-home button and
    /// waits a frame. It then waits for the old views to be destroyed, forces a garbage collection
    /// and instantiates the prefab.
    /// </summary>
    private IEnumerator InstantiateView(bool builder)
    {   
        bool tutorReplay = AppState == AppState.Replay && LibModel.isInstantinated && LibModel.instance.our_world!=null && !LibModel.instance.TutorialCompleted();

        if(tutorReplay) 
        {
            PureGUI.PureCamera.SnapshotLayer.CaptureScreen(false);
            yield return null;
        }
        
        if(GUIBehaviour.isInstantinated)
        {
            if(HideReturnHomeButton())
            {
                yield return null;
            }
        }

        // Unity's Destroy takes effect at the end of the frame, and destroyed objects then compare
        // equal to null. This loop therefore ends only after DisableViews' destroys have
        // completed.
        while(BuilderMapViewInst != null || BattleMapViewInst != null )
        {
            yield return null;
        }
        BuilderMapViewInst = null;
        BattleMapViewInst = null;

        System.GC.Collect(_lastGeneration == null ? System.GC.MaxGeneration : _lastGeneration.Value, System.GCCollectionMode.Forced);
        yield return null;
        _lastGeneration = System.GC.MaxGeneration;

        if (builder) {
            BuilderMapViewInst = ((GameObject) Instantiate(Resources.Load(BuilderMapViewPrefabName))).GetComponent<BuilderMapView>(); //instantiate bm
            yield return null;
        } else {
            BattleMapViewInst = ((GameObject) Instantiate(Resources.Load(BattleMapViewPrefabName))).GetComponent<BattleMapView>();
            yield return null;
        }

        if (tutorReplay) PureGUI.PureCamera.SnapshotLayer.ClearScreenShot(false);
    }

    /// <summary>
    /// Sends the activate stat once after Awake: the interrupted variant if a pause happened first,
    /// the success variant otherwise.
    /// </summary>
    public void StatsAppActivated()
    {
        if (startAfterAwake)
        {
            startAfterAwake = false;
            if (wasInPauseInThisSession)
                StatUtils.instance.sendAppInterruptedSuccessImmediately();
            else
                StatUtils.instance.sendAppActivateSuccessImmediately();
        }
    }

    /// <summary>
    /// Kills builder timers, flushes pending LibProcessor requests and destroys whichever map view
    /// exists. The fields are nulled only later, by Unity's destroyed-object null check and by
    /// InstantiateView.
    /// </summary>
    private void DisableViews()
    {
        fxLog.Debug(this, "DisableViews");
        
        ResetTimers();
        LibProcessor.instance.ProcessRequests(true);
        
        if (BattleMapViewInst != null) DisableBattle();
        if (BuilderMapViewInst != null) DisableBuilder();
    }

    private void DisableBattle()
    {
        Destroy(BattleMapViewInst.gameObject);
    }

    private void DisableBuilder()
    {   
        Destroy(BuilderMapViewInst.gameObject);
    }

    /// <summary>
    /// Destroys the preloader form and nulls the field, so the next ShowFormPreloader loads it
    /// again.
    /// </summary>
    void DestroyPreloader()
    {
        fxLog.Warn(this, "DestroyPreloader");

        if (_formPreloader != null)
        {
            Destroy(_formPreloader.gameObject);
            _formPreloader = null;
        }
    }

    //------------------------
    //To Sync
    //------------------------

    private int _sentActionsCounter = 0;
    
    /// <summary>
    /// Numbers each outgoing action with a counter that only ever grows during the run. Two
    /// requests with two actions and then one action get action_num 1, 2 and 3. The request is
    /// dropped silently if SyncQueue does not exist.
    /// </summary>
    public void SendRequest(SyncData.SystemRequest request, ActionType type = ActionType.user)
    {   
        if (SyncQueue.isInstantinated)
        {
            if (request != null && request.actions != null)
            {   
                for (int i = 0; i < request.actions.Count; i++)
                {   
                    request.actions[i].Add("action_num", ++_sentActionsCounter);      
                }
            }
            SyncQueue.instance.SendAction(request, type);
        }
    }

    /// <summary>
    /// Destroys the views, stops SyncQueue's response handling and kills any view instantiation
    /// job.
    /// </summary>
    public void StopAll()
    {
        DisableViews();
        SyncQueue.instance.StopServerResponse();
        JobHelper.kill_job(_instantiateViewJob);
    }

    public void StopReReceiveResponse()
    {
        JobHelper.kill_job(_onRerecieveResponseJob);
    }
	    
	Job _needWorldRequestJob = null;

	/// <summary>
	/// Stops views and the queue while keeping queued actions, kills any earlier need-world job,
	/// and starts a new one, so only one such request is being prepared at a time.
	/// </summary>
	public void SendNeedWorldRequest(bool loadActionsFromDisc = false, bool tellAboutSavedCommands = false)
	{
		fxLog.Debug(this, "Requesting need world. Load actions from disc?:" + loadActionsFromDisc);
		StopAll();
        
        if (SyncQueue.isInstantinated) SyncQueue.instance.StopAll(false);
		
		JobHelper.kill_job(_needWorldRequestJob);
        _needWorldRequestJob = new Job(NeedWorldRequestRoutine(loadActionsFromDisc, tellAboutSavedCommands));
	}

    /// <summary>
    /// Waits for GetNeedWorldRequest's callback, which may arrive on a later frame. If asked, it
    /// marks the request as carrying saved commands when actions are queued, then sends it as an
    /// immediate server action.
    /// </summary>
    private IEnumerator NeedWorldRequestRoutine(bool loadActionsFromDisc, bool tellAboutSavedCommands)
    {
        SyncData.SystemRequest request = null;
        
        bool got_need_world_request = false;
        GetNeedWorldRequest(loadActionsFromDisc, delegate(SyncData.SystemRequest req) { request = req; request.immediate_request = true; got_need_world_request = true;});
        
        while(!got_need_world_request)
        {
            yield return null;
        }
        
        if (tellAboutSavedCommands && SyncQueue.instance.actionQueueCount() > 0)
        {
            request.saved_commands = true;
        }
        
        if (SyncQueue.isInstantinated) SyncQueue.instance.SendAction(request, ActionType.server);
        yield return null;
    }

    /// <summary>
    /// Builds a fake reply whose opponent is a copy of our own world. It reuses the last config
    /// files and session id and sets the locale md5 to the loaded locale hash, so OnResponse's
    /// config and locale checks pass and a battle against our own base loads with TestBattle set.
    /// </summary>
    public void AttackYourself()
    {
        Dictionary<string, string> transvestite = new Dictionary<string, string>();
        transvestite.Add("md5", Config.instance.LocaleHash);
        
        Dictionary<string, Dictionary<string, string>> transvestiteLocale = new Dictionary<string, Dictionary<string, string>>();
        transvestiteLocale.Add(Config.instance.CurrentLocale, transvestite);
        
        SyncData dat = new SyncData()
                           {
                               system = new SyncData.SystemResponse()
                                            {   
                                                locale_files = transvestiteLocale,
                                                files = LastResponse.system.files,
                                                session_id = LastResponse.system.session_id
                                            },
                               opponent = ObjectCopy.DeepCloneJSON(LibModel.instance.world)
                           };
        LibModel.instance.TestBattle = true;
        StartCoroutine(OnResponse(dat, QueueStatus.Completed));
    }

    /// <summary>
    /// Edits the stored world reply in place so that replaying it through ReReceiveLastResponse
    /// loads our own base in Builder: no opponent, no replay, no visit world, current server time.
    /// </summary>
    public void CreateResponseWithOurWorld()
    {
        if (_lastResponseWithWorld != null)
        {
            _lastResponseWithWorld.opponent = null;
            _lastResponseWithWorld.system.has_replay = 0;
            _lastResponseWithWorld.system.download_time = SyncQueue.instance.serverTime;
            _lastResponseWithWorld.visit_world = null;
            _lastResponseWithWorld.world = LibModel.instance.our_world;
        }
    }
    
    /// <summary>
    /// Builds an opponent reply for the tutorial replay. The system block and our world are copied
    /// by serializing to JSON text and reading it back, so editing them leaves the originals
    /// untouched. Replay length, deployed units and camera waypoints come from config
    /// tutorial_battle. The result is stored only as serialized text on LibModel, and no scene is
    /// loaded here. With no stored world reply, a need-world request is sent instead.
    /// </summary>
    public void CreateResponseWithTutorialReplay()
    {
        if (_lastResponseWithWorld == null)
        {
            fxLog.Error(this, "CreateResponseWithOpponent without any response");
            SendNeedWorldRequest(false);
            return;
        }
        
        _lastResponseWithOpponent = new SyncData();
        _lastResponseWithOpponent.system = Reader.Deserialize<SyncData.SystemResponse>(Path.Serialize(_lastResponseWithWorld.system));
        _lastResponseWithOpponent.opponent_is_bot = false;
        var serialized_world = Path.Serialize(LibModel.instance.our_world);
        _lastResponseWithOpponent.opponent = Reader.Deserialize<Dictionary<string, object>>(serialized_world);

        Dictionary<string, object> tutorial_mission = Config.instance.Value<Dictionary<string, object>>("tutorial_battle");
        _lastResponseWithOpponent.system.demo_battle = true;
        _lastResponseWithOpponent.system.has_replay = 1;
        _lastResponseWithOpponent.system.replay_length = (int)tutorial_mission.GetValueOrDefault("battle_length", 0);
		string deployedUnitsJson = Path.Serialize(tutorial_mission.GetValueOrDefault("deployed_units", null));
        _lastResponseWithOpponent.deployed_units = Reader.Deserialize<Dictionary<string, SyncData.DeployAction[]>>(deployedUnitsJson);
		string waypointsJson = Path.Serialize(tutorial_mission.GetValueOrDefault("camera_waypoints", null));
        _lastResponseWithOpponent.camera_waypoints = Reader.Deserialize<Dictionary<string, Waypoint>>(waypointsJson);
        _lastResponseWithOpponent.system.download_time = SyncQueue.instance.serverTime;
        _lastResponseWithOpponent.system.opponent_world_id = 1;
        _lastResponseWithOpponent.system.opponent_world_created_at = 0;
        LibModel.instance.ResponseTextWithOpponent = Path.Serialize(_lastResponseWithOpponent);
    }
    
    /// <summary>
    /// Builds a campaign opponent reply from config tutorial.&lt;mission&gt;. For mission "3" the
    /// opponent uid becomes "campaign_3" and the visit user name "name_mission_3". Like the
    /// tutorial builder, it stores only serialized text and needs a stored world reply.
    /// </summary>
    public void CreateResponseWithOpponent(string tutorialMission)
    {
        if (_lastResponseWithWorld == null)
        {
            fxLog.Error(this, "CreateResponseWithOpponent without any response");
            SendNeedWorldRequest(false);
            return;
        }
        
        _lastResponseWithOpponent = new SyncData();
        _lastResponseWithOpponent.system = Reader.Deserialize<SyncData.SystemResponse>(Path.Serialize(_lastResponseWithWorld.system));
        _lastResponseWithOpponent.opponent_is_bot = false;
        _lastResponseWithOpponent.opponent = Config.instance.Value<Dictionary<string, object>>("tutorial", tutorialMission);
        _lastResponseWithOpponent.system.download_time = SyncQueue.instance.serverTime;
        _lastResponseWithOpponent.system.visit_username = "name_mission_" + tutorialMission;
        _lastResponseWithOpponent.system.opponent_uid = "campaign_" + tutorialMission;
        _lastResponseWithOpponent.system.opponent_world_id = 1;
        _lastResponseWithOpponent.system.opponent_world_created_at = 0;
        LibModel.instance.ResponseTextWithOpponent = Path.Serialize(_lastResponseWithOpponent);
    }

	
	Job _onRerecieveResponseJob = null;

	/// <summary>
	/// Kills any earlier replay job, then replays a stored reply through OnResponse. The stored
	/// world reply is used when lastNeedWorld is set and one exists, then the stored opponent reply
	/// under the same rule, and LastResponse otherwise.
	/// </summary>
	public void ReReceiveLastResponse(bool lastNeedWorld = false, bool lastOpponent = false)
	{
		StopReReceiveResponse();
        if(lastNeedWorld && _lastResponseWithWorld != null)
        {
            _onRerecieveResponseJob = new Job(OnResponse(_lastResponseWithWorld, QueueStatus.Completed));
        }
        else if(lastOpponent && _lastResponseWithOpponent != null)
        {
            _onRerecieveResponseJob = new Job(OnResponse(_lastResponseWithOpponent, QueueStatus.Completed));
        }
        else
        {
            _onRerecieveResponseJob = new Job(OnResponse(LastResponse, QueueStatus.Completed));
        }
	}

    public SyncData LastResponse
    {
        get { return _lastResponse; }
        private set { _lastResponse = value; }
    }

    /// <summary>
    /// Returns false and clears Config.ConfigLoaded when the last reply's config md5 differs from
    /// the loaded config hash. With no reply it returns true.
    /// </summary>
    private bool CheckConfig()
    {
        if (LastResponse != null && LastResponse.system.files.config.md5 != Config.instance.ConfigHash)
        {
            if (LastResponse != null)
            {
                fxLog.Debug(this,
                          "Checking config failed: " + LastResponse.system.files.config.md5 + " != " +
                          Config.instance.ConfigHash);
            } else
            {
                fxLog.Debug(this, "Checking config failed - no response");
            }
            Config.instance.ConfigLoaded = false;
            return false;
        }
        return true;
    }

    /// <summary>
    /// False when no locale is loaded, the locale name is empty, there is no reply, or the reply's
    /// md5 for the current locale differs from the loaded hash. A reply with no entry for the
    /// current locale makes the indexer throw.
    /// </summary>
    private bool CheckLocale()
    {
        if (!Config.instance.LocaleLoaded || string.IsNullOrEmpty(Config.instance.CurrentLocale))
        {
            return false;
        }
        
        if (LastResponse == null)
        {
            fxLog.Debug(this, "Checking locale - no response");
            return false;
        }
        
        string locale_md5 = LastResponse.system.locale_files[Config.instance.CurrentLocale]["md5"].ToString();
        
        if (locale_md5 != Config.instance.LocaleHash)
        {   
            fxLog.Debug(this, "Checking locale failed: " + locale_md5 + " != " + Config.instance.ConfigHash);
            return false;
        }
        
        return true;
    }

    /// <summary>
    /// Stores the locale in PlayerPrefs, saves at once, marks the locale as not loaded and
    /// restarts, so the next OnAuthResult downloads that locale.
    /// </summary>
    public void ForceReloadLocaleAndRestart(string locale)
    {
        PlayerPrefs.SetString(UserInfo.LOCALE_SET_KEY, locale);
        PlayerPrefs.Save();
        Config.instance.LocaleLoaded = false;
        RestartApp();
    }

    /// <summary>
    /// Maps the current locale through GlobalConstants.languageMap and falls back to "en" for
    /// unmapped values. With no stored preference, the key is the system language enum name, such
    /// as "English".
    /// </summary>
    public string GetCurrentLocaleNotSafe()
    {
        return GlobalConstants.languageMap.ContainsKey(App.instance.GetCurrentLocale()) ? GlobalConstants.languageMap[App.instance.GetCurrentLocale()] : "en";
    }

    /// <summary>
    /// The stored locale preference, or Application.systemLanguage's enum name when nothing is
    /// stored.
    /// </summary>
    public string GetCurrentLocale()
    {
        string locale = PlayerPrefs.GetString(UserInfo.LOCALE_SET_KEY);
        return string.IsNullOrEmpty(locale) ? Application.systemLanguage.ToString() : locale;
    }

    /// <summary>
    /// Handles every reply after the first scene load. Outside battle and replay, a config mismatch
    /// restarts and drops saved actions, and a locale mismatch restarts keeping them. An opponent
    /// reply loads battle or replay, and a world or visit reply loads the builder. Any other reply
    /// updates only partial state, and a failed one restarts. Popups, attacks, purchases, squad and
    /// streaming-defence data are then applied from LastResponse.
    /// </summary>
    private IEnumerator OnResponse(SyncData response, QueueStatus status)
    {   
        LastResponse = response;

        SendStatsIfWorldInResponseAndActionsInQueue(response);
        
        if (!BattleOrReplay() && !CheckConfig())
        {
            fxLog.Debug(this, "Config version mismatch. Restarting");
            RestartApp(true);
            yield break;
        }
        if (!BattleOrReplay() && !CheckLocale())
        {
            Config.instance.LocaleLoaded = false;
            RestartApp();
            yield break;
        }
        
        // Set when FillModel has already run for this reply. It stops AddDelayedActions from
        // running a second time at the end.
        bool delayedAdded = false;
        if (LastResponse != null && LastResponse.opponent != null)
        {
            ResetTimers();
            delayedAdded = true;
            FillModel(LastResponse, LastResponse.system.has_replay != 0 ? AppState.Replay : AppState.Battle);
            
            // Only real opponents with a uid go into the bounded queue of recent opponent ids.
            if (!LibModel.instance.OpponentIsBot && !string.IsNullOrEmpty(LibModel.instance.OpponentUid))
            {
                LibModel.instance.LastOppenentsIDs.EnqueueLimit(LibModel.instance.OpponentUid);
            }
            
            LoadBattleScene();
            if (status == QueueStatus.Failed)
            {
                OnError("Error, Response status: " + status);
            }
        } 
        else
        {
            if (LastResponse != null && (LastResponse.world != null || LastResponse.visit_world != null))
            {
                // A builder reply stops the queue, with true passed for both the flag and
                // drop_saved_actions, before the model is refilled.
                SyncQueue.instance.StopAll(true, true);
                ResetTimers();
                delayedAdded = true;
                FillModel(LastResponse, LastResponse.visit_world != null ? AppState.Visit : AppState.Builder);
                LoadCityBuilderScene();
                if (status == QueueStatus.Failed)
                {
                    OnError("Error, Response status: " + status);
                }                                    
                LibModel.instance.ResetByUsAttacks();
            }
            else
            {
                if (status == QueueStatus.Failed)
                {
                    OnError("Error, Response status: " + status);
                    RestartApp();
                }
                else
                {
                    HideReturnHomeButton();
                    IsSyncInProgress = false;
                    // On a failed scan or squad creation, the minerals, uranium and spice the
                    // reply carries, plus the shield, are written back into the model and
                    // committed. In Battle the recent-opponent list is cleared and a return home
                    // through a fresh sync begins. Otherwise the blur screen is hidden and builder
                    // music starts.
                    if (LastResponse.scan_failure || LastResponse.squad_create_failure)
                    {
                        if (LastResponse.resources != null)
                        {
                            if (LastResponse.resources.ContainsKey(ResourceType.minerals.ToString()))
                                LibModel.instance.Set(ModelArea.USER, "resources", ResourceType.minerals.ToString(),
                                                     LastResponse.resources[ResourceType.minerals.ToString()]);
                            if (LastResponse.resources.ContainsKey(ResourceType.uranium.ToString()))
                                LibModel.instance.Set(ModelArea.USER, "resources", ResourceType.uranium.ToString(),
                                                     LastResponse.resources[ResourceType.uranium.ToString()]);
                            if (LastResponse.resources.ContainsKey(ResourceType.spice.ToString()))
                                LibModel.instance.Set(ModelArea.USER, "resources", ResourceType.spice.ToString(),
                                                     LastResponse.resources[ResourceType.spice.ToString()]);
                            LibModel.instance.Set(ModelArea.USER, ModelArea.OTHER, "shield", LastResponse.shield);
                        }

                        LibModifiers.instance.PingCallback();
                        
                        LibModel.instance.Commit(true);
                        if(AppState == AppState.Battle)
                        {
                            if(LibModel.isInstantinated && LibModel.instance.LastOppenentsIDs != null) 
                            {
                                LibModel.instance.LastOppenentsIDs.Clear();
                            }
                            
                            SetBlurScreen(
                        		"Scan failure. Returning home ...",
                        		true, false, false);
                            if(SyncQueue.isInstantinated) SyncQueue.instance.StopAll(true);
                            SendNeedWorldRequest(true, true);
                        }
                        else
                        {
                            DisableBlurScreen();
                        }
                        
                        MusicManager.instance.StartBuilderMusic();
                    }
                    if (LibModel.instance.TutorialCompleted())
                    {
                        SocialAPI.instance.onStartCheck();
                        setHTMLWrapperTutorialCompleted();
                    }
                }
            }        
        }

        if (LastResponse != null)
        {
            if (LastResponse.system != null && LastResponse.system.popups != null)
            {
                if (AppState == AppState.Battle)
                {
                    ShowPopupMessageInBattle(LastResponse.system.popups);
                }
                else
                {
                    ShowPopups(LastResponse.system.popups);
                    
                    // A warning popup outside battle triggers an automatic restart that drops
                    // saved actions.
                    if (PopupManager.IsWarningPopupActive())
                    {
                        //automatically restart the client
                        RestartApp(true);
                        yield break;
                    }
                }
            }
            

            // Attack lists fill the model only while it has none, so a later reply does not
            // replace existing ones.
            if (LibModel.instance.Attacks == null && LastResponse.attacks != null)
            {
                LibModel.instance.Attacks = LastResponse.attacks;
            }
            
            if (LastResponse.attacks_by_us != null && LibModel.instance.AttacksByUs == null)
            {
                LibModel.instance.AttacksByUs = LastResponse.attacks_by_us;
            }

            if (Payments.instance != null && response.products_to_consume != null && response.products_to_consume.Length > 0)
            {
                List<string> products_to_consume = new List<string>(response.products_to_consume);
                List<string> ingame_id_products_to_consume = new List<string>();
                
                if (response.ingame_id_products_to_consume != null && response.ingame_id_products_to_consume.Length > 0)
                {
                    ingame_id_products_to_consume = new List<string>(response.ingame_id_products_to_consume);
                }
                
                Payments.instance.consumeProducts(products_to_consume, ingame_id_products_to_consume);
            }

            FillSquadInfo(LastResponse);
            FillStreamingDefenceData(LastResponse);
            
            if (!delayedAdded && AppState == AppState.Builder)
            {
                AddDelayedActions(LastResponse);
            }
        }
        
        yield return null;
    }

    /// <summary>
    /// Shows only the first popup, as a message through the battle view's active tool. Localized
    /// popups show their description text as is. It does nothing if the battle view or its tool is
    /// missing.
    /// </summary>
    private void ShowPopupMessageInBattle(PopupParameters[] popupParameters)
    {
        if(popupParameters == null ||
           popupParameters.Length == 0 ||
           BattleMapView == null ||
           BattleMapView.ActiveTool == null)
        {
            return;
        }

        PopupParameters parameters = popupParameters[0];
        BattleMapView.ActiveTool.ShowMessage(parameters.localized ? parameters.description : parameters.GetDescription(), MessageDetailsType.Normal);
    }

    /// <summary>
    /// Copies the replay and streaming-defence fields from every later reply, so a reply without
    /// them sets them to null or default.
    /// </summary>
    private void FillStreamingDefenceData(SyncData response)
    {
        LibModel.instance.ReplayLength = response.system.replay_length;
        LibModel.instance.DeployedUnits = response.deployed_units;
        LibModel.instance.BattleLog = response.battle_log;
        LibModel.instance.FullLog = response.full_replay;
        LibModel.instance.StreamingDefence = response.streaming_defence;
        LibModel.instance.CameraWaypoints = response.camera_waypoints;
        LibModel.instance.ReplayAttackerLevel = response.replay_attacker_level;
        LibModel.instance.ReplayAttackerEarnedFame = response.replay_attacker_fame;
        LibModel.instance.ReplayAttackerFameBeforeBattle = response.replay_attacker_fame_before_battle;
        LibModel.instance.ReplayDefenderLevel = response.replay_defender_level;
        LibModel.instance.ReplayDefenderEarnedFame = response.replay_defender_fame;
        LibModel.instance.ReplayDefenderFameBeforeBattle = response.replay_defender_fame_before_battle;
        
    }

    /// <summary>
    /// Returns true when the blur screen is visible, after hiding its return-home button.
    /// InstantiateView then waits one frame.
    /// </summary>
    private bool HideReturnHomeButton()
    {
        FormBlurScreen blurScreen = GUIBehaviour.instance.FindForm<FormBlurScreen>();

        if (blurScreen.Widget.Active)
        {
            blurScreen.ReturnHomeButton.Active = false;
            return true;
        } else
        {
            return false;
        }
    }

    /// <summary>
    /// Kills every timer on the builder view, if one exists.
    /// </summary>
    private void ResetTimers()
    {
        if (CityMapView != null) CityMapView.KillAllTimers();
    }

    //GameResumed
    private bool _wasInPause = false;
    /// <summary>
    /// Realtime second at which the last pause began.
    /// </summary>
    private float _timePaused = 0;

    /// <summary>
    /// Notified with the pause flag at the end of each OnApplicationPause call that is not cut
    /// short.
    /// </summary>
    public CallbackB Paused;
    public Callback GameResumedNoResync;

    /// <summary>
    /// Unity pause callback. On resume it reconnects services and calls ResumeGame; on the canvas
    /// platform it returns early, before Paused is notified, if Start has not finished its critical
    /// steps. On pause it saves the object pool in Builder, flushes GA and sends stats. It also
    /// flushes requests, hides the preloader and blur unless a sync or warning popup is active, and
    /// saves the queue when appropriate. It then disconnects SmartFox.
    /// </summary>
    private void OnApplicationPause(bool pause)
    {   
        fxLog.Debug(this, string.Format("Game is paused: {0}", pause));

        if (!pause)
        {
            fxLog.Info(this, "ApplicationPause - restore");
            Bugsnag.leaveBreadcrumb("ApplicationPause - restore");
            SubsystemMgrBase<LostDeviceCheckerMgr>.instance.MarkWhatCouldBeLostDevice();
            
            
            if (PlatformHelper.currentPlatform() == Platforms.canvas && !_appStartDoneCriticalSteps)
            {
                fxLog.Warn(this, "App not done it Start(); doing nothing");
                return;
            }
            
            //recreate flurry session for show single user in single session on dashboard
            StatUtils.instance.trackDebugFlurry();
            StatUtils.instance.sendAppActivatedImmediately();

            Push.instance.checkPushes();
            PushManager.instance.debugLocalNotificationsInfo();
            Push.instance.removeAllLocalPushes();
            PushManager.instance.debugLocalNotificationsInfo();
            
            SocialAPI.instance.processFbAppRequests();
            
            if (CanConnectToSmartFox())
            {   
                SmartFoxManager.instance.Connect();
            }

            ResumeGame();

            if(SocialAPI.instance.SocialAPIImpl is SocialAPI_Android) {
                (SocialAPI.instance.SocialAPIImpl as SocialAPI_Android).fetchGPSGifts();
            }


        }
        else
        {   
            fxLog.Info(this, "ApplicationPause - pause");
            if(AppState == AppState.Builder) ObjectsPool.instance.save_loaded_objects_info();
            Bugsnag.leaveBreadcrumb("ApplicationPause - pause");
            ForceSubmitGAQueue();
            wasInPauseInThisSession = true;
            _timePaused = Time.realtimeSinceStartup;
            StatUtils.instance.sendAppDeactivated();  //is endFlurrySession here
            LibProcessor.instance.ProcessRequests(true);

            if (!IsSyncInProgress && !PopupManager.IsWarningPopupActive())  DisablePreloaderAndBlur();

            // Despite the name, this covers Builder and Battle. SyncQueue.onQuit runs only in
            // those states and only after at least one reply has been received.
            bool isUserInBuilding = AppState == AppState.Builder || AppState == AppState.Battle;
            bool lastResponseReceived = SyncQueue.isInstantinated && SyncQueue.instance.LastResponseTime > 0;
            
            if (SyncQueue.isInstantinated && isUserInBuilding && lastResponseReceived)
            {
                SyncQueue.instance.onQuit();
            }
            ResetTimers();

            PushManager.instance.processPushes();
            
            SmartFoxManager.instance.Disconnect();
        }
        
        OnPaused(pause);
    }
    
    /// <summary>
    /// A failed GA submit is logged instead of rethrown, so the rest of the pause handling still
    /// runs.
    /// </summary>
    private void ForceSubmitGAQueue()
    {
        try
        {
            GA_Queue.ForceSubmit();
        } catch(Exception e)
        {
            fxLog.Error(this, e.ToString());
        }
    }

    /// <summary>
    /// Realtime of the last low-memory call, whether or not that call did the heavy work.
    /// </summary>
    private float _last_onLowMemory_call = 0;
    private readonly float ON_LOW_MEMORY_THROTTLE = 60f;

    /// <summary>
    /// Set once Start's protocol and identifier callbacks have finished. On canvas, resume handling
    /// waits for it.
    /// </summary>
    private bool _appStartDoneCriticalSteps = false;

    //In Win8
    //if user click home logo to open CM fastly
    //then OnApplicationPause(true) will be called then OnApplicationPause(false)
    //if user clicked to open CM long enough
    //then first OnApplicationPause(false)
    private bool ControlOnApplicationPauseFirstTimeWP8(bool pause)
    {   
        // Once any pause is seen, it returns true for every later call.
        if(pause) _wasInPause = true;
        return _wasInPause;
    }

    private void OnPaused(bool pause)
    {
        if (Paused != null)
        {
            Paused(pause);
        }
    }

    /// <summary>
    /// Decides what a resume does. It does nothing while the first reply is still pending and the
    /// queue is syncing, and in BaseEditor, in Replay, or in Battle once the battle has begun. An
    /// unfinished sync gets a full restart. If SyncQueue says no resync is needed, only pending
    /// requests are flushed. Otherwise it resyncs.
    /// </summary>
    private void ResumeGame()
    {
        if (TouchControl.isInstantinated) TouchControl.instance.LastTouchTime = Time.realtimeSinceStartup;
        
        bool battleBegan = false;
        if (BattleMapView != null)
        {
            battleBegan = BattleMapView.BattleBegan;
        }
        
        //we need to stop resenting during battle, because answer to request for server time stops
        bool lastResponseReceived = SyncQueue.isInstantinated && SyncQueue.instance.LastResponseTime > 0;
        // && binds tighter than ||, so this reads: (no reply yet and queue syncing) or BaseEditor
        // or Replay or (Battle and battle began).
        if (!lastResponseReceived && SyncQueue.isInstantinated && SyncQueue.instance.SyncIsInProgress ||
            AppState == AppState.BaseEditor ||
            (AppState == AppState.Replay || (AppState == AppState.Battle && battleBegan)))
        {
            return;
        }
        
        if (IsSyncInProgress)
        {
            RestartApp();
            return;
        }
        
        if (SyncQueue.isInstantinated && !SyncQueue.instance.ShouldResyncAfterPause())
        {
            OnGameResumedNoResync();
            return;
        }
        
        Resync();
    }

    private void OnGameResumedNoResync()
    {
        CheckRequests();
        if (GameResumedNoResync != null)
        {
            GameResumedNoResync();
        }
    }

    /// <summary>
    /// With actions queued, it sends a server request without need_world, marked as carrying saved
    /// commands. With none queued, it asks SyncQueue to send all requests immediately.
    /// </summary>
    private void CheckRequests()
    {
        if (SyncQueue.isInstantinated)
        {
            if (SyncQueue.instance.actionQueueCount() > 0)
            {
                GetNeedWorldRequest(false,
                                    delegate(SyncData.SystemRequest r)
                                        {
                                            r.need_world = 0;
                                            r.saved_commands = true;
                                            SyncQueue.instance.SendAction(r, ActionType.server);
                                        });
            }
            else
            {
                SyncQueue.instance.SendAllRequestsImmediately(true, true);
            }
        }
    }

    /// <summary>
    /// Starts a new session and stops the queue while keeping actions. It then sends a need-world
    /// request flagged when actions are queued, hides the try-again form and shows the loading blur
    /// screen without its return button. The blur step does nothing if IsSyncInProgress is already
    /// true.
    /// </summary>
    public void Resync()
    {
        MasterAudioConstants.DisableSounds();
        
        LibModel.instance.ResetSessionIdToNewSession();
        
        if (SyncQueue.isInstantinated)
            SyncQueue.instance.StopAll(false);
        SendNeedWorldRequest(false, true);
        SyncQueue.instance.HideTryAgainForm();
        SetBlurScreen(GlobalConstants.LoadingTextStrings.Loading, true, false);
    }
    
    private void OnApplicationQuit()
    {
        SubsystemMgrBase<LostDeviceCheckerMgr>.instance.ShutDown();
    }
    
    /// <summary>
    /// Always records a low-memory flag in prefs. The stats, memory cleanup and logging run only
    /// when more than 60 s have passed since the previous call. Because the timestamp is updated on
    /// every call, calls at 70 s, 100 s and 130 s do the work only at 70 s.
    /// </summary>
    public void native_onLowMemory(string message)
    {   
        PlayerPrefsManager.SetInt("low_memory", 1);   
        
        float current_time = Time.realtimeSinceStartup;
        if ((current_time - _last_onLowMemory_call) > ON_LOW_MEMORY_THROTTLE)
        {
            StatUtils.instance.sendLowMemory();
            ResourcesManager.instance.CleanupMemory();

            Bugsnag.leaveBreadcrumb("low memory");
            fxLog.Error(new Exception("Low memory warning"));
            
            // Stage builds also post a visible message to the messages form.
            if (Feature.IsItStage())
            {
                FormMessages form_messages = GUIBehaviour.instance.FindForm<FormMessages>();
                if (form_messages != null)
                {
                    form_messages.AddMessage("Low memory warning", MessageDetailsType.Normal);
                }

                form_messages.Widget.Active = true;    

            }
        }
        _last_onLowMemory_call = current_time;
    }

    private bool _unitShowed = false;
    
    public CallbackB AllUnitsCallback;
    
    /// <summary>
    /// Flips the show-all-units flag and reports the new value to AllUnitsCallback.
    /// </summary>
    public void OnShowUnits()
    {
        _unitShowed = !_unitShowed;
        if(AllUnitsCallback != null) AllUnitsCallback(_unitShowed);
    }

    /// <summary>
    /// Fills and shows the restart form only if it exists and is not already visible, so a second
    /// call keeps the first message. Showing it turns off the blur screen's 3D renderer, unlocks
    /// the camera and disconnects SmartFox.
    /// </summary>
    public void ShowRestartAppForm(string message, string title, string button)
    {
        if (GUIBehaviour.isInstantinated)
        {
            FormRestartApp restartApp = GUIBehaviour.instance.FindForm<FormRestartApp>();

            if (restartApp != null && !restartApp.Widget.Active)
            {
                fxLog.Debug(this, "dialog appeared with message: " + message);
                restartApp.Message = message;
                restartApp.Title = title;
                restartApp.ButtonText = button;
                restartApp.UpdateWidgets();
                restartApp.Widget.Active = true;
                DisableBlurScreen3DRenderer();
                GameCamera.instance.UnlockCamera();

                if (SmartFoxManager.isInstantinated) SmartFoxManager.instance.Disconnect();
            }
        }
    }
    
    /// <summary>
    /// Does nothing when the id is already current. Otherwise, once UserInfo has stored the new
    /// preferred id, it updates GA, disconnects SmartFox, clears the donate queue and restarts,
    /// dropping saved actions.
    /// </summary>
    public void setNewPreferedIdAndRestart(string id)
    {
        fxLog.Debug(this, "Setting new prefered user_id to " + id + " and reconnecting");
        Bugsnag.leaveBreadcrumb("setNewPreferedIdAndRestart: " + id);

        if (id == UserInfo.instance.uniqueIdentifier)
        {
            return;
        }
        
        UserInfo.instance.setPreferedUserId(id, 
            delegate
            {
                GA.SettingsGA.SetCustomUserID(id);
                
                if (SmartFoxManager.isInstantinated) SmartFoxManager.instance.Disconnect();
                DonateData.ResetDonateQueue();
                RestartApp(true);
            });
    }

    /// <summary>
    /// Polls every frame while the app is playing. Unity reports the Android back button as
    /// KeyCode.Escape.
    /// </summary>
    private IEnumerator CatchAndroidBackButton()
    {
        while (Application.isPlaying)
        {
            if (Input.GetKeyDown(KeyCode.Escape) && AndroidBackButtonPressed != null)
            {
                AndroidBackButtonPressed();
            }
            yield return null;
        }
    }

    /// <summary>
    /// Pauses the preloader's progress bar but leaves the form visible. It does nothing if the form
    /// is missing or already hidden.
    /// </summary>
    public void HidePreloader()
    {
        fxLog.Warn(this, "HidePreloader");

        if (_formPreloader == null) return;;
        if (!_formPreloader.Widget.Active) return;
        _formPreloader.PauseProgress = true;
    }

    /// <summary>
    /// Resumes progress only when the form exists but its widget is inactive.
    /// </summary>
    public void ShowPreloader()
    {
        fxLog.Warn(this, "ShowPreloader");

        if (_formPreloader == null) return;
        if (_formPreloader.Widget.Active) return;
        _formPreloader.PauseProgress = false;
    }

    /// <summary>
    /// Shows a popup in the custom window form. Its action handler optionally hides the blur
    /// screen, then matches "restart" or "url" case-insensitively. A "url" action needs a non-empty
    /// url. The popup is always closed afterwards.
    /// </summary>
    public void ShowPopup(PopupParameters param)
    {
        FormCustomWindow form = GUIBehaviour.instance.FindForm<FormCustomWindow>();

        OnPopupActionQuery query = null;
        query = delegate(string action, string url, bool disableBlurscreen)
        {

          if(disableBlurscreen) DisableBlurScreen();
          if (!string.IsNullOrEmpty(action))
          {
              if (action.ToLower() == "restart")
              {
                  fxLog.Debug(this, "Restarting application from popup");
                  RestartApp();
              }
              else if (action.ToLower() == "url" && !string.IsNullOrEmpty(url))
              {
                  fxLog.Debug(this, "Opening url: " + url);
                  WebUtils.OpenUrl(url);
              }
          }
          form.ClosePopup();
        };
        
        form.InitializePopup(param, query);
        form.ShowPopup();
    }

    /// <summary>
    /// Same action handling as the overload above, but with a caller-supplied form. It hides both
    /// preloader and blur instead of blur alone, and unlocks the camera after showing.
    /// </summary>
    public void ShowPopup(PopupParameters param, PopupInterface form)
    {   
        OnPopupActionQuery query = null;
        query = delegate(string action, string url, bool disableBlurscreen)
        {

            if(disableBlurscreen) DisablePreloaderAndBlur();
            if (!string.IsNullOrEmpty(action))
            {
                if (action.ToLower() == "restart")
                {
                    fxLog.Debug(this, "Restarting application from popup");
                    RestartApp();
                }
                else if (action.ToLower() == "url" && !string.IsNullOrEmpty(url))
                {
                    fxLog.Debug(this, "Opening url: " + url);
                    WebUtils.OpenUrl(url);
                }
            }
            form.ClosePopup();
        };
        
        form.InitializePopup(param, query);
        form.ShowPopup();
        GameCamera.instance.UnlockCamera();
    }

    /// <summary>
    /// Builds a single-button popup from plain text and shows it in FormPopup.
    /// </summary>
    public void ShowInfoPopup(string title, string message, string buttonText = "Ok")
    {
        PopupParameters param = new PopupParameters()
        {
            title = title,
            description = message,
            buttons = new PopupButton[1] { new PopupButton() { text = buttonText } }
        };
        
        ShowPopup(param, GUIBehaviour.instance.FindForm<FormPopup>());
    }

    /// <summary>
    /// False until the GUI exists and is initialized, and false if FormPopup is missing.
    /// </summary>
    public bool IsFormPopupOpened()
    {
        if (GUIBehaviour.isInstantinated && GUIBehaviour.instance.Initialized)
        {
            FormPopup form = GUIBehaviour.instance.FindForm<FormPopup>();
            if (form != null)
            {
                return form.Widget.Active;    
            }
        }   
        return false;
    }

    /// <summary>
    /// Strips the blur screen's 3D model, text and button before handing the popups to
    /// PopupManager.
    /// </summary>
    public void ShowPopups(params PopupParameters[] parameters)
    {   
        fxLog.Debug(this, "Showing popups");
        DisableBlurScreen3DModelAndHideText();
        PopupManager.ShowPopups(parameters);
    }

    /// <summary>
    /// Turns off the blur screen's 3D renderer, only while the blur screen is visible.
    /// </summary>
    public void DisableBlurScreen3DRenderer()
    {
        if(!GUIBehaviour.isInstantinated)
        {
            return;
        }
        
        FormBlurScreen blurScreen = GUIBehaviour.instance.FindForm<FormBlurScreen>();

        if (blurScreen != null && blurScreen.Widget.Active)
        {
            blurScreen.Disable3DRenderer();
        }
    }

    public void DisableBlurScreen3DModelAndHideText()
    {   
        if(!GUIBehaviour.isInstantinated)
        {
            return;
        }

        FormBlurScreen blurScreen = GUIBehaviour.instance.FindForm<FormBlurScreen>();
        
        if (blurScreen != null && blurScreen.Widget.Active)
        {
            blurScreen.Hide3DModel();
            blurScreen.HideText();
            blurScreen.HideButton();
        }
    }

    public BuilderMapView CityMapView
    {
        get { return BuilderMapViewInst; }
    }

    public BattleMapView BattleMapView
    {
        get { return BattleMapViewInst; }
    }
    
    /// <summary>
    /// Returns null in states covered by neither group, such as Loading.
    /// </summary>
    public MapView GetCurrentMapView()
    {
        if (BuilderOrVisit())
        {
            return CityMapView;
        }
        if (BattleOrReplay())
        {
            return BattleMapView;
        }
        return null;
    }

    /// <summary>
    /// Loads a battle from a given reply without going through SyncQueue. The blur screen is shown
    /// first, which sets IsSyncInProgress, and LoadTestBattleScene clears that flag again.
    /// </summary>
    public void SimulateBattle(SyncData response)
    {
        SetBlurScreen(GlobalConstants.LoadingTextStrings.Loading, true, false);
        ResetTimers();
        FillModel(response, AppState.Battle);
        LoadTestBattleScene();
    }

    /// <summary>
    /// Like LoadBattleScene, but without camera locking or analytics context, and the view is
    /// created by a plain coroutine instead of a Job.
    /// </summary>
    private void LoadTestBattleScene()
    {
        DisableViews();
        ScreenTimeout.instance.InBattle();
        if (LibModel.instance.HasReplay != 0)
        {
            AppState = AppState.Replay;
        }
        else
        {
            AppState = AppState.Battle;
        }

        StartCoroutine(InstantiateBattleView());
        IsSyncInProgress = false;
    }
    
    /// <summary>
    /// Waits for old views to be destroyed, instantiates the battle prefab, then waits until the
    /// view reports Initialized. Only then does it remove the preloader and blur and notify
    /// OnBattleInstantiated.
    /// </summary>
    private IEnumerator InstantiateBattleView()
    {
        while (BuilderMapViewInst != null || BattleMapViewInst != null)
        {
            yield return null;
        }
        
        BattleMapViewInst = ((GameObject) Instantiate(Resources.Load(BattleMapViewPrefabName))).GetComponent<BattleMapView>();
        
        while (!BattleMapView.Initialized)
        {
            yield return null;
        }
        DisablePreloaderAndBlur();

        if (OnBattleInstantiated != null)
        {
            OnBattleInstantiated(BattleMapViewInst);
        }
    }

    /// <summary>
    /// Opens settings only when the builder view is live and its active tool is the main builder
    /// tool.
    /// </summary>
    public void OpenSettings()
    {
        if (BuilderMapViewInst != null && BuilderMapViewInst.ActiveTool is MainBuilderTool)
        {
            (BuilderMapViewInst.ActiveTool as MainBuilderTool).OpenSettings();
        }
    }

    /// <summary>
    /// Sets a static DEBUG_MODE field on the named Java class through JNI, on Android only. Any
    /// exception is logged instead of thrown.
    /// </summary>
    private void setAndroidPluginDebugMode(bool mode)
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            try {
                using (AndroidJavaClass klass = new AndroidJavaClass("gl.fx.galaxycontrol.fxSupport")) {
                    if(klass != null) {
                        klass.SetStatic<bool>("DEBUG_MODE", mode);
                    } else {
                        fxLog.Error(new Exception("klass is null!"));
                    }
                }
            } catch (Exception e) {
                fxLog.Error(e);
            }
        }
    }


    ///OnMessage
    private void externaljs__addRedminButton(string message)
    {
        // Handler named for page-script calls. It opens the Supply shop category only after the
        // tutorial and only while the main builder tool is active.
        fxLog.Debug(this, "externaljs__addRedminButton");
        if (LibModel.instance.TutorialCompleted() && BuilderMapViewInst != null && BuilderMapViewInst.ActiveTool is MainBuilderTool)
        {
            (BuilderMapViewInst.ActiveTool as MainBuilderTool).OpenShopCategory(ShopCategory.Supply);
        }
    }
    
    /// <summary>
    /// Opens the Facebook invite dialog only after the tutorial.
    /// </summary>
    private void externaljs__inviteFriendsButton(string message)
    {
        fxLog.Debug(this, "externaljs__inviteFriendsButton");
        if (LibModel.instance.TutorialCompleted())
        {
            SocialAPI.instance.fbInviteDialog();
        }
    }
    
    /// <summary>
    /// Opens the support composer. It has no tutorial check.
    /// </summary>
    private void externaljs__onSupportButtonClick(string message)
    {
        fxLog.Debug(this, "externaljs__onSupportButtonClick");
        SupportEventListener.instance.Compose();
    }
    
    /// <summary>
    /// Opens settings only after the tutorial.
    /// </summary>
    private void externaljs__onSettingsButtonClick(string message)
    {
        fxLog.Debug(this, "externaljs__onSettingsButtonClick");
        if (LibModel.instance.TutorialCompleted())
        {
            OpenSettings();
        }
    }

    /// <summary>
    /// Reapplies the page language when the JS wrapper reports that it is ready.
    /// </summary>
    private void externaljs__onJSWrapperInitialized()
    {
        fxLog.Debug(this, "externaljs__onJSWrapperInitialized");
        setHTMLWrapperLanguage();
    }

    /// <summary>
    /// Raises OnApplicationLeaving for its subscribers.
    /// </summary>
    private void externaljs__onApplicationLeaving()
    {
        fxLog.Debug(this, "externaljs__onJSWrapperInitialized");
        OnApplicationLeaving.fire();
    }

    /// <summary>
    /// Toggles the GUI's visibility.
    /// </summary>
    private void externaljs__onDisableGUIClick()
    {
        fxLog.Debug(this, "externaljs__onDisableGUIClick");
        PureGUI.PureCamera.ShowHideGUI();
        
    }
    

    /// <summary>
    /// False until config has loaded, and false during a streaming defence. True for squad members.
    /// Otherwise true only when the command center level is at least
    /// ConfigConstants.smartfox_can_connect_min_cc_level.
    /// </summary>
    public bool CanConnectToSmartFox()
    {
        if (!Config.isInstantinated || !Config.instance.ConfigLoaded || LibModel.instance.StreamingDefence)
        {
            return false;
        }
        if (LibModel.instance.IsInSquad)
        {
            return true;
        }
        return LibModel.instance.GetCommandCenterLevel() >= ConfigConstants.smartfox_can_connect_min_cc_level;
    }
}
