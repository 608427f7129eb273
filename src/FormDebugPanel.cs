/*
 * Builds and runs an in-game debug menu: a sliding panel whose scroll list shows one level of a
 * tree of entries, each entry either opening a sub-group or running an action on game state. Init
 * registers every handler delegate and fills _totalScrollElements once. PrepareScroll then filters
 * that list down to the entries whose MenuLevel matches the current level, a hash of a path string
 * such as "/r/battle". Clicks arrive as _PureMessage methods, which record the clicked button or
 * check box before invoking the entry, so toggle handlers can read the check box state. Most
 * actions edit the LibModel world dictionaries and then call ReReceiveLastResponse so a running
 * battle picks up the change.
 */
using Pathfinding.Serialization.JsonFx;
using PureGUI;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Navigation is a stack of level hashes: opening a group pushes the current level, Back pops it,
/// and Home clears the stack and returns to the root hash.
/// </summary>
public class FormDebugPanel : PureForm
{
  /// <summary>
  /// Static, so the flag outlives the panel; this class only flips it, and any reader lies
  /// elsewhere.
  /// </summary>
  public static bool ShowHideGUIBy4Fingers;
  public PureScrollList Scroll;
  public PureButton BackButton;
  public PureButton HomeButton;
  public PureFXFLabelWidget TitleText;
  /// <summary>
  /// Shared by every group entry: the entry's object argument is the child path string, which
  /// OpenGroupHandler hashes into the next menu level.
  /// </summary>
  private CallbackObject OpenGroupCallback;
  private Callback AddFriendCallback;
  private Callback AttackYourselfCallback;
  private Callback AttackYourselfWithPerksCallback;
  private Callback CleanMemoryCallback;
  private Callback ToggleTopAttackCallback;
  private Callback ShowSettingsFormCallback;
  private Callback Create10LocalPushesCallback;
  private Callback ShowHideGUICallback;
  private Callback CrashHardCallback;
  private Callback ThrowExceptionCallback;
  private Callback ShowAsteroidsMapCallback;
  private Callback ReturnToGameCallback;
  private Callback ToggleFpsCallback;
  private Callback ToggleLodHUDCallback;
  private Callback TogglePreviewGroupCallback;
  private Callback ToggleFakeBattleHUDCallback;
  private Callback ShowPerkPreviewFormCallback;
  private Callback ResetCameraCallback;
  private Callback CameraFlyByCallback;
  private Callback ToggleWaypointHUDCallback;
  /// <summary>
  /// These three take the unit code as their object argument, one element per unit level built in
  /// AddUnits.
  /// </summary>
  private CallbackObject AddUnitsToDeployCallback;
  private CallbackObject AddUnitsToOurSquadCallback;
  private CallbackObject AddUnitsToOpponentSquadCallback;
  /// <summary>
  /// Receives a class id rather than a unit code; AddPathForUnit casts it back to int.
  /// </summary>
  private CallbackObject AddVisualDebugCallback;
  private Callback ShowTurretTargetCallback;
  private Callback ShowHPDamageCallback;
  private Callback ToggleDeployLimitCallback;
  private Callback ResetOurSquadCallback;
  private Callback ResetOpponentSquadCallback;
  private Callback PerksAndEnergyCallback;
  private Callback ShowReviewCallback;
  private Callback RateInfoCallback;
  private Callback RateInfoResetCallback;
  private Callback AddOneDayPassedAskForRateInfoCallback;
  private Callback AddOneDayPassedGameInstalledCallback;
  private Callback LoadPreview1Callback;
  private Callback LoadPreview2Callback;
  private Callback HideGUICallback;
  private Callback ToggleCameraHeightCallback;
  /// <summary>
  /// Guards the one-time build of handlers and elements so repeated Init calls do not subscribe
  /// handlers twice or duplicate list entries.
  /// </summary>
  private bool _inited;
  /// <summary>
  /// True from the start of the slide-in until CloseForm, so calling Init while the panel is open
  /// does not start a second coroutine.
  /// </summary>
  private bool _appearing;
  /// <summary>
  /// Invoked by ToggleFpsHandler with the new boolean state; the FPS entry does nothing while no
  /// listener is attached.
  /// </summary>
  public CallbackObject OnFpsInfoClicked;
  /// <summary>
  /// Slide tuning: the panel starts at X = -310 and moves 650 units right at 2000 units per second,
  /// ending at X = 340 after about a third of a second.
  /// </summary>
  private float _slideSpeed = 2000f;
  private float _formInitialX = -310f;
  private float _formInitialY = -200f;
  private float _slideBoundary = 650f;
  private bool m_previewGroupIsActive;
  private bool m_fakeBattleHUDIsActive;
  /// <summary>
  /// Static counter, so fake friends added from any panel instance get distinct ids 0, 1, 2 and so
  /// on.
  /// </summary>
  private static int _friendCounter;
  /// <summary>
  /// Every element for every level; built once in Init and never cleared, and the visible list is a
  /// filtered view of it.
  /// </summary>
  private List<DebugPanelElement> _totalScrollElements = new List<DebugPanelElement>();
  private List<IScrollItemData> _currentScrollList = new List<IScrollItemData>();
  private string _rootLayerName = "/r";
  /// <summary>
  /// Hash of "/r"; -1 only until Init runs. Back and Home buttons are hidden whenever the current
  /// level equals this value.
  /// </summary>
  private int _rootHashcode = -1;
  private int _currentMenuLevel = -1;
  private Stack<int> _previousMenuLevelsStack = new Stack<int>();
  private bool _fpsShown = FpsCounter.FPSEnabled;
  /// <summary>
  /// Added to a squad unit's count on each click in AddFakeUnitsToSquad.
  /// </summary>
  private int _unitsMultiplier = 10;
  /// <summary>
  /// Count written into the army entry by AddUnitsToDeployHandler; it replaces any previous count
  /// rather than adding to it.
  /// </summary>
  private int _numberOfUnitsToDeploy = 100;
  /// <summary>
  /// Saved limit to restore on the second toggle; int.MinValue until the first raise stores the
  /// real value.
  /// </summary>
  private int _oldDeployLimit = int.MinValue;
  private int _newDeployLimit = 10000;
  private DebugPanelElementItem _debugPanelElementReference;
  private PureButton _buttonReference;
  /// <summary>
  /// Set by the toggle click message just before the element is invoked, so toggle handlers read
  /// the check box that was just clicked.
  /// </summary>
  private PureCheckBox _checkBoxReference;

  protected override void OnEnable()
  {
    base.OnEnable();
  }

  protected override void OnDisable()
  {
    base.OnDisable();
  }

  public override void UpdateWidgets()
  {
    base.UpdateWidgets();
  }

  /// <summary>
  /// Moves the panel right by deltaTime * _slideSpeed each frame. At 60 fps a frame adds about 33
  /// units, so reaching the 650-unit boundary takes roughly 20 frames; the last step clamps X to
  /// exactly -310 + 650 = 340.
  /// </summary>
  private IEnumerator AppearRoutine()
  {
    float t = 0.0f;
    while ((double) t <= this._slideBoundary)
    {
      t += PureTimer.DeltaTime * this._slideSpeed;
      this.Transform.X = this._formInitialX + t;
      this.Transform.UpdateTransform();
      // Clamps the overshoot of the last frame so the panel always rests at the same X.
      if ((double) this.Transform.X >= this._formInitialX + (double) this._slideBoundary)
      {
        this.Transform.X = this._formInitialX + this._slideBoundary;
        this.Transform.UpdateTransform();
        yield break;
      }
      yield return null;
    }
  }

