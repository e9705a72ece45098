using Microsoft.Practices.ServiceLocation;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Presentation.Activities.ViewActivities;
using velneNex.Umbrella.Presentation.Ink;
using velneNex.Umbrella.ServiceLocation;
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

		public static AsyncValueExtensions.AsyncSubject<TSource> GetAwaiter<TSource>(this IDynamicProperty<TSource> property)
		{
			return property.GetValue().GetAwaiter();
		}
	}
}
