/*
 * Untyped JSON serializer that writes objects and reads them starting from a first character.
 */
namespace Umbrella.Web.Serialization.Json
{
	public interface IStaticSerializer
	{
		void Serialize(JsonWriter writer, object value);
		object Deserialize(JsonReader reader, char firstChar, out char? overChar);
	}
}