  /// <summary>
  /// Called each time the panel is shown. The slide starts only when no slide has run since the
  /// last CloseForm, the tree is built only on the first call, and every call rebuilds the visible
  /// list for the current level, which is kept from the previous opening.
  /// </summary>
  public void Init()
  {
    if (!this._appearing)
    {
      this._appearing = true;
      this.StartCoroutine(this.AppearRoutine());
    }
    if (!this._inited)
    {
      // The root level and every group level are the GetHashCode of their path string, and entries
      // are matched by that hash, so a group path and the parent path of its children must be
      // spelled the same way.
      this._rootHashcode = this._rootLayerName.GetHashCode();
      this._currentMenuLevel = this._rootHashcode;
      this.TitleText.Text = string.Format("DEBUG (build {0})", BuildSettings.VERSION);
      // Each handler is attached to its delegate field before that field is passed into a
      // DebugPanelElement below; a field read before this line would still be null.
      this.OpenGroupCallback += new CallbackObject(this.OpenGroupHandler);
      this.ShowSettingsFormCallback += new Callback(this.ShowSettingsFormHandler);
      this.AddFriendCallback += new Callback(this.AddFriendHandler);
      this.AttackYourselfCallback += new Callback(this.AttackYourselfHandler);
      this.AttackYourselfWithPerksCallback += new Callback(this.AttackYourselfWithPerksHandler);
      this.ResetCameraCallback += new Callback(this.ResetCameraHandler);
      this.Create10LocalPushesCallback += new Callback(this.Create10LocalPushesHandler);
      this.CameraFlyByCallback += new Callback(this.CameraFlyByHandler);
      this.ToggleWaypointHUDCallback += new Callback(this.WaypointHUDHandler);
      this.CleanMemoryCallback += new Callback(this.CleanMemoryHandler);
      this.ToggleTopAttackCallback += new Callback(this.ToggleTopAttackHandler);
      this.ShowHideGUICallback += new Callback(this.ShowHideGUIHandler);
      this.ToggleFpsCallback += new Callback(this.ToggleFpsHandler);
      this.ToggleLodHUDCallback += new Callback(this.ToggleLodHUDHandler);
      this.TogglePreviewGroupCallback += new Callback(this.TogglePreviewGroupHandler);
      this.ToggleFakeBattleHUDCallback += new Callback(this.ToggleFakeBattleHUDHandler);
      this.AddUnitsToDeployCallback += new CallbackObject(this.AddUnitsToDeployHandler);
      this.AddUnitsToOurSquadCallback += new CallbackObject(this.AddUnitsToOurSquadHandler);
      this.AddUnitsToOpponentSquadCallback += new CallbackObject(this.AddUnitsToOpponentSquadHandler);
      this.ResetOurSquadCallback += new Callback(this.ResetOurSquadHandler);
      this.ResetOpponentSquadCallback += new Callback(this.ResetOpponentSquadHandler);
      this.AddVisualDebugCallback += new CallbackObject(this.AddPathForUnit);
      this.ShowTurretTargetCallback += new Callback(this.ShowTurretTarget);
      this.ShowHPDamageCallback += new Callback(this.ShowHPDmg);
      this.ToggleDeployLimitCallback += new Callback(this.ToggleDeployUnitsLimitHandler);
      this.PerksAndEnergyCallback += new Callback(this.PerksAndEnergyHandler);
      this.ShowReviewCallback += new Callback(this.ShowReviewHandler);
      this.LoadPreview1Callback += new Callback(this.LoadPreview1);
      this.LoadPreview2Callback += new Callback(this.LoadPreview2);
      this.ShowPerkPreviewFormCallback += new Callback(this.ShowPerkPreviewForm);
      this.HideGUICallback += new Callback(this.HideGUIOnCanvas);
      this.RateInfoCallback += new Callback(this.RateInfoHandler);
      this.RateInfoResetCallback += new Callback(this.RateInfoResetHandler);
      this.AddOneDayPassedAskForRateInfoCallback += new Callback(this.AddOneDayPassedToRateInfoHandler);
      this.AddOneDayPassedGameInstalledCallback += new Callback(this.AddOneDayPassedToGameInstalledHandler);
      this.ToggleCameraHeightCallback += new Callback(this.ToggleCameraHeight);
      this.CrashHardCallback += new Callback(this.CrashHard);
      this.ThrowExceptionCallback += new Callback(this.ThrowException);
      this.ShowAsteroidsMapCallback += new Callback(this.ShowAsteroidsMapHandler);
      this.ReturnToGameCallback += new Callback(this.ReturnToGameHandler);
      // Group entries take the parent path, the shared open-group callback and the child path; the
      // trailing bool chooses a check box element over a plain button.
      this._totalScrollElements.Add(new DebugPanelElement("#G[BATTLE]##", "/r", this.OpenGroupCallback, "/r/battle", false));
      this._totalScrollElements.Add(new DebugPanelElement("#G[PERKS]##", "/r", this.OpenGroupCallback, "/r/perks", false));
      this._totalScrollElements.Add(new DebugPanelElement("#G[CAMERA]##", "/r", this.OpenGroupCallback, "/r/camera", false));
      this._totalScrollElements.Add(new DebugPanelElement("#G[GRAPHICS]##", "/r", this.OpenGroupCallback, "/r/graphics", false));
      this._totalScrollElements.Add(new DebugPanelElement("#G[MISC]##", "/r", this.OpenGroupCallback, "/r/misc", false));
      this._totalScrollElements.Add(new DebugPanelElement("#G[REVIEW]##", "/r/misc", this.OpenGroupCallback, "/r/misc/review", false));
      this._totalScrollElements.Add(new DebugPanelElement("#G[GPGS]##", "/r/misc", this.OpenGroupCallback, "/r/misc/gpgs", false));
      this._totalScrollElements.Add(new DebugPanelElement("#G[RATE]##", "/r", this.OpenGroupCallback, "/r/rate", false));
      this._totalScrollElements.Add(new DebugPanelElement("#G[CAMPAIGN PREVIEW]##", "/r", this.OpenGroupCallback, "/r/campaignpreview", false));
      // Toggle entries like this one get a check box; handlers that read _checkBoxReference need
      // this flag set to true to see their own box.
      this._totalScrollElements.Add(new DebugPanelElement("Enable scaling", "/r/misc", new Callback(this.SwitchEnableScaling), true));
      this._totalScrollElements.Add(new DebugPanelElement("#G[ADD UNITS TO DEPLOY]##", "/r/battle", this.OpenGroupCallback, "/r/battle/add_units_to_deploy", false));
      this._totalScrollElements.Add(new DebugPanelElement("#G[ADD UNITS TO OUR SQUAD]##", "/r/battle", this.OpenGroupCallback, "/r/battle/add_units_to_our_squad", false));
      this._totalScrollElements.Add(new DebugPanelElement("#G[ADD UNITS TO OPPONENT'S SQUAD]##", "/r/battle", this.OpenGroupCallback, "/r/battle/add_units_to_opponent_squad", false));
      this._totalScrollElements.Add(new DebugPanelElement("#G[VISUAL DEBUG]##", "/r/battle", this.OpenGroupCallback, "/r/battle/visual_debug", false));
      this._totalScrollElements.Add(new DebugPanelElement("Attack yourself", "/r/battle", this.AttackYourselfCallback, false));
      this._totalScrollElements.Add(new DebugPanelElement("Attack yourself + Perks", "/r/battle", this.AttackYourselfWithPerksCallback, false));
      this._totalScrollElements.Add(new DebugPanelElement("Remove all units from our squad", "/r/battle", this.ResetOurSquadCallback, false));
      this._totalScrollElements.Add(new DebugPanelElement("Remove all units from opponent's squad", "/r/battle", this.ResetOpponentSquadCallback, false));
      this._totalScrollElements.Add(new DebugPanelElement(string.Format("Toggle deploy limit in battle\n(raise to {0} and back)", this._newDeployLimit), "/r/battle", this.ToggleDeployLimitCallback, false));
      this._totalScrollElements.Add(new DebugPanelElement("Start GM Siege Mode", "/r/battle", new Callback(this.StartGMMode), false));
      this._totalScrollElements.Add(new DebugPanelElement("Compare logs in the end of replay", "/r/battle", new Callback(this.SwitchCompareLogs), true));
      this._totalScrollElements.Add(new DebugPanelElement("Rate Info", "/r/rate", this.RateInfoCallback, false));
      this._totalScrollElements.Add(new DebugPanelElement("-1 Day Ask For Rate Me", "/r/rate", this.AddOneDayPassedAskForRateInfoCallback, false));
      this._totalScrollElements.Add(new DebugPanelElement("-1 Day Game Installed", "/r/rate", this.AddOneDayPassedGameInstalledCallback, false));
      this._totalScrollElements.Add(new DebugPanelElement("Rate Info Reset", "/r/rate", this.RateInfoResetCallback, false));
      this._totalScrollElements.Add(new DebugPanelElement("Show Asteroids Map", "/r/campaignpreview", this.ShowAsteroidsMapCallback, false));
      this._totalScrollElements.Add(new DebugPanelElement("Return To Game", "/r/campaignpreview", this.ReturnToGameCallback, false));
      // Unit and visual-debug sub-trees are generated from configuration instead of listed by
      // hand.
      this.AddUnits("/r/battle/add_units_to_deploy", this.AddUnitsToDeployCallback);
      this.AddUnits("/r/battle/add_units_to_opponent_squad", this.AddUnitsToOpponentSquadCallback);
      this.AddUnits("/r/battle/add_units_to_our_squad", this.AddUnitsToOurSquadCallback);
      this.AddVisualDebug("/r/battle/visual_debug");
      this._totalScrollElements.Add(new DebugPanelElement("Initiate camera FlyBy", "/r/camera", this.CameraFlyByCallback, false));
      this._totalScrollElements.Add(new DebugPanelElement("Reset camera", "/r/camera", this.ResetCameraCallback, false));
      this._totalScrollElements.Add(new DebugPanelElement("Waypoints HUD", "/r/camera", this.ToggleWaypointHUDCallback, false));
      this._totalScrollElements.Add(new DebugPanelElement("Add fake friend", "/r/misc", this.AddFriendCallback, false));
      this._totalScrollElements.Add(new DebugPanelElement("Clean memory", "/r/misc", this.CleanMemoryCallback, false));
      this._totalScrollElements.Add(new DebugPanelElement("Toggle Attack button in Top", "/r/misc", this.ToggleTopAttackCallback, true));
      this._totalScrollElements.Add(new DebugPanelElement("Show settings form", "/r/misc", this.ShowSettingsFormCallback, false));
      this._totalScrollElements.Add(new DebugPanelElement("Create 10 Local Pushes", "/r/misc", this.Create10LocalPushesCallback, false));
      this._totalScrollElements.Add(new DebugPanelElement("Show/Hide GUI by 4 fingers", "/r/misc", this.ShowHideGUICallback, true));
      this._totalScrollElements.Add(new DebugPanelElement("Hide GUI", "/r/misc", new Callback(this.HideGUIOnCanvas), true));
      this._totalScrollElements.Add(new DebugPanelElement("Show/Hide FPS", "/r/graphics", this.ToggleFpsCallback, false));
      this._totalScrollElements.Add(new DebugPanelElement("Show/Hide Lod HUD", "/r/graphics", this.ToggleLodHUDCallback, false));
      this._totalScrollElements.Add(new DebugPanelElement("Show/Hide Preview Objects Group", "/r/graphics", this.TogglePreviewGroupCallback, false));
      this._totalScrollElements.Add(new DebugPanelElement("Show/Hide Fake battle HUD", "/r/graphics", this.ToggleFakeBattleHUDCallback, false));
      this._totalScrollElements.Add(new DebugPanelElement("Show Perk Preview Form", "/r/graphics", this.ShowPerkPreviewFormCallback, false));
      this._totalScrollElements.Add(new DebugPanelElement("Add Perks & Energy", "/r/perks", this.PerksAndEnergyCallback, false));
      this._totalScrollElements.Add(new DebugPanelElement("Add 50% Crystal Drop Buff", "/r/battle", new Callback(this.AddCrystalDropBuffOur), false));
      this._totalScrollElements.Add(new DebugPanelElement("Add 10% Loot Buff", "/r/battle", new Callback(this.AddLootBuffOur), false));
      this._totalScrollElements.Add(new DebugPanelElement("Add 10% UNITS Dmg Buff", "/r/battle", new Callback(this.AddUnitsDmgBuffOur), false));
      this._totalScrollElements.Add(new DebugPanelElement("Add 10% BUILDINGS HP Buff", "/r/battle", new Callback(this.AddBuildingsHPBuffOur), false));
      this._totalScrollElements.Add(new DebugPanelElement("Add 10% UNITS Dmg Buff OPPONENT", "/r/battle", new Callback(this.AddUnitsDmgBuffOpp), false));
      this._totalScrollElements.Add(new DebugPanelElement("Add 10% BUILDINGS HP Buff OPPONENT", "/r/battle", new Callback(this.AddBuildingsHPBuffOpp), false));
      this._totalScrollElements.Add(new DebugPanelElement("Add 10% BUILDINGS Dmg Buff", "/r/battle", new Callback(this.AddBuildingsDmgBuffOur), false));
      this._totalScrollElements.Add(new DebugPanelElement("Add 10% UNITS HP Buff", "/r/battle", new Callback(this.AddUnitsHPBuffOur), false));
      this._totalScrollElements.Add(new DebugPanelElement("Add 10% BUILDINGS Dmg Buff OPPONENT", "/r/battle", new Callback(this.AddBuildingsDmgBuffOpp), false));
      this._totalScrollElements.Add(new DebugPanelElement("Add 10% UNITS HP Buff OPPONENT", "/r/battle", new Callback(this.AddUnitsHPBuffOpp), false));
      this._totalScrollElements.Add(new DebugPanelElement("Show review", "/r/misc/review", this.ShowReviewCallback, false));
      this._totalScrollElements.Add(new DebugPanelElement("Show Preview1", "/r/misc", this.LoadPreview1Callback, false));
      this._totalScrollElements.Add(new DebugPanelElement("Show Preview2", "/r/misc", this.LoadPreview2Callback, false));
      this._totalScrollElements.Add(new DebugPanelElement("Reset dont send mode", "/r/misc", new Callback(this.ResetDontSendMode), false));
      this._totalScrollElements.Add(new DebugPanelElement("Crash hard", "/r/misc", this.CrashHardCallback, false));
      this._totalScrollElements.Add(new DebugPanelElement("Throw exception", "/r/misc", this.ThrowExceptionCallback, false));
      this._totalScrollElements.Add(new DebugPanelElement("Increment PVP wins", "/r/misc/gpgs", new Callback(this.GPGSIncrementPVPWins), false));
      this._totalScrollElements.Add(new DebugPanelElement("Increment Defense wins", "/r/misc/gpgs", new Callback(this.GPGSIncrementDefenseWins), false));
      this._totalScrollElements.Add(new DebugPanelElement("Increment Mineral steal", "/r/misc/gpgs", new Callback(this.GPGSIncrementMineralSteal), false));
      this._totalScrollElements.Add(new DebugPanelElement("Increment Uranium steal", "/r/misc/gpgs", new Callback(this.GPGSIncrementUraniumSteal), false));
      this._totalScrollElements.Add(new DebugPanelElement("Increment Units donated", "/r/misc/gpgs", new Callback(this.GPGSIncrementUnitsDonated), false));
      this._totalScrollElements.Add(new DebugPanelElement("Increment Destroyed CC", "/r/misc/gpgs", new Callback(this.GPGSIncrementDestroyedCC), false));
      this._totalScrollElements.Add(new DebugPanelElement("Increment Ore", "/r/misc/gpgs", new Callback(this.GPGSIncrementOre), false));
      this._totalScrollElements.Add(new DebugPanelElement("Toggle camera height", "/r/camera", this.ToggleCameraHeightCallback, false));
      this._inited = true;
    }
    // Runs on every Init, so a reopened panel shows the level left open last time.
    this.PrepareScroll();
  }

