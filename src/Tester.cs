using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Runs one in-game tests pack, set in the scene by its class name. The pack's tests run in the
/// order the pack added them, each on a fresh map; every action is logged as passed or failed,
/// and so is every test. The map helpers build a small battle map (cells 0..MAP_SIZE-1, no
/// offset) through the game's own creation code: buildings by item code with
/// MapObject.CreateBuilding, units with MapObject.CreateUnit, and a path map per unit code.
/// </summary>
public class Tester : MonoBehaviour
{
    // A power of two, as the path finder needs a square grid with such a side.
    private const int MAP_SIZE = 32;
    // Pixels per map cell in the test GUI.
    private const int CELL_SIZE = 20;
    // Item codes are the class id plus the level: wall 20100, cannon 10100, mineral extractor
    // 30300, all at level 1.
    private const int WALL_CODE = 20101;
    private const int MILITARY_CODE = 10101;
    private const int RESOURCE_CODE = 30301;

    /// <summary>
    /// Class name of the pack to run: AITestsPack, FPSIndependencyTestsPack, ProcessorTestsPack,
    /// SyncQueueTestsPack, BattleResultsCompareTestsPack or any other TestsPackBase subclass.
    /// </summary>
    public string TestsPackName = "AITestsPack";

    /// <summary>
    /// Config file on the game server, loaded before a pack whose LoadConfig is set.
    /// </summary>
    public string ConfigPath = "/shared_files/config_compiled.json";

    public SortedDictionary<int, List<MapObject>> Units = new SortedDictionary<int, List<MapObject>>();
    public SortedDictionary<int, MapObject> MapObjects = new SortedDictionary<int, MapObject>();
    /// <summary>
    /// Free slots for a test's own GUI state, cleared with the map.
    /// </summary>
    public List<object> Objects = new List<object>();

    private MapObjectType[,] _map;
    private MapObject[,] _mapObjectsByPosition;
    private Dictionary<MapObjectType, List<MapObject>> _mapObjectsByType;
    private int _objectId;
    private int _totalUnits;
    private TestBase _currentTest;
    private bool _testPassed;

    private IEnumerator Start()
    {
        // As BattleMapView.Initialize: the pack's battles run on an AI of their own, which a map
        // view already in the scene does not run every frame.
        AI.Reset();
        TestsPackBase pack = CreatePack();
        if (pack == null)
        {
            fxLog.Error(this, "Unknown tests pack: " + TestsPackName);
            yield break;
        }

        if (pack.LoadConfig && !MonoSingleton<Config>.get.ConfigLoaded)
        {
            Job loadConfigJob = new Job(MonoSingleton<Config>.get.LoadMainConfig(MonoSingleton<App>.get.serverUrl, ConfigPath, string.Empty));
            while (loadConfigJob.running)
            {
                yield return null;
            }
            if (!MonoSingleton<Config>.get.ConfigLoaded)
            {
                fxLog.Error(this, "Tests pack " + TestsPackName + " not run: the config was not loaded");
                yield break;
            }
            ConfigConstants.InitConstants();
        }

        yield return StartCoroutine(pack.InitTestsRoutine());
        if (!pack.Initialized)
        {
            fxLog.Error(this, "Tests pack " + TestsPackName + " was not initialized");
            yield break;
        }

        int passed = 0;
        int failed = 0;
        foreach (TestBase test in pack.Tests.Values)
        {
            ResetMap();
            yield return StartCoroutine(RunTest(test));
            if (_testPassed)
            {
                passed++;
            }
            else
            {
                failed++;
            }
        }
        _currentTest = null;
        fxLog.Debug(this, string.Format("Tests pack {0} finished: {1} passed, {2} failed", TestsPackName, passed, failed));
    }

    /// <summary>
    /// The pack class named by TestsPackName, from any loaded assembly; null when there is none.
    /// </summary>
    private TestsPackBase CreatePack()
    {
        foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
        {
            Type type = assembly.GetType(TestsPackName, false);
            if (type != null && !type.IsAbstract && typeof(TestsPackBase).IsAssignableFrom(type))
            {
                return (TestsPackBase)Activator.CreateInstance(type, new object[] { this });
            }
        }
        return null;
    }

