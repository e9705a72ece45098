/*
 * Tests the conversion helpers. These cover enums converted to and from strings through
 * Description attributes, null handling, custom and fallback strategies on a
 * DefaultConversionExtensions instance, and an observable operator that converts each value.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Linq;
using velneNex.Umbrella.Conversion;
using velneNex.Umbrella.Extensions;
using Xunit;

namespace velneNex.Umbrella.Tests.Infrastructure
{
	public class ConversionTests
	{
		/// <summary>
		/// Red has a description, Blue has none and converts by its name, and Unknown is the result
		/// the tests expect for unmatched text.
		/// </summary>
		public enum Color
		{
			[Description("Rouge")]
			Red,
			Blue,
			[Description("?")]
			Unknown
		}

		private class Celsius
		{
			public double Degrees;
		}

		[Fact]
		public void Conversion_handles_enums_by_description_and_null()
		{
			Assert.Equal(Color.Red, "Rouge".Conversion().To<Color>());
			Assert.Equal(Color.Blue, "Blue".Conversion().To<Color>());
			// Text that matches no name or description gives Color.Unknown.
			Assert.Equal(Color.Unknown, "Vert".Conversion().To<Color>());
			Assert.Equal("Rouge", Color.Red.Conversion().To<string>());
			Assert.Equal("Blue", Color.Blue.Conversion().To<string>());
			// Null converts to null, both for a string and through the non-generic To with an enum
			// type.
			Assert.Null(((object)null).Conversion().To<string>());
			Assert.Null(((object)null).Conversion().To(typeof(Color)));
			// A plain object with no conversion to string throws InvalidOperationException.
			Assert.Throws<InvalidOperationException>(() => new object().Conversion().To<string>());
		}

		[Fact]
		public void A_registered_strategy_is_asked_first_and_a_fallback_last()
		{
			var conversions = new DefaultConversionExtensions();
			// The custom strategy builds a Celsius from a double; the fallback strategy is
			// registered by its type.
			conversions.RegisterCustomStrategy<double, Celsius>(d => new Celsius { Degrees = d });
			conversions.RegisterFallbackStrategy<PrimitiveConversionStrategy>();

			Assert.Equal(21.5, conversions.To<Celsius>(conversions.Conversion(21.5)).Degrees);
			Assert.Equal(42, conversions.To<int>(conversions.Conversion("42")));
			// A long converts to a nullable int.
			Assert.Equal(3, conversions.To<int?>(conversions.Conversion(3L)));
		}

		[Fact]
		public void ConvertTo_converts_each_value()
		{
			var converted = new[] { "Rouge", "Blue" }.ToObservable().ConvertTo<string, Color>().ToEnumerable().ToArray();
			Assert.Equal(new[] { Color.Red, Color.Blue }, converted);
		}
	}
}