  /// <summary>
  /// Does nothing outside Android. On Android it gets the singleton from the Java support class
  /// through its static "instance" method and calls "crashHard" on it, logging an error when the
  /// instance is null.
  /// </summary>
  private void CrashHard()
  {
    if (Application.platform != RuntimePlatform.Android)
      return;
    using (AndroidJavaClass jo = new AndroidJavaClass("gl.fx.galaxycontrol.fxSupport"))
    {
      if (jo == null)
      {
        fxLog.Error(new Exception("klass is null!"));
      }
      else
      {
        using (AndroidJavaObject androidJavaObject = jo.CallStatic<AndroidJavaObject>("instance", new object[0]))
        {
          if (androidJavaObject != null)
            androidJavaObject.Call("crashHard");
          else
            fxLog.Error(new Exception("instance is null!"));
        }
      }
    }
  }

  /// <summary>
  /// Reads index 2 of a one-element array, which throws IndexOutOfRangeException at runtime; this
  /// is the action behind the "Throw exception" entry.
  /// </summary>
  private void ThrowException()
  {
    int[] oneElement = new int[1];
    int pastTheEnd = oneElement[2];
  }

  private void ShowHideGUIHandler()
  {
    FormDebugPanel.ShowHideGUIBy4Fingers = !FormDebugPanel.ShowHideGUIBy4Fingers;
  }