    /// <summary>
    /// Runs the actions in order and sets _testPassed. An action that throws, reports no result or
    /// runs past its timeout fails; the test goes on with its next action.
    /// </summary>
    private IEnumerator RunTest(TestBase test)
    {
        _currentTest = test;
        _testPassed = true;
        fxLog.Debug(this, "Test started: " + test.Name);

        foreach (TestAction action in test.Actions)
        {
            if (action == null)
            {
                fxLog.Error(this, string.Format("FAILED {0}: an action is missing", test.Name));
                _testPassed = false;
                continue;
            }

            float waitFrom = Time.realtimeSinceStartup;
            while (Time.realtimeSinceStartup - waitFrom < action.Delay)
            {
                yield return null;
            }

            float startedAt = Time.realtimeSinceStartup;
            TestResult result = null;
            string error = null;
            while (true)
            {
                try
                {
                    result = action.Action(action.Args);
                }
                catch (Exception e)
                {
                    error = e.ToString();
                    break;
                }
                if (result == null)
                {
                    error = "the action reported no result";
                    break;
                }
                if (result.completed)
                {
                    break;
                }
                if (action.Timeout > 0f && Time.realtimeSinceStartup - startedAt > action.Timeout)
                {
                    error = string.Format("not completed in {0} s", action.Timeout);
                    break;
                }
                yield return null;
            }

            if (error == null && !CheckValue(action, result.value, out error))
            {
                error = string.Format("expected {0}, got {1}", ValueToString(action.Expected), ValueToString(result.value));
            }

            if (error == null)
            {
                fxLog.Debug(this, string.Format("PASSED {0} / {1}", test.Name, action.Name));
            }
            else
            {
                fxLog.Error(this, string.Format("FAILED {0} / {1}: {2}", test.Name, action.Name, error));
                _testPassed = false;
            }
        }

        if (_testPassed)
        {
            fxLog.Debug(this, "Test PASSED: " + test.Name);
        }
        else
        {
            fxLog.Error(this, "Test FAILED: " + test.Name);
        }
    }

    /// <summary>
    /// No expected value means no check. A comparer that throws fails the check with its error.
    /// </summary>
    private bool CheckValue(TestAction action, object value, out string error)
    {
        error = null;
        if (action.Expected == null)
        {
            return true;
        }
        try
        {
            if (action.Cmp != null)
            {
                return action.Cmp(value, action.Expected);
            }
            return object.Equals(action.Expected, value);
        }
        catch (Exception e)
        {
            error = e.ToString();
            return false;
        }
    }

    private static string ValueToString(object value)
    {
        if (value == null)
        {
            return "null";
        }
        IEnumerable list = value as IEnumerable;
        if (list != null && !(value is string))
        {
            List<string> items = new List<string>();
            foreach (object item in list)
            {
                items.Add(ValueToString(item));
            }
            return "[" + string.Join(", ", items.ToArray()) + "]";
        }
        return value.ToString();
    }

    private void Update()
    {
        // Battle time runs on server time, which moves only while someone ticks it, as the map
        // views do every frame.
        if (MonoSingleton<SyncQueue>.isInstantinated)
        {
            MonoSingleton<SyncQueue>.get.IncrementServerTime();
        }
    }

    private void OnGUI()
    {
        if (_currentTest != null && _currentTest.OnGui != null)
        {
            _currentTest.OnGui(_currentTest.GuiArgs ?? new object[0]);
        }
    }

    #region Map

    /// <summary>
    /// Drops the previous test's objects, units, path maps and queued AI actions, and makes an
    /// empty map.
    /// </summary>
    private void ResetMap()
    {
        foreach (MapObject obj in MapObjects.Values)
        {
            obj.Destroyed -= MapObjectDestroyedHandler;
            obj.ReleaseGameObject();
        }
        foreach (List<MapObject> units in Units.Values)
        {
            foreach (MapObject unit in units)
            {
                unit.Destroyed -= UnitDestroyedHandler;
                (unit as Unit).Moved -= UnitMovedHandler;
                unit.ReleaseGameObject();
            }
        }

        MapObjects.Clear();
        Units.Clear();
        Objects.Clear();
        _map = new MapObjectType[MAP_SIZE, MAP_SIZE];
        for (int x = 0; x < MAP_SIZE; x++)
        {
            for (int y = 0; y < MAP_SIZE; y++)
            {
                _map[x, y] = MapObjectType.Walkable;
            }
        }
        _mapObjectsByPosition = new MapObject[MAP_SIZE, MAP_SIZE];
        _mapObjectsByType = new Dictionary<MapObjectType, List<MapObject>>();
        _objectId = 0;
        _totalUnits = 0;

        UnitPath.Reset();
        // The shared map of two-point paths, which unit paths fall back on.
        UnitPath.CreateAStarPathMap(GlobalConstants.UNITPATH_INDEX_TWO_POINTS, _map, MapObjects, _mapObjectsByPosition, _mapObjectsByType, 0, 0, MAP_SIZE);
        // As BattleMapView.Initialize does before it builds the map: the AI starts empty on this map's collections.
        AI.GetInstance().Init(Units, MapObjects, new SortedDictionary<int, List<MapObject>>(), new SortedDictionary<int, List<MapObject>>(), new List<MapObject>(), new List<MapObject>());
    }

