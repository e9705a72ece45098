/*
 * Lets code await a dynamic property directly: GetValue wraps the property's current Value as an
 * async value, and GetAwaiter hands back that value's awaiter, so `await property` compiles.
 */
using Microsoft.Practices.ServiceLocation;
using velneNex.Umbrella.Extensions;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;

namespace velneNex.Umbrella.Presentation.Light
{
	public static class DynamicPropertyExtensions
	{
		public static IAsyncValue<T> GetValue<T>(this IDynamicProperty<T> property)
		{
			return property.Value.AsAsyncValue();
		}

		public static AsyncSubject<TSource> GetAwaiter<TSource>(this IDynamicProperty<TSource> property)
		{
			return property.GetValue().GetAwaiter();
		}
	}
}
