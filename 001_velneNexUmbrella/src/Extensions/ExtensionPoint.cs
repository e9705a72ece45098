/*
 * Wraps a value, or only a type, as the target of extension methods.
 */
using System;

namespace velneNex.Umbrella.Extensions
{
	public class ExtensionPoint<T> : IExtensionPoint<T>
	{
		private readonly Type type;
		private readonly T value;

		public ExtensionPoint(T value)
		{
			this.value = value;
		}

		public ExtensionPoint(Type type)
		{
			this.type = type;
		}

		public T ExtendedValue
		{
			get { return value; }
		}

		object IExtensionPoint.ExtendedValue
		{
			get { return value; }
		}

		public Type ExtendedType
		{
			get
			{
				// An explicit type wins. Otherwise it is the value's runtime type, or T when the
				// value is null, so a null string gives typeof(string).
				return type ?? ((value != null) ? value.GetType() : typeof(T));
			}
		}
	}
}
