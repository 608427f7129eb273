// Stand-in for the JsonFx 1.x fork (Pathfinding.Serialization.JsonFx): a type that writes (and reads) its own JSON.
namespace Pathfinding.Serialization.JsonFx
{
	public interface IJsonSerializable
	{
		void ReadJson(JsonReader reader);

		void WriteJson(JsonWriter writer);
	}
}