  /// <summary>
  /// Flips the global scaling flag and marks the object pool for reset, then restarts the app so
  /// the new setting is applied from a fresh start.
  /// </summary>
  private void SwitchEnableScaling()
  {
    MapObject.EnableScaling = !MapObject.EnableScaling;
    App.ResetObjectsPool = true;
    MonoSingleton<App>.get.RestartApp(false);
  }

  /// <summary>
  /// Reads the check box recorded by the toggle click message, so it must run after that message
  /// has set _checkBoxReference.
  /// </summary>
  private void SwitchCompareLogs()
  {
    BattleMapView.CompareReplayInTheEnd = this._checkBoxReference.IsChecked;
  }

  private void StartGMMode()
  {
  }

  /// <summary>
  /// Closes the panel first, then replaces the current world with the bundled "Preview" text asset.
  /// </summary>
  private void LoadPreview1()
  {
    this.CloseForm();
    TextAsset json = Resources.Load("Preview") as TextAsset;
    this.LoadWorld(json);
  }

  private void ShowPerkPreviewForm()
  {
    FormInfoAndUpgradeTest formInfoAndUpgradeTest = MonoSingleton<GUIBehaviour>.get.FindForm<FormInfoAndUpgradeTest>();
    if (formInfoAndUpgradeTest != null)
      formInfoAndUpgradeTest.Widget.Active = true;
    this.CloseForm();
  }

  /// <summary>
  /// Deserializes the asset text into a plain dictionary and installs it as the world of the last
  /// server response, then replays that response. DontSendActionsTestOnly is set first so actions
  /// taken on the loaded world are not sent.
  /// </summary>
  private void LoadWorld(TextAsset json)
  {
    Dictionary<string, object> dictionary = JsonReader.Deserialize<Dictionary<string, object>>(json.text);
    MonoSingleton<SyncQueue>.get.DontSendActionsTestOnly = true;
    MonoSingleton<App>.get.LastResponse.world = dictionary;
    MonoSingleton<App>.get.ReReceiveLastResponse(false, false);
  }

  private void LoadPreview2()
  {
    this.CloseForm();
    TextAsset json = Resources.Load("Preview2") as TextAsset;
    this.LoadWorld(json);
  }

  private void HideGUIOnCanvas()
  {
    PureCamera.ShowHideGUI();
  }

  /// <summary>
  /// Without a GameCamera instance the method returns before CloseForm, so the panel stays open.
  /// </summary>
  private void ToggleCameraHeight()
  {
    if (!MonoSingleton<GameCamera>.isInstantinated)
      return;
    this.CloseForm();
    MonoSingleton<GameCamera>.get.heightControl.SwitchPerfomanceMode();
  }

  /// <summary>
  /// Removes all local pushes, then registers ten at 30-second steps from server time: +30, +60 up
  /// to +300 seconds. Ids are the current UTC time text plus the loop index, so each click produces
  /// ids that differ from the previous click's.
  /// </summary>
  private void Create10LocalPushesHandler()
  {
    MonoSingleton<Push>.get.removeAllLocalPushes();
    string str = DateTime.UtcNow.ToString();
    for (int index = 0; index < 10; ++index)
    {
      Dictionary<string, object> pushData = new Dictionary<string, object>();
      pushData.Add(PushManager.ID_KEY, str + index.ToString());
      pushData.Add(PushManager.AT_KEY, MonoSingleton<SyncQueue>.get.serverTimeSec + 30 * (index + 1));
      pushData.Add(PushManager.TEXT_KEY, "This is a local push number " + (index + 1).ToString());
      MonoSingleton<PushManager>.get.RegisterPush(pushData);
    }
  }

  /// <summary>
  /// Returns early if no toggle has been clicked yet, since the state comes from the last clicked
  /// check box.
  /// </summary>
  private void ShowHPDmg()
  {
    if (this._checkBoxReference == null)
      return;
    BattleVisualDebugHelper.DamageAndHP = this._checkBoxReference.IsChecked;
  }

  private void ShowTurretTarget()
  {
    if (this._checkBoxReference == null)
      return;
    BattleVisualDebugHelper.ShowTurretTarget = this._checkBoxReference.IsChecked;
  }

  /// <summary>
  /// Checked adds the unit class to path display, unchecked removes it; the object argument is the
  /// class id set when the element was built.
  /// </summary>
  private void AddPathForUnit(object classId)
  {
    if (this._checkBoxReference == null)
      return;
    if (this._checkBoxReference.IsChecked)
      BattleVisualDebugHelper.AddUnitToShowPath((int) classId);
    else
      BattleVisualDebugHelper.RemoveUnit((int) classId);
  }

