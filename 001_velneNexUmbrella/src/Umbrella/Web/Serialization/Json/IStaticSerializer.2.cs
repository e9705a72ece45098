/*
 * Typed variant of the static JSON serializer, with the same read and write shape.
 */
namespace Umbrella.Web.Serialization.Json
{
	public interface IStaticSerializer<T> : IStaticSerializer
	{
		void Serialize(JsonWriter writer, T value);
		T Deserialize(JsonReader reader, char firstChar, out char? overChar);
	}
}
