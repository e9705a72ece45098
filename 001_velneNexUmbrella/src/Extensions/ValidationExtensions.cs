/*
 * Validation wraps any value in a ValidationExtensionPoint; checks for every type live on that
 * class, while checks for one type, such as strings, are extension methods on its closed form.
 */
using System;

namespace velneNex.Umbrella.Extensions
{
	public static class ValidationExtensions
	{
		public static ValidationExtensionPoint<T> Validation<T>(this T value)
		{
			return new ValidationExtensionPoint<T>(value);
		}

		public static string NotNullOrEmpty(this ValidationExtensionPoint<string> point, string name)
		{
			// An empty string fails as well as null, with ArgumentException rather than
			// ArgumentNullException.
			if (string.IsNullOrEmpty(point.ExtendedValue))
			{
				throw new ArgumentException("The value is null or empty.", name);
			}
			return point.ExtendedValue;
		}
	}

	/// <summary>
	/// Checks on an argument, each returning it when it passes.
	/// </summary>
	public class ValidationExtensionPoint<T> : ExtensionPoint<T>
	{
		public ValidationExtensionPoint(T value)
			: base(value)
		{
		}

		public T NotNull(string name)
		{
			if (ExtendedValue == null)
			{
				throw new ArgumentNullException(name);
			}
			return ExtendedValue;
		}
	}
}
