/// <summary>
/// Base interface for objects that are a part of heroplace on the map.
/// </summary>
public interface IHeroplaceMapObject
{
	/// <summary>
	/// Each heroplace part hands out its own effect view controller.
	/// </summary>
	HeroplaceEffectViewController GetViewController();
	bool IsDefendState();
}
