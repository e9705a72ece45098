namespace Umbrella.Web.Serialization.Json
{
	/// <summary>
	/// Where the serializers write JSON text; subclasses supply the writing.
	/// </summary>
	public abstract class JsonWriter
	{
	}
}
