/*
 * Runs the base-building map view and its edit, visit and asteroid-campaign modes. Start launches
 * Initialize, which settles buildings whose finish time has passed, builds the base through
 * InitializeBase, then installs the active tool for the current AppState. Update drives the
 * per-frame loop: it advances server time, pauses or resumes the AI, runs the AI, renders, and
 * fires OnBuilderTimer about once per 1000 serverTime units for bubble, collector and boost
 * refreshes. GUI requests raised while loading are queued and replayed once the view is
 * initialized. Mode switches run as Jobs guarded by two entering flags, and OnDestroy kills every
 * job and undoes the subscriptions and time scale.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BuilderMapView : MapView
{
    /// <summary>
    /// Tick thresholds for OnBuilderTimer. A counter must exceed the value before its refresh runs,
    /// so collectors refresh on every 31st tick and boosts on every 3rd.
    /// </summary>
    private const int COLLECTORS_UPDATE_FREQUENCY = 30;
    private const int BOOST_UPDATE_FREQUENCY = 2;

    public bool DoNotGenerateObstaclesTESTONLY = false;
    public bool DoNotStopTimeTESTONLY = false;

    /// <summary>
    /// serverTime at the last OnBuilderTimer call. Update compares against it to space those calls
    /// at least 1000 serverTime units apart.
    /// </summary>
    private long _builderTimer = 0;
    private int _collectorsUpdateCounter = 0;
    private int _boostUpdateCounter = 0;
    /// <summary>
    /// Number of random free cells FillFreeRandomPosition tries before it gives up on placing one
    /// obstacle.
    /// </summary>
    private int _attemptsToFindPos = 2;
    public Callback BuilderTimer;

    /// <summary>
    /// GUI requests from LibProcessor.ShowGUI that arrive before the active tool exists. They are
    /// replayed in arrival order by ProcessShowGUIParams.
    /// </summary>
    private Queue<StringDictionaryStruct> _showGUIParams = new Queue<StringDictionaryStruct>();

    private Job _initializeJob;
    private bool _triedToConnectToGC = false;
    private Job _updateAsteroidBubblesJob;
    private Job _upgradeBubblesJob;

    private Job _baseInitializeJob;
    private Job _daysUpdateJob;

    /// <summary>
    /// Set on the first Update after Initialized, so the mesh-timer reset and _sceneLoadedTime
    /// capture run only once.
    /// </summary>
    private bool _realStartCalled = false;
    /// <summary>
    /// serverTime when the snapshot camera paused the game. On resume, the elapsed time is added to
    /// every AI action.
    /// </summary>
    private long _pausedTime = 0;
    private bool _timeWasStopped = false;

    public bool Destroying = false;

    /// <summary>
    /// The two entering flags make EnterCampaignMode and BackToMainBuilderMode refuse to start
    /// while either switch is running. LoadingModeComplete clears both.
    /// </summary>
    private bool _enteringCampaignMode = false;
    private Job _switchingToCampaignModeJob;

    private bool _enteringNormalMode = false;
    private Job _switchingToNormalModeJob;

    /// <summary>
    /// Runs only while the App exists and is in Builder state. Collector prefabs refresh when their
    /// counter passes 30, boosts when theirs passes 2, progress bubbles on every tick, and any
    /// BuilderTimer subscriber is called last.
    /// </summary>
    void OnBuilderTimer()
    {
        if (!MonoSingleton<App>.isInstantinated)
            return;

        if (MonoSingleton<App>.get.AppState != AppState.Builder)
            return;

        _collectorsUpdateCounter++;
        if (_collectorsUpdateCounter > COLLECTORS_UPDATE_FREQUENCY)
        {
            UpdateCollectorsPrefabs();
            _collectorsUpdateCounter = 0;
        }

        _boostUpdateCounter++;
        if (_boostUpdateCounter > BOOST_UPDATE_FREQUENCY)
        {
            UpdateBoostableBuildings();
            _boostUpdateCounter = 0;
        }

        UpdateProgressBubbles();

        if (BuilderTimer != null)
            BuilderTimer();
    }

    /// <summary>
    /// Re-checks the boost on collectors, factories, hero places, statues and the ship, if one
    /// exists. OnBuilderTimer calls it on every third tick.
    /// </summary>
    void UpdateBoostableBuildings()
    {
        for (int i = 0; i < Collectors.Count; i++)
        {
            Collectors[i].CheckBoost(true);
        }

        for (int i = 0; i < Factories.Count; i++)
        {
            Factories[i].CheckBoost(true);
        }

        for (int i = 0; i < Heroplaces.Count; i++)
        {
            Heroplaces[i].CheckBoost(true);
        }

        for (int i = 0; i < Statues.Count; i++)
        {
            Statues[i].CheckBoost(true);
        }

        if (Ship != null)
        {
            Ship.CheckBoost(true);
        }
    }

    /// <summary>
    /// Primes the counter so the next OnBuilderTimer tick increments it to 31. That passes the
    /// threshold and forces a collector prefab refresh one tick later instead of after a full
    /// cycle.
    /// </summary>
    public void ResetCollectorsCounter()
    {
        _collectorsUpdateCounter = COLLECTORS_UPDATE_FREQUENCY;
    }

    /// <summary>
    /// Refreshes the progress, hint and name/level bubbles on every map object each builder tick.
    /// </summary>
    void UpdateProgressBubbles()
    {
        foreach (MapObject mapObject in MapObjects.Values)
        {
            mapObject.UpdateProgressBubble();
            mapObject.UpdateHintBubble();
            mapObject.UpdateNameLevelBubble();
        }
    }

    /// <summary>
    /// Handles the app resuming without a resync, only in Builder state. It advances server time
    /// and then walks every object with a positive At finish time. Objects still in the future get
    /// their progress re-applied, and objects already due are finished locally. The resulting
    /// actions are then sent.
    /// </summary>
    private void GameResumedNoResyncHandler()
    {
        if (!MonoSingleton<App>.isInstantinated ||
            MonoSingleton<App>.get.AppState != AppState.Builder)
        {
            return;
        }

        IncrementServerTime();

        // Complete any building that have to be finished.
        foreach (MapObject mapObject in MapObjects.Values)
        {
            // An At of zero or less means no pending timer, so there is nothing to finish.
            if (mapObject.At <= 0)
                continue;

            int serverTime = MonoSingleton<SyncQueue>.get.serverTimeSec;
            if (mapObject.At > serverTime)
            {
                // Same as during initialization. Update building progress
                mapObject.At = mapObject.At;
            }
            else
            {
                // Example: with At 500 and server time 520, the building is past due and its
                // finish logic runs here.
                mapObject.ExecuteOnFinish(false);
            }
        }

        SendActions(true);
    }

    /// <summary>
    /// Stops each map object's timer without touching its visual state.
    /// </summary>
    public void KillAllTimers()
    {
        foreach (var mapObject in MapObjects)
        {
            mapObject.Value.KillTimer();
        }
    }

    /// <summary>
    /// Used when entering edit mode. Besides stopping timers, it switches each object to its
    /// editor-mode build-site display.
    /// </summary>
    void KillAllTimersAndFinishBuildingAnimation()
    {
        foreach (var mapObject in MapObjects)
        {
            mapObject.Value.KillTimer();
            mapObject.Value.SetBuildsiteForEditorMode();
        }
    }

    /// <summary>
    /// Also kills this view's two init jobs, so Start and Initialize stop waiting on work that no
    /// longer runs.
    /// </summary>
    public override void StopAllInitJobs()
    {
        base.StopAllInitJobs();
        JobHelper.kill_job(_baseInitializeJob);
        JobHelper.kill_job(_initializeJob);
    }

    /// <summary>
    /// Unity coroutine entry point. It resets battle and tutorial flags, picks the world to load
    /// (in Visit, visit_world for both objects and units and it becomes the current world;
    /// otherwise the current world), and waits for Initialize. After that it adds builder bubbles,
    /// moves the ship, optionally waits for the FlyBy, marks the view initialized and replays the
    /// queued GUI requests.
    /// </summary>
    public IEnumerator Start()
    {
        ClassSingleton<LibModel>.get.TestBattle = false;
        ClassSingleton<LibModel>.get.SkippingTutorial = false;
        GlobalConstants.ResetTargetFrameTime();

        AskForReviewSupport.ShowRateMeThisSession =
            ClassSingleton<LibModel>.get.TutorialCompleted() &&
            Feature.RateMe();

        // The resume handler is attached only when the view starts in Builder state. OnDestroy and
        // EnterEditMode detach it again.
        if (MonoSingleton<App>.isInstantinated &&
            MonoSingleton<App>.get.AppState == AppState.Builder)
        {
            //when coming from cutscenes, not changing, current or home appStates
            MonoSingleton<App>.get.GameResumedNoResync += GameResumedNoResyncHandler;
        }

        MonoSingleton<App>.get.Speed = 1;

        if (MonoSingleton<App>.get.AppState == AppState.Visit)
        {
            // Buffs are set up from our world plus the visited world, so the visited base reflects
            // both.
            Config.InitBuffs(ClassSingleton<LibModel>.get.our_world,
                ClassSingleton<LibModel>.get.visit_world);

            _initializeJob = new Job(Initialize(ClassSingleton<LibModel>.get.visit_world,
                                                ClassSingleton<LibModel>.get.visit_world));
            ClassSingleton<LibModel>.get.world =
                ClassSingleton<LibModel>.get.visit_world;
        }
        else
        {
            Config.InitBuffs(ClassSingleton<LibModel>.get.our_world, null);
            AllStatues.Reset();
            _initializeJob = new Job(Initialize(ClassSingleton<LibModel>.get.world,
                ClassSingleton<LibModel>.get.world));
        }
        TouchControl.CheckLock();

        // Polls once per frame until Initialize, including its nested InitializeBase, has
        // finished.
        while (_initializeJob.running)
        {
            yield return null;
        }

        bool builderMode = (MonoSingleton<App>.get.AppState == AppState.Builder);
        if (builderMode)
        {
            UpdateUpgradeBubbles();
            UpdateAsteroidBubbles();
        }

        MoveShip();
        MonoSingleton<App>.get.SetProgressDone();

        // Gives one frame after SetProgressDone before the optional FlyBy starts.
        yield return null;

        if (ClassSingleton<LibModel>.get.FlyOnStart())
        {
            MonoSingleton<FlyBy>.get.Init();
            while (!MonoSingleton<FlyBy>.get.Initialized())
            {
                yield return null;
            }
        }

        // Starts the builder tick clock from now, so the first OnBuilderTimer comes about 1000
        // serverTime units after initialization.
        _builderTimer = MonoSingleton<SyncQueue>.get.serverTime;
        OnViewInitialized();
        if (builderMode)
        {
            // Replays queued GUI requests only in Builder mode, after OnViewInitialized.
            // ProcessShowGUIParams also unsubscribes, so later requests are no longer queued.
            ProcessShowGUIParams();
        }

        MonoSingleton<MusicManager>.get.StartBuilderMusic();

        SetCamera();
    }

    /// <summary>
    /// Enables double click on the camera drag. Without a start fly-by, it zooms onto the command
    /// center, or onto a configured start position when there is no command center. With a fly-by
    /// and an unfinished tutorial, it starts tension music instead.
    /// </summary>
    void SetCamera()
    {
        if (MonoSingleton<GameCamera>.isInstantinated)
        {
            MonoSingleton<GameCamera>.get.dragControl.DoubleClickEnabled = true;
            if (!ClassSingleton<LibModel>.get.FlyOnStart())
            {
                Vector3 start_view_pos = CommandCenter != null
                    ? CommandCenter.Position.ToVector3_XZ()
                    : ConfigConstants.ConvertStringToVector(ConfigConstants.flyby_drag_control_start_pos);

                MonoSingleton<FlyBy>.get.CameraZoomIn(
                    start_view_pos,
                    GetFlyByPercent(),
                    false);
            }
            else if (!ClassSingleton<LibModel>.get.TutorialCompleted())
                MonoSingleton<TutorialMusicManager>.get.StartTensionMusic();
        }
    }

    protected override void OnViewInitialized()
    {
        base.OnViewInitialized();
    }

    /// <summary>
    /// Restarts the asteroid bubble job. Killing the old job first keeps two routines from updating
    /// the same bubbles.
    /// </summary>
    protected override void UpdateAsteroidBubbles()
    {
        JobHelper.kill_job(_updateAsteroidBubblesJob);
        _updateAsteroidBubblesJob = new Job(UpdateAsteroidBubblesRoutine());
    }

    /// <summary>
    /// Updates one asteroid bubble per frame to spread the work across frames.
    /// </summary>
    private IEnumerator UpdateAsteroidBubblesRoutine()
    {
        yield return null;

        foreach (MapObject asteroid in Asteroids)
        {
            asteroid.UpdateAsteroidBubble();
            yield return null;
        }
        yield return null;
    }

    /// <summary>
    /// Restarts the upgrade bubble job, replacing any one still running.
    /// </summary>
    protected override void UpdateUpgradeBubbles()
    {
        JobHelper.kill_job(_upgradeBubblesJob);
        _upgradeBubblesJob = new Job(UpdateUpgradeBubblesRoutine());
    }

    /// <summary>
    /// Snapshots the objects that need an upgrade arrow into a list before the per-frame loop. The
    /// loop resumes across yields, and enumerating the dictionary itself across frames would throw
    /// if MapObjects changed in between.
    /// </summary>
    private IEnumerator UpdateUpgradeBubblesRoutine()
    {
        yield return null;

        List<MapObject> objects = new List<MapObject>();

        foreach (MapObject item in MapObjects.Values)
        {
            if (!item.HasUpgradeArrow())
                continue;

            objects.Add(item);
        }

        yield return null;

        foreach (MapObject item in objects)
        {
            item.SetUpgradeBubble();
            yield return null;
        }

        yield return null;
    }

    /// <summary>
    /// The ship animation is skipped when LibModel is absent, or when the intro feature is on and
    /// the tutorial is unfinished. Because &amp;&amp; binds tighter than ||, that is the grouping.
    /// Any earlier ship job is killed first.
    /// </summary>
    private void MoveShip()
    {
        JobHelper.kill_job(_shipMovingJob);
        if (!ClassSingleton<LibModel>.isInstantinated ||
             Feature.Intro() && !ClassSingleton<LibModel>.get.TutorialCompleted())
        {
            return;
        }
        _shipMovingJob = new Job(ShipMovingRoutine(Ship, false, true));
    }

    /// <summary>
    /// Returns a zero rotation target whenever the ship and its GameObject exist, and the base
    /// value otherwise.
    /// </summary>
    protected override Vector3 GetShipDestinationEulerToRotation()
    {
        if (Ship != null && Ship.GameObject != null)
            return Vector3.zero;
        return base.GetShipDestinationEulerToRotation();
    }

    protected override Vector3 GetShipStartPosition()
    {
        return ConfigConstants.ConvertStringToVector(ConfigConstants.builder_ship_start_coord);
    }

    protected override void SetShipInitialRotation(MapObject ship)
    {
        ship.GameObject.transform.rotation = Quaternion.identity;
    }

    /// <summary>
    /// The destination is the ship's own map position plus a configured offset. The base
    /// destination is used when the ship or its GameObject is missing.
    /// </summary>
    protected override Vector3 GetShipDestinationPosition()
    {
        if (Ship != null && Ship.GameObject != null)
            return Ship.Position.ToVector3_XZ() + ConfigConstants.ConvertStringToVector(ConfigConstants.builder_ship_dest_offset);
        return base.GetShipDestinationPosition();
    }

    /// <summary>
    /// Loads a world in three phases: settle overdue constructions in the model, build the base
    /// objects in a nested job, then install the mode's tool. The ShowGUI subscription comes first
    /// so that GUI requests raised by the settling actions are queued.
    /// </summary>
    protected IEnumerator Initialize(
        Dictionary<string, object> mapObjectsWorld,
        Dictionary<string, object> unitsWorld)
    {
        SubscribeToShowGUI();
        AI.Reset();
        ai = AI.GetInstance(Units, MapObjects, SquadUnits, DefendersSquadUnits, AttackerHeroes, DefenderHeroes);
        if (MonoSingleton<App>.get.AppState == AppState.Builder)
        {
            // Ensure that construction costs are paid for all objects.
            bool changed = false;
            // Example of the rule below: a build site with at 900, stopped 0 and server time 1000
            // has finished, so its OnFinishAction runs. The same at on a stopped build site only
            // marks the world as changed.
            if (mapObjectsWorld != null && mapObjectsWorld["map"] != null)
            {
                foreach (var kvp in (Dictionary<string, object>)mapObjectsWorld["map"])
                {
                    var at = ClassSingleton<LibModel>.get.Get("map", kvp.Key, "at");
                    var state = ClassSingleton<LibModel>.get.Get("map", kvp.Key, "state");
                    var stopped = ClassSingleton<LibModel>.get.Get("map", kvp.Key, "stopped");
                    var code = (int)DictionaryUtils.GetValueOrDefault(kvp.Value as Dictionary<string, object>,
                        "code", 0);
                    var configItem = LibProcessor.GetConfigItemByCode(code);
                    // This if has no braces, so it guards only the inner state check. The changed
                    // test below runs for every entry.
                    if (configItem != null && at > 0 && at <= MonoSingleton<SyncQueue>.get.serverTimeSec)
                        if ((state == (int)BuildingState.Buildsite && stopped == 0) ||
                            (state == (int)BuildingState.Prototype ||
                              state == (int)BuildingState.Referral)) {

                        var action = new OnFinishAction(code, state,
                            int.Parse(kvp.Key), MonoSingleton<SyncQueue>.get.serverTimeSec);
                        action.Execute(false);
                    }

                    // Any object with an elapsed at sets changed, whatever its state, so actions
                    // are sent and modifiers recomputed once after the loop.
                    if (at > 0 && at <= MonoSingleton<SyncQueue>.get.serverTimeSec)
                        changed = true;
                }
            }

            if (changed)
            {
                SendActions(true);
                OnModifiersCallback();
            }
        }

        yield return null;

        // Build own bases first
        _baseInitializeJob = new Job(InitializeBase(mapObjectsWorld, unitsWorld));
        // Objects must exist before the AI targets, obstacle generation and tools below can use
        // them.
        while (_baseInitializeJob.running)
        {
            yield return null;
        }

        AI.GetInstance().SetTargets();
        if (MonoSingleton<App>.get.AppState == AppState.Builder)
        {
            // In Builder mode, production is resumed and obstacles generated before quests are
            // checked and actions sent. The tool is created after the model is settled, followed
            // by the social and name checks.
            SyncAllProcessesAndGenerateObstacles();
            ClassSingleton<LibProcessor>.get.CheckQuests(null, MonoSingleton<SyncQueue>.get.serverTimeSec, true);
            SendActions(true);
            TouchControl.CheckLock();
            UpdateDailyActivity();
            ActiveTool = new MainBuilderTool(this);
            ActiveTool.SetupTool();

            if (MapView.CheckGPConnection)
            {
                ShowGPConnect();
            }

            CheckFBConnection();
            MonoSingleton<SocialConnectionHelper>.get.ShowPermissionFormIfNeeded();
            CheckHasName();
        }
        else if (MonoSingleton<App>.get.AppState == AppState.Visit)
        {
            ActiveTool = new VisitTool(this);
            ActiveTool.SetupTool();
        }
        yield break;
    }

    /// <summary>
    /// Replays queued GUI requests to the active tool in order. The ShowGUI handler is detached
    /// even when there is no tool, and in that case the queue stays as it is.
    /// </summary>
    void ProcessShowGUIParams()
    {
        if (ActiveTool != null)
        {
            while (_showGUIParams.Count > 0)
            {
                StringDictionaryStruct stru = _showGUIParams.Dequeue();
                ActiveTool.ShowGUIHandler(stru.ClassName, stru.Params);
            }
        }
        UnsubscribeToShowGUI();
    }

    /// <summary>
    /// Only queues the request and reports it as handled. Showing happens later through
    /// ProcessShowGUIParams.
    /// </summary>
    bool OnShowGUI(string className, Dictionary<string, object> params_)
    {
        _showGUIParams.Enqueue(new StringDictionaryStruct { ClassName = className, Params = params_ });
        return true;
    }

    /// <summary>
    /// One queued ShowGUI request: the target class name and its parameters.
    /// </summary>
    private struct StringDictionaryStruct
    {
        public string ClassName;
        public Dictionary<string, object> Params;
    }

    /// <summary>
    /// Marks the application as loaded and checks the camera's outback bounds. It then plays the
    /// start fly-by, or stops any running fly-by and hides the chess grid.
    /// </summary>
    protected override void AfterViewInited()
    {
        ReplayTool._resetSavedOffset = true;
        base.AfterViewInited();
        Etcetera.SetApplicationLoaded();
        if (MonoSingleton<GameCamera>.isInstantinated)
        {
            MonoSingleton<GameCamera>.get.heightControl.CheckOutback(true);
        }

        if (ClassSingleton<LibModel>.isInstantinated &&
            ClassSingleton<LibModel>.get.FlyOnStart())
        {
            MonoSingleton<FlyBy>.get.Play();
        }
        else
        {
            if (MonoSingleton<FlyBy>.get.Playing)
                MonoSingleton<FlyBy>.get.Stop();

            SubsystemMgrBase<SceneRenderMgr>.instance.GetChessViewController()
                          .HideChess( false );
        }
    }

    /// <summary>
    /// Marks the Facebook prompt as shown when the user is already linked. Otherwise the connection
    /// dialog appears only if each condition holds: iPhone platform, Facebook app installed, no
    /// FBShowed pref, just back from a won battle, and at least wins_for_fb won attacks (default
    /// 1).
    /// </summary>
    private void CheckFBConnection()
    {
        if (MonoSingleton<SocialAPI>.get.SocialUser.has_fb())
        {
            MonoSingleton<SocialConnectionHelper>.get.SetFBShowed();
            return;
        }

        if (PlatformHelper.currentPlatform() != Platforms.iphone) return;
        if (!SocialConnectionHelper.fbInstalled()) return;
        if (PlayerPrefsManager.HasKey("FBShowed")) return;
        if (!AskForReviewSupport.JustFromBattleAndWon) return;

        int winsForFb = LibProcessor.GetReviewOpts<int>("wins_for_fb", 1);
        if (MonoSingleton<UserInfo>.get.win_attacks < winsForFb) return;

        MonoSingleton<SocialConnectionHelper>.get.CheckConnection(SocialType.fb_invite);
        MonoSingleton<SocialConnectionHelper>.get.ShowConnectionDialogIfNeeded();
    }

    /// <summary>
    /// Sends SetHasNameAction only when the user has a name. The first Execute returns an error
    /// string, and the second call with false runs only if that string is empty.
    /// </summary>
    public void CheckHasName()
    {
        if (!string.IsNullOrEmpty(MonoSingleton<UserInfo>.get.userName))
        {
            var action = new SetHasNameAction();
            string error = action.Execute();
            if (string.IsNullOrEmpty(error))
                action.Execute(false);
        }
    }

    /// <summary>
    /// Registers today's activity with SyncQueue and schedules the next check at the start of the
    /// next day.
    /// </summary>
    void UpdateDailyActivity()
    {
        SetDaysInRowCounterAction action = MonoSingleton<SyncQueue>.get.UpdateUserActivity();
        SetTimerForDaysUpdate(action);
    }

    /// <summary>
    /// Computes the wait from the action's est_at and begin_of_the_next_day. Example: est_at 1000,
    /// next day 4600 → delay 3600; with a real time of 12.3 s the target is ceil 13 + 3600 = 3613.
    /// A null action, a missing value or a negative delay gives a delay of 0.
    /// </summary>
    void SetTimerForDaysUpdate(SetDaysInRowCounterAction action)
    {
        JobHelper.kill_job(_daysUpdateJob);
        int est_at = action == null ? 0 : (int)DictionaryUtils.GetValueOrDefault(action.Parameters, "est_at", 0);
        int begin_of_the_next_day = action == null ? 0 : (int)DictionaryUtils.GetValueOrDefault(action.Parameters, "begin_of_the_next_day", 0);
        int delay = begin_of_the_next_day - est_at;
        if (est_at == 0 || begin_of_the_next_day == 0 || delay < 0) delay = 0;
        _daysUpdateJob = new Job(TimerRoutine(Mathf.CeilToInt(Time.realtimeSinceStartup) + delay));
    }

    /// <summary>
    /// Polls real time each frame rather than scaled time, so the wait continues while
    /// Time.timeScale is 0. On expiry it calls UpdateDailyActivity, which schedules the next day
    /// again.
    /// </summary>
    IEnumerator TimerRoutine(int atRealTime)
    {
        // Wait for the next frame before checking Time.realtimeSinceStartup
        yield return null;

        while (Time.realtimeSinceStartup < atRealTime)
            yield return null;

        UpdateDailyActivity();
    }

    /// <summary>
    /// Adds obstacles to the base after the tutorial, when free cells exist, the research config
    /// gives an interval, that interval has elapsed since last_gen, and the stored count is below
    /// the config's cap. Obstacle types are picked by weighted random from the items config.
    /// Placement uses FillFreeRandomPosition, and each successful build is committed and sent at
    /// once.
    /// </summary>
    void GenerateObstacles()
    {
        if (DoNotGenerateObstaclesTESTONLY) return;

        if (!ClassSingleton<LibModel>.get.TutorialCompleted()) return;

        if (_freeCellsForObstacles.Count == 0) return;

        int lastGen = ClassSingleton<LibModel>.get.Get("user", "obst", "last_gen");
        int warehouseCount = ClassSingleton<LibModel>.get.Get(
                "user", "buildings", 91100.ToString());
        int currentResearchCode = ClassSingleton<LibModel>.get.Get("user", "upgrades", 40100.ToString());
        Dictionary<string, object> dict = LibProcessor.GetConfigItemByCode(currentResearchCode);

        if (dict == null) return;

        int interval = (int)DictionaryUtils.GetValueOrDefault(dict, "obst_gen_interval", 0);
        // Example: last_gen 100 and interval 300 make obstacles due from server time 400.
        if (lastGen + interval > MonoSingleton<SyncQueue>.get.serverTimeSec) return;

        int warehouseMax = (int)DictionaryUtils.GetValueOrDefault(dict, 91100.ToString(), 0);
        if (warehouseMax == 0 || warehouseMax <= warehouseCount) return;

        bool generated = false;

        // calc loot chances for each obst
        var items = MonoSingleton<Config>.get.Value<Dictionary<string, object>>("items");
        int totalObstsCount = 0;
        string classId = string.Empty;
        string obstacleClassId = 91100.ToString();
        int maxSpawnWeight = 0;
        // Maps each running weight total to an obstacle code. Every added weight is positive, so
        // the keys strictly increase and Add never sees a duplicate key.
        var obstCodeWeight = new SortedDictionary<int, int>();
        foreach (var val in items.Values)
        {
            var item = val as Dictionary<string, object>;
            classId = DictionaryUtils.GetValueOrDefault(item, "class_id", string.Empty).ToString();
            if (classId == obstacleClassId)
            {
                // obst class counter
                totalObstsCount++;
                // check spawn property
                var spawnWeight = (int) DictionaryUtils.GetValueOrDefault(item, "can_spawn", 0);
                if (spawnWeight > 0)
                {
                    maxSpawnWeight += spawnWeight;
                    obstCodeWeight.Add(maxSpawnWeight,
                            int.Parse(DictionaryUtils.GetValueOrDefault(item, "code", 0).ToString()));
                }
            }
        }

        var pos = new Int2();
        var tag = MonoSingleton<SyncQueue>.get.serverTimeSec;
        // Seeding from the server time makes the code sequence repeat for the same generation
        // second.
        var gen = new MersenneTwister((uint) tag);
        // Example: server time 1000, last_gen 100, interval 300 → 3 due. With a cap of 5 and a
        // count of 4, the min below lowers that to 1.
        int obstToGenerateCount = (MonoSingleton<SyncQueue>.get.serverTimeSec - lastGen) / interval;
        obstToGenerateCount = Mathf.Min(obstToGenerateCount,
                warehouseMax - warehouseCount);

        // single obstacle generation
        if (ClassSingleton<LibModel>.get.Get("user", "obst", "last_gen") == 0)
            obstToGenerateCount = Mathf.Min(obstToGenerateCount, 1);

        for (int i = 0; i < obstToGenerateCount; i++)
        {
            // Weighted pick: weights 3 and 5 give keys 3 and 8. A roll of 2 selects the first
            // code, and a roll of 4 the second, the first key above the roll.
            int randomWeight = gen.Next(0, maxSpawnWeight);
            int obstCode = 0;
            foreach (var kvp in obstCodeWeight)
            {
                if (kvp.Key > randomWeight)
                {
                    obstCode = kvp.Value;
                    break;
                }
            }
            Dictionary<string, object> obstDict = LibProcessor.GetConfigItemByCode(obstCode);
            if (obstDict == null)
            {
                fxLog.Warn(this, string.Format("Bad obstacle code {0}", obstCode));
                return;
            }

            int width = (int)obstDict["Width"];
            int height = (int)obstDict["Height"];
            if (FillFreeRandomPosition(pos, width, height))
            {
                var buildAction =
                    new BuildObstAction(obstCode, LastObjectId + 1, pos.x, pos.y, MonoSingleton<SyncQueue>.get.serverTimeSec);
                string error = buildAction.Execute();
                if (string.IsNullOrEmpty(error))
                {
                    generated = true;
                    buildAction.Execute(false);
                    SendActions(true);
                    LastObjectId++;
                }
            }
        }

        // FinishGenerationAction is sent once, and only if at least one obstacle was built.
        if (generated)
        {
            var action = new FinishGenerationAction();
            action.Execute(false);
            SendActions(true);
        }
    }

    /// <summary>
    /// Tries random free cells as an obstacle's center. The footprint runs from center - half to
    /// center + half + remainder - 1 on each axis: width 3 covers x-1..x+1, width 2 covers x-1..x.
    /// A cell qualifies when both corners are inside the map, it has no unavailable-cell entries
    /// and no object overlaps the rectangle. On success, pos.x and pos.y are set to the chosen cell
    /// and true is returned.
    /// </summary>
    bool FillFreeRandomPosition(Int2 pos, int width, int height)
    {
        int random = 0;
        int x = 0;
        int y = 0;
        int max = 0;
        Int2 cursor = new Int2();
        Int2 size = new Int2();
        int halfX = width / 2;
        int halfY = height / 2;
        int modX = width % 2;
        int modY = height % 2;

        for (var tries = 0; tries < _attemptsToFindPos; tries++)
        {
            random = UnityEngine.Random.Range(0, (_freeCellsForObstacles.Count - 1));

            x = _freeCellsForObstacles[random].x;
            y = _freeCellsForObstacles[random].y;

            cursor.x = -halfX + x;
            cursor.y = -halfY + y;
            size.x = halfX + modX - 1 + x;
            size.y = halfY + modY - 1 + y;
            if (!PositionIsInsideMap(cursor) ||
                !PositionIsInsideMap(size) ||
                (_unavailableCells.ContainsKey(_freeCellsForObstacles[random]) &&
                    _unavailableCells[_freeCellsForObstacles[random]].Count > 0))
            {
                continue;
            }
            
            List<MapObject> foundObjects = FindObjectsForRect(cursor, size);
            if (foundObjects.Count == 0)
            {
                pos.x = x;
                pos.y = y;
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Runs on login and sync: it clears the donation queue, resumes stopped factories and, after
    /// the tutorial, generates obstacles. The free-cell list is cleared afterwards, so later
    /// GenerateObstacles calls return early until it is refilled.
    /// </summary>
    public void SyncAllProcessesAndGenerateObstacles()
    {
        //zero player donate items
        ResetDonateData();

        ResumeProduction();

        if (ClassSingleton<LibModel>.get.TutorialCompleted())
        {
            GenerateObstacles();
            _freeCellsForObstacles.Clear();
        }
    }

    private void ResetDonateData()
    {
        DonateData.ResetDonateQueue();
    }

    /// <summary>
    /// For each factory whose model entry has stopped equal to 1, it runs ResumeProductionAction.
    /// It commits only when the first Execute gives no error and reports dry changes. Pending
    /// requests are then processed, and the return value reports whether any factory was resumed.
    /// </summary>
    bool ResumeProduction()
    {
        bool changed = false;

        for (int i = 0; i < Factories.Count; i++)
        {
            MapObject factory = Factories[i];
            // Resume all factory productions upon login and sync.
            var stopped = ClassSingleton<LibModel>.get.Get("map", factory.ObjectId.ToString(), "stopped");
            if (stopped == 1)
            {
                var action = new ResumeProductionAction(factory.Code, factory.State,
                    factory.ObjectId, MonoSingleton<SyncQueue>.get.serverTimeSec);
                string error = action.Execute();
                if (string.IsNullOrEmpty(error) && action.DryChanges != null && action.DryChanges.Count > 0)
                {
                    changed = true;
                    action.Execute(false);
                }
            }
        }

        ClassSingleton<LibProcessor>.get.ProcessRequests(true);

        return changed;
    }

    /// <summary>
    /// A cell is inside when each coordinate lies in the half-open range from MapOffset +
    /// LeftOuterBorder up to MapSize + MapOffset - RightOuterBorder.
    /// </summary>
    public override bool PositionIsInsideMap(Int2 position)
    {
        return position.x >= MapView.MapOffset + MapView.LeftOuterBorder &&
                position.x < MapView.MapSize + MapView.MapOffset - MapView.RightOuterBorder &&
                position.y >= MapView.MapOffset + MapView.LeftOuterBorder &&
                position.y < MapView.MapSize + MapView.MapOffset - MapView.RightOuterBorder;
    }

    /// <summary>
    /// Per-frame loop, run after initialization and while no Facebook form is showing. While the
    /// snapshot layer's camera is enabled, Time.timeScale is 0 and AI and rendering are skipped.
    /// When it closes, the paused span is added to every AI action, so their timers skip the paused
    /// time.
    /// </summary>
    private void Update()
    {
        if (!Initialized)
            return;

        if (MonoSingleton<App>.get.isFbFormShowing)
            return;

        if (AskForReviewSupport.FirstTimeUpdateControlForRateMe)
        {
            MonoSingleton<TouchControl>.get.LastTouchTime = Time.realtimeSinceStartup;
            AskForReviewSupport.FirstTimeUpdateControlForRateMe = false;
        }

        AskForReviewSupport.ShowRateMeDialogIfNeed(false);

        IncrementServerTime();

        if(!_realStartCalled)
        {
            if (ClassSingleton<LibModel>.get.TutorialCompleted())
            {
                ResetMeshTimer();
            }

            _sceneLoadedTime = MonoSingleton<SyncQueue>.get.serverTime;
            _realStartCalled = true;
        }

        if (PureGUI.PureCamera.IsSnapshotLayerInstantiated &&
            PureGUI.PureCamera.SnapshotLayer.GetComponent<Camera>().enabled &&
            !DoNotStopTimeTESTONLY)
        {
            Time.timeScale = 0f;
            // Records the pause start only on the first paused frame. Later paused frames keep the
            // original time.
            if (!_timeWasStopped)
                _pausedTime = MonoSingleton<SyncQueue>.get.serverTime;
            _timeWasStopped = true;
        }
        else
        {
            if (_timeWasStopped)
            {
                Time.timeScale = 1f;
                _timeWasStopped = false;

                AI.GetInstance().AddTimeToAllActions(MonoSingleton<SyncQueue>.get.serverTime -
                    _pausedTime);
            }

            AIRun(long.MaxValue);
            RenderModels(false);
        }

        if (MonoSingleton<App>.get.AppState != AppState.BaseEditor)
            ShowMeshOfUnavailableCells();
			
        // At least 1000 serverTime units must pass between builder ticks. The timer is reset to
        // now, not advanced by 1000, so missed ticks are not caught up.
        if (MonoSingleton<SyncQueue>.get.serverTime - _builderTimer >= 1000L)
        {
            OnBuilderTimer();
            _builderTimer = MonoSingleton<SyncQueue>.get.serverTime;
        }

        if (PreviewObject != null)
            PreviewObject.Update(0, false);

        //Call DataChangedCallback event in LibModel
        ClassSingleton<LibModel>.get.NotifyAboutAllChanges();

        // Sending with false each frame. Other paths use true, for example when Initialize
        // finishes.
        SendActions(false);

        if (ClassSingleton<LibModel>.get.TutorialCompleted() &&
            MonoSingleton<App>.get.AppState == AppState.Builder)
        {
            // The periodic sync check runs only in Builder state after the tutorial.
            MonoSingleton<SyncQueue>.get.CheckLastSync();
        }
    }

    /// <summary>
    /// Shows the restart form when the last touch is more than 240 seconds of real time ago.
    /// </summary>
    void CheckTimeOut()
    {
        if (MonoSingleton<TouchControl>.isInstantinated)
            if (Time.realtimeSinceStartup - MonoSingleton<TouchControl>.get.LastTouchTime > 240f)
                if (MonoSingleton<SyncQueue>.isInstantinated)
                    MonoSingleton<App>.get.ShowRestartAppForm(GlobalConstants.DialogStrings.AreYouHereQuestion,
                    GlobalConstants.DialogStrings.AreYouHereTitle,
                    GlobalConstants.DialogStrings.YesIAmAnswer);
    }

    /// <summary>
    /// Tear-down order: block mode switches, restore the camera, kill jobs, reset the AI and time
    /// scale, save performance, drop subscriptions, destroy the tool and then the objects. The pool
    /// is reset only when App asks for it.
    /// </summary>
    public void OnDestroy()
    {
        Destroying = true;
        KillSwitchingJobs();

        SetCameraToNormalMode();
        JobHelper.kill_job(_upgradeBubblesJob);
        JobHelper.kill_job(_updateAsteroidBubblesJob);
        JobHelper.kill_job(_shipMovingJob);
        JobHelper.kill_job(_daysUpdateJob);
        StopAllInitJobs();

        if (MonoSingleton<FlyBy>.isInstantinated)
            MonoSingleton<FlyBy>.get.Stop();

        AI.Reset();

        if (_timeWasStopped)
        {
            Time.timeScale = 1f;
        }

        if (MonoSingleton<PerformanceMonitor>.isInstantinated)
            MonoSingleton<PerformanceMonitor>.get.SaveLastPerformanceStatus();

        UnsubscribeToModelChangedAndResyncEvents();

        SelectObjectTool.KillLastDeselectJob();
        DestroyTool();
        //we need to kill tween synchronously
        //and to wait it killed before destroying all objects/prefabs
        SelectObjectTool.KillLastDeselectJob();
        DestroyPrefabsAndObjects();
        UnitPath.Reset();

        if (ClassSingleton<LibModel>.get.Attacks != null)
        {
            // Every attack in the model is marked seen when leaving the view.
            foreach (var atk in ClassSingleton<LibModel>.get.Attacks)
                atk.seen = true;
        }

        if (App.ResetObjectsPool)
        {
            ObjectsPool.instance.reset(true);
            App.ResetObjectsPool = false;
        }
    }

    /// <summary>
    /// Detaches LoadingModeComplete before killing the jobs, so a killed job no longer carries the
    /// handler. The fields are then cleared.
    /// </summary>
    void KillSwitchingJobs()
    {
        UnsubscribeSwitchingJobs();
        JobHelper.kill_job(_switchingToCampaignModeJob);
        JobHelper.kill_job(_switchingToNormalModeJob);
        _switchingToCampaignModeJob = null;
        _switchingToNormalModeJob = null;
    }

    void UnsubscribeSwitchingJobs()
    {
        if (_switchingToCampaignModeJob != null)
        {
            _switchingToCampaignModeJob.jobComplete -= LoadingModeComplete;
        }
        if (_switchingToNormalModeJob != null)
        {
            _switchingToNormalModeJob.jobComplete -= LoadingModeComplete;
        }
    }

    void UnsubscribeToModelChangedAndResyncEvents()
    {
        if (MonoSingleton<App>.isInstantinated)
        {
            MonoSingleton<App>.get.GameResumedNoResync -= GameResumedNoResyncHandler;
        }

        UnsubscribeToShowGUI();
        ClassSingleton<LibModifiers>.get.Callback -= OnModifiersCallback;
        ClassSingleton<LibModel>.get.ModelChangedCallback -= GetChangesFromModelAndApply;
    }

    void SubscribeToShowGUI()
    {
        if (MonoSingleton<App>.isInstantinated &&
            MonoSingleton<App>.get.AppState == AppState.Builder)
            ClassSingleton<LibProcessor>.get.ShowGUI += OnShowGUI;
    }

    void UnsubscribeToShowGUI()
    {
        if (ClassSingleton<LibProcessor>.isInstantinated)
            ClassSingleton<LibProcessor>.get.ShowGUI -= OnShowGUI;
    }

    void OnApplicationQuit()
    {
        ObjectsPool.instance.reset(true);
    }

    /// <summary>
    /// Switches to the base editor. It sends pending actions, stops any sync and sends the queue
    /// immediately, then stops jobs, timers, units, heroes and bubbles. Model and resync
    /// subscriptions are removed, AppState is set to BaseEditor, the old tool is destroyed, a
    /// BaseEditorTool is installed and the chess grid is shown.
    /// </summary>
    public void EnterEditMode(bool loadSavedState)
    {
        fxLog.Debug(this, "ENTERING EDIT MODE");
        SendActions(false);

        if (MonoSingleton<SyncQueue>.get.SyncIsInProgress)
        {
            MonoSingleton<SyncQueue>.get.StopAll(true, false);
        }
        MonoSingleton<SyncQueue>.get.SendAllRequestsImmediately(true, false);

        JobHelper.kill_job(_upgradeBubblesJob);
        JobHelper.kill_job(_updateAsteroidBubblesJob);
        StopWatcher();
        KillAllTimersAndFinishBuildingAnimation();
        ResetHighlightClassAndAction();
        KillAddUnitsJob();
        KillHeroAppearingJob();
        ClearDronesAndBots();
        ClearHeroes(DefenderHeroes);
        ClearAllObjectsBubbles();
        UnsubscribeToModelChangedAndResyncEvents();

        MonoSingleton<App>.get.AppState = AppState.BaseEditor;
        if (ActiveTool != null)
        {
            ActiveTool.Destroy(false);
        }

        ControlMeshVisibility(true, 0.5f);

        ActiveTool = new BaseEditorTool(this, loadSavedState);
        ActiveTool.SetupTool();

        SubsystemMgrBase<SceneRenderMgr>.instance.GetChessViewController()
                      .ShowChess( true );
    }

    /// <summary>
    /// Does nothing unless the feature is on and no other switch is in progress. It then shows a
    /// loading message and starts the campaign job, which clears the flag through
    /// LoadingModeComplete.
    /// </summary>
    public void EnterCampaignMode()
    {
        if (!Feature.AsteroidCampaign())
            return;

        if (_enteringNormalMode || _enteringCampaignMode)
            return;

        _enteringCampaignMode = true;
        fxLog.Debug(this, "ENTERING EDIT MODE");
        ShowLoadingMessage();
        BeginSwitchingToCampaignCameraMode();
    }

    private static void ShowLoadingMessage()
    {
        if (MonoSingleton<GUIBehaviour>.isInstantinated)
            MonoSingleton<GUIBehaviour>.get.ShowLoadingWithMessage();
    }

    void BeginSwitchingToCampaignCameraMode()
    {
        KillSwitchingJobs();
        _switchingToCampaignModeJob = new Job(SwitchingToCampaignRoutine());
        _switchingToCampaignModeJob.jobComplete += LoadingModeComplete;
    }

    /// <summary>
    /// Called when a switching job completes. Only a return to normal mode runs the builder tool's
    /// data check. Both flags are then cleared and the loading message is hidden.
    /// </summary>
    private void LoadingModeComplete(bool obj)
    {
        UnsubscribeSwitchingJobs();

        if (_enteringNormalMode)
        {
            RunAfterEnteringNormalModeProcessing();
        }

        _enteringCampaignMode = false;
        _enteringNormalMode = false;

        if (MonoSingleton<GUIBehaviour>.isInstantinated)
            MonoSingleton<GUIBehaviour>.get.HideLoadingWithMessage();
    }

    void RunAfterEnteringNormalModeProcessing()
    {
        var tool = ActiveTool as MainBuilderTool;
        if (tool != null)
        {
            tool.CheckAndExecuteData();
        }
    }

    /// <summary>
    /// Spreads the switch across frames: flush and stop sync, replace the tool with the asteroid
    /// campaign tool, set the camera mode, then zoom onto our asteroid if it has a GameObject.
    /// </summary>
    IEnumerator SwitchingToCampaignRoutine()
    {
        SendActions(false);

        if (MonoSingleton<SyncQueue>.get.SyncIsInProgress)
        {
            MonoSingleton<SyncQueue>.get.StopAll(true, false);
        }
        MonoSingleton<SyncQueue>.get.SendAllRequestsImmediately(true, false);

        yield return null;

        ResetHighlightClassAndAction();

        if (ActiveTool != null)
        {
            ActiveTool.Destroy(false);
        }

        yield return null;

        StopWatcher();

        ActiveTool = new AsteroidsCampaignTool(this);
        ActiveTool.SetupTool();

        yield return null;

        MonoSingleton<GameCamera>.instance.GameCameraMode = GameCamera.CameraMode.Asteroids;
        yield return null;

        if (OurAsteroid != null && OurAsteroid.GameObject != null)
        {
            MonoSingleton<FlyBy>.get.CameraZoomIn(OurAsteroid.GameObject.transform.position, 100);
        }
        yield return null;
    }

    /// <summary>
    /// After the tutorial, any touch stops the FlyBy's current camera move.
    /// </summary>
    public override void TouchHandler()
    {
        if (MonoSingleton<FlyBy>.isInstantinated
            && ClassSingleton<LibModel>.isInstantinated
            && ClassSingleton<LibModel>.get.TutorialCompleted())
        {
            MonoSingleton<FlyBy>.get.KillMove();
        }
    }

    /// <summary>
    /// Mirror of EnterCampaignMode. It refuses while any switch is running, and the flag is cleared
    /// by LoadingModeComplete.
    /// </summary>
    public void BackToMainBuilderMode()
    {
        if(_enteringNormalMode || _enteringCampaignMode)
            return;

        _enteringNormalMode = true;
        fxLog.Debug(this, "ENTERING NORMAL MODE");
        ShowLoadingMessage();
        BeginSwitchingToNormalCameraMode();
    }

    void BeginSwitchingToNormalCameraMode()
    {
        KillSwitchingJobs();
        _switchingToNormalModeJob = new Job(SwitchingToNormalRoutine());
        _switchingToNormalModeJob.jobComplete += LoadingModeComplete;
    }

    /// <summary>
    /// Replaces the tool with MainBuilderTool, restores the camera view, rechecks quests at the
    /// current server time and finally returns the camera to normal mode, one frame per step.
    /// </summary>
    private IEnumerator SwitchingToNormalRoutine()
    {
        if (ActiveTool != null)
        {
            ActiveTool.Destroy(false);
        }

        yield return null;

        ActiveTool = new MainBuilderTool(this);
        ActiveTool.SetupTool();

        yield return null;

        SetCamera();

        yield return null;

        ClassSingleton<LibProcessor>.get.CheckQuests(null, MonoSingleton<SyncQueue>.get.serverTimeSec, true);

        yield return null;

        SetCameraToNormalMode();
    }

    /// <summary>
    /// Only with the asteroid campaign feature and an existing camera. It sets Normal mode and
    /// zooms from our asteroid using the return percentage.
    /// </summary>
    private void SetCameraToNormalMode()
    {
        if (!Feature.AsteroidCampaign())
            return;

        if(!MonoSingleton<GameCamera>.isInstantinated)
            return;

        MonoSingleton<GameCamera>.instance.GameCameraMode = GameCamera.CameraMode.Normal;

        if (OurAsteroid != null && OurAsteroid.GameObject != null)
        {
            MonoSingleton<FlyBy>.get.CameraZoomIn(
                OurAsteroid.GameObject.transform.position,
                GetFlyByPercentReturnFromAsteroids(),
                true,
                100);
        }
    }

    /// <summary>
    /// Reads fly_by_percent_from_asteroids from the command center's properties, defaulting to 0,
    /// and falls back to GetFlyByPercent when there is no command center.
    /// </summary>
    private int GetFlyByPercentReturnFromAsteroids()
    {
        return CommandCenter != null
            ? (int)DictionaryUtils.GetValueOrDefault(CommandCenter.Properties, "fly_by_percent_from_asteroids", 0)
            : GetFlyByPercent();
    }

    /// <summary>
    /// Returns every object's bubbles. Walls also copy their model position onto their position and
    /// snap their GameObject's height at once.
    /// </summary>
    void ClearAllObjectsBubbles()
    {
        foreach (var mapObject in MapObjects)
        {
            mapObject.Value.ReturnAllBubbles();
            if (mapObject.Value.GetObjectType() == MapObjectType.Wall)
            {
                mapObject.Value.SyncModelPositionWithPosition();
                mapObject.Value.MoveGameObjectToYImmediate();
            }
        }
    }
}
