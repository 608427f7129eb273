/*
 * Runs a weighted wave search over a flat array of PathFinderNode records, where each cell holds a
 * cost G, an estimate F, a parent PX/PY, a status and a radius. Status values are stamped with a
 * generation, so NextGeneration has to come before SetupMap and before the search of the same run.
 * Start floods outward from many origins, while StartSimple searches from a target back toward a
 * single start. FindNext expands one popped cell into its eight neighbours, and the queue ranks
 * cells by F through a comparer over the same array. Afterwards, GetPathFromPosition follows
 * parent links back to an origin.
 */
using System.Collections;
using System.Text;
using System;
using System.Collections.Generic;

public class PathFinderFixed 
{
	/// <summary>
	/// This is a lazy cache of sqrt(dx*dx+dy*dy)*100 for offsets below 10. A zero entry means the
	/// value has not been computed yet.
	/// </summary>
	private static int[,] SquareRootsTable = new int[10, 10];
	/// <summary>
	/// The first four entries are orthogonal steps and the last four are diagonal. Index checks
	/// against DIAGONAL_DIRECTION_ID rely on this order.
	/// </summary>
	public static sbyte[,] Directions = new sbyte[,] 
	{
		{0, -1}, {1, 0}, {0, 1}, {-1, 0}, { 1, -1 }, { 1, 1 }, { -1, 1 }, { -1, -1 }
	};
	/// <summary>
	/// This is the diagonal step cost. Against the orthogonal cost of 40, the ratio 56/40 = 1.4
	/// approximates the square root of two.
	/// </summary>
	private const int _squareRoot = 56;
	private PathFinderNode[] _calcGrid;
	
	/// <summary>
	/// The wave stops once more than this many cells have been closed in one generation.
	/// </summary>
	private int _searchLimit = 50000;
	/// <summary>
	/// NextGeneration raises both values by 2. Statuses left by earlier runs then fall below
	/// _openedNodeValue and count as outside the wave, without clearing the grid. For example,
	/// after one call the values are 3 and 4, and an old closed status of 2 reads as fresh.
	/// </summary>
	private int _openedNodeValue = 1;
	private int _closedNodeValue = 2;
	private const int DIAGONAL_DIRECTION_ID = 3;
	private PriorityQueueB<int> _open;
	private int _notInWaveNodeValue = 0;
	private bool _completed = false;
	private int _newLocation;
	private ushort _locationX;
	private ushort _locationY;
	private ushort _newLocationX;
	private ushort _newLocationY;
	private int _closedNodes;
	
	public int OpenedNodeValue {
		get {
			return _openedNodeValue;
		}
	}
	
	public int ClosedNodeValue {
		get {
			return _closedNodeValue;
		}
	}

	public ushort GridXMinus1
	{
		get
		{
			return _gridXMinus1;
		}
	}

	public ushort GridYLog2
	{
		get
		{
			return _gridYLog2;
		}
	}
	private ushort _gridX;
	private ushort _gridY;
	public int _lowBorder;
	public int _highBorder;
	private ushort _gridXMinus1;
	private ushort _gridYLog2;
	private int _newG;
	private MapObjectType[,] OriginalMap;
	private MapObject[,] OriginalMapObjectsByPosition;
	private int _maxWaveRadius = int.MaxValue;
	private bool _isFlying = false;
	bool _useDoubleRadius = false;
	
	/// <summary>
	/// This weight applies to occupied non-wall cells when the builder flag is set and objects are
	/// not ignored.
	/// </summary>
	public const int BIG_WEIGHT = 100000;
	public PathFinderNode[] calcGrid {
		get 
		{
			return _calcGrid;
		}
	}