  /// <summary>
  /// Builds one check box per unit and hero class id, then two global toggles. Each element's
  /// initial state comes from BattleVisualDebugHelper, so reopening the panel shows the current
  /// settings.
  /// </summary>
  private void AddVisualDebug(string groupLayer)
  {
    List<int> classIds = new List<int>();
    classIds.AddRange(GlobalConstants.UnitCLassIds.IdsList);
    classIds.AddRange(GlobalConstants.HeroesClassIds.IdsList);
    for (int index = 0; index < classIds.Count; ++index)
    {
      int classId = classIds[index];
      // Config codes are class id + 1, matching the level-offset scheme in AddUnits; unit configs
      // are tried first, then hero configs.
      int configCode = classId + 1;
      Dictionary<string, object> canditate = LibProcessor.GetConfigAllUnitsByCode(configCode);
      if (canditate == null)
      {
        canditate = LibProcessor.GetConfigHeroByCode(configCode);
        // If neither config exists, the loop ends here and no later class ids are listed; the two
        // global toggles are still added after the loop.
        if (canditate == null)
          break;
      }
      string str = string.Format("{0}", canditate["Name"].ToString(), canditate["level"].ToString());
      DebugPanelElement debugPanelElement = new DebugPanelElement(str, groupLayer, this.AddVisualDebugCallback, classId, true);
      debugPanelElement.CurrentCheckState = BattleVisualDebugHelper.PathEnabledForUnit(classId);
      this._totalScrollElements.Add(debugPanelElement);
    }
    DebugPanelElement debugPanelElement1 = new DebugPanelElement("Show Turret Target", groupLayer, this.ShowTurretTargetCallback, true);
    debugPanelElement1.CurrentCheckState = BattleVisualDebugHelper.ShowTurretTarget;
    this._totalScrollElements.Add(debugPanelElement1);
    DebugPanelElement debugPanelElement2 = new DebugPanelElement("Show HP and DMG", groupLayer, this.ShowHPDamageCallback, true);
    debugPanelElement2.CurrentCheckState = BattleVisualDebugHelper.DamageAndHP;
    this._totalScrollElements.Add(debugPanelElement2);
  }

  /// <summary>
  /// Each buff entry forwards a fixed buff code, amount, side and message format to AddBuff; the
  /// format's {0} receives the new total, not the increment.
  /// </summary>
  private void AddCrystalDropBuffOur()
  {
    this.AddBuff("20004", 50, true, "Crystal Drop Chance increased by {0}%");
  }

  private void AddLootBuffOur()
  {
    this.AddBuff("20003", 10, true, "Loot buff increased by {0}%");
  }

  private void AddUnitsHPBuffOpp()
  {
    this.AddBuff("20010", 10, false, "OPPONENT UNITS Hitpoints Buff is now {0}%");
  }

  private void AddBuildingsDmgBuffOpp()
  {
    this.AddBuff("20006", 10, false, "OPPONENT BUILDINGS Damage Buff is now {0}%");
  }

  private void AddUnitsHPBuffOur()
  {
    this.AddBuff("20010", 10, true, "Our UNITS Hitpoints Buff is now {0}%");
  }

  private void AddBuildingsDmgBuffOur()
  {
    this.AddBuff("20006", 10, true, "Our BUILDINGS Damage Buff is now {0}%");
  }

  private void AddBuildingsHPBuffOpp()
  {
    this.AddBuff("20005", 10, false, "OPPONENT BUILDINGS Hitpoints Buff is now {0}%");
  }

  private void AddUnitsDmgBuffOpp()
  {
    this.AddBuff("20009", 10, false, "OPPONENT UNITS Damage Buff is now {0}%");
  }

  private void AddBuildingsHPBuffOur()
  {
    this.AddBuff("20005", 10, true, "Our BUILDINGS Hitpoints Buff is now {0}%");
  }

  private void AddUnitsDmgBuffOur()
  {
    this.AddBuff("20009", 10, true, "Our UNITS Damage Buff is now {0}%");
  }

  /// <summary>
  /// Each GPGS entry casts the social implementation to the Android type and increments one named
  /// event by 1.
  /// </summary>
  private void GPGSIncrementPVPWins()
  {
    (MonoSingleton<SocialAPI>.get.SocialAPIImpl as SocialAPI_Android).incrementEvent("GPGS_EVENT_ID_PVP_WINS", new int?(1));
  }

  private void GPGSIncrementDefenseWins()
  {
    (MonoSingleton<SocialAPI>.get.SocialAPIImpl as SocialAPI_Android).incrementEvent("GPGS_EVENT_ID_DEFENSE_WINS", new int?(1));
  }

  private void GPGSIncrementMineralSteal()
  {
    (MonoSingleton<SocialAPI>.get.SocialAPIImpl as SocialAPI_Android).incrementEvent("GPGS_EVENT_ID_MINERAL_STEAL", new int?(1));
  }

  private void GPGSIncrementUraniumSteal()
  {
    (MonoSingleton<SocialAPI>.get.SocialAPIImpl as SocialAPI_Android).incrementEvent("GPGS_EVENT_ID_URANIUM_STEAL", new int?(1));
  }

  private void GPGSIncrementUnitsDonated()
  {
    (MonoSingleton<SocialAPI>.get.SocialAPIImpl as SocialAPI_Android).incrementEvent("GPGS_EVENT_ID_UNITS_DONATED", new int?(1));
  }

  private void GPGSIncrementDestroyedCC()
  {
    (MonoSingleton<SocialAPI>.get.SocialAPIImpl as SocialAPI_Android).incrementEvent("GPGS_EVENT_ID_DESTROYED_CC", new int?(1));
  }

  private void GPGSIncrementOre()
  {
    (MonoSingleton<SocialAPI>.get.SocialAPIImpl as SocialAPI_Android).incrementEvent("GPGS_EVENT_ID_ORE", new int?(1));
  }

  /// <summary>
  /// Closes the panel, then picks our world or the opponent's and returns if that world is null.
  /// Inside ExecuteOnWorld it reads the buff value, adds val and writes it back; a value of 20 with
  /// val 10 stores 30 and shows "30%".
  /// </summary>
  private void AddBuff(string code, int val, bool our, string msg)
  {
    this.CloseForm();
    Dictionary<string, object> world = our ? ClassSingleton<LibModel>.get.our_world : ClassSingleton<LibModel>.get.opponent;
    if (world == null)
      return;
    ClassSingleton<LibModel>.get.ExecuteOnWorld(world, () =>
    {
      int buffValue = ClassSingleton<LibModel>.get.Get("buffs", code, "value");
      ClassSingleton<LibModel>.get.Set("buffs", code, "value", buffValue + val);
      ClassSingleton<LibModel>.get.ClearLogTEST();
      this.ShowMessage(string.Format(msg, buffValue + val), MessageDetailsType.Normal);
    });
    // In a replay, buffs on our side must be stored in the response's deployed units under the
    // attacker-buffs key, or re-receiving the response would not include them.
    if (MonoSingleton<App>.get.AppState == AppState.Replay && our)
    {
      List<SyncData.DeployAction> actions = new List<SyncData.DeployAction>();
      BattleViewHelper.SaveAttackerBuffs(actions);
      if (actions != null && actions.Count > 0)
      {
        SyncData lastResponse = MonoSingleton<App>.get.LastResponse;
        lastResponse.deployed_units[BattleAction.ATTACKER_BUFFS_KEY] = actions.ToArray();
      }
    }
    // Outside battle or replay the change stays in the model and takes effect in the next battle;
    // inside, the last response is replayed at once.
    if (!MonoSingleton<App>.get.BattleOrReplay())
      return;
    MonoSingleton<App>.get.ReReceiveLastResponse(false, false);
  }

  /// <summary>
  /// For each unit class id, adds a group entry named after the config at class id + 1, then tries
  /// the 11 codes class id + 1 through class id + 11. For class id 100 that is codes 101 to 111,
  /// and each code that has a config becomes an entry under groupLayer/Name.
  /// </summary>
  private void AddUnits(string groupLayer, CallbackObject cb)
  {
    for (int classIndex = 0; classIndex < GlobalConstants.UnitCLassIds.IdsList.Count; ++classIndex)
    {
      Dictionary<string, object> configUnitByCode = LibProcessor.GetConfigUnitByCode(GlobalConstants.UnitCLassIds.IdsList[classIndex] + 1);
      if (configUnitByCode != null)
      {
        string title = string.Format("#G[{0}]##", configUnitByCode["Name"].ToString());
        string groupPath = string.Format("{0}/{1}", groupLayer, configUnitByCode["Name"].ToString());
        this._totalScrollElements.Add(new DebugPanelElement(title, groupLayer, this.OpenGroupCallback, groupPath, false));
      }
      // The loop bound is inclusive, so levelOffset takes the 11 values 0..10.
      for (int levelOffset = 0; levelOffset <= 10; ++levelOffset)
      {
        int unitCode = GlobalConstants.UnitCLassIds.IdsList[classIndex] + 1 + levelOffset;
        Dictionary<string, object> canditate = LibProcessor.GetConfigUnitByCode(unitCode);
        if (canditate != null)
        {
          string title = string.Format("{0} (lvl {1})", canditate["Name"].ToString(), canditate["level"].ToString());
          // Children are placed by their own config name, so they appear under the group entry
          // only when that name equals the one used for the group path.
          string parentPath = string.Format("{0}/{1}", groupLayer, canditate["Name"].ToString());
          this._totalScrollElements.Add(new DebugPanelElement(title, parentPath, cb, unitCode, false));
        }
      }
    }
  }

