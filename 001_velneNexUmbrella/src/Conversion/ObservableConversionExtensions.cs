/*
 * Converts each item of an observable to TTo, optionally using a culture from an async source.
 */
namespace velneNex.Umbrella.Conversion
{
	using System;
	using System.Diagnostics.CodeAnalysis;
	using System.Linq;
	using System.Reactive.Linq;
	using velneNex.Umbrella.Extensions;

	public static class ObservableConversionExtensions
	{
		[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Reviewed.")]
		public static IObservable<TTo> ConvertTo<TFrom, TTo>(this IObservable<TFrom> from, IAsyncValue<System.Globalization.CultureInfo> cultureFetcher = null)
		{
			// With a culture source, CombineLatest waits for both a value and a culture, then
			// re-converts the latest value whenever either changes.
			return cultureFetcher != null ? from.CombineLatest(cultureFetcher, (data, culture) => data.Conversion().To<TTo>(culture)) : from.Select(data => data.Conversion().To<TTo>());
		}
	}
}