	public PathFinderFixed(PathFinderNode[] calcGrid, int maxWaveRaidus, int gridX, int gridY, MapObjectType[,] originalMap,
		MapObject[,] originalMapObjectsByPosition, int lowBorder, int highBorder, bool isFlying)
	{
		if (calcGrid == null)
		{
			throw new System.Exception("calcGrid == null");
		}

		_isBuilder = MonoSingleton<App>.get.BuilderOrVisit();
		_lowBorder = lowBorder;
		_highBorder = highBorder;
		_isFlying = isFlying;
		OriginalMap = originalMap;
		OriginalMapObjectsByPosition = originalMapObjectsByPosition;
		
		_gridX = (ushort)gridX;
		_gridY = (ushort)gridY;
		_gridXMinus1 = (ushort)(_gridX - 1);
		// Cells are addressed as (y << _gridYLog2) + x and decoded with & _gridXMinus1 and >>
		// _gridYLog2. The two only agree when gridX is a power of two equal to 1 << _gridYLog2.
		_gridYLog2 = (ushort)System.Math.Log(_gridY, 2);
		
		_calcGrid = calcGrid;
		_maxWaveRadius = maxWaveRaidus;
		
		_completed = false;
		_open = new PriorityQueueB<int>(new NodeMatrixComparer(_calcGrid));
	}
	
	public void UseDoubleWaveRadius()
	{
		_useDoubleRadius = true;
	}
	
	public void NextGeneration()
	{
		_closedNodes = 0;
		_openedNodeValue += 2;
		_closedNodeValue += 2;
		_open.Clear();
		_completed = false;
	}
	
	/// <summary>
	/// An origin is its own parent. GetPathFromPosition stops at such a cell, and the ObjId stored
	/// here is what GetTargetForPosition reports for every cell this wave reaches.
	/// </summary>
	private void BeginWave(CoordWeightMapObj point, bool check)
	{
		int loc = Location(point.Coord);
		// if cell is occupied, skip planting new wave
		if (check && _calcGrid[loc].Occupied)
		{
			if (CheckLocationStatus(loc)) // if active wave on the cell, skip planting
			{
				return;
			}
		}
		_calcGrid[loc].StartPoint = true;
		_calcGrid[loc].PX = (ushort)point.Coord.x;
		_calcGrid[loc].PY = (ushort)point.Coord.y;
		_calcGrid[loc].G = point.Weight;
		_calcGrid[loc].Status = OpenedNodeValue;
		_calcGrid[loc].ObjId = point.Object == null ? 0 : point.Object.ObjectId;
		_calcGrid[loc].Radius = 0;
		_open.Push(loc);
	}
	
	private int Location(Int2 point)
	{
		return (point.y << _gridYLog2) + point.x;
	}

	public int Location(int x, int y)
	{
		return (y << _gridYLog2) + x;
	}
	
	/// <summary>
	/// The search runs until the queue empties or the search limit sets _completed. The
	/// double-radius flag is cleared afterwards, so UseDoubleWaveRadius affects only one run.
	/// </summary>
	public void Start(List<CoordWeightMapObj> startPoints, bool check)
	{
		for(int p = 0; p < startPoints.Count; p++)
		{
			BeginWave(startPoints[p], check);
		}
		while (!_completed)
		{
			if (_open.Count == 0)
			{
				_completed = true;
			}
			else
			{

				FindNext(_open.Pop());
			}
		}
		_useDoubleRadius = false;
	}

	private bool inited = true;
	public void StartSimple(Int2 start, Int2 end, MapObject endObj = null)
	{
		int location;
		int startLoc = Location(start);
		// The wave starts at the target and passes start to FindNext as the goal. When it
		// finishes, the parent links from start lead toward end.
		BeginWave(new CoordWeightMapObj() { Coord = end, Object = endObj }, false);
		int processedNodes = 0;
		while (!_completed)
		{
			if (_open.Count == 0)
			{
				_completed = true;
			}
			else
			{
				location = _open.Pop();
				if (!inited && !_isBuilder)
				{
					UnitPath.CreateCubeVisualDebug((ushort)(location & _gridXMinus1), (ushort)(location >> _gridYLog2),
						string.Format("{0} / {1}", _calcGrid[location].F, calcGrid[location].G), MapView.MapOffset, null, null);
				}
				// The search stops as soon as the start cell is popped. Cells still queued keep
				// their values for this generation.
				if (location == startLoc)
				{
					_completed = true;
				}
				else
				{
					processedNodes++;
					FindNext(location, start);
				}
			}
		}
		if (!inited && !_isBuilder)
		{
			ObjectsPool.instance.request_obj_instance("7777777", "1", new UnityEngine.Vector3(start.x + MapView.MapOffset + 0.5f, 0f,
				start.y + MapView.MapOffset + 0.5f), UnityEngine.Quaternion.identity, ObjectPrefabType.MapObject);
			ObjectsPool.instance.request_obj_instance("7777777", "1", new UnityEngine.Vector3(end.x + MapView.MapOffset + 0.5f, 0f,
				end.y + MapView.MapOffset + 0.5f), UnityEngine.Quaternion.identity, ObjectPrefabType.MapObject);
		}
		if (!_isBuilder)
		{
			inited = true;
		}
		FpsCounter.AddCounter(processedNodes);
		_useDoubleRadius = false;
	}
	
