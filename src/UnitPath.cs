/*
 * Builds and caches per-unit path maps over a grid battlefield and answers path queries against
 * them. Each UnitPath is stored in the static PathMaps registry under a unit or base code, reads
 * its attack range, flying, wall and speed settings from config, and subscribes to the Destroyed
 * event of map objects. BuildPaths runs only while Dirty: it picks the preferred target type,
 * seeds wave points around the targets, then prepares and starts a PathFinderFixed wave. GetPath
 * reads a route from that wave and falls back to an A* search on the map stored under code 100000,
 * then to a straight line. Grid work uses coordinates with MapOffset subtracted, and results go
 * back to callers with it added again.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class UnitPath
{

    public const string CHICKEN_BOT_CLASS = "chicken_bot";

    private const int MIN_WIDTH_FOR_OBJ_DIRECT_POSITION = 3;

    private const int A_STAR_MULTIPLIER = 1000;

    /// <summary>
    /// Registry of path maps keyed by unit code or base id; entries are only added, never replaced,
    /// and Reset empties it.
    /// </summary>
    public static Dictionary<int, UnitPath> PathMaps = new Dictionary<int, UnitPath>();

    /// <summary>
    /// When true, the shared _mapObjectsCoords list must be refilled; a unit-map constructor or
    /// AddMapObject refills it, and Reset sets it again.
    /// </summary>
    public static bool MapCoordsDirty = true;

    /// <summary>
    /// Object cells shared by every instance and passed to the path finder in SetupMap; the last
    /// FillMapObjectCoords call, run from whichever instance, decides its contents.
    /// </summary>
    private static List<CoordWeightMapObj> _mapObjectsCoords = new List<CoordWeightMapObj>();

    /// <summary>
    /// Cache of wave-point offsets, keyed first by attack range in cells and then by target width,
    /// so units with the same range share the lists.
    /// </summary>
    private static Dictionary<int, Dictionary<int, List<Int2>>> _coordsForRange = new Dictionary<int, Dictionary<int, List<Int2>>>();

    public int _lowBorder;

    public int _highBorder;

    /// <summary>
    /// Passed to the PathFinderFixed constructor when the finder is first created; later changes
    /// have no effect on an existing finder.
    /// </summary>
    public int MaxWaveDepth = 400;

    private MapObjectType[,] _originalMap;

    public MapObject[,] OriginalMapObjectsByPosition;

    public int MapSizeX;

    public int MapSizeY;

    public readonly int MapOffset;

    private SortedDictionary<int, MapObject> _mapObjects;

    private Dictionary<MapObjectType, List<MapObject>> _mapObjectsByType;

    private List<CoordWeightMapObj> _wavePoints = new List<CoordWeightMapObj>();

    private PathFinderNode[] _pathFinderMap;

    private PathFinderFixed _pathFinder;

    private string[] _preferableClasses;

    /// <summary>
    /// Attack range in grid cells: config AttackRange divided by 40 with integer division, so 79
    /// gives 1 and 80 gives 2.
    /// </summary>
    private int _range = 1;

    private bool _isFlying;

    private bool _wallsAreWalkable;

    private int _wallsWeight;

    private double _movementSpeed = 1.0;

    private double _dps = 1.0;

    /// <summary>
    /// Starts true so the first BuildPaths call runs; set again by destruction events, AddMapObject
    /// and forced-target changes.
    /// </summary>
    private bool _dirty = true;

    /// <summary>
    /// Code under which this map was registered; GetPath uses it to look up unit or hero config for
    /// debug drawing.
    /// </summary>
    private int _code;

    public bool HasFavouriteTarget;

    /// <summary>
    /// Priority type the current wave was built for; ObjectDestroyedHandler compares it to decide
    /// whether a full rebuild is needed.
    /// </summary>
    private MapObjectType _lastType;

    private bool _isChickenBot;

    private PathFinderWalls _wallsPathFinder;

    /// <summary>
    /// Walls destroyed since the last chicken-bot map update; UpdateMapForChickenBots replays and
    /// then empties this list.
    /// </summary>
    private List<MapObject> _destroyedWalls = new List<MapObject>();

    private List<UnityEngine.GameObject> _cubes = new List<UnityEngine.GameObject>();

    private List<UnityEngine.GameObject> _bubbles = new List<UnityEngine.GameObject>();

    /// <summary>
    /// Per-cell flags used while generating wave points so that each cell becomes a wave point at
    /// most once.
    /// </summary>
    private bool[,] _visitedCoords;

    private bool inited;

    private List<UnityEngine.GameObject> _pathCubes = new List<UnityEngine.GameObject>();

    /// <summary>
    /// Forced destination in local (offset-subtracted) coordinates, used by GetPath when the wave
    /// gives no path.
    /// </summary>
    private Int2 _priorityPoint;

    private MapObject _forceTarget;

    public event Callback PathChanged;

    /// <summary>
    /// Registers a unit map only when the code is new; a second call with the same code keeps the
    /// existing map and ignores the new arguments.
    /// </summary>
    public static void AddPathMap(int unitCode, MapObjectType[,] map, SortedDictionary<int, MapObject> mapObjects, MapObject[,] originalMapObjectsByPosition, Dictionary<MapObjectType, List<MapObject>> mapObjectsByType, int mapOffset, int lowBorder, int highBorder, bool hero)
    {
        if (!PathMaps.ContainsKey(unitCode))
        {
            PathMaps.Add(unitCode, new UnitPath(unitCode, map, mapObjects, originalMapObjectsByPosition, mapObjectsByType, mapOffset, true, lowBorder, highBorder, hero));
        }
    }

    /// <summary>
    /// Registers a map built without unit config (forUnit false): it keeps default range, speed and
    /// flags, does not subscribe to destruction events and does not fill the shared object cells.
    /// </summary>
    public static void CreateAStarPathMap(int militaryBaseId, MapObjectType[,] map, SortedDictionary<int, MapObject> mapObjects, MapObject[,] originalMapObjectsByPosition, Dictionary<MapObjectType, List<MapObject>> mapObjectsByType, int mapOffset, int lowBorder, int highBorder)
    {
        if (!PathMaps.ContainsKey(militaryBaseId))
        {
            PathMaps.Add(militaryBaseId, new UnitPath(militaryBaseId, map, mapObjects, originalMapObjectsByPosition, mapObjectsByType, mapOffset, false, lowBorder, highBorder, false));
        }
    }

    public static UnitPath GetPathMap(int code)
    {
        if (PathMaps.ContainsKey(code))
        {
            return PathMaps[code];
        }
        return null;
    }

    /// <summary>
    /// Removes debug visuals only on stage builds, then empties the registry and the shared cell
    /// list and marks it dirty so the next unit map refills it.
    /// </summary>
    public static void Reset()
    {
        if (Feature.IsItStage())
        {
            foreach (KeyValuePair<int, UnitPath> current in PathMaps)
            {
                current.Value.clear_visual_debug();
            }
        }
        PathMaps.Clear();
        MapCoordsDirty = true;
        _mapObjectsCoords.Clear();
    }

    /// <summary>
    /// For unit maps, the constructor reads config (hero or unit table), subscribes to Destroyed on
    /// every object except those listed under MapObjectType.Any, and fills the shared object cells
    /// when they are dirty. Map size comes from the array bounds, so a 40x40 map gives MapSizeX =
    /// MapSizeY = 40 and a 1600-node path finder array.
    /// </summary>
    private UnitPath(int code, MapObjectType[,] map, SortedDictionary<int, MapObject> mapObjects, MapObject[,] originalMapObjectsByPosition, Dictionary<MapObjectType, List<MapObject>> mapObjectsByType, int mapOffset, bool forUnit, int lowBorder, int highBorder, bool hero)
    {
        this._code = code;
        this._lowBorder = lowBorder;
        this._highBorder = highBorder;
        this._originalMap = map;
        this._mapObjects = mapObjects;
        this._mapObjectsByType = mapObjectsByType;
        this.OriginalMapObjectsByPosition = originalMapObjectsByPosition;
        this.MapSizeX = map.GetUpperBound(0) + 1;
        this.MapSizeY = map.GetUpperBound(1) + 1;
        this.MapOffset = mapOffset;
        if (forUnit)
        {
            Dictionary<string, object> config = null;
            if (hero)
            {
                config = LibProcessor.GetConfigHeroByCode(code);
            }
            else
            {
                config = LibProcessor.GetConfigAllUnitsByCode(code);
            }
            // A missing "classes" entry throws here, while a value that is not a string array just
            // leaves _isChickenBot false.
            string[] classes = config["classes"] as string[];
            if (classes != null)
            {
                this._isChickenBot = !System.Array.IndexOf<string>(classes, CHICKEN_BOT_CLASS).Equals(-1);
            }
            this._preferableClasses = (DictionaryUtils.GetValueOrDefault<string, object>(config, "PreferedTargetBuilding", null) as string[]);
            this._range = (int)config["AttackRange"] / 40;
            this._isFlying = (bool)DictionaryUtils.GetValueOrDefault<string, object>(config, "IsFlying", false);
            this._wallsAreWalkable = (bool)DictionaryUtils.GetValueOrDefault<string, object>(config, "WallsAreWalkable", false);
            this._wallsWeight = (int)DictionaryUtils.GetValueOrDefault<string, object>(config, "WallsWeight", 0);
            // Ground units that can walk over walls get one cell less range, clamped at zero, so
            // range 1 becomes 0 and range 0 stays 0.
            if (this._wallsAreWalkable && !this._isFlying)
            {
                this._range = UnityEngine.Mathf.Clamp(this._range - 1, 0, this._range);
            }
            // MoveSpeed is stored divided by 100, so a config value of 150 becomes 1.5.
            this._movementSpeed = (int)DictionaryUtils.GetValueOrDefault<string, object>(config, "MoveSpeed", 1) / 100.0;
            // A zero or missing AttackSpeed falls back to activate_time; dps is Damage divided by
            // that value, for example 30 / 1500 = 0.02.
            double attackSpeed = (int)DictionaryUtils.GetValueOrDefault<string, object>(config, "AttackSpeed", 0);
            if (attackSpeed == 0.0)
            {
                attackSpeed = (int)DictionaryUtils.GetValueOrDefault<string, object>(config, "activate_time", 1);
            }
            this._dps = (int)DictionaryUtils.GetValueOrDefault<string, object>(config, "Damage", 0) / attackSpeed;
            foreach (KeyValuePair<MapObjectType, List<MapObject>> pair in mapObjectsByType)
            {
                if (pair.Key != MapObjectType.Any)
                {
                    foreach (MapObject mapObject in pair.Value)
                    {
                        mapObject.Destroyed += new CallbackMapObjectLong(this.ObjectDestroyedHandler);
                    }
                }
            }
            // Only the first unit map built after a Reset, or after AddMapObject, refills the
            // shared list; later constructors reuse it.
            if (UnitPath.MapCoordsDirty)
            {
                this.FillMapObjectCoords();
            }
        }
        // The path finder itself is created lazily in PathFinderNextGeneration; only its node
        // array is allocated here.
        this._pathFinderMap = new PathFinderNode[this.MapSizeX * this.MapSizeY];
    }

    public int LowBorder
    {
        get
        {
            return this._lowBorder;
        }
    }

    public int HighBorder
    {
        get
        {
            return this._highBorder;
        }
    }

    public PathFinderNode[] PathFinderMap
    {
        get
        {
            return this._pathFinderMap;
        }
    }

    public PathFinderFixed PathFinder
    {
        get
        {
            return this._pathFinder;
        }
    }

    /// <summary>
    /// No effect until BuildPaths or GetPathBetweenTwoPoints has created the path finder.
    /// </summary>
    public void UseDoubleWaveRadius()
    {
        if (this._pathFinder == null)
        {
            return;
        }
        this._pathFinder.UseDoubleWaveRadius();
    }

    public MapObjectType[,] OriginalMap
    {
        get
        {
            return this._originalMap;
        }
    }

    public SortedDictionary<int, MapObject> MapObjects
    {
        get
        {
            return this._mapObjects;
        }
    }

    public int Range
    {
        get
        {
            return this._range;
        }
    }

    private bool IsFlying
    {
        get
        {
            return this._isFlying;
        }
    }

    private bool WallsAreWalkable
    {
        get
        {
            return this._wallsAreWalkable;
        }
    }

    public bool Dirty
    {
        get
        {
            return this._dirty;
        }
        set
        {
            this._dirty = value;
        }
    }

    protected virtual void OnPathChanged()
    {
        if (this.PathChanged != null)
        {
            this.PathChanged();
        }
    }

    /// <summary>
    /// Subscribes the new object, rebuilds the shared cell list from this map's objects and forces
    /// the next BuildPaths to run.
    /// </summary>
    public void AddMapObject(MapObject obj)
    {
        obj.Destroyed += new CallbackMapObjectLong(this.ObjectDestroyedHandler);
        this.FillMapObjectCoords();
        this.Dirty = true;
    }

    /// <summary>
    /// Tests a world coordinate against the offset range of the first array dimension, from
    /// MapOffset to MapOffset + size - 1.
    /// </summary>
    public bool IsCoordWithinMap(int coord)
    {
        return coord >= this.MapOffset && coord <= this.MapOffset + this.OriginalMap.GetUpperBound(0);
    }

    /// <summary>
    /// The order matters: the wall map must be updated before wave weights are read, the finder
    /// must be reset before SetupMap, and the map must be set up before the wave starts.
    /// PathChanged is raised on every rebuild. Repeated calls do nothing until something marks the
    /// map dirty again.
    /// </summary>
    public void BuildPaths()
    {
        if (!this.Dirty)
        {
            return;
        }
        MapObjectType currentPriorityType = this.GetCurrentPriorityType();
        this.HasFavouriteTarget = (currentPriorityType != MapObjectType.Any);
        if (this._isChickenBot && currentPriorityType != MapObjectType.Any)
        {
            this.UpdateMapForChickenBots();
        }
        this.GenerateWavePoints(currentPriorityType);
        this._lastType = currentPriorityType;
        this.PathFinderNextGeneration();
        this.SetupPathfinderMap();
        this.BuildPathMap(true, true);
        this.Dirty = false;
    }

    public bool IsChickenBot
    {
        get
        {
            return this._isChickenBot;
        }
    }

    /// <summary>
    /// Creates the wall path finder on first use with borders converted to local coordinates, then
    /// replays a wave from each queued destroyed wall in order and empties the queue.
    /// </summary>
    private void UpdateMapForChickenBots()
    {
        if (this._wallsPathFinder == null)
        {
            this._wallsPathFinder = new PathFinderWalls(this.OriginalMap, this._mapObjectsByType, this.MapSizeX, this.MapOffset, this._lowBorder - this.MapOffset, this._highBorder - this.MapOffset);
            this._wallsPathFinder.InitialFillMap();
        }
        if (this._wallsPathFinder != null && this._destroyedWalls.Count > 0)
        {
            for (int i = 0; i < this._destroyedWalls.Count; i++)
            {
                MapObject mapObject = this._destroyedWalls[i];
                this._wallsPathFinder.WaveFromDestroyedWall(mapObject.Position.x - this.MapOffset, mapObject.Position.y - this.MapOffset);
            }
            this._destroyedWalls.Clear();
        }
    }

    /// <summary>
    /// Draws a cube for each non-white cell of the wall grid. It destroys the previous cubes first,
    /// so repeated calls do not stack them. Orange cells are shown as cyan.
    /// </summary>
    public void color_debug()
    {
        for (int i = this._cubes.Count - 1; i >= 0; i--)
        {
            UnityEngine.GameObject go = this._cubes[i];
            UnityEngine.Object.Destroy(go);
        }
        this._cubes.Clear();
        Vector3 scale = new Vector3(0.5f, 0.5f, 0.5f);
        for (int j = 0; j < this.MapSizeX; j++)
        {
            for (int k = 0; k < this.MapSizeX; k++)
            {
                NodeColor nodeColor = this._wallsPathFinder._grid[j, k];
                if (nodeColor != NodeColor.White)
                {
                    UnityEngine.GameObject gameObject = UnityEngine.GameObject.CreatePrimitive(PrimitiveType.Cube);
                    gameObject.renderer.material.shader = UnityEngine.Shader.Find("Mobile/Transparent/Vertex Color");
                    gameObject.transform.localScale = scale;
                    gameObject.transform.position = new Vector3(j + this.MapOffset + 0.5f, 0f, k + this.MapOffset + 0.5f);
                    Color color = Color.black;
                    switch (nodeColor)
                    {
                        case NodeColor.White:
                            color = Color.white;
                            break;
                        case NodeColor.Red:
                            color = Color.red;
                            break;
                        case NodeColor.Orange:
                            color = Color.cyan;
                            break;
                        case NodeColor.Black:
                            color = Color.black;
                            break;
                        case NodeColor.Yellow:
                            color = Color.yellow;
                            break;
                    }
                    gameObject.renderer.material.SetColor("_Color", color);
                    this._cubes.Add(gameObject);
                }
            }
        }
    }

    /// <summary>
    /// Non-chicken units and chicken bots whose wall map is not built yet get weight 0. Otherwise
    /// the weight is ORANGE_WEIGHT minus the min-max difference around the cell, clamped at 0.
    /// </summary>
    private int GetWeightForWavePoint(int x, int y)
    {
        if (!this._isChickenBot || this._wallsPathFinder == null)
        {
            return 0;
        }
        int minMaxDifferenceAroundLocation = this._wallsPathFinder.GetMinMaxDifferenceAroundLocation(x, y);
        int weight = Mathf.Max(this._wallsPathFinder.ORANGE_WEIGHT - minMaxDifferenceAroundLocation, 0);
        return weight;
    }

    /// <summary>
    /// Walks backwards so RemoveAt does not skip the element that slides into the removed index.
    /// </summary>
    private void ClearWavePoints()
    {
        for (int i = this._wavePoints.Count - 1; i > -1; i--)
        {
            if (this._wavePoints[i].Object.IsDestroyed)
            {
                this._wavePoints.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// Uses this unit's own weight multiplier, unlike the A* setup, which takes it from the caller.
    /// </summary>
    private void SetupPathfinderMap()
    {
        this._pathFinder.SetupMap(UnitPath._mapObjectsCoords, this.GetObjectWeightMultiplier(), this._wallsAreWalkable, this._wallsWeight);
    }

    /// <summary>
    /// Fills _wavePoints with every in-map cell within attack range of a target. A forced target
    /// overrides the priority type. With type Any, the list stored under Any is used when it
    /// exists. When two targets reach the same cell, the first one in list order keeps it, because
    /// _visitedCoords blocks later duplicates.
    /// </summary>
    private void GenerateWavePoints(MapObjectType type)
    {
        this._wavePoints.Clear();
        this.ResetVisitedCoords();
        // Returns with no wave points when there is neither a list for the type nor a forced
        // target.
        if (!this._mapObjectsByType.ContainsKey(type) && this._forceTarget == null)
        {
            return;
        }
        List<MapObject> targets = null;
        if (this._forceTarget != null)
        {
            targets = new List<MapObject>
			{
				this._forceTarget
			};
        }
        else
        {
            if (this._mapObjectsByType.ContainsKey(type))
            {
                targets = this._mapObjectsByType[type];
            }
        }
        if (targets == null)
        {
            return;
        }
        int minWeight = 2147483647;
        int weight = 0;
        if (this._isChickenBot && type == MapObjectType.Wall)
        {
            foreach (MapObject mapObject in targets)
            {
                weight = this.GetWeightForWavePoint(mapObject.Position.x - this.MapOffset, mapObject.Position.y - this.MapOffset);
                if (minWeight > weight)
                {
                    minWeight = weight;
                }
            }
        }
        foreach (MapObject target in targets)
        {
            int x = target.Position.x - this.MapOffset;
            int y = target.Position.y - this.MapOffset;
            List<Int2> coordsForRangedUnits = this.GetCoordsForRangedUnits(target.Width);
            // For chicken bots targeting walls, every wave point of a target carries that target's
            // weight; for all other cases weight stays 0.
            if (this._isChickenBot && type == MapObjectType.Wall)
            {
                x = target.Position.x - this.MapOffset;
                y = target.Position.y - this.MapOffset;
                weight = this.GetWeightForWavePoint(x, y);
            }
            for (int i = 0; i < coordsForRangedUnits.Count; i++)
            {
                Int2 offset = coordsForRangedUnits[i];
                x = target.Position.x - this.MapOffset + offset.x;
                y = target.Position.y - this.MapOffset + offset.y;
                // Offsets that fall off the grid are dropped, so targets near the edge get fewer
                // wave points.
                if (x >= 0 && x <= this.MapSizeX - 1 && y >= 0 && y <= this.MapSizeY - 1 && !this._visitedCoords[x, y])
                {
                    this._visitedCoords[x, y] = true;
                    this._wavePoints.Add(new CoordWeightMapObj
                    {
                        Coord = new Int2(x, y),
                        Object = target,
                        Weight = weight
                    });
                }
            }
        }
    }

    /// <summary>
    /// Allocates the flag grid once and afterwards only clears it, so its size is fixed by the
    /// first call.
    /// </summary>
    private void ResetVisitedCoords()
    {
        if (this._visitedCoords == null)
        {
            this._visitedCoords = new bool[this.MapSizeX, this.MapSizeY];
        }
        System.Array.Clear(this._visitedCoords, 0, this._visitedCoords.Length);
    }

    /// <summary>
    /// Creates a cube only when a cube list is given, and it stops without a bubble if no cube is
    /// available. The bubble is attached to the cube when one exists. Positions are converted to
    /// world space and centred in the cell with +0.5.
    /// </summary>
    public static void CreateCubeVisualDebug(int posX, int posY, string val, int offset, List<UnityEngine.GameObject> bubbles, List<UnityEngine.GameObject> cubes)
    {
        Vector3 position = new Vector3(posX + offset + 0.5f, 0f, posY + offset + 0.5f);
        UnityEngine.GameObject gameObject = null;
        if (cubes != null)
        {
            gameObject = BattleVisualDebugHelper.RequestDefaultCube(position);
            if (gameObject == null)
            {
                return;
            }
            if (cubes != null)
            {
                cubes.Add(gameObject);
            }
        }
        if (bubbles != null)
        {
            UnityEngine.GameObject bubble = BattleVisualDebugHelper.RequestDefaultBubbleAndSetup(position, (gameObject != null) ? gameObject.transform : null);
            if (bubble == null)
            {
                return;
            }
            bubbles.Add(bubble);
            BattleVisualDebugHelper.UpdateHint(bubble, val);
        }
    }

    /// <summary>
    /// Returns a cached list shared with other instances, so callers must not modify it.
    /// </summary>
    private List<Int2> GetCoordsForRangedUnits(int size)
    {
        if (!UnitPath._coordsForRange.ContainsKey(this._range))
        {
            UnitPath._coordsForRange.Add(this._range, new Dictionary<int, List<Int2>>());
        }
        Dictionary<int, List<Int2>> dictionary = UnitPath._coordsForRange[this._range];
        if (!dictionary.ContainsKey(size))
        {
            dictionary.Add(size, this.GetCoordsForRangeAndSize(size));
        }
        return dictionary[size];
    }

    /// <summary>
    /// Collects the offsets around an object's centre that fall inside a disc of radius range +
    /// size/2 + 0.5. For size 3 and range 1: halfSize 1, radius 2.5, radiusSquared 6, and the loop
    /// covers -2..2, so 21 of the 25 cells are kept (the four corners at distance squared 8 are
    /// dropped). For even sizes the loop runs one cell less on the positive side; for size 2 and
    /// range 1 it covers -2..1.
    /// </summary>
    private List<Int2> GetCoordsForRangeAndSize(int size)
    {
        List<Int2> list = new List<Int2>();
        int halfSize = size >> 1;
        double radius = this._range + (double)halfSize + 0.5;
        int radiusSquared = (int)System.Math.Floor(radius * radius);
        int oddSize = size & 1;
        for (int i = -halfSize - this._range; i < halfSize + oddSize + this._range; i++)
        {
            for (int j = -halfSize - this._range; j < halfSize + oddSize + this._range; j++)
            {
                Int2 coord = new Int2(i, j);
                if (!list.Contains(coord))
                {
                    int distanceSquared = i * i + j * j;
                    if (radiusSquared >= distanceSquared)
                    {
                        list.Add(coord);
                    }
                }
            }
        }
        return list;
    }

    /// <summary>
    /// Flying units return 0. Otherwise the multiplier is 40 divided by move time (1000 / speed)
    /// and by dps. For speed 1.0 and dps 10: 40 / 1000 / 10 = 0.004. A zero dps returns 1.
    /// </summary>
    public double GetObjectWeightMultiplier()
    {
        if (this._isFlying)
        {
            return 0.0;
        }
        double moveTime = 1000.0 / this._movementSpeed;
        if (System.Math.Abs(this._dps) <= double.Epsilon || this._dps == 0.0 || System.Math.Abs(moveTime) <= double.Epsilon || moveTime == 0.0)
        {
            return 1.0;
        }
        return 40.0 / moveTime / this._dps;
    }

    /// <summary>
    /// Logs the type grid one row per first-dimension index, with tab-separated cells.
    /// </summary>
    public void RenderOriginalMap()
    {
        StringBuilder stringBuilder = new StringBuilder();
        for (int i = 0; i < this.MapSizeX; i++)
        {
            stringBuilder.Append(System.Environment.NewLine);
            for (int j = 0; j < this.MapSizeY; j++)
            {
                stringBuilder.Append(this.OriginalMap[i, j]);
                stringBuilder.Append("\t");
            }
        }
        fxLog.Debug(this, stringBuilder.ToString());
    }

    /// <summary>
    /// Rebuilds the shared object-cell list from every object list, including any stored under Any.
    /// Walls and objects one cell thin add every cell. Larger objects add only their interior,
    /// without the outer ring: a 3x3 object adds just its centre, and a 4x4 object (offsets -2..1)
    /// adds the inner 2x2.
    /// </summary>
    private void FillMapObjectCoords()
    {
        UnitPath._mapObjectsCoords.Clear();
        foreach (KeyValuePair<MapObjectType, List<MapObject>> pair in this._mapObjectsByType)
        {
            foreach (MapObject mapObject in pair.Value)
            {
                int halfWidth = mapObject.Width >> 1;
                int halfHeight = mapObject.Height >> 1;
                int oddWidth = mapObject.Width & 1;
                int oddHeight = mapObject.Height & 1;
                for (int i = -halfWidth; i < halfWidth + oddWidth; i++)
                {
                    for (int j = -halfHeight; j < halfHeight + oddHeight; j++)
                    {
                        if (pair.Key == MapObjectType.Wall || mapObject.Width <= 1 || mapObject.Height <= 1 || (i != -halfWidth && j != -halfHeight && i != halfWidth + oddWidth - 1 && j != halfHeight + oddHeight - 1))
                        {
                            int x = mapObject.Position.x - this.MapOffset + i;
                            int y = mapObject.Position.y - this.MapOffset + j;
                            UnitPath._mapObjectsCoords.Add(new CoordWeightMapObj
                            {
                                Coord = new Int2(x, y),
                                Object = mapObject
                            });
                        }
                    }
                }
            }
        }
        UnitPath.MapCoordsDirty = false;
    }

    /// <summary>
    /// check is passed unchanged to PathFinderFixed.Start; BuildPaths always passes true.
    /// </summary>
    private void BuildPathMap(bool raiseEvent, bool check = true)
    {
        this._pathFinder.Start(this._wavePoints, check);
        if (raiseEvent)
        {
            this.OnPathChanged();
        }
    }

    /// <summary>
    /// Works only during replays. It decodes each flat grid index into x (masked low bits) and y
    /// (shifted high bits), which relies on the grid width being a power of two. It shows each
    /// active node's F value and each wave point's weight.
    /// </summary>
    public void ShowWave()
    {
        if (MonoSingleton<App>.get.AppState != AppState.Replay)
        {
            return;
        }
        this.clear_bubbles();
        for (int i = 0; i < this.PathFinder.calcGrid.Length; i++)
        {
            if (this.PathFinder.CheckLocationStatus(i))
            {
                ushort posX = (ushort)(i & this.PathFinder.GridXMinus1);
                ushort posY = (ushort)(i >> this.PathFinder.GridYLog2);
                UnitPath.CreateCubeVisualDebug(posX, posY, string.Format("{0}", this.PathFinder.calcGrid[i].F.ToString()), this.MapOffset, this._bubbles, null);
            }
        }
        foreach (CoordWeightMapObj wavePoint in this._wavePoints)
        {
            UnitPath.CreateCubeVisualDebug(wavePoint.Coord.x, wavePoint.Coord.y, wavePoint.Weight.ToString(), this.MapOffset, this._bubbles, null);
        }
    }

    /// <summary>
    /// The finder returns an object key for the position, which is looked up in MapObjects; null
    /// when no object has that key.
    /// </summary>
    public MapObject GetTargetForPosition(Int2 position)
    {
        int targetForPosition = this._pathFinder.GetTargetForPosition(position);
        if (this.MapObjects.ContainsKey(targetForPosition))
        {
            return this.MapObjects[targetForPosition];
        }
        return null;
    }

    /// <summary>
    /// The first call creates the finder with borders converted to local coordinates. Later calls
    /// reuse it, update its flying flag and start a new generation.
    /// </summary>
    private void PathFinderNextGeneration()
    {
        if (this._pathFinder == null)
        {
            this._pathFinder = new PathFinderFixed(this._pathFinderMap, this.MaxWaveDepth, this.MapSizeX, this.MapSizeY, this.OriginalMap, this.OriginalMapObjectsByPosition, this._lowBorder - this.MapOffset, this._highBorder - this.MapOffset, this._isFlying);
        }
        else
        {
            this._pathFinder.SetIsFlying(this._isFlying);
            this._pathFinder.NextGeneration();
        }
    }

    /// <summary>
    /// Returns the first preferred class that names a MapObjectType and still has objects on the
    /// map. If the first entry is not a valid type name, the result is Any even when later entries
    /// would match.
    /// </summary>
    private MapObjectType GetCurrentPriorityType()
    {
        if (this._preferableClasses == null || this._preferableClasses.Length == 0 || !System.Enum.IsDefined(typeof(MapObjectType), this._preferableClasses[0]))
        {
            return MapObjectType.Any;
        }
        for (int i = 0; i < this._preferableClasses.Length; i++)
        {
            if (System.Enum.IsDefined(typeof(MapObjectType), this._preferableClasses[i]))
            {
                MapObjectType mapObjectType = (MapObjectType)System.Enum.Parse(typeof(MapObjectType), this._preferableClasses[i]);
                if (this._mapObjectsByType.ContainsKey(mapObjectType) && this._mapObjectsByType[mapObjectType].Count > 0)
                {
                    return mapObjectType;
                }
            }
        }
        return MapObjectType.Any;
    }

    /// <summary>
    /// Decides between a cheap local update and a full rebuild. resetOnly is true when the object
    /// is not a blocking wall for this unit, both the last and the current priority types are
    /// specific, and the object's type matches neither. In that case only its cells are reset in
    /// the finder and Dirty stays false. Otherwise chicken bots queue destroyed walls, and the map
    /// is marked dirty.
    /// </summary>
    public void ObjectDestroyedHandler(MapObject obj, long time)
    {
        this.CheckForceTarget();
        // Unsubscribing first means each object reports its destruction to this map at most once.
        obj.Destroyed -= new CallbackMapObjectLong(this.ObjectDestroyedHandler);
        MapObjectType objectType = obj.GetObjectType();
        MapObjectType currentPriorityType = this.GetCurrentPriorityType();
        bool resetOnly = (objectType != MapObjectType.Wall || this._isFlying || this._wallsAreWalkable) && (this._lastType != MapObjectType.Any && currentPriorityType != MapObjectType.Any && this._lastType != objectType) && currentPriorityType != objectType;
        if (resetOnly && this._pathFinder != null)
        {
            int halfWidth = obj.Width >> 1;
            int halfHeight = obj.Height >> 1;
            int oddWidth = obj.Width & 1;
            int oddHeight = obj.Height & 1;
            // Uses the same interior-only cell rule as FillMapObjectCoords, but without the wall
            // exception.
            for (int i = -halfWidth; i < halfWidth + oddWidth; i++)
            {
                for (int j = -halfHeight; j < halfHeight + oddHeight; j++)
                {
                    if (obj.Width <= 1 || obj.Height <= 1 || (i != -halfWidth && j != -halfHeight && i != halfWidth + oddWidth - 1 && j != halfHeight + oddHeight - 1))
                    {
                        int x = obj.Position.x - this.MapOffset + i;
                        int y = obj.Position.y - this.MapOffset + j;
                        this._pathFinder.ResetCoord(x, y);
                    }
                }
            }
        }
        if (resetOnly)
        {
            return;
        }
        if (this._isChickenBot && objectType == MapObjectType.Wall)
        {
            this._destroyedWalls.Add(obj);
        }
        this.Dirty = true;
    }

    /// <summary>
    /// Returns the priority-type point nearest to (posX, posY) by Manhattan distance, in local
    /// coordinates. For objects wider than 3 it checks each non-walkable cell of the object.
    /// Smaller objects use their centre. Returns null when no object of the type exists.
    /// </summary>
    private Int2 GetPriorityPoint(int posX, int posY)
    {
        Int2 result = null;
        int minDistance = 2147483647;
        MapObjectType currentPriorityType = this.GetCurrentPriorityType();
        if (!this._mapObjectsByType.ContainsKey(currentPriorityType) || this._mapObjectsByType[currentPriorityType].Count == 0)
        {
            return result;
        }
        foreach (MapObject current in this._mapObjectsByType[currentPriorityType])
        {
            int objX = current.Position.x - this.MapOffset;
            int objY = current.Position.y - this.MapOffset;
            if (current.Width > 3)
            {
                List<Int2> objectCoords = current.GetObjectCoords();
                for (int i = 0; i < objectCoords.Count; i++)
                {
                    int x = objectCoords[i].x - this.MapOffset;
                    int y = objectCoords[i].y - this.MapOffset;
                    if (this.OriginalMap[x, y] != MapObjectType.Walkable)
                    {
                        int distance = System.Math.Abs(x - posX) + System.Math.Abs(y - posY);
                        if (minDistance > distance)
                        {
                            result = new Int2(x, y);
                            minDistance = distance;
                        }
                    }
                }
            }
            else
            {
                int distance = System.Math.Abs(objX - posX) + System.Math.Abs(objY - posY);
                if (minDistance > distance)
                {
                    result = new Int2(objX, objY);
                    minDistance = distance;
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Takes world coordinates and asks the finder whether the node at that cell was reached by the
    /// current wave.
    /// </summary>
    public bool IsPositionWithinTheLastWave(Int2 position)
    {
        int x = position.x - this.MapOffset;
        int y = position.y - this.MapOffset;
        PathFinderNode node = this._pathFinder.GetNode(x, y);
        return this._pathFinder.CheckNodeStatus(node);
    }

    /// <summary>
    /// Converts world coordinates to array indices without a bounds check; use GetPointType for
    /// positions that may fall off the map.
    /// </summary>
    public MapObjectType PositionType(int x, int y)
    {
        int mapX = x - this.MapOffset;
        int mapY = y - this.MapOffset;
        return this.OriginalMap[mapX, mapY];
    }

    public bool IsWallOrWalkable(Int2 pos)
    {
        return this.IsWallOrWalkable(pos.x, pos.y);
    }

    public bool IsWallOrWalkable(int x, int y)
    {
        MapObjectType mapObjectType = this.PositionType(x, y);
        return mapObjectType == MapObjectType.Wall || UnitPath.WalkableType(mapObjectType);
    }

    /// <summary>
    /// Reads the wave path from the world position. When it is empty, the method targets the forced
    /// priority point or the nearest priority object. It then tries A* on the map registered under
    /// 100000, and if that also fails it lays a straight line. The returned bool reflects only the
    /// wave lookup. The A* and straight-line steps both produce local coordinates, so one AddOffset
    /// at the end converts the whole path to world space.
    /// </summary>
    public bool GetPath(Int2 position, List<Int2> path)
    {
        bool result = true;
        int x = position.x - this.MapOffset;
        int y = position.y - this.MapOffset;
        result = this._pathFinder.GetPathFromPosition(x, y, path);
        if (path.Count == 0)
        {
            Int2 target = null;
            if (this._priorityPoint != null)
            {
                target = new Int2(this._priorityPoint);
            }
            else
            {
                target = this.GetPriorityPoint(x, y);
            }
            if (target != null)
            {
                // The A* call takes world coordinates, so the offset is added here and removed
                // again before the straight-line fallback.
                target.x += this.MapOffset;
                target.y += this.MapOffset;
                UnitPath.GetPathMap(100000).GetPathBetweenTwoPoints(position, target, path, this._isFlying, this._wallsAreWalkable, false, null, this.GetObjectWeightMultiplier(), this._wallsWeight);
                if (path.Count == 0)
                {
                    this.SubtractOffset(target);
                    UnitPath.AddStraightPathToDestination(x, y, target.x, target.y, path, 2147483647);
                }
            }
        }
        // On stage builds only, debug drawing runs before AddOffset, so show_path receives local
        // coordinates.
        if (Feature.IsItStage())
        {
            Dictionary<string, object> dictionary = LibProcessor.GetConfigAllUnitsByCode(this._code);
            if (dictionary == null)
            {
                dictionary = LibProcessor.GetConfigHeroByCode(this._code);
            }
            if (dictionary != null)
            {
                int classId = (int)DictionaryUtils.GetValueOrDefault<string, object>(dictionary, "class_id", 0);
                if (BattleVisualDebugHelper.PathEnabledForUnit(classId))
                {
                    this.show_path(path);
                }
                else
                {
                    this.clear_visual_debug();
                }
            }
        }
        this.AddOffset(path);
        return result;
    }

    private void SubtractOffset(Int2 pos)
    {
        pos.x -= this.MapOffset;
        pos.y -= this.MapOffset;
    }

    /// <summary>
    /// Changes the Int2 elements in place, so the caller's path entries become world coordinates.
    /// </summary>
    public void AddOffset(List<Int2> path)
    {
        if (path == null)
        {
            return;
        }
        for (int i = 0; i < path.Count; i++)
        {
            path[i].x += this.MapOffset;
            path[i].y += this.MapOffset;
        }
    }

    /// <summary>
    /// Types a ground unit may stand on; IsWallOrWalkable adds Wall to this set.
    /// </summary>
    public static bool WalkableType(MapObjectType type)
    {
        return type == MapObjectType.Walkable || type == MapObjectType.Obstacle || type == MapObjectType.Decor || type == MapObjectType.Statue || type == MapObjectType.MilitaryBase || type == MapObjectType.Bomb;
    }

    /// <summary>
    /// Appends up to maxLength steps that leave out the start and move diagonally until one axis
    /// reaches the destination, then move straight. From (0,0) to (3,1): length 3, giving (1,1),
    /// (2,1), (3,1). Equal start and destination add nothing.
    /// </summary>
    public static void AddStraightPathToDestination(int startX, int startY, int destX, int destY, List<Int2> path, int maxLength = 2147483647)
    {
        int distanceX = System.Math.Abs(destX - startX);
        int stepX = System.Math.Sign(destX - startX);
        int distanceY = System.Math.Abs(destY - startY);
        int stepY = System.Math.Sign(destY - startY);
        int x = startX;
        int y = startY;
        int length = System.Math.Min(System.Math.Max(distanceX, distanceY), maxLength);
        for (int i = 1; i < length + 1; i++)
        {
            x = ((x != destX) ? (startX + i * stepX) : destX);
            y = ((y != destY) ? (startY + i * stepY) : destY);
            path.Add(new Int2(x, y));
        }
    }

    /// <summary>
    /// Overwrites this map's flying and wall settings with the caller's values, so a shared map
    /// takes the settings of its latest caller. It refills the shared object cells when this map is
    /// dirty and runs a single-target search from start to end. The elapsed real time is reported
    /// to FpsCounter.
    /// </summary>
    public void GetPathBetweenTwoPoints(Int2 start, Int2 end, List<Int2> path, bool isFlying, bool wallsAreWalkable, bool addOffset = true, MapObject endObj = null, double weightMultiplier = 1000.0, int wallsWeight = 0)
    {
        this._wallsAreWalkable = wallsAreWalkable;
        this._isFlying = isFlying;
        this._wallsWeight = wallsWeight;
        float realtimeSinceStartup = Time.realtimeSinceStartup;
        this.PathFinderNextGeneration();
        if (this.Dirty)
        {
            this.FillMapObjectCoords();
            this.Dirty = false;
        }
        this.SetupPathfinderMapForAStar(weightMultiplier);
        Int2 startPoint = new Int2(start.x - this.MapOffset, start.y - this.MapOffset);
        Int2 endPoint = new Int2(end.x - this.MapOffset, end.y - this.MapOffset);
        this._pathFinder.StartSimple(startPoint, endPoint, endObj);
        this._pathFinder.GetPathFromPosition(startPoint.x, startPoint.y, path);
        if (addOffset)
        {
            this.AddOffset(path);
        }
        FpsCounter.Add(Time.realtimeSinceStartup - realtimeSinceStartup);
    }

    /// <summary>
    /// Replaces the wave points with one point at the given cell and no object.
    /// </summary>
    private void CreateWavePointAStar(Int2 end)
    {
        this._wavePoints.Clear();
        this._wavePoints.Add(new CoordWeightMapObj
        {
            Coord = end
        });
    }

    private void SetupPathfinderMapForAStar(double weightMultiplier)
    {
        this._pathFinder.SetupMap(UnitPath._mapObjectsCoords, weightMultiplier, this._wallsAreWalkable, this._wallsWeight);
    }

    /// <summary>
    /// Shows F/G values for every active node of the current finder as debug bubbles.
    /// </summary>
    internal void debug()
    {
        this.clear_bubbles();
        for (int i = 0; i < this.MapSizeX; i++)
        {
            for (int j = 0; j < this.MapSizeY; j++)
            {
                int location = this.PathFinder.Location(i, j);
                if (this.PathFinder.CheckLocationStatus(location))
                {
                    UnitPath.CreateCubeVisualDebug(i, j, string.Format("{0}/{1}", this.PathFinder.calcGrid[location].F.ToString(), this.PathFinder.calcGrid[location].G.ToString()), this.MapOffset, this._bubbles, null);
                }
            }
        }
    }

    /// <summary>
    /// Returns every bubble to the object pool before clearing the list, so they are reused rather
    /// than destroyed.
    /// </summary>
    private void clear_bubbles()
    {
        for (int i = 0; i < this._bubbles.Count; i++)
        {
            UnityEngine.GameObject go = this._bubbles[i];
            ObjectsPool.instance.disable_obj(go, "800002", "1", ObjectPrefabType.Bubble, false);
        }
        this._bubbles.Clear();
    }

    private void clear_cubes()
    {
        for (int i = 0; i < this._pathCubes.Count; i++)
        {
            UnityEngine.GameObject go = this._pathCubes[i];
            BattleVisualDebugHelper.ReleaseDefaultCube(go);
        }
        this._pathCubes.Clear();
    }

    /// <summary>
    /// Expects local coordinates. If the first point was not reached by this map's wave, the path
    /// came from the fallback search, so the values are read from the finder of the map registered
    /// under 100000.
    /// </summary>
    internal void show_path(List<Int2> path)
    {
        this.clear_visual_debug();
        PathFinderFixed pathFinderFixed = this.PathFinder;
        if (path.Count > 0)
        {
            Int2 start = new Int2(path[0]);
            start.x += this.MapOffset;
            start.y += this.MapOffset;
            if (path.Count > 0 && !this.IsPositionWithinTheLastWave(start))
            {
                pathFinderFixed = UnitPath.GetPathMap(100000).PathFinder;
            }
        }
        for (int i = 0; i < path.Count; i++)
        {
            int location = pathFinderFixed.Location(path[i].x, path[i].y);
            UnitPath.CreateCubeVisualDebug(path[i].x, path[i].y, string.Format("{0}/{1}", pathFinderFixed.calcGrid[location].G.ToString(), pathFinderFixed.calcGrid[location].F.ToString()), this.MapOffset, this._bubbles, this._pathCubes);
        }
    }

    private void clear_visual_debug()
    {
        this.clear_cubes();
        this.clear_bubbles();
    }

    /// <summary>
    /// Positions off the grid report Closed instead of throwing.
    /// </summary>
    internal MapObjectType GetPointType(Int2 point)
    {
        int x = point.x - this.MapOffset;
        int y = point.y - this.MapOffset;
        if (this.OutBoundsForOriginalMap(x, y))
        {
            return MapObjectType.Closed;
        }
        return this.OriginalMap[x, y];
    }

    /// <summary>
    /// Checks both x and y against the bounds of the first array dimension.
    /// </summary>
    public bool OutBoundsForOriginalMap(int x, int y)
    {
        int lowerBound = this.OriginalMap.GetLowerBound(0);
        int upperBound = this.OriginalMap.GetUpperBound(0);
        return x < lowerBound || x > upperBound || y < lowerBound || y > upperBound;
    }

    internal void UnsubscribeToDestroyed(MapObject mapObject)
    {
        mapObject.Destroyed -= new CallbackMapObjectLong(this.ObjectDestroyedHandler);
    }

    /// <summary>
    /// Stores the target and its position in local coordinates, and marks the map dirty so the next
    /// BuildPaths seeds waves only around this target.
    /// </summary>
    internal void SetForceTargetAndPriorityPoint(MapObject target)
    {
        this.Dirty = true;
        this._priorityPoint = new Int2(target.Position);
        this.SubtractOffset(this._priorityPoint);
        this._forceTarget = target;
    }

    /// <summary>
    /// Called on every destruction event; drops the forced target once it can no longer be
    /// targeted.
    /// </summary>
    private void CheckForceTarget()
    {
        if (this._forceTarget == null || this._forceTarget.CanBeTarget())
        {
            return;
        }
        this.ResetForcedTarget();
    }

    /// <summary>
    /// Clears both the forced target and the priority point, and forces a rebuild toward the normal
    /// priority type.
    /// </summary>
    internal void ResetForcedTarget()
    {
        this.Dirty = true;
        this._forceTarget = null;
        this._priorityPoint = null;
    }

    /// <summary>
    /// Returns false for a null position or one off the grid; otherwise it compares the cell's
    /// type.
    /// </summary>
    internal bool IsPositionOfType(Int2 pos, MapObjectType type)
    {
        if (pos == null)
        {
            return false;
        }
        int x = pos.x - this.MapOffset;
        int y = pos.y - this.MapOffset;
        return !this.OutBoundsForOriginalMap(x, y) && this.OriginalMap[x, y] == type;
    }
}
