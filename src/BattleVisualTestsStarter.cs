/*
 * Replays a list of recorded battles, loaded from a JSON resource, one after another once the city
 * map view exists. Each test entry becomes a SyncData response with replay data, which is passed
 * to App.SimulateBattle. When a battle view is created, this component attaches to its
 * initialization and end events and sets the game speed on initialization. On battle end it
 * executes a BattleAction, processes LibProcessor requests, advances the index and starts the next
 * battle a frame later. Server time updates and stats stay off for the whole run and are switched
 * back on once the index passes the last battle.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Pathfinding.Serialization.JsonFx;
using UnityEngine;

public class BattleVisualTestsStarter : MonoBehaviour
{
    /// <summary>
    /// Current battle view, kept so its handlers can be detached before the next view is attached.
    /// </summary>
    private BattleMapView _battleMapView;
    private SyncData _response;
    private BattleTest _battleTest;
    private BattlesTest _battles;
    /// <summary>
    /// Position in _battles.Battles of the battle being replayed; only BattleEnded increments it,
    /// so each entry is replayed once.
    /// </summary>
    private int _battleIndex;
    /// <summary>
    /// Game speed applied when each battle view finishes initializing.
    /// </summary>
    private int _battleSpeed = 10;

    private void Start ()
    {
        StartCoroutine(WaitForCitySceneLoaded());
    }

    /// <summary>
    /// Polls once per frame until App reports a city map view, then subscribes to battle creation,
    /// loads the test resource and starts the first battle. The subscription comes before the first
    /// BattleTestsStart call, so the handler is attached before any battle is simulated.
    /// </summary>
    private IEnumerator WaitForCitySceneLoaded()
    {
        while (true)
        {
            yield return null;
            if (MonoSingleton<App>.get.CityMapView != null)
            {
                MonoSingleton<App>.get.OnBattleInstantiated += OnBattleInstantiated;

                var test = Resources.Load("Tests/battle/battleDefeat").ToString();
                // JsonReader maps the text onto BattlesTest, so the resource must provide a
                // Battles array in that shape.
                _battles = (BattlesTest) JsonReader.Deserialize(test, 0, typeof(BattlesTest));
                BattleTestsStart();
                yield break;
            }
        }
    }

    /// <summary>
    /// Either ends the run or builds the next replay response. With three battles, indices 0, 1 and
    /// 2 are simulated; at index 3 the handler is removed and both test flags are restored.
    /// </summary>
    private void BattleTestsStart()
    {
        if (_battleIndex >= _battles.Battles.Length)
        {
            MonoSingleton<App>.get.OnBattleInstantiated -= OnBattleInstantiated;
            SyncQueue.DontUpdateServerTimeTESTONLY = false;
            StatUtils.DisableStats = false;
            return;
        }
        
        // The flags are set before every battle and reset only when the run finishes above.
        SyncQueue.DontUpdateServerTimeTESTONLY = true;
        StatUtils.DisableStats = true;

        if (_battles == null)
        {
            return;
        }

        if (_battles.Battles.Length == 0)
        {
            return;
        }

        _battleTest = _battles.Battles[_battleIndex];
        
        _response = new SyncData();
        _response.system = new SyncData.SystemResponse();
        _response.system.has_replay = 1;
        // battle_length arrives as an untyped JSON value, so it goes through ToString and
        // int.Parse; a non-numeric value throws FormatException.
        _response.system.replay_length = int.Parse(_battleTest.BattleResult["battle_length"].ToString());
        _response.system.opponent_world_created_at = 0;
        _response.system.session_id = ClassSingleton<LibModel>.get.SessionId;
        _response.opponent = _battleTest.Opponent;
        // The cast requires battle_log to be a string.
        _response.battle_log = (string) _battleTest.BattleResult["battle_log"];
        // Nested JSON objects come back as object dictionaries and must be converted into typed
        // waypoint and deploy-action maps before SyncData can hold them.
        _response.camera_waypoints = ConvertToStringKeyWaypointValue((Dictionary<string, object>) _battleTest.BattleResult["camera_waypoints"]);
        _response.deployed_units = ConvertToStringKeyDeployActionsValue((Dictionary<string, object>) _battleTest.BattleResult["deployed_units"]);

        MonoSingleton<App>.get.SimulateBattle(_response);
    }

    /// <summary>
    /// Moves the two handlers from the previous battle view to the new one, so only the latest view
    /// calls BattleViewInitialized and BattleEnded here, each once.
    /// </summary>
    private void OnBattleInstantiated(BattleMapView battle)
    {
        if (_battleMapView != null)
        {
            _battleMapView.ViewInitialized -= BattleViewInitialized;
            _battleMapView.BattleEnd -= BattleEnded;
        }

        _battleMapView = battle;
        _battleMapView.ViewInitialized += BattleViewInitialized;
        _battleMapView.BattleEnd += BattleEnded;
    }

    private void BattleViewInitialized()
    {

        MonoSingleton<App>.get.Speed = _battleSpeed;
    }

    private void BattleEnded()
    {
        // PVP tests set LastScanMission to -1 and all others to 0 before the battle action runs.
        ClassSingleton<LibProcessor>.get.LastScanMission = (_battleTest.PVP ? -1 : 0);

        // Builds the action from the view's DamageDone and the current server time; every other
        // argument is fixed.
        var battleAction = new BattleAction("test", 0, 0d, _battleMapView.DamageDone, null, null, null, null, null, null, -1, null, false, MonoSingleton<SyncQueue>.get.serverTimeSec, null, null, false, 0L, false, null, false, 0, true, 0);
        var jsons = battleAction.Execute(false, false, true, true);

        // Request processing runs after the action executes and before the index advances.
        ClassSingleton<LibProcessor>.get.ProcessRequests(false);
        _battleIndex++;
        // Running StartNextBattle through a Job delays the next BattleTestsStart by one frame
        // instead of starting it inside the BattleEnd callback.
        var job = new Job(StartNextBattle(), true);
    }

    private IEnumerator StartNextBattle()
    {
        yield return null;
        BattleTestsStart();
    }

    /// <summary>
    /// Turns each unit's list of deploy entries into an array of DeployAction objects holding
    /// integer at, x and y. The shared list is cleared per unit and copied by ToArray, so each key
    /// gets its own array. For example, entries {at:100,x:5,y:7} and {at:200,x:6,y:8} become a
    /// two-element array in that order.
    /// </summary>
    private Dictionary<string, SyncData.DeployAction[]> ConvertToStringKeyDeployActionsValue
        (Dictionary<string, object> deployed_units)
    {
        Dictionary<string, SyncData.DeployAction[]> new_dic = new Dictionary<string, SyncData.DeployAction[]>();
        SyncData.DeployAction unit;
        var actions = new List<SyncData.DeployAction>();

        foreach (var unitDic in deployed_units)
        {
            actions.Clear();
            // The cast requires each unit value to be an array of dictionaries; any other shape
            // throws InvalidCastException.
            Dictionary<string, object>[] dicActions = (Dictionary<string, object>[]) unitDic.Value;

            foreach (Dictionary<string, object> actionDic in dicActions)
            {
                var deployTime = int.Parse(actionDic["at"].ToString());
                var deployX = int.Parse(actionDic["x"].ToString());
                var deployY = int.Parse(actionDic["y"].ToString());

                unit = new SyncData.DeployAction();
                unit.Add("at", deployTime);
                unit.Add("x", deployX);
                unit.Add("y", deployY);

                actions.Add(unit);
            }

            new_dic.Add(unitDic.Key, actions.ToArray());
        }

        return new_dic;
    }

    /// <summary>
    /// Reads each waypoint's t array as nine numbers: indices 0–2 give the position, 3–6 the
    /// quaternion x, y, z and w, index 7 is passed second and index 8 last. A shorter array throws
    /// IndexOutOfRangeException.
    /// </summary>
    private Dictionary<string, Waypoint> ConvertToStringKeyWaypointValue(Dictionary<string, object> camera_waypoints)
    {
        Dictionary<string, Waypoint> new_dic = new Dictionary<string, Waypoint>();
        Waypoint waypoint;

        foreach (var camDic in camera_waypoints)
        {
            var t = (object[]) ((Dictionary<string, object>) camDic.Value)["t"];
            waypoint = new Waypoint(new Vector3(float.Parse(t[0].ToString()),
                float.Parse(t[1].ToString()),
                float.Parse(t[2].ToString())),
                float.Parse(t[7].ToString()),
                new Quaternion(float.Parse(t[3].ToString()),
                                float.Parse(t[4].ToString()),
                                float.Parse(t[5].ToString()),
                                float.Parse(t[6].ToString())),

                                 float.Parse(t[8].ToString()));
            new_dic.Add(camDic.Key, waypoint);
        }

        return new_dic;
    }

    /// <summary>
    /// Holds six pairs of values, each a _Response field and a plain field, and records at
    /// construction whether each pair matches.
    /// </summary>
    public class BattleAITestResult
    {
        public string OpponentUid;
        public int OpponentWorldId;

        public bool MineralsAvailableEquals;
        public bool MineralsEarnedEquals;
        public bool UraniumAvailableEquals;
        public bool UraniumEarnedEquals;
        public bool StarsEquals;
        public bool DamageEquals;

        public int MineralsAvailable_Response;
        public int MineralsAvailable;
        public int MineralsEarned_Response;
        public int MineralsEarned;
        public int UraniumAvailable_Response;
        public int UraniumAvailable;
        public int UraniumEarned_Response;
        public int UraniumEarned;
        public int Stars_Response;
        public int Stars;
        public int DamagePercents_Response;
        public int DamagePercents;

        /// <summary>
        /// A private parameterless constructor leaves every Equals flag false and every number
        /// zero.
        /// </summary>
        private BattleAITestResult() { }

        public BattleAITestResult(string OpponentUid,
            int OpponentWorldId,
            int MineralsAvailable_Response,
            int MineralsEarned_Response,
            int UraniumAvailable_Response,
            int UraniumEarned_Response,
            int Stars_Response,
            int DamagePercents_Response,
            int MineralsAvailable,
            int MineralsEarned,
            int UraniumAvailable,
            int UraniumEarned,
            int Stars,
            int DamagePercents)
        {
            this.OpponentUid = OpponentUid;
            this.OpponentWorldId = OpponentWorldId;
            this.MineralsAvailable_Response = MineralsAvailable_Response;
            this.MineralsEarned_Response = MineralsEarned_Response;
            this.UraniumAvailable_Response = UraniumAvailable_Response;
            this.UraniumEarned_Response = UraniumEarned_Response;
            this.Stars_Response = Stars_Response;
            this.DamagePercents_Response = DamagePercents_Response;
            this.MineralsAvailable = MineralsAvailable;
            this.MineralsEarned = MineralsEarned;
            this.UraniumAvailable = UraniumAvailable;
            this.UraniumEarned = UraniumEarned;
            this.Stars = Stars;
            this.DamagePercents = DamagePercents;

            // The Equals flags are computed once here, so later changes to a public value field do
            // not update them, unlike AreEarnedResourcesEquals, which compares current values.
            MineralsAvailableEquals = MineralsAvailable_Response == MineralsAvailable;
            MineralsEarnedEquals = MineralsEarned_Response == MineralsEarned;
            UraniumAvailableEquals = UraniumAvailable_Response == UraniumAvailable;
            UraniumEarnedEquals = UraniumEarned_Response == UraniumEarned;
            StarsEquals = Stars_Response == Stars;
            DamageEquals = DamagePercents_Response == DamagePercents;
        }

        public bool AreEarnedResourcesEquals
        {
            get { return MineralsEarned == MineralsEarned_Response && UraniumEarned == UraniumEarned_Response; }
        }

        /// <summary>
        /// True only when all six pairs matched at construction; for example, Stars_Response 3 with
        /// Stars 2 makes StarsEquals false and the result false, whatever the other fields hold.
        /// </summary>
        public bool SuccessResult()
        {
            if (!MineralsAvailableEquals)
                return false;

            if (!MineralsEarnedEquals)
                return false;

            if (!UraniumAvailableEquals)
                return false;

            if (!UraniumEarnedEquals)
                return false;

            if (!StarsEquals)
                return false;

            if (!DamageEquals)
                return false;

            return true;
        }
    }
}