    /// <summary>
    /// Objects are made with their battle classes, so the app must be in a battle state.
    /// </summary>
    private void EnsureBattleState()
    {
        if (!MonoSingleton<App>.get.BattleOrReplay())
        {
            MonoSingleton<App>.get.AppState = AppState.Battle;
        }
    }

    /// <summary>
    /// Creates and registers a building as MapView.AddMapObject (without a model) and
    /// RebuildMapObjectAdded do for a battle. A size above 0 is written into the item's config as
    /// its square footprint before the building is made; the building then keeps its own copy.
    /// A cell already taken is left as it is, so crossing walls share their corner.
    /// </summary>
    private MapObject AddBuilding(int code, Int2 position, int size)
    {
        if (!IsInsideMap(position.x, position.y) || _mapObjectsByPosition[position.x, position.y] != null)
        {
            return null;
        }

        EnsureBattleState();
        // The footprint is read from the config item while the building is placed.
        Dictionary<string, object> item = LibProcessor.GetConfigItemByCode(code);
        if (size > 0 && item != null)
        {
            item["Width"] = size;
            item["Height"] = size;
        }
        Dictionary<string, object> objData = new Dictionary<string, object>();
        objData["code"] = code;
        objData["x"] = position.x;
        objData["y"] = position.y;
        objData["state"] = 2;
        MapObject obj = MapObject.CreateBuilding(objData, ++_objectId);
        if (obj == null)
        {
            throw new InvalidOperationException(string.Format("No battle object for item {0}: is the config loaded?", code));
        }
        // A test that changes a tower's properties changes that tower only, not the ones of later tests.
        obj.Properties = new Dictionary<string, object>(obj.Properties);

        MapObjectType type = obj.GetObjectType();
        MapObjects.Add(obj.ObjectId, obj);
        AddToMapObjectsByType(obj, type);
        if (type != MapObjectType.Wall)
        {
            AddToMapObjectsByType(obj, MapObjectType.Any);
        }
        obj.Destroyed += MapObjectDestroyedHandler;
        // No model is instantiated (as AddMapObject with shouldInstantiate false): the tests draw
        // the map with the GUI.
        obj.SetObjStateBasedOnState();
        // As BattleMapView's set-up: a turret in its normal state searches for the units moving into its range.
        if (type == MapObjectType.Military && (obj.ObjState is TurretIdleState || obj.RealStateIsNormal()))
        {
            obj.SetState(new SearchingForTargetState(obj));
            obj.ResetActionAndLastTime();
        }

        int wNumAdded = obj.Width % 2;
        int hNumAdded = obj.Height % 2;
        int wHalf = obj.Width / 2;
        int hHalf = obj.Height / 2;
        for (int i = -wHalf; i < wHalf + wNumAdded; i++)
        {
            for (int j = -hHalf; j < hHalf + hNumAdded; j++)
            {
                int x = obj.Position.x + i;
                int y = obj.Position.y + j;
                if (!IsInsideMap(x, y))
                {
                    continue;
                }
                _mapObjectsByPosition[x, y] = obj;
                // The outer ring of a bigger building stays walkable, so units can reach its edge.
                if (type != MapObjectType.Wall && obj.Width > 1 && obj.Height > 1 &&
                    (i == -wHalf || j == -hHalf || i == wHalf + wNumAdded - 1 || j == hHalf + hNumAdded - 1))
                {
                    continue;
                }
                _map[x, y] = type;
            }
        }

        // Path maps made before this object learn about it, as in BattleMapView.
        foreach (UnitPath path in UnitPath.PathMaps.Values)
        {
            path.AddMapObject(obj);
        }
        return obj;
    }

    private void AddToMapObjectsByType(MapObject obj, MapObjectType type)
    {
        if (!_mapObjectsByType.ContainsKey(type))
        {
            _mapObjectsByType.Add(type, new List<MapObject>());
        }
        _mapObjectsByType[type].Add(obj);
    }

    private bool IsInsideMap(int x, int y)
    {
        return x >= 0 && x < MAP_SIZE && y >= 0 && y < MAP_SIZE;
    }

