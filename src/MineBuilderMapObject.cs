/// <summary>
/// Resource building in builder mode that plays the buildings.tap_resource sound only while
/// selected.
/// </summary>
public class MineBuilderMapObject : BuilderMapObject
{
	protected override void DefaultSelectedSound()
	{
		if (this.Selected)
		{
			this.MapObjPlay3DSound(string.Format("{0}.{1}", "buildings", "tap_resource"));
		}
	}

	public override MapObjectType GetObjectType()
	{
		return MapObjectType.Resource;
	}
}