  /// <summary>
  /// Hides Back and Home at the root, then rebuilds the visible list. ItemsData is cleared before
  /// the refresh, and entries keep their order from _totalScrollElements.
  /// </summary>
  private void PrepareScroll()
  {
    this.BackButton.Active = this._currentMenuLevel != this._rootHashcode;
    this.HomeButton.Active = this._currentMenuLevel != this._rootHashcode;
    this._currentScrollList.Clear();
    this.Scroll.ItemsData = null;
    foreach (DebugPanelElement allScrollElement in this._totalScrollElements)
    {
      if (allScrollElement.MenuLevel == this._currentMenuLevel)
        this._currentScrollList.Add(allScrollElement);
    }
    this.Scroll.ResetScroll();
    this.Scroll.Refresh(this._currentScrollList);
  }

  /// <summary>
  /// Pushes the current level so Back can return to it; the argument is the child path string
  /// stored in the group element.
  /// </summary>
  private void OpenGroupHandler(object newMenuLevelString)
  {
    this._previousMenuLevelsStack.Push(this._currentMenuLevel);
    this._currentMenuLevel = ((string) newMenuLevelString).GetHashCode();
    this.PrepareScroll();
  }

  private void ShowReviewHandler()
  {
    this.CloseForm();
    string askForReviewURL;
    MonoSingleton<fxSupportManager>.get.askForReview(GlobalConstants.AskForReviewConstants.DialogTitle, GlobalConstants.AskForReviewConstants.DialogDescription, GlobalConstants.AskForReviewConstants.OpenButtonText, GlobalConstants.AskForReviewConstants.LaterButtonText, GlobalConstants.AskForReviewConstants.NeverButtonText, out askForReviewURL);
  }

  /// <summary>
  /// In battle the response is replayed so the energy applies now; otherwise the change waits for
  /// the next battle and a message says so.
  /// </summary>
  private void PerksAndEnergyHandler()
  {
    this.CloseForm();
    int energyToAdd = FormDebugPanel.AddEnergy(10000);
    if (MonoSingleton<App>.get.AppState == AppState.Battle)
      MonoSingleton<App>.get.ReReceiveLastResponse(false, false);
    else
      this.ShowMessage(string.Format("{0} energy has been added to next battle", energyToAdd), MessageDetailsType.Normal);
  }

  /// <summary>
  /// Creates the user, buildings, upgrades and resources dictionaries when they are not
  /// dictionaries, sets fixed building and upgrade entries, and sets energy to the given amount,
  /// replacing any earlier value. Returns the amount for the caller's message.
  /// </summary>
  private static int AddEnergy(int energyToAdd)
  {
    Dictionary<string, object> user = ClassSingleton<LibModel>.get.our_world["user"] as Dictionary<string, object>;
    if (user == null)
    {
      user = new Dictionary<string, object>();
      ClassSingleton<LibModel>.get.our_world["user"] = user;
    }
    Dictionary<string, object> buildings = user["buildings"] as Dictionary<string, object>;
    if (buildings == null)
    {
      buildings = new Dictionary<string, object>();
      user["buildings"] = buildings;
    }
    buildings[90100.ToString()] = 1;
    Dictionary<string, object> upgrades = user["upgrades"] as Dictionary<string, object>;
    if (upgrades == null)
    {
      upgrades = new Dictionary<string, object>();
      user["upgrades"] = upgrades;
    }
    upgrades[90100.ToString()] = 90106;
    Dictionary<string, object> resources = user["resources"] as Dictionary<string, object>;
    if (resources == null)
    {
      resources = new Dictionary<string, object>();
      user["resources"] = resources;
    }
    resources["energy"] = energyToAdd;
    return energyToAdd;
  }

  private void ShowSettingsFormHandler()
  {
    MonoSingleton<App>.get.OpenSettings();
  }

  private void CleanMemoryHandler()
  {
    MonoSingleton<ResourcesManager>.get.CleanupMemory();
  }

  /// <summary>
  /// The state starts from FpsCounter.FPSEnabled and is flipped only when a listener exists, so
  /// without a listener it does not drift from the real setting.
  /// </summary>
  private void ToggleFpsHandler()
  {
    if (this.OnFpsInfoClicked == null)
      return;
    this._fpsShown = !this._fpsShown;
    this.OnFpsInfoClicked(this._fpsShown);
  }

  private void ToggleLodHUDHandler()
  {
    LodHUD.ShowLodHUD = !LodHUD.ShowLodHUD;
  }

  /// <summary>
  /// The panel keeps its own copy of the state, starting at false, and pushes it to the render
  /// manager on each click.
  /// </summary>
  private void TogglePreviewGroupHandler()
  {
    this.m_previewGroupIsActive = !this.m_previewGroupIsActive;
    SubsystemMgrBase<SceneRenderMgr>.instance.SetActiveRenderToPreviewGroup(this.m_previewGroupIsActive);
  }

  private void ToggleFakeBattleHUDHandler()
  {
    this.m_fakeBattleHUDIsActive = !this.m_fakeBattleHUDIsActive;
    SubsystemMgrBase<SceneRenderMgr>.instance.ToggleFakeBattleHUDHandler(this.m_fakeBattleHUDIsActive);
  }

  private void ToggleTopAttackHandler()
  {
    FormTop formTop = MonoSingleton<GUIBehaviour>.get.FindForm<FormTop>();
    if (!(formTop != null))
      return;
    formTop.ShowAttackButton = this._checkBoxReference.IsChecked;
  }

  /// <summary>
  /// Builds a friend whose ids, fame and name all come from the static counter, adds it to the
  /// social friend list, then increments the counter.
  /// </summary>
  private void AddFriendHandler()
  {
    SocialAPI.Friend friend = new SocialAPI.Friend();
    friend.uid = FormDebugPanel._friendCounter.ToString();
    friend.fame = FormDebugPanel._friendCounter;
    friend.fb_id = FormDebugPanel._friendCounter.ToString();
    friend.gc_id = FormDebugPanel._friendCounter.ToString();
    friend.name = string.Format("Friend_{0}", _friendCounter);
    friend.pic_url = string.Format("http://dummyimage.com/400x400/000/d2e82a.jpg&text={0}", "Friend" + _friendCounter);
    MonoSingleton<SocialAPI>.get.friends.Add(friend);
    ++FormDebugPanel._friendCounter;
  }

  private void AttackYourselfHandler()
  {
    this.CloseForm();
    MonoSingleton<App>.get.AttackYourself();
  }

  private void ResetDontSendMode()
  {
    this.CloseForm();
    MonoSingleton<App>.get.RestartApp(false);
  }

  /// <summary>
  /// Sets energy before starting the attack, so the battle that AttackYourselfHandler starts
  /// already has it.
  /// </summary>
  private void AttackYourselfWithPerksHandler()
  {
    FormDebugPanel.AddEnergy(10000);
    this.AttackYourselfHandler();
  }

