using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Subjects;
using velneNex.Umbrella.Extensions;
using Windows.UI.Xaml.Data;

namespace velneNex.Umbrella.Presentation.PageState
{
    /// <summary>
    /// Lazy proxy of a state source.
    /// The lazy state is mostly used when there is async loading that occurs before an inner (<see cref="StateArea"/>) can be initialized for the **current** page. 
    /// </summary>
    [Windows.UI.Xaml.Data.Bindable]
	public class LazyEnumObservableSource : IEnumObservableSource
	{
        private List<PropertyChangedEventHandler> _propertyChangedList = new List<PropertyChangedEventHandler>();

        private Lazy<HashSet<string>> _waitingRequests = new Lazy<HashSet<string>>(()=>new HashSet<string>());

        private Subject<KeyValuePair<string, object>> _stubbedConditionChanged;

        private IEnumObservableSource _target;

        private IDisposable _subscription;

        /// <summary>
        /// Initializes this lazy state with it's real state source.
        /// </summary>
        /// <typeparam name="T">Type of the source state value.</typeparam>
        /// <param name="state">State value (* observable*).</param>
        /// <param name="dispatcher">Dispatcher (UI thread) scheduler</param>
        /// <param name="initScheduler">Initialization scheduler (context aware state creation will be scheduler here if specified).</param>
        public void Init<T>(Func<IObservable<T>> state, IScheduler dispatcher, IScheduler initScheduler = null)
        {
            _target = new EnumObservableSource<T>(state, dispatcher, initScheduler);
            _target.PropertyChanged += (s, e) =>
            {
                foreach (var handler in _propertyChangedList.ToArray())
                {
                    try
                    {
                        handler(this, e);
                    }
                    catch (Exception exception)
                    {
                        this.Log().Error("PropertyChaned listener exception", exception);
                    }
                }
            };

            if (_stubbedConditionChanged != null && _stubbedConditionChanged.HasObservers)
            {
                _subscription = _target.ConditionChanged.Subscribe(_stubbedConditionChanged);
            }

            if (_waitingRequests.IsValueCreated)
            {
                _waitingRequests.Value.Select(r => _target[r]).ForEach();
                _waitingRequests = null;
            }
        }

        /// <inheritdoc />
        IObservable<KeyValuePair<string, object>> IEnumObservableSource.ConditionChanged
        {
            get
            {
                if (_target != null)
                {
                    return _target.ConditionChanged;
                }
                
                _stubbedConditionChanged = _stubbedConditionChanged ?? new Subject<KeyValuePair<string, object>>();
                return _stubbedConditionChanged;
            }
        }

        /// <inheritdoc />
        public event PropertyChangedEventHandler PropertyChanged
		{
			add
            {
                _propertyChangedList.Add(value);				
			}
			remove
            {
                _propertyChangedList.Remove(value);
            }
		}

        /// <inheritdoc />
        public object this[string query]
        {
            get
            {
                if (_target != null)
                {
                    return _target[query]; // Delegate to proper state
                }
                else
                {
                    _waitingRequests.Value.AddDistinct(query); // First we store the request
                    return null; // Then we returns a default value
                }
            }
            set
            {
                throw new InvalidOperationException("The setter cannot be used");
            }
        }

        /// <inheritdoc />
        public void Dispose()
        {
            if (_subscription != null)
            {
                _subscription.Dispose();
            }
            if (_stubbedConditionChanged != null)
            {
                _stubbedConditionChanged.Dispose();
            }
            _target?.Dispose();
        }
    }

    /// <summary>
    /// Lazy proxy of a state source.
    /// The lazy state is mostly used when there is async loading that occurs before an inner (<see cref="StateArea"/>) can be initialized for the **current** page.
    /// </summary>
    /// <typeparam name="T">Type of the state source value.</typeparam>
    /// <remarks>
    /// This class has been created only to conserve the signature symmetric with standard state extensions.
    /// So you can do <code>LazyState.State&lt;MyState&gt;.Something()</code> instead of <code>LazyState.State.Something()</code>, which look odd.
    /// </remarks>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class LazyEnumObservableSource<T> : LazyEnumObservableSource
    {
    }
}
