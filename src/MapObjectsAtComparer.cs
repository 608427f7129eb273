/// <summary>
/// Orders map objects by their At value in ascending order, and equal values compare as 0.
/// </summary>
internal class MapObjectsAtComparer : System.Collections.Generic.IComparer<MapObject>
{
	public int Compare(MapObject x, MapObject y)
	{
		if (x.At > y.At)
		{
			return 1;
		}
		if (x.At < y.At)
		{
			return -1;
		}
		return 0;
	}
}
