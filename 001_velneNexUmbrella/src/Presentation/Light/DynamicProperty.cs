/*
 * Holds one named view model property. SetValue stores the last value, then publishes a
 * PropertyChangedMessage through a subject that replays its latest message to new subscribers, and
 * then raises PropertyChanged synchronously. The first read of LastValue completes a task that
 * callers of GetInitializedOnGetValue can await to learn that the value has been asked for.
 * PeekLastValue reads without completing that task. Disposing runs the action given at
 * construction.
 */
using System;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Observables;

namespace velneNex.Umbrella.Presentation.Light
{
	[System.Diagnostics.DebuggerDisplay("{_lastValueBackingField}", Name = "{Name,nq}")]
	[System.Diagnostics.DebuggerTypeProxy(typeof(DynamicPropertyDebuggerProxy))]
	internal partial class DynamicProperty : IDynamicProperty, IDisposable, _IDynamicProperty
	{
		/// <summary>
		/// This task is completed at most once, by the first read of LastValue.
		/// </summary>
		TaskCompletionSource<Unit> _initializedOnGetValue = new TaskCompletionSource<Unit>();

		public DynamicProperty(string name, Action disposeAction, IScheduler scheduler)
		{
			Name = name;
			// Every message sent through Value goes to the replay subject first and then to
			// RaisePropertyChanged.
			_values = new FastPathSubject(this, new ReplayOneSubject<PropertyChangedMessage>(scheduler), RaisePropertyChanged);
			_disposeAction = disposeAction;
		}

		private void RaisePropertyChanged(DynamicProperty property, PropertyChangedMessage message)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(property, message);
			}
		}

		private FastPathSubject _values;

		public string Name { get; private set; }

		internal void SetValue(object value)
		{
			// The value is stored before publishing, so subscribers and handlers that read
			// LastValue see the new value.
			LastValue = value;
			_values.OnNext(new PropertyChangedMessage(Name, value));
		}

		internal delegate void PropertyChangedMessageHandler(DynamicProperty property, PropertyChangedMessage message);

		internal event PropertyChangedMessageHandler PropertyChanged;

		private class FastPathSubject : ISubject<PropertyChangedMessage>
		{
			public FastPathSubject(DynamicProperty owner, ReplayOneSubject<PropertyChangedMessage> subject, PropertyChangedMessageHandler handler)
			{
				_owner = owner;
				_source = subject;
				_handler = handler;
			}

			public void OnCompleted()
			{
				_source.OnCompleted();
			}

			public void OnError(Exception error)
			{
				// Errors are logged before they reach subscribers.
				_owner.Log().Error(error);
				_source.OnError(error);
			}

			public void OnNext(PropertyChangedMessage value)
			{
				// Subscribers are fed before the event handler runs.
				_source.OnNext(value);
				_handler(_owner, value);
			}

			public IDisposable Subscribe(IObserver<PropertyChangedMessage> observer)
			{
				return _source.Subscribe(observer);
			}

			private ReplayOneSubject<PropertyChangedMessage> _source;
			private PropertyChangedMessageHandler _handler;
			private DynamicProperty _owner;
		}

		private Action _disposeAction;

		private object _lastValueBackingField;
		internal object LastValue
		{
			get
			{
				NotifyInitializedOnGetValue();
				return _lastValueBackingField;
			}

			set
			{
				_lastValueBackingField = value;
			}
		}

		bool _initialized;
		void NotifyInitializedOnGetValue()
		{
			// The flag keeps later reads from touching the completion source again.
			if (!_initialized)
			{
				_initialized = true;
				_initializedOnGetValue.TrySetResult(Unit.Default);
			}
		}

		public ISubject<PropertyChangedMessage> Value { get { return _values; } }
		public void Dispose()
		{
			_disposeAction();
		}

		object _IDynamicProperty.PeekLastValue()
		{
			// The field is read directly, so peeking does not complete the initialization task.
			return _lastValueBackingField;
		}

		Task _IDynamicProperty.GetInitializedOnGetValue()
		{
			return _initializedOnGetValue.Task;
		}
	}
}
