/// <summary>
/// One cell of PathFinderFixed's wave grid. A struct: the grid is an array written field by
/// field.
/// </summary>
public struct PathFinderNode
{
	public int F;
	public int G;
	public int Status;
	public int Radius;
	public int OccupiedWeight;
	public ushort PX;
	public ushort PY;
	public bool Occupied;
	public bool StartPoint;
	/// <summary>
	/// The id of the object that planted the wave (MapObject.ObjectId), 0 for none.
	/// </summary>
	public int ObjId;
}
