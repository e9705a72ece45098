/*
 * Gives a typed view over an untyped dynamic property. Each T written is wrapped in a
 * PropertyChangedMessage built with the view model, and each message read is cast back to T. Name,
 * disposal, peeking and the initialization task all go straight to the inner property.
 */
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using velneNex.Umbrella.Extensions;

namespace velneNex.Umbrella.Presentation.Light
{
	internal class DynamicProperty<T> : IDynamicProperty<T>, _IDynamicProperty
	{
		public DynamicProperty(ViewModelBase vm, IDynamicProperty inner)
		{
			_inner = inner;

			var innerSubject = _inner.Value;
			var observer =
				Observer.Create<T>(t => innerSubject.OnNext(new PropertyChangedMessage(vm, t)), innerSubject.OnError, innerSubject.OnCompleted);
			// The cast to T happens per message as it arrives, not when the wrapper is made.
			var innerValue = innerSubject.Select(m => m.Value.SelectOrDefault(val => (T)val));

			// Subject.Create joins the wrapping observer and the casting observable, so both
			// directions work on the same inner subject.
			_value = Subject.Create<T, T>(observer, innerValue);
		}

		public void Dispose()
		{
			_inner.Dispose();
		}

		public string Name
		{
			get { return _inner.Name; }
		}

		private readonly IDynamicProperty _inner;

		ISubject<T, T> IDynamicProperty<T>.Value { get { return _value; } }
		private readonly ISubject<T, T> _value;

		ISubject<PropertyChangedMessage> IDynamicProperty.Value { get { return _inner.Value; } }
		
		object _IDynamicProperty.PeekLastValue()
		{
			return ((_IDynamicProperty)_inner).PeekLastValue();
		}

		System.Threading.Tasks.Task _IDynamicProperty.GetInitializedOnGetValue()
		{
			return ((_IDynamicProperty)_inner).GetInitializedOnGetValue();
		}
	}
}
