/*
 * Holds DeployData, a plain record of one deploy step, and the base class for battle helpers.
 * BattleMapView calls the base class's virtual hooks, and most of them do nothing here. The base
 * itself supplies a DeployTool, passes the attacker ship code through unchanged, and handles
 * camera placement from camera waypoints. AfterViewInited stores the current camera waypoint in
 * _initialWaypoint, and both subclasses and SetCameraToDefaultOrTargetPosition reuse it later.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class DeployData
{
    public long At;
    public Int2 Position;
    public int Code;
    public string OwnerId;
    public int HeroId;
    public bool Ignore;
}

public class BattleViewHelperBase
{
    /// <summary>
    /// Set by subclasses from the final battle action's At value.
    /// </summary>
    public int At;
    public const float BATTLE_SAVE_PERIOD = 20f;

    public int TimeForCollect; // time for resource issuing - set before battle load
    protected Waypoint _initialWaypoint;

    public BattleViewHelperBase()
    {
    }

    public virtual void PerformDeployAction(BattleMapView battleMapView, DeployData data)
    { }

    public virtual void FinishBattle(BattleMapView battleMapView)
    {}

    /// <summary>
    /// The tool is set up before it is returned, so callers receive a DeployTool ready to use.
    /// </summary>
    public virtual ToolBase GetTool(BattleMapView battleMapView)
    {
        DeployTool tool = new DeployTool(battleMapView);
        tool.SetupTool();
        return tool;
    }

    public virtual int GetAttackerShipCode(int attackerShipCode)
    {
        return attackerShipCode;
    }

    public virtual void AddWaypoints()
    {
    }

    /// <summary>
    /// The current waypoint is captured before the camera is moved. The camera then goes to the
    /// waypoint with the smallest key by string order: keys "023", "001" and "123" pick "001". The
    /// "0" added under the tutorial conditions sorts before every such key, so the tutorial starts
    /// at the initial waypoint.
    /// </summary>
    public virtual void AfterViewInited(BattleMapView battleMapView)
    {
		_initialWaypoint = CameraPlayer.GetCurrentWaypoint();

        List<string> timesSorted = new List<string>();
        if (ClassSingleton<LibModel>.instance.CameraWaypoints != null && ClassSingleton<LibModel>.instance.CameraWaypoints.Count > 0)
        {
            // Add into collection only if this is not a streaming defence, the tutorial is not completed and there is an initial waypoint
            if (!ClassSingleton<LibModel>.instance.StreamingDefence && !ClassSingleton<LibModel>.instance.TutorialCompleted() && ConfigConstants.tutor_version > 1 && _initialWaypoint != null)
            {
                // At == 0 because when acc was created at == 1
                ClassSingleton<LibModel>.instance.CameraWaypoints.Add("0", _initialWaypoint);
            }
            foreach (string key in ClassSingleton<LibModel>.instance.CameraWaypoints.Keys)
            {
                timesSorted.Add(key);
            }
            timesSorted.Sort();  // string sort okay because all starts with 0 (like 001, 023, 123)
            string sorted_key = timesSorted[0];
            Track.SetCameraToTheTargetPosition(ClassSingleton<LibModel>.instance.CameraWaypoints[sorted_key]);
        }
    }

    public virtual void BeginBattleInitUnits(BattleMapView battleMapView)
    {
    }

    public virtual void StartCameraJobs(BattleMapView battleMapView, bool anyTouchHappened)
    {}

    public virtual void InitForBattleBeforeViewInitBase(BattleMapView battleMapView, Dictionary<string, object> mapObjectsWorld, Dictionary<string, object> unitsWorld)
    {
    }

    public virtual void InitForBattleAfterViewInitBase(BattleMapView battleMapView, 
		Dictionary<string, object> mapObjectsWorld, Dictionary<string, object> unitsWorld)
    {
    }

    public virtual void StopCameraJobs()
    {}

    public virtual void FlyAway(float time)
    {}

    /// <summary>
    /// A camera reset requested by the model takes priority over the initial waypoint. With neither
    /// available, the camera is left as it is.
    /// </summary>
    public virtual void SetCameraToDefaultOrTargetPosition()
    {
        if (ClassSingleton<LibModel>.isInstantinated && GameCamera.isInstantinated && ClassSingleton<LibModel>.instance.ShouldResetCamera())
        {
            GameCamera.instance.dragControl.CameraToDefaultPosition();
        }
        else if (_initialWaypoint != null)
        {
            Track.SetCameraToTheTargetPosition(_initialWaypoint);
        }
    }

    public virtual void StopCameraJobsOnTouch()
    {}

    public virtual void BeginBattleSaveJob(BattleMapView battleMapView)
    {}

    public virtual void SaveBattleImmediately(BattleMapView battleMapView)
    {}

    public virtual void SaveDataBeforeBattleAndStartMusic(BattleMapView battleMapView)
    {}

    public virtual void Clear()
    {}

    public virtual void AfterBattleBegan(BattleMapView battleMapView)
    { }

    public virtual void Retreat(BattleMapView battleMapView)
    { }

    public virtual void ProcessDeployLog(BattleMapView battleMapView)
    {}
}
