/*
 * Colours grid cells to tell the open outside of a walled area from its inside. InitialFillMap
 * floods Red from the low-border corner and Orange from each object listed under
 * MapObjectType.Any. Walls met by the outside wave turn Black, and a white wall with only
 * inside-coloured neighbours turns Orange. Where an Orange or Yellow wave runs into Red or Yellow
 * cells, it carries on as Yellow for a few steps and marks a border band. WaveFromDestroyedWall
 * recolours the cell left by a removed wall, and GetMinMaxDifferenceAroundLocation turns the
 * colours around a cell into a weight.
 */
using System.Collections.Generic;

public class PathFinderWalls
{
	private const int MAX_YELLOW_WAVE_DEPTH = 3;
	public const int YELLOW_WEIGHT = 100;     // NEVER DEV-153, DO NOT CHANGE!!!
	public NodeColor[,] _grid;
	private MapObjectType[,] OriginalMap;
	Dictionary<MapObjectType, List<MapObject>> _mapObjectsByType;
	private int _lowBorder;
	private int _highBorder;
	private int _mapOffset;
	public PathFinderWalls(MapObjectType[,] originalMap,
	                       Dictionary<MapObjectType, List<MapObject>> mapObjectsByType, int mapSize, int mapOffset, int lowBorder, int highBorder)
	{
		_lowBorder = lowBorder;
		_highBorder = highBorder;
		_mapOffset = mapOffset;
		OriginalMap = originalMap;
		_mapObjectsByType = mapObjectsByType;
		_grid = new NodeColor[mapSize, mapSize];
	}
	
	public void InitialFillMap()
	{
		ProcessCell(_lowBorder, _lowBorder, NodeColor.Red, 0);
		if (_mapObjectsByType.ContainsKey(MapObjectType.Any))
		{
			for (int i = 0; i < _mapObjectsByType[MapObjectType.Any].Count; i++)
			{
				MapObject mObject = _mapObjectsByType[MapObjectType.Any][i];
				// Object positions are stored with the map offset included, so it is subtracted to
				// get grid indices.
				ProcessCell(mObject.Position.x - _mapOffset, mObject.Position.y - _mapOffset, NodeColor.Orange, 0);
			}
		}
	}
	
	/// <summary>
	/// The freed cell joins the inside as Orange only if every in-bounds neighbour is already
	/// Orange, Black or White. Otherwise it opens onto the outside and starts a Red wave from
	/// there.
	/// </summary>
	public void WaveFromDestroyedWall(int x, int y)
	{
		_grid[x, y] = NodeColor.White;
		bool allsAreInside = true;
		for (int i = 0; i < 8; i++)
		{
			int newX = x + PathFinderFixed.Directions[i, 0];
			int newY = y + PathFinderFixed.Directions[i, 1];
			if (newX < _lowBorder || newX >= _highBorder || newY < _lowBorder || newY >= _highBorder)
			{
				continue;
			}
			if (_grid[newX, newY] != NodeColor.Orange && _grid[newX, newY] != NodeColor.Black && _grid[newX, newY] != NodeColor.White)
			{
				allsAreInside = false;
				break;
			}
		}
		if (allsAreInside)
		{
			_grid[x, y] = NodeColor.Orange;
		}
		else
		{
			ProcessCell(x, y, NodeColor.Red, 0);
		}
	}
	
