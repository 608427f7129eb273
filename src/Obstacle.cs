/// <summary>
/// Builder obstacle that plays buildings.tap_obstacle when selected, uses the obstacle prefab,
/// shows an empty level string and ignores the resource-changed sound.
/// </summary>
public class Obstacle : BuilderMapObject
{
	protected override void DefaultSelectedSound()
	{
		if (this.Selected)
		{
			this.MapObjPlay3DSound(string.Format("{0}.{1}", "buildings", "tap_obstacle"));
		}
	}

	public override MapObjectType GetObjectType()
	{
		return MapObjectType.Obstacle;
	}

	public override ObjectPrefabType GetPrefabType()
	{
		return ObjectPrefabType.Obstacle;
	}

	public override string GetStringLevel()
	{
		return string.Empty;
	}

	internal override bool IgnoreResChangedSound()
	{
		return true;
	}
}
