using System.Collections.Generic;

/// <summary>
/// One map cell of the graph that MapBorder walks to draw the border around unavailable (busy)
/// cells. Up is +y, Down is -y, Left is -x and Right is +x; a neighbour outside the map is null.
/// MapView fills the cells (FillCellsInfo), then InitRoundCells links the neighbours and
/// DetectBorderCells marks the border.
/// </summary>
public class CellInfo
{
	/// <summary>
	/// All cells by id. MapView gives ids column by column: id = (x - offset) * mapSize + (y - offset).
	/// </summary>
	public static Dictionary<int, CellInfo> CellsInfoDic = new Dictionary<int, CellInfo>();
	/// <summary>
	/// All cells by the index of their first vertex in the cell mesh.
	/// </summary>
	public static Dictionary<int, CellInfo> CellsInfoDicByMeshIndexes = new Dictionary<int, CellInfo>();

	private static List<CellInfo> _borderCells = new List<CellInfo>();

	public int x;
	public int y;
	public int MeshIndex;
	public int TriangleIndex;
	/// <summary>
	/// The cell is unavailable (inside the deploy-blocking area of an object).
	/// </summary>
	public bool IsBusy;
	/// <summary>
	/// A busy cell with at least one free side neighbour; set by DetectBorderCells.
	/// </summary>
	public bool IsBorder;
	/// <summary>
	/// The free neighbour this cell's border strip was drawn against in the current mesh build;
	/// null when not yet taken. Reset by ClearForBorder.
	/// </summary>
	public CellInfo FreeToBorder;
	/// <summary>
	/// A unique index of the cell (its id).
	/// </summary>
	public int OrderIndex;

	public CellInfo LeftCell;
	public CellInfo RightCell;
	public CellInfo UpCell;
	public CellInfo DownCell;
	public CellInfo LeftUpCell;
	public CellInfo LeftDownCell;
	public CellInfo RightUpCell;
	public CellInfo RightDownCell;

	public CellInfo(int x, int y, int id)
	{
		this.x = x;
		this.y = y;
		OrderIndex = id;
	}

	/// <summary>
	/// Forgets every cell.
	/// </summary>
	public static void Clear()
	{
		CellsInfoDic.Clear();
		CellsInfoDicByMeshIndexes.Clear();
		_borderCells.Clear();
	}

	/// <summary>
	/// Resets the per-build state of every cell before a new border mesh is built.
	/// </summary>
	public static void ClearForBorder()
	{
		foreach (CellInfo cell in CellsInfoDic.Values)
		{
			cell.FreeToBorder = null;
		}
	}

	/// <summary>
	/// Links every cell to its eight surrounding cells. Cells are the mapSize x mapSize square whose
	/// lowest corner is (offset, offset), stored under id = (x - offset) * mapSize + (y - offset).
	/// </summary>
	public static void InitRoundCells(int mapSize, int offset)
	{
		foreach (CellInfo cell in CellsInfoDic.Values)
		{
			int i = cell.x - offset;
			int j = cell.y - offset;
			cell.LeftCell = GetCell(i - 1, j, mapSize);
			cell.RightCell = GetCell(i + 1, j, mapSize);
			cell.UpCell = GetCell(i, j + 1, mapSize);
			cell.DownCell = GetCell(i, j - 1, mapSize);
			cell.LeftUpCell = GetCell(i - 1, j + 1, mapSize);
			cell.LeftDownCell = GetCell(i - 1, j - 1, mapSize);
			cell.RightUpCell = GetCell(i + 1, j + 1, mapSize);
			cell.RightDownCell = GetCell(i + 1, j - 1, mapSize);
		}
	}

	private static CellInfo GetCell(int i, int j, int mapSize)
	{
		if (i < 0 || j < 0 || i >= mapSize || j >= mapSize)
		{
			return null;
		}
		CellInfo cell;
		CellsInfoDic.TryGetValue(i * mapSize + j, out cell);
		return cell;
	}

	/// <summary>
	/// Marks as border every busy cell that has a free cell on one of its four sides, and
	/// remembers them in id order for GetBorderCells.
	/// </summary>
	public static void DetectBorderCells()
	{
		_borderCells.Clear();
		List<int> ids = new List<int>(CellsInfoDic.Keys);
		ids.Sort();
		foreach (int id in ids)
		{
			CellInfo cell = CellsInfoDic[id];
			cell.IsBorder = cell.IsBusy &&
				(IsFree(cell.LeftCell) || IsFree(cell.RightCell) || IsFree(cell.UpCell) || IsFree(cell.DownCell));
			if (cell.IsBorder)
			{
				_borderCells.Add(cell);
			}
		}
	}

	private static bool IsFree(CellInfo cell)
	{
		return cell != null && !cell.IsBusy;
	}

	/// <summary>
	/// The border cells found by the last DetectBorderCells, as a new list that the caller may
	/// change (MapBorder removes cells from it).
	/// </summary>
	public static List<CellInfo> GetBorderCells()
	{
		return new List<CellInfo>(_borderCells);
	}
}
