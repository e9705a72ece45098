/*
 * Converts a value by asking an ordered list of strategies and using the first one that accepts
 * the value and the target type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Reactive;
using velneNex.Umbrella.Extensions;

namespace velneNex.Umbrella.Conversion
{
	public class DefaultConversionExtensions : IConversionExtensions
	{
		private readonly List<IConversionStrategy> strategies;

		public DefaultConversionExtensions()
		{
			// Order matters: the enum strategy is asked before the one that handles null.
			strategies = new List<IConversionStrategy>()
			{
				new EnumConversionStrategy(),
				new TypeConverterConversionStrategy(),
			};
		}

		protected virtual IEnumerable<IConversionStrategy> Strategies
		{
			get { return strategies; }
		}

		public ConversionExtensionPoint Conversion(object value)
		{
			return new ConversionExtensionPoint(value);
		}

		/// <summary>
		/// The result is cast to T, so a null result for a value type T throws.
		/// </summary>
		public T To<T>(ConversionExtensionPoint extensionPoint, System.Globalization.CultureInfo culture = null)
		{
			return (T)this.To(extensionPoint, typeof(T), culture);
		}

		/// <summary>
		/// First throws InvalidOperationException when no strategy accepts the input. Converting 5
		/// to string is one such case: 5 is not an enum and is not null.
		/// </summary>
		public object To(ConversionExtensionPoint extensionPoint, Type type, System.Globalization.CultureInfo culture = null)
		{
			var strategy = Strategies.First(item => item.CanConvert(extensionPoint.ExtendedValue, type, culture));
			return strategy.Convert(extensionPoint.ExtendedValue, type, culture);
		}

		public void RegisterStrategy(IConversionStrategy strategy)
		{
			strategies.Insert(0, strategy);
		}

		public void RegisterFallbackStrategy(IConversionStrategy strategy)
		{
			strategies.Add(strategy);
		}
	}
}