    /// <summary>
    /// A destroyed building leaves the map and its cells become walkable, as in MapView.
    /// </summary>
    private void MapObjectDestroyedHandler(MapObject obj, long time)
    {
        obj.Destroyed -= MapObjectDestroyedHandler;
        MapObjects.Remove(obj.ObjectId);

        MapObjectType type = obj.GetObjectType();
        if (_mapObjectsByType.ContainsKey(type))
        {
            _mapObjectsByType[type].Remove(obj);
        }
        if (type != MapObjectType.Wall && _mapObjectsByType.ContainsKey(MapObjectType.Any))
        {
            _mapObjectsByType[MapObjectType.Any].Remove(obj);
        }

        for (int x = 0; x < MAP_SIZE; x++)
        {
            for (int y = 0; y < MAP_SIZE; y++)
            {
                if (_mapObjectsByPosition[x, y] == obj)
                {
                    _mapObjectsByPosition[x, y] = null;
                    _map[x, y] = MapObjectType.Walkable;
                }
            }
        }
    }

    /// <summary>
    /// Creates a unit as MapView.AddUnit does for an attacker in battle, standing undeployed on
    /// its cell. With deploy set it is deployed there through DeployWaitingState at the current
    /// server time, as BattleMapView.DeployUnit does.
    /// </summary>
    private Unit AddUnit(int code, Int2 position, bool deploy)
    {
        EnsureBattleState();
        Unit unit = MapObject.CreateUnit(code) as Unit;
        if (unit == null)
        {
            throw new InvalidOperationException(string.Format("No battle unit for code {0}: is the config loaded?", code));
        }

        unit.UnitIndex = ++_totalUnits;
        unit.IsDeployed = false;
        unit.Position = new Int2(position);
        unit.Destroyed += UnitDestroyedHandler;
        unit.Moved += UnitMovedHandler;

        if (!Units.ContainsKey(code))
        {
            Units.Add(code, new List<MapObject>());
        }
        Units[code].Add(unit);

        if (unit.NeedPath)
        {
            UnitPath.AddPathMap(code, _map, MapObjects, _mapObjectsByPosition, _mapObjectsByType, 0, 0, MAP_SIZE, false);
            UnitPath.GetPathMap(code).PathChanged += unit.PathChangedHandler;
        }

        if (deploy)
        {
            unit.SetState(new DeployWaitingState(unit, MonoSingleton<SyncQueue>.get.serverTime, new Int2(position)));
        }
        return unit;
    }

    /// <summary>
    /// As BattleMapView.CheckTargetForTurrets: each turret that can hit the unit takes it as a
    /// target when it is in range and drops it when it is not.
    /// </summary>
    private void UnitMovedHandler(MapObject obj)
    {
        foreach (MapObject building in MapObjects.Values)
        {
            AttackerBattleMapObject turret = building as AttackerBattleMapObject;
            if (turret != null && turret.CanAttackTargetflyingOrGround(obj))
            {
                turret.CheckDistanceAndSetTargetForTurret(obj as Unit, obj.LastActionAt);
            }
        }
    }

    private void UnitDestroyedHandler(MapObject obj, long time)
    {
        Unit unit = obj as Unit;
        unit.Destroyed -= UnitDestroyedHandler;
        unit.Moved -= UnitMovedHandler;
        foreach (MapObject building in MapObjects.Values)
        {
            AttackerBattleMapObject turret = building as AttackerBattleMapObject;
            if (turret != null)
            {
                turret.Targets.Remove(unit);
            }
        }
        UnitPath path = UnitPath.GetPathMap(unit.Code);
        if (path != null)
        {
            path.PathChanged -= unit.PathChangedHandler;
        }
        if (Units.ContainsKey(unit.Code))
        {
            Units[unit.Code].Remove(unit);
        }
    }

    #endregion

    #region Test actions

    /// <summary>
    /// Args: Int2 from, Int2 to, Side walls. Puts walls on the chosen sides of the rectangle
    /// (corners included): Left is column from.x, Right column to.x, Top row from.y, Bottom row
    /// to.y.
    /// </summary>
    public TestResult AddBlockTestFormat(params object[] list)
    {
        Int2 from = (Int2)list[0];
        Int2 to = (Int2)list[1];
        Side walls = (Side)list[2];
        for (int x = from.x; x <= to.x; x++)
        {
            if ((walls & Side.Top) != 0)
            {
                AddBuilding(WALL_CODE, new Int2(x, from.y), 0);
            }
            if ((walls & Side.Bottom) != 0)
            {
                AddBuilding(WALL_CODE, new Int2(x, to.y), 0);
            }
        }
        for (int y = from.y; y <= to.y; y++)
        {
            if ((walls & Side.Left) != 0)
            {
                AddBuilding(WALL_CODE, new Int2(from.x, y), 0);
            }
            if ((walls & Side.Right) != 0)
            {
                AddBuilding(WALL_CODE, new Int2(to.x, y), 0);
            }
        }
        return new TestResult(true, null);
    }

