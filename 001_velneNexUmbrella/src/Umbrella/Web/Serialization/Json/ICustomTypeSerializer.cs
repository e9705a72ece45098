/*
 * Typed JSON read and write hooks that receive the serializer provider; reads take a first
 * character and output an optional one.
 */
using System;

namespace Umbrella.Web.Serialization.Json
{
	public interface ICustomTypeSerializer<T>
	{
		T Read(JsonReader reader, Char firstChar, out Char? overChar, IStaticSerializerProvider staticSerializerProvider);
		void Write(JsonWriter writer, T value, IStaticSerializerProvider staticSerializerProvider);
	}
}
