/*
 * Plays downloaded battle replays in an endless loop as a demo once the city map view exists. A
 * Job runs a coroutine that posts a JSON request, waits for the transport callback and stores the
 * parsed reply in _loadedBattle. The job's completion handler retries while nothing was loaded,
 * otherwise converts the reply to SyncData and calls App.SimulateBattle. When a battle view is
 * created, its events are attached and the replay form's home and speed buttons are disabled;
 * every battle end requests another replay. Holding the s key cycles the game speed through 1, 2
 * and 4.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Pathfinding.Serialization.JsonFx;
using UnityEngine;

public class DemoReplaysStarter : MonoBehaviour
{
    /// <summary>
    /// Speeds cycled by the s key; _battleSpeedIndex starts at 0, which selects speed 1.
    /// </summary>
    private List<int> _battleSpeeds = new List<int>() { 1, 2, 4 };

    private BattleMapView _battleMapView;
    private SyncData _response;
    private BattleTest _battleTest;
    private BattlesTest _battles;
    private int _battleIndex;
    private string _getRandomBattleUrl = "http://replays-admin.example/admin/get_random_replay";
    private int _battleSpeedIndex;

    /// <summary>
    /// Only one load job is tracked at a time; CreateLoadRandomBattleJob replaces it and the
    /// completion handler releases it.
    /// </summary>
    private Job _loadRandomBattleJob;
    /// <summary>
    /// Parsed reply of the latest load; null means nothing has been loaded yet or BattleDemoStart
    /// has already consumed the reply.
    /// </summary>
    private Dictionary<string, object> _loadedBattle;

    private void Start()
    {
        StartCoroutine(WaitForCitySceneLoaded());
    }

    /// <summary>
    /// Builds a POST with a JSON body, sends it and yields every frame until the transport callback
    /// sets got_response; the coroutine ends after deserializing the reply.
    /// </summary>
    private IEnumerator LoadRandomBattle(string url)
    {
        RequestOptions request_options = new RequestOptions();
        request_options.skipWait = false;
        request_options.doResponseCallback = true;
        request_options.syncWait = false;

        var request = new HttpRequest(RequestType.POST, new Uri(_getRandomBattleUrl), request_options);
        request.setContentType(HttpRequest.MIME_JSON);

        var encoding = new UTF8Encoding();
        request.post_data =
            encoding.GetBytes(JsonWriter.Serialize(new Dictionary<string, object>
            {
                {"key", "REPLAY_SERVICE_KEY"},
                {"ai_version", 5}
            }));

        IHttpTransport transport = new ZSecureHttpTransport();

        bool got_response = false;
        string response_error = string.Empty;
        string response_text = string.Empty;

        // send the request
        transport.sendRest(request, (string err, string resp) =>
        {
            // The callback only records its arguments, and the loop below polls got_response, so
            // parsing happens on a later frame inside the coroutine rather than in the callback.
            response_error = err;
            response_text = resp;
            got_response = true;
        });

        while (!got_response)
        {
            yield return null;
        }

        if (!string.IsNullOrEmpty(response_error))
        {
            fxLog.Error(this, "Error downloading battle: " + response_error);
        }

        fxLog.Internal(this, "Got new battle: " + response_text);
        _loadedBattle = JsonReader.Deserialize<Dictionary<string, object>>(response_text);
    }

    /// <summary>
    /// Clears _loadedBattle first, so the completion handler can only see a reply produced by this
    /// job.
    /// </summary>
    private void CreateLoadRandomBattleJob(string url)
    {
        fxLog.Debug(this, "Loading new battle...");
        _loadedBattle = null;
        _loadRandomBattleJob = new Job(LoadRandomBattle(url), true);
        _loadRandomBattleJob.jobComplete += loadRandomBattleJobComplete;
    }

    private void ReleaseLoadRandomBattleJob()
    {
        _loadRandomBattleJob.jobComplete -= loadRandomBattleJobComplete;
        _loadRandomBattleJob = null;

    }

    /// <summary>
    /// Detaches and drops the finished job first, so a retry can create a new job without leaving a
    /// second handler on the old one. A missing reply triggers another load straight away, and this
    /// repeats until a reply parses.
    /// </summary>
    private void loadRandomBattleJobComplete(bool complete)
    {
        ReleaseLoadRandomBattleJob();
        if (_loadedBattle == null)
        {
            fxLog.Debug(this, "No battle was loaded. Loading again");
            CreateLoadRandomBattleJob(_getRandomBattleUrl);
            return;
        }

        BattleDemoStart();
    }

    /// <summary>
    /// Polls every frame until the city map view exists, then attaches to battle creation and
    /// starts the first download; from then on, job completion and BattleEnded drive the
    /// load-and-play cycle.
    /// </summary>
    private IEnumerator WaitForCitySceneLoaded()
    {
        while (true)
        {
            yield return null;
            fxLog.Debug(this, "Wating for scene to load");
            if (MonoSingleton<App>.get.CityMapView != null)
            {
                MonoSingleton<App>.get.OnBattleInstantiated += OnBattleInstantiated;

                CreateLoadRandomBattleJob(_getRandomBattleUrl);
                yield break;
            }
        }
    }

    /// <summary>
    /// GetKey is true on every frame the key is held, so the index advances once per frame: 0, 1
    /// and 2 give speeds 1, 2 and 4, then it wraps to 0.
    /// </summary>
    private void Update()
    {
        if (Input.GetKey("s"))
        {
            _battleSpeedIndex = (_battleSpeedIndex + 1) % _battleSpeeds.Count;
            MonoSingleton<App>.get.Speed = _battleSpeeds[_battleSpeedIndex];
        }
    }

    /// <summary>
    /// Converts and consumes the loaded reply, setting _loadedBattle to null so the same replay
    /// cannot start twice. The test flags are switched off here and are not switched back on
    /// anywhere in this component.
    /// </summary>
    private void BattleDemoStart()
    {
        if (_loadedBattle == null)
        {
            return;
        }

        SyncQueue.DontUpdateServerTimeTESTONLY = true;
        StatUtils.DisableStats = true;

        _response = ConvertToSyncData(_loadedBattle);
        _loadedBattle = null;

        fxLog.Debug(this, "Starting new battle replay");
        MonoSingleton<App>.get.SimulateBattle(_response);
    }

    /// <summary>
    /// Expects system, opponent, camera_waypoints and deployed_units keys; a missing key throws
    /// KeyNotFoundException. replay_length goes through ToString, so both a number and a numeric
    /// string parse.
    /// </summary>
    private SyncData ConvertToSyncData(Dictionary<string, object> dic)
    {
        var response = new SyncData();
        response.system = new SyncData.SystemResponse();
        var system = (Dictionary<string, object>)dic["system"];
        response.system.has_replay = 1;
        response.system.replay_length = int.Parse(system["replay_length"].ToString());
        response.system.session_id = ClassSingleton<LibModel>.get.SessionId;
        response.opponent = (Dictionary<string, object>)dic["opponent"];

        response.camera_waypoints =
            ConvertToStringKeyWaypointValue((Dictionary<string, object>)dic["camera_waypoints"]);

        response.deployed_units =
            ConvertToStringKeyDeployActionsValue((Dictionary<string, object>)dic["deployed_units"]);
        return response;
    }

    /// <summary>
    /// Moves handlers to the new battle view. If the replay form is open, it deactivates the form's
    /// return-home and speed buttons and locks the speed-up button, which leaves speed changes to
    /// the s key.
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

        FormPlayingReplay form = MonoSingleton<GUIBehaviour>.get.FindForm<FormPlayingReplay>();
        if (form != null)
        {
            form.ReturnHomeButton.Active = false;
            form.SpeedChangeButton.Active = false;
            form.LockEnableSpeedUpButton = true;
        }
    }

    /// <summary>
    /// Applies the currently selected demo speed at the start of every replay.
    /// </summary>
    private void BattleViewInitialized()
    {

        MonoSingleton<App>.get.Speed = _battleSpeeds[_battleSpeedIndex];
    }

    /// <summary>
    /// Each finished replay immediately starts downloading the next one, so replays follow one
    /// another without end.
    /// </summary>
    private void BattleEnded()
    {
        CreateLoadRandomBattleJob(_getRandomBattleUrl);
    }

    /// <summary>
    /// Each unit key maps to an array of DeployAction objects with integer at, x and y in source
    /// order; the shared list is cleared per key and copied by ToArray, so the arrays do not share
    /// entries.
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
    /// Each t array must hold nine numbers: 0–2 are the position, 3–6 the quaternion x, y, z and w,
    /// 7 is passed second and 8 last to Waypoint; fewer elements throw IndexOutOfRangeException.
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
}
