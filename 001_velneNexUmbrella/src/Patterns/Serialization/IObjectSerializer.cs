/*
 * Serializes objects by runtime type to and from strings and streams; IsSerializable checks a type
 * first, and the Write variants append to a StringBuilder or write into a caller's stream, with a
 * flag allowing that stream's disposal.
 */
using System;
using System.IO;
using System.Text;
using velneNex.Umbrella.Extensions;

namespace velneNex.Umbrella.Patterns.Serialization
{
	public interface IObjectSerializer
	{
		Boolean IsSerializable(Type valueType);

		String ToString(Object value, Type valueType);
		Stream ToStream(Object value, Type valueType);

		void WriteToString(Object value, Type valueType, StringBuilder builder);
		void WriteToStream(Object value, Type valueType, Stream stream, Boolean canDisposeStream = true);

		Object FromString(String source, Type targetType);
		Object FromStream(Stream source, Type targetType);
	}
}
