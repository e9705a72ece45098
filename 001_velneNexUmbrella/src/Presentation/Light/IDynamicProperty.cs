using System;
using System.Reactive.Subjects;
using System.Threading.Tasks;

namespace velneNex.Umbrella.Presentation.Light
{
	/// <summary>
	/// A named property of a view model whose values are published.
	/// </summary>
	public interface IDynamicProperty : IDisposable
	{
		string Name { get; }

		ISubject<PropertyChangedMessage> Value { get; }
	}

	public interface IDynamicProperty<T> : IDynamicProperty
	{
		new ISubject<T, T> Value { get; }
	}

	internal interface _IDynamicProperty
	{
		object PeekLastValue();

		Task GetInitializedOnGetValue();
	}
}