    /// <summary>
    /// Args: Int2 position. A 1x1 turret.
    /// </summary>
    public TestResult AddMilitarySize1TestFormat(params object[] list)
    {
        return new TestResult(true, AddBuilding(MILITARY_CODE, (Int2)list[0], 1));
    }

    /// <summary>
    /// Args: Int2 position. A 2x2 turret.
    /// </summary>
    public TestResult AddMilitarySize2TestFormat(params object[] list)
    {
        return new TestResult(true, AddBuilding(MILITARY_CODE, (Int2)list[0], 2));
    }

    /// <summary>
    /// Args: Int2 position. A 3x3 turret.
    /// </summary>
    public TestResult AddMilitarySize3TestFormat(params object[] list)
    {
        return new TestResult(true, AddBuilding(MILITARY_CODE, (Int2)list[0], 3));
    }

    /// <summary>
    /// Args: Int2 position. A 1x1 resource building.
    /// </summary>
    public TestResult AddResourceSize1TestFormat(params object[] list)
    {
        return new TestResult(true, AddBuilding(RESOURCE_CODE, (Int2)list[0], 1));
    }

    /// <summary>
    /// Args: Int2 position, unit code (int or UnitCodes), optional bool deploy.
    /// </summary>
    public TestResult AddUnitTestFormat(params object[] list)
    {
        bool deploy = list.Length > 2 && (bool)list[2];
        return new TestResult(true, AddUnit(Convert.ToInt32(list[1]), (Int2)list[0], deploy));
    }

    /// <summary>
    /// Args: Int2 position, unit code (int or UnitCodes), int count. The units stand on one cell.
    /// </summary>
    public TestResult AddUnitsTestFormat(params object[] list)
    {
        int code = Convert.ToInt32(list[1]);
        int count = (int)list[2];
        for (int i = 0; i < count; i++)
        {
            AddUnit(code, (Int2)list[0], false);
        }
        return new TestResult(true, null);
    }

    /// <summary>
    /// Args: bool setTargets, optional byte (accepted; no caller shows what it is for). Builds the
    /// path map of every unit code, as MapView.BuildAllPaths does. With setTargets the AI gets
    /// the map's units and buildings and hands every object its targets, so turrets fight the
    /// units.
    /// </summary>
    public TestResult BuildAllPaths(params object[] list)
    {
        bool setTargets = (bool)list[0];
        foreach (int code in Units.Keys)
        {
            UnitPath path = UnitPath.GetPathMap(code);
            if (path != null)
            {
                path.BuildPaths();
            }
        }

        if (setTargets)
        {
            EnsureBattleState();
            AI.GetInstance().SetTargets();
        }
        return new TestResult(true, null);
    }

    #endregion

    #region Comparers

    /// <summary>
    /// The actual list (e.g. a path) has as many items as the expected int.
    /// </summary>
    public bool ListLengthComparer(object actual, object expected)
    {
        ICollection list = actual as ICollection;
        return list != null && expected is int && list.Count == (int)expected;
    }

    /// <summary>
    /// Both lists hold equal items in the same order.
    /// </summary>
    public bool ListValuesComparer(object actual, object expected)
    {
        IList actualList = actual as IList;
        IList expectedList = expected as IList;
        if (actualList == null || expectedList == null || actualList.Count != expectedList.Count)
        {
            return false;
        }
        for (int i = 0; i < actualList.Count; i++)
        {
            if (!object.Equals(actualList[i], expectedList[i]))
            {
                return false;
            }
        }
        return true;
    }

    #endregion

    /// <summary>
    /// Args: optional bool showUnits. Writes each building's hit points on its cell (CELL_SIZE
    /// pixels a cell), and with showUnits each unit's too.
    /// </summary>
    public void ShowObjectsHP(params object[] list)
    {
        bool showUnits = list.Length > 0 && list[0] is bool && (bool)list[0];
        foreach (MapObject obj in MapObjects.Values)
        {
            DrawHP(obj);
        }
        if (showUnits)
        {
            foreach (List<MapObject> units in Units.Values)
            {
                foreach (MapObject unit in units)
                {
                    DrawHP(unit);
                }
            }
        }
    }

    private void DrawHP(MapObject obj)
    {
        if (obj.Position == null)
        {
            return;
        }
        GUI.Label(new Rect(obj.Position.x * CELL_SIZE, obj.Position.y * CELL_SIZE, CELL_SIZE * 2, CELL_SIZE), obj.HP.ToString());
    }
}
