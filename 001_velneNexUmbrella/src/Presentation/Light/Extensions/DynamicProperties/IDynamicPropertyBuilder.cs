using System;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;

namespace velneNex.Umbrella.Presentation.Light.Extensions.DynamicProperties
{
	/// <summary>
	/// Builds one dynamic property: its name, its behaviour and the source of its values.
	/// </summary>
	public interface IDynamicPropertyBuilder
	{
		string PropertyName { get; set; }

		DynamicPropertyBehavior PropertyBehavior { get; set; }

		Func<ISubject<PropertyChangedMessage>, IDisposable> SubjectBuilder { get; set; }

		Func<CancellationToken, Task<PropertyChangedMessage>> TaskBuilder { get; set; }
	}

	/// <summary>
	/// Builds the dynamic properties of a view model.
	/// </summary>
	public interface IDynamicPropertiesViewModelBuilder
	{
		IViewModelBuilder ParentBuilder { get; }

		IScheduler PropertyBuilderScheduler { get; }

		Func<string, IObservable<Unit>> ViewLoadedProvider { get; }

		void AddProperty(Action<IDynamicPropertyBuilder> propertyBuilder);

		void AddResolver(Func<IOnDemandDynamicPropertyProvider> resolver);
	}
}
