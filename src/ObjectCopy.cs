using Pathfinding.Serialization.JsonFx;

/// <summary>
/// Deep copies through a JSON round trip, so the copy shares nothing with the source.
/// </summary>
public static class ObjectCopy
{
	public static T DeepCloneJSON<T>(T source)
	{
		if (source == null)
		{
			return default(T);
		}
		return JsonReader.Deserialize<T>(JsonWriter.Serialize(source));
	}
}