  private void ResetCameraHandler()
  {
    this.CloseForm();
    MonoSingleton<GameCamera>.get.IsTutorMode = false;
  }

  private void CameraFlyByHandler()
  {
    this.CloseForm();
    MonoSingleton<FlyBy>.get.Play();
  }

  /// <summary>
  /// Always turns the waypoint HUD on; it does not turn it off. Tutor mode is enabled only while a
  /// fly-by is active.
  /// </summary>
  private void WaypointHUDHandler()
  {
    WaypointHUD.showWaypointHUD = true;
    if (!MonoSingleton<WaypointHUD>.get.IsFlyBy)
      return;
    MonoSingleton<GameCamera>.get.IsTutorMode = true;
  }

  /// <summary>
  /// Keeps one level per unit class in the army. The current upgrade code for the class (defaulting
  /// to the chosen code) is removed from the army, the chosen code gets a fresh count, and the
  /// class upgrade points at it. With class "100" upgraded to 103 and 105 chosen, army["103"] is
  /// removed, army["105"] gets count 100 and upgrades["100"] becomes 105.
  /// </summary>
  private void AddUnitsToDeployHandler(object unitCode)
  {
    this.CloseForm();
    string key = ((int) unitCode).ToString();
    Dictionary<string, object> army = DictionaryUtils.GetValueOrDefault<string, object>(ClassSingleton<LibModel>.get.our_world, "army", null) as Dictionary<string, object>;
    if (army == null)
    {
      army = new Dictionary<string, object>();
      ClassSingleton<LibModel>.get.our_world["army"] = army;
    }
    Dictionary<string, object> user = ClassSingleton<LibModel>.get.our_world["user"] as Dictionary<string, object>;
    if (!user.ContainsKey("upgrades"))
      user["upgrades"] = new Dictionary<string, object>();
    Dictionary<string, object> upgrades = user["upgrades"] as Dictionary<string, object>;
    string s = LibProcessor.GetConfigUnitByCode((int) unitCode)["class_id"].ToString();
    string str = DictionaryUtils.GetValueOrDefault<string, object>(upgrades, s, key).ToString();
    if (army.ContainsKey(str))
      army.Remove(str);
    Dictionary<string, object> unitEntry = new Dictionary<string, object>();
    unitEntry.Add("count", this._numberOfUnitsToDeploy);
    army[key] = unitEntry;
    upgrades[s] = (int) unitCode;
    if (MonoSingleton<App>.get.AppState == AppState.Battle)
      MonoSingleton<App>.get.ReReceiveLastResponse(false, false);
    else
      this.ShowMessage(string.Format("{0} units of this type were added for next battle", this._numberOfUnitsToDeploy), MessageDetailsType.Normal);
  }

  /// <summary>
  /// Fails with a message when the world has no buildings or no nonzero value under building key
  /// "45200". Otherwise it creates squad_army and the unit entry as needed and adds 10 to the
  /// count, so clicks give 10, 20, 30.
  /// </summary>
  private bool AddFakeUnitsToSquad(Dictionary<string, object> world, int unitCode)
  {
    Dictionary<string, object> user = world["user"] as Dictionary<string, object>;
    Dictionary<string, object> buildings = DictionaryUtils.GetValueOrDefault<string, object>(user, "buildings", null) as Dictionary<string, object>;
    if (buildings == null)
    {
      this.ShowMessage("Buildings is null", MessageDetailsType.Critical);
      return false;
    }
    if ((int) DictionaryUtils.GetValueOrDefault<string, object>(buildings, "45200", 0) == 0)
    {
      this.ShowMessage("There's no squad here", MessageDetailsType.Normal);
      return false;
    }
    string key = unitCode.ToString();
    Dictionary<string, object> squadArmy = DictionaryUtils.GetValueOrDefault<string, object>(world, "squad_army", null) as Dictionary<string, object>;
    if (squadArmy == null)
    {
      squadArmy = new Dictionary<string, object>();
      world["squad_army"] = squadArmy;
    }
    Dictionary<string, object> unitEntry = DictionaryUtils.GetValueOrDefault<string, object>(squadArmy, key, null) as Dictionary<string, object>;
    if (unitEntry == null)
    {
      unitEntry = new Dictionary<string, object>();
      squadArmy[key] = unitEntry;
    }
    unitEntry["count"] = (int) DictionaryUtils.GetValueOrDefault<string, object>(unitEntry, "count", 0) + this._unitsMultiplier;
    return true;
  }

  private void AddUnitsToOurSquadHandler(object unitCode)
  {
    Dictionary<string, object> ourWorld = ClassSingleton<LibModel>.get.our_world;
    if (!this.AddFakeUnitsToSquad(ourWorld, (int) unitCode))
      return;
    if (MonoSingleton<App>.get.AppState == AppState.Battle)
      MonoSingleton<App>.get.ReReceiveLastResponse(false, false);
    this.CloseForm();
  }

  /// <summary>
  /// Opponent squads can only be changed during a battle; elsewhere a message is shown and the
  /// panel closes.
  /// </summary>
  private void AddUnitsToOpponentSquadHandler(object unitCode)
  {
    if (MonoSingleton<App>.get.AppState == AppState.Battle)
    {
      Dictionary<string, object> opponent = ClassSingleton<LibModel>.get.opponent;
      // On failure this returns before CloseForm, leaving the panel open with the failure message.
      if (!this.AddFakeUnitsToSquad(opponent, (int) unitCode))
        return;
      MonoSingleton<App>.get.ReReceiveLastResponse(false, false);
    }
    else
      this.ShowMessage("Battle only", MessageDetailsType.Critical);
    this.CloseForm();
  }

  /// <summary>
  /// Works only in battle with a battle view. The first click saves the current limit and raises it
  /// to 10000; a click while the limit is 10000 restores the saved value. The deploy form, if open,
  /// is then updated with the new limit.
  /// </summary>
  private void ToggleDeployUnitsLimitHandler()
  {
    this.CloseForm();
    if (!(MonoSingleton<App>.get.BattleMapView != null) || MonoSingleton<App>.get.AppState != AppState.Battle)
    {
      this.ShowMessage("Battle only", MessageDetailsType.Critical);
    }
    else
    {
      if (MonoSingleton<App>.get.BattleMapView.OnlineUnitsLimit == this._newDeployLimit)
      {
        MonoSingleton<App>.get.BattleMapView.OnlineUnitsLimit = this._oldDeployLimit;
      }
      else
      {
        this._oldDeployLimit = MonoSingleton<App>.get.BattleMapView.OnlineUnitsLimit;
        MonoSingleton<App>.get.BattleMapView.OnlineUnitsLimit = this._newDeployLimit;
      }
      FormDeployUnits formDeployUnits = MonoSingleton<GUIBehaviour>.get.FindForm<FormDeployUnits>();
      if (!(formDeployUnits != null))
        return;
      formDeployUnits.UpdateOnlineUnitsLimit(MonoSingleton<App>.get.BattleMapView.CurrentDeployedUnits, MonoSingleton<App>.get.BattleMapView.OnlineUnitsLimit);
    }
  }

  /// <summary>
  /// Sets squad_army to null rather than removing the key; AddFakeUnitsToSquad treats a null value
  /// as missing and creates a new dictionary.
  /// </summary>
  private void ResetSquadArmy(Dictionary<string, object> world)
  {
    if (world == null)
      return;
    world["squad_army"] = null;
  }

  private void ResetOurSquadHandler()
  {
    this.ResetSquadArmy(ClassSingleton<LibModel>.get.our_world);
  }

  private void ResetOpponentSquadHandler()
  {
    this.ResetSquadArmy(ClassSingleton<LibModel>.get.opponent);
  }

