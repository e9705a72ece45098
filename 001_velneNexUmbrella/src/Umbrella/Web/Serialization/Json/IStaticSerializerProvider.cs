/*
 * Looks up an untyped static JSON serializer by type parameter.
 */
namespace Umbrella.Web.Serialization.Json
{
	public interface IStaticSerializerProvider
	{
		IStaticSerializer Get<T>();
	}
}