	private void ProcessCell(int startX, int startY, NodeColor color, int depth)
	{
		// Depth counts steps from the cell where the recursive chain began. A wave that turns
		// Yellow therefore spreads only while it stays within three steps of that origin.
		if (color == NodeColor.Yellow && depth > MAX_YELLOW_WAVE_DEPTH)
		{
			return;
		}
		NodeColor targetCell = _grid[startX, startY];
		
		// black wall
		if (targetCell == NodeColor.Black)
		{
			return;
		}
		if (CheckOrangeWallAndRedWave(startX, startY, color))
		{
			return;
		}
		// When this holds, the cell is a wall: a non-Orange wave has blackened it, or an Orange
		// wave has taken it in. Either way the wave continues only into adjacent walls, so a whole
		// connected wall line changes colour together.
		if (CheckOrangeWall(startX, startY, color))
		{
			for (int i = 0; i < 8; i++)
			{
				int newX = startX + PathFinderFixed.Directions[i, 0];
				int newY = startY + PathFinderFixed.Directions[i, 1];
				if (newX < _lowBorder || newX >= _highBorder || newY < _lowBorder || newY >= _highBorder ||
				    OriginalMap[newX, newY] != MapObjectType.Wall)
				{
					continue;
				}
				ProcessCell(newX, newY, color, depth + 1);
			}
			return;
		}
		// if in cell STRONGER value -> return
		if ((color == NodeColor.Red) && (targetCell == NodeColor.Yellow))
		{
			return;
		}
		// if target node against rules
		if ((targetCell == NodeColor.Red || targetCell == NodeColor.Yellow)  && 
		    (color == NodeColor.Orange || color == NodeColor.Yellow))
		{
			color = NodeColor.Yellow; // roll back with Yellow :(
		}
		else if (targetCell == NodeColor.Red)
		{
			return;
		}
		// if orange
		if (color == NodeColor.Orange)
		{
			if (targetCell == NodeColor.Orange || targetCell == NodeColor.Yellow)
			{
				return;
			}
		}
		
		// if black wall
		if (targetCell != NodeColor.Orange && OriginalMap[startX, startY] == MapObjectType.Wall)
		{
			// Any wall that has not been handled above blocks the wave and becomes Black.
			_grid[startX, startY] = NodeColor.Black;
			return;
		}
		_grid[startX, startY] = color;
		for (int i = 0; i < 8; i++)
		{
			int newX = startX + PathFinderFixed.Directions[i, 0];
			int newY = startY + PathFinderFixed.Directions[i, 1];
			if (newX < _lowBorder || newX >= _highBorder || newY < _lowBorder || newY >= _highBorder)
			{
				continue;
			}
			ProcessCell(newX, newY, color, depth + 1);
		}
	}

	private bool CheckOrangeWallAndRedWave(int x, int y, NodeColor color)
	{
		// An inside wall reached by an outside or border wave becomes Black, and the wave does not
		// pass through it.
		if (OriginalMap[x, y] == MapObjectType.Wall &&
		    ((color == NodeColor.Red) || (color == NodeColor.Yellow)) && _grid[x, y] == NodeColor.Orange)
		{
			_grid[x, y] = NodeColor.Black;
			return true;
		}
		return false;
	}
	
	private bool CheckOrangeWall(int x, int y, NodeColor waveColor)
	{
		if (OriginalMap[x, y] == MapObjectType.Wall)
		{
			if (waveColor == NodeColor.Orange)
			{
				if (_grid[x, y] != NodeColor.White)
				{
					return false;
				}
				for (int i = 0; i < 8; i++)
				{
					int newX = x + PathFinderFixed.Directions[i, 0];
					int newY = y + PathFinderFixed.Directions[i, 1];
					if (newX < _lowBorder || newX >= _highBorder || newY < _lowBorder || newY >= _highBorder)
					{
						continue;
					}
					var cell = _grid[newX, newY];
					if (cell != NodeColor.Black && cell != NodeColor.White && cell != NodeColor.Orange)
					{
						return false;
					}
				}
				_grid[x, y] = waveColor;
				return true;
			}
			else
			{
				// Any non-Orange wave turns the wall Black.
				_grid[x, y] = NodeColor.Black;
				return true;
			}
		}
		return false;
	}

	private int _orangeWeight = -1;
	public int ORANGE_WEIGHT
	{
		get
		{
			// The -1 sentinel means the value has not been read yet. The config value is read on
			// first use and kept from then on.
			if (_orangeWeight == -1)
			{
				_orangeWeight = ConfigConstants.chicken_bots_orange_weight;
			}
			return _orangeWeight;
		}
	}

	public int GetMinMaxDifferenceAroundLocation(int x, int y)
	{
		int newX, newY;
		int minMaxDif = int.MinValue;
		for (int i = 0; i < 8; i++)
		{
			newX = x + PathFinderFixed.Directions[i, 0];
			newY = y + PathFinderFixed.Directions[i, 1];
			if (newX < _lowBorder || newX >= _highBorder || newY < _lowBorder || newY >= _highBorder)
			{
				continue;
			}
			if (_grid[newX, newY] == NodeColor.Orange)
			{
				// An Orange neighbour overwrites any value found so far. A Yellow neighbour only
				// raises the value to YELLOW_WEIGHT when it is lower. With no Orange or Yellow
				// neighbour, the result is 0.
				minMaxDif = ORANGE_WEIGHT;
			}
			if (_grid[newX, newY] == NodeColor.Yellow && minMaxDif < YELLOW_WEIGHT)
			{
				minMaxDif = YELLOW_WEIGHT;
			}
		}
		if (minMaxDif != int.MinValue)
		{
			return minMaxDif;
		}
		return 0;
	}
}