	/// <summary>
	/// Returns the distance in hundredths of a cell. Beyond the cached table it uses the shift sum
	/// (246*max + 102*min) &gt;&gt; 8, about 0.96*max + 0.40*min. For example, dx 20 and dy 10 give
	/// 5940 &gt;&gt; 8 = 23, so the result is 2300, against an exact 2236.
	/// </summary>
	private int ApproxDistance(int dx, int dy)
	{
		if (dx == 0 && dy == 0)
		{
			return 0;
		}
		if (dx < 0)
		{
			dx = -dx;
		}
		if (dy < 0)
		{
			dy = -dy;
		}
		if (dx < 10 && dy < 10)
		{
			// The offsets are ordered so that each pair is cached under a single [min, max] slot.
			if (dx > dy)
			{
				int slot = dx;
				dx = dy;
				dy = slot;
			}
			int res = SquareRootsTable[dx, dy];
			if (res == 0)
			{
				res = (int)(UnityEngine.Mathf.Sqrt(dx*dx+dy*dy) * 100);
				SquareRootsTable[dx, dy] = res;
			}
			return res;
		}
		int minD, maxD;
		if(dx<dy)
		{
			minD = dx;
			maxD = dy;
		}
		else
		{
			minD = dy;
			maxD = dx;
		}
		return  ((maxD << 8) + (maxD << 3) - (maxD << 4) - (maxD << 1) + (minD << 7) - (minD << 5) + 
		         (minD << 3) - (minD << 1)>> 8) * 100;
	}
	
