/*
 * Generic serializer that turns instances into streams and streams back into typed instances.
 */
using System.IO;

namespace velneNex.Umbrella.Patterns.Serialization
{
	public interface ISerializer
	{
		T Deserialize<T>(Stream stream);

		Stream Serialize<T>(T instance);
	}
}