  /// <summary>
  /// Finds the list item owning the clicked widget, records it and its button, then runs its
  /// callback; clicks that do not come from a list item are ignored.
  /// </summary>
  private void DebugPanelElementClicked_PureMessage(object sender)
  {
    DebugPanelElementItem parentWidgetItem = FormUtility.FindParentWidgetItem<DebugPanelElementItem>(sender as PureWidget);
    if (!(parentWidgetItem != null))
      return;
    this._debugPanelElementReference = parentWidgetItem;
    this._buttonReference = parentWidgetItem.ElemButton;
    parentWidgetItem.Call();
  }

  private void DebugPanelToggleElementClicked_PureMessage(object sender)
  {
    DebugPanelElementItem parentWidgetItem = FormUtility.FindParentWidgetItem<DebugPanelElementItem>(sender as PureWidget);
    if (!(parentWidgetItem != null))
      return;
    this._debugPanelElementReference = parentWidgetItem;
    this._checkBoxReference = parentWidgetItem.ElemCheckBox;
    // The element's stored state is updated before the callback runs, so a rebuilt list shows the
    // new check state.
    parentWidgetItem.CurrentElementScrollData.CurrentCheckState = parentWidgetItem.ElemCheckBox.IsChecked;
    parentWidgetItem.Call();
  }

  /// <summary>
  /// Back is visible only away from the root; this pops the level pushed by the last group opening.
  /// </summary>
  private void DebugPanelBackButtonClicked_PureMessage(object sender)
  {
    this._currentMenuLevel = this._previousMenuLevelsStack.Pop();
    this.PrepareScroll();
  }

  private void DebugPanelHomeButtonClicked_PureMessage(object sender)
  {
    this._previousMenuLevelsStack.Clear();
    this._currentMenuLevel = this._rootHashcode;
    this.PrepareScroll();
  }

  private void CloseDebugPanel_PureMessage()
  {
    this.CloseForm();
  }

  /// <summary>
  /// Closing resets X to the start position and clears _appearing, so the next Init slides the
  /// panel in again from the left.
  /// </summary>
  private void CloseForm()
  {
    this.Close();
    this.Transform.X = this._formInitialX;
    this.Transform.UpdateTransform();
    this._appearing = false;
  }

  /// <summary>
  /// Prefers the city view and falls back to the battle view; with neither view or no active tool,
  /// the message is dropped.
  /// </summary>
  private void ShowMessage(string message, MessageDetailsType type = MessageDetailsType.Normal)
  {
    MapView mapView = MonoSingleton<App>.get.CityMapView ?? (MapView) MonoSingleton<App>.get.BattleMapView;
    if (!(mapView != null) || mapView.ActiveTool == null)
      return;
    mapView.ActiveTool.ShowMessage(message, type);
  }

  /// <summary>
  /// Reads the stored review data asynchronously and shows a popup. Days come from TimeSpan(0, 0,
  /// seconds).Days, so 200000 seconds gives 2 days. The reported choice is tested in order: never
  /// chosen, already reviewed, ask count 0, otherwise "Later".
  /// </summary>
  private void RateInfoHandler()
  {
    AskForReviewSupport.ReadAskForReviewPrefs(data =>
    {
      string description = string.Empty;
      PopupParameters popupParameters = new PopupParameters();
      popupParameters.popup_type = "custom";
      popupParameters.title = "Rate Me Info";
      popupParameters.window_height = new int?(200);
      popupParameters.window_width = new int?(600);
      description = !PlayerPrefsManager.HasKey(StatUtils.PREFS_KEY_INSTALLED_FOR_RATE) ? "Just Installed" : "Game installed  " + new TimeSpan(0, 0, DateTimeUtils.GetCurrentUNIXTimestamp() - int.Parse(PlayerPrefsManager.GetString(StatUtils.PREFS_KEY_INSTALLED_FOR_RATE))).Days + " days ago.\n";
      if (data == null)
      {
        description += "Last 'Rate me' was shown 0 days ago.\n";
        description += "User Choice - None";
      }
      else
      {
        description = description + "Last 'Rate me' was shown " + new TimeSpan(0, 0, DateTimeUtils.GetCurrentUNIXTimestamp() - data.lastAskDate).Days.ToString() + " days ago.\n";
        description = description + "User Choice - " + (data.never_chosen ? "No, thx" : (data.already_reviewed ? "Rate now" : (data.ask_count == 0 ? "None" : "Later")));
      }
      popupParameters.description = description;
      MonoSingleton<App>.get.ShowPopups(new PopupParameters[1]
      {
        popupParameters
      });
    });
  }

  /// <summary>
  /// Restarts the install clock at the current time and clears the stored review data.
  /// </summary>
  private void RateInfoResetHandler()
  {
    PlayerPrefsManager.SetString(StatUtils.PREFS_KEY_INSTALLED_FOR_RATE, DateTimeUtils.GetCurrentUNIXTimestamp().ToString());
    PlayerPrefsManager.SetStringEncrypted("ask_for_review_data", string.Empty, () => {});
  }

  /// <summary>
  /// Moves the last ask time back by 86400 seconds, one day. With no stored time it sets one day
  /// before now, so the next read reports 1 day.
  /// </summary>
  private void AddOneDayPassedToRateInfoHandler()
  {
    AskForReviewSupport.ReadAskForReviewPrefs(data =>
    {
      AskForReviewData askForReviewData = data ?? new AskForReviewData();
      askForReviewData.lastAskDate = askForReviewData.lastAskDate > 0 ? askForReviewData.lastAskDate - 86400 : DateTimeUtils.GetCurrentUNIXTimestamp() - 86400;
      string str = JsonWriter.Serialize(askForReviewData);
      PlayerPrefsManager.SetStringEncrypted("ask_for_review_data", str, () => {});
    });
  }

  /// <summary>
  /// Stores the current time first if no install time exists, then moves the install time back one
  /// day; repeated clicks add one day each.
  /// </summary>
  private void AddOneDayPassedToGameInstalledHandler()
  {
    if (!PlayerPrefsManager.HasKey(StatUtils.PREFS_KEY_INSTALLED_FOR_RATE))
      PlayerPrefsManager.SetString(StatUtils.PREFS_KEY_INSTALLED_FOR_RATE, DateTimeUtils.GetCurrentUNIXTimestamp().ToString());
    int result = int.Parse(PlayerPrefsManager.GetString(StatUtils.PREFS_KEY_INSTALLED_FOR_RATE));
    int val = result - 86400;
    PlayerPrefsManager.SetString(StatUtils.PREFS_KEY_INSTALLED_FOR_RATE, val.ToString());
  }

  /// <summary>
  /// Both campaign-preview entries need an App instance with a city view; otherwise they do
  /// nothing. This one sets the normal camera mode before leaving campaign mode.
  /// </summary>
  private void ReturnToGameHandler()
  {
    if (!MonoSingleton<App>.isInstantinated || !(MonoSingleton<App>.get.CityMapView != null))
      return;
    MonoSingleton<GameCamera>.instance.GameCameraMode = GameCamera.CameraMode.Normal;
    MonoSingleton<App>.get.CityMapView.BackToMainBuilderMode();
  }

  /// <summary>
  /// Sets the asteroids camera mode before entering campaign mode in the city view.
  /// </summary>
  private void ShowAsteroidsMapHandler()
  {
    if (!MonoSingleton<App>.isInstantinated || !(MonoSingleton<App>.get.CityMapView != null))
      return;
    MonoSingleton<GameCamera>.instance.GameCameraMode = GameCamera.CameraMode.Asteroids;
    MonoSingleton<App>.get.CityMapView.EnterCampaignMode();
  }
}