	/// <summary>
	/// Expands one popped cell. Its neighbours get a new G, F, parent and radius whenever the new
	/// path is cheaper or they belong to an older generation. The cell itself is then closed. When
	/// end is given, F adds the estimated distance to end.
	/// </summary>
	private bool FindNext(int location, Int2 end = null)
	{
		var border = _maxWaveRadius;
		if ( _useDoubleRadius)
		{
			border *= 2;
		}
		// The same cell can sit in the queue more than once. Later copies are dropped here because
		// the cell is already closed. Open cells beyond the radius limit are left unexpanded; for
		// example, with a limit of 400, a cell at radius 440 is reached but does not spread
		// further.
		if (_calcGrid[location].Status == _closedNodeValue || ((_calcGrid[location].Status == _openedNodeValue) 
		       && (_calcGrid[location].Radius > border)))
		{
			return false;
		}
		_locationX = (ushort)(location & _gridXMinus1);
		_locationY = (ushort)(location >> _gridYLog2);
		if (OriginalMap[_locationX, _locationY] == MapObjectType.Closed)
		{
			return false;
		}
		
		if (_closedNodes > _searchLimit)
		{
			_completed = true;
			return false;
		}
		for(int i = 0; i < 8; i++)
		{
			_newLocationX = (ushort)(_locationX + Directions[i, 0]);
			_newLocationY = (ushort)(_locationY + Directions[i, 1]);
			// Casting a negative coordinate to ushort wraps it to 65535. The upper-border test
			// therefore also rejects steps off the low edge.
			if (_newLocationX < _lowBorder || _newLocationX >= _highBorder || _newLocationY < _lowBorder || _newLocationY >= _highBorder)
			{
				continue;
			}
			
			// For a walking search, a neighbour other than the goal is entered only if its type is
			// walkable, it is a wall, or no object stands there. The goal cell is exempt from this
			// check.
			bool wallAndNotStart = OriginalMap[_newLocationX, _newLocationY] == MapObjectType.Wall;
			// end points is allways walkable
			if ((end == null) || ((end.x - _newLocationX != 0) || (end.y - _newLocationY != 0)))
			{
				if (!_isFlying)
				{
					var wayIn = UnitPath.WalkableType(OriginalMap[_newLocationX, _newLocationY]) || wallAndNotStart ||
					            OriginalMapObjectsByPosition[_newLocationX, _newLocationY] == null;
					if (!wayIn)
					{
						continue;
					}
				}
				
			}
			_newLocation = (_newLocationY << _gridYLog2) + _newLocationX;
			if (_newLocationX >= _gridX || _newLocationY >= _gridY)
			{
				continue;
			}
			bool notInWave = CheckLocationStatus(_newLocation);
			// The occupied weight is charged only while the cell's status belongs to the current
			// generation, as SetupMap leaves it.
			int stepCost =_calcGrid[_newLocation].Occupied && notInWave ? (_calcGrid[_newLocation].OccupiedWeight) : 0;
			// WALLS FIX
			if (wallAndNotStart && _wallsWeight > 0)
			{
				stepCost += _wallsWeight;
			}
			// DIAGONALS FIX
			if (i > DIAGONAL_DIRECTION_ID)
			{
				if (!_isFlying)
				{
					if (OriginalMapObjectsByPosition[_newLocationX, _newLocationY] != null)
					{
						stepCost += _squareRoot;
					}
				}
				// Diagonal steps onto a cell holding an object cost an extra 56 when walking, on
				// top of the occupied and wall weights.
				_newG = _calcGrid[location].G + (stepCost + _squareRoot);
			}
			else
			{
				_newG = _calcGrid[location].G + (stepCost + 40);
			}
			// A negative total means the integer sum has overflowed, and the search throws rather
			// than store a wrapped cost.
			if (_newG < 0)
			{
				throw new System.Exception();
			}
			// A current-generation neighbour is only rewritten when the new cost is strictly
			// lower. Occupied cells start at int.MaxValue, so the first arrival always wins.
			if (notInWave && calcGrid[_newLocation].G <= _newG)
			{
				continue;
			}
			_calcGrid[_newLocation].PX = _locationX;
			_calcGrid[_newLocation].PY = _locationY;
			_calcGrid[_newLocation].G = _newG;
			int dx = end == null ? 0 : (_newLocationX - end.x);
			int dy = end == null ? 0 : (_newLocationY - end.y);
			_calcGrid[_newLocation].F = ApproxDistance(dx, dy) + _newG;
			_calcGrid[_newLocation].Status = _openedNodeValue;
			// The radius accumulates 40 or 56 per step, like G but without weights. The radius
			// limit therefore measures step distance only.
			_calcGrid[_newLocation].Radius = i > 3 ? _calcGrid[location].Radius + _squareRoot : _calcGrid[location].Radius + 40;
			_open.Push(_newLocation);
		}
		_closedNodes++;
		_calcGrid[location].Status = _closedNodeValue;
		return true;
	}
	
	public bool CheckLocationStatus(int newLocation)
	{
		return CheckNodeStatus(_calcGrid[newLocation]);
	}

	public bool CheckNodeStatus(PathFinderNode node)
	{
		// This is true for both open and closed cells of the current generation, since the closed
		// value is always the open value plus one.
		return node.Status >= _openedNodeValue;
	}
	
