/// <summary>
/// Orders pairs by At in ascending order, then by Id, so pairs that share an At still get a stable
/// order.
/// </summary>
internal class ObjectActionTimePairComparer : System.Collections.Generic.IComparer<ObjectActionTimePair>
{
	public int Compare(ObjectActionTimePair x, ObjectActionTimePair y)
	{
		if (x.At > y.At)
		{
			return 1;
		}
		if (x.At < y.At)
		{
			return -1;
		}
		if (x.Id > y.Id)
		{
			return 1;
		}
		if (x.Id < y.Id)
		{
			return -1;
		}
		return 0;
	}
}
