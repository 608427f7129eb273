/// <summary>
/// Battle resource building that reports the Resource type and holds its stored amount, its
/// capacity and its resource kind.
/// </summary>
public class ResourceBattleMapObject : BattleMapObject
{
	public override MapObjectType GetObjectType()
	{
		return MapObjectType.Resource;
	}

	public int ResourceMaxStored { get; set; }

	public int ResourceStored { get; set; }

	public ResourceType Resource { get; set; }
}
