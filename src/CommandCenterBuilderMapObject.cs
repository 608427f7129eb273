/// <summary>
/// Builder-mode object that reports the CommandCenter map object type.
/// </summary>
public class CommandCenterBuilderMapObject : BuilderMapObject {
	public override MapObjectType GetObjectType() {
		return MapObjectType.CommandCenter;
	}
}