	private int _wallsWeight;
	/// <summary>
	/// Marks each live object's cell as occupied, with an entry cost and current-generation status.
	/// A zero multiplier ignores objects, giving weight 0, and makes walls walkable. Otherwise the
	/// cost is min(HP * multiplier, 300), except for builder non-walls, which keep BIG_WEIGHT. For
	/// example, HP 500 at 0.5 costs 250, and HP 1000 at 0.5 is capped at 300.
	/// </summary>
	public void SetupMap(List<CoordWeightMapObj> mapObjectsCoords, double weightMultiplier, bool wallsAreWalkable, int wallsWeight)
	{
		bool ignoreObjects = Math.Abs(weightMultiplier) <= double.Epsilon || weightMultiplier == 0;
		bool wallsAreWlk = wallsAreWalkable || ignoreObjects;
		_wallsWeight = wallsWeight;
		for (int i = 0; i < mapObjectsCoords.Count; i++)
		{
			CoordWeightMapObj mapObjectCoord = mapObjectsCoords[i];
			int loc = Location(mapObjectCoord.Coord);
			// if wall
			bool isWall = mapObjectCoord.Object.GetObjectType() == MapObjectType.Wall;
			if (!mapObjectCoord.Object.IsDestroyed && !(isWall && wallsAreWlk))
			{
				// walled cellsCost = mapObject.HP
				int weight = BIG_WEIGHT;
				if (ignoreObjects)
				{
					weight = 0;
				}
				else if (!_isBuilder || isWall)
				{
					weight = (int) System.Math.Min(mapObjectCoord.Object.HP * weightMultiplier, 300);
				}
				_calcGrid[loc].OccupiedWeight = weight;
				_calcGrid[loc].G =  int.MaxValue;
				_calcGrid[loc].Status = OpenedNodeValue;
				// The cell is made its own parent so that paths traced back through the parent
				// links end at the object.
				_calcGrid[loc].PX = (ushort)mapObjectCoord.Coord.x;
				_calcGrid[loc].PY = (ushort)mapObjectCoord.Coord.y;
				_calcGrid[loc].ObjId = mapObjectCoord.Object.ObjectId;
				_calcGrid[loc].Radius = 0;
				_calcGrid[loc].Occupied = true;
				_calcGrid[loc].StartPoint = false;
			}
			else
			{
				_calcGrid[loc].Occupied = false;
			}
		}
	}
	private bool _isBuilder = false;
	
	public void RenderPathfinderMap()
	{
		StringBuilder b = new StringBuilder();
		// Each output line lists one x column across all y values. It prints G for
		// current-generation cells and an asterisk for the rest.
		for(int x = 0; x < _gridX; x++)
		{
			b.Append(Environment.NewLine);
			for(int y = 0; y < _gridY; y++)
			{
				if (CheckLocationStatus((y<<_gridYLog2) + x))
				{
					b.Append(_calcGrid[(y<<_gridYLog2) + x].G);
				}
				else
				{
					b.Append("*");
				}
				b.Append("\t");
			}
		}
		fxLog.Debug(this, b.ToString());
	}
	
	public int GetTargetForPosition(Int2 position)
	{
		int location = (position.y << _gridYLog2) + position.x;
		return _calcGrid[location].ObjId;
	}
	
	/// <summary>
	/// Returns true and leaves path untouched when the cell was not reached in this generation.
	/// Otherwise it fills path with each parent up to and including the origin, leaving out the
	/// starting cell. For example, with parents (2,2)→(3,2)→(4,2)→self, the path is [(3,2),(4,2)].
	/// </summary>
	public bool GetPathFromPosition(int posX, int posY, List<Int2> path)
	{
		PathFinderNode node = GetNode(posX, posY);
		if(!CheckNodeStatus(node))
		{
			return true;
		}
		path.Clear();
		if(node.PX == posX && node.PY == posY)
		{
			path.Add(new Int2(posX, posY));
		}
		else
		{
			while(node.PX != posX || node.PY != posY)
			{
				posX = node.PX;
				posY = node.PY;
				path.Add(new Int2(posX, posY));
				node = _calcGrid[Location(posX, posY)];
			}
		}
		return false;
	}
	
	public PathFinderNode GetNode(int posX, int posY)
	{
		return _calcGrid[Location(posX, posY)];
	}

	internal void ResetCoord(int x, int y)
	{
		int location = Location(x, y);
		_calcGrid[location].Occupied = false;
		// Status 0 is below every opened value, since those start at 1 and only grow, so the cell
		// reads as outside every wave.
		_calcGrid[location].Status = _notInWaveNodeValue;
	}

	internal void SetIsFlying(bool isFlying)
	{
		_isFlying = isFlying;
	}

	internal class NodeMatrixComparer : IComparer<int>
	{
		private PathFinderNode[] mMatrix;
		
		public NodeMatrixComparer(PathFinderNode[] matrix) 
		{
			mMatrix = matrix;
		}
		
		/// <summary>
		/// Orders queued locations by their current F, read live from the shared grid array.
		/// </summary>
		public int Compare(int a, int b) 
		{
			if(mMatrix[a].F > mMatrix[b].F) return 1;
			else if(mMatrix[a].F < mMatrix[b].F) return -1;
			return 0; 
		}
	}
}
