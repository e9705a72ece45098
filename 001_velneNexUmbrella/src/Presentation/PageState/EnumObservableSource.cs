/*
 * Parses text queries about an enum type into cached condition records, and recomputes every
 * cached record each time the watched state stream sends a new value. The constructor subscribes
 * to the source on an init scheduler and delivers values on the dispatcher to PublishState. When a
 * recomputed record differs from its cached copy, PublishState pushes the key and new value to
 * ConditionChanged and raises a property-changed notification for the indexer. Reading the indexer
 * parses and stores an unseen query, then replays the last state so the new entry gets a value at
 * once. The static constructor builds the name lookup and the parsing regex, and picks a
 * flag-aware or plain matcher.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Text.RegularExpressions;
using velneNex.Umbrella.Diagnostics.Eventing;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Logging;
using Windows.UI.Xaml;

#endregion

namespace velneNex.Umbrella.Presentation.PageState
{
	[Windows.UI.Xaml.Data.Bindable]
	public class EnumObservableSource<T> : IEnumObservableSource
	{
		private static readonly IEventProvider _trace = Tracing.Get(TraceProvider.Id);

		public static class TraceProvider
		{
			public static readonly Guid Id = Guid.Parse("{2F6155E0-86F6-46E8-B545-ADADD8B6D91E}");
		}

		private readonly IDisposable _subscription;

		/// <summary>
		/// Parsed queries, keyed by the exact query text and compared ordinally, so two spellings
		/// that parse the same way are stored as separate entries.
		/// </summary>
		private readonly Dictionary<string, StateData> _states = new Dictionary<string, StateData>();
		private readonly Subject<KeyValuePair<string, object>> _conditionChangedSubject = new Subject<KeyValuePair<string, object>>();

		private enum Operator : byte
		{
			Or,
			And,
		}

		/// <summary>
		/// One parsed query plus its last computed result; Value holds a bool, a Visibility or a T,
		/// depending on Type.
		/// </summary>
		private sealed class StateData
		{
			internal bool Not;
			internal Operator Operator;
			internal T[] States;
			internal string Type;
			internal object Value;

			#region Auto-generated ReSharper Code

			/// <summary>
			/// PublishState relies on this to decide whether to notify. States is compared by
			/// reference, and GetNewValueForState always reuses the cached array, so only a change
			/// of Value makes two records unequal.
			/// </summary>
			public bool Equals(StateData other)
			{
				return Value.Equals(other.Value) &&
					Not.Equals(other.Not) &&
					Operator.Equals(other.Operator) &&
					States.Equals(other.States) &&
					string.Equals(Type, other.Type, StringComparison.OrdinalIgnoreCase);
			}

			public override bool Equals(object obj)
			{
				if (ReferenceEquals(null, obj))
				{
					return false;
				}
				if (ReferenceEquals(this, obj))
				{
					return true;
				}
				return obj.GetType() == GetType() && Equals((StateData) obj);
			}

			public override int GetHashCode()
			{
				unchecked
				{
					var result = Not.GetHashCode();
					result = (result*397) ^ Operator.GetHashCode();
					result = (result*397) ^ States.GetHashCode();
					result = (result*397) ^ (Type != null ? Type.GetHashCode() : 0);
					return result;
				}
			}

			#endregion
		}

		public EnumObservableSource(Func<IObservable<T>> stateSource, IScheduler dispatcher, IScheduler initScheduler = null)
		{
			initScheduler = initScheduler ?? dispatcher;
			_subscription = Observable.Create<T>(observer =>
			{
				// The scheduled work and the inner subscription both join the composite, so
				// disposing cancels whichever one currently exists.
				var scheduler = initScheduler;
				var disposable = new CompositeDisposable();
				scheduler.Schedule(() => stateSource().Subscribe(observer).DisposeWith(disposable)).DisposeWith(disposable);
				return disposable;
			})
				.ObserveOn(dispatcher)
				.Subscribe(state => PublishState(state),
						ex => this.Log().Fatal("EnumObservableSource StateSource produced an error.  Stopping.", ex),
						() => { });
		}

		private static readonly Dictionary<string, T> EnumValues;

		private static readonly Regex ParsingRegex;
		private static readonly bool IsFlags;
		private readonly static Func<StateData,T,bool> MatchState;

		/// <summary>
		/// Runs once per closed type T.
		/// </summary>
		static EnumObservableSource()
		{
			// Names are upper-cased so that regex captures, which are also upper-cased, find them
			// whatever casing the query used.
			var enumNames = EnumHelper.GetNames<T>()
				.Select(x => x.ToUpperInvariant()).ToArray();
			var enumValues = EnumHelper.GetValues<T>();
			EnumValues = new Dictionary<string, T>(enumNames.Count());

			for (var i = 0; i < enumNames.Length; i++)
			{
				// Pairs names with values by index, which relies on both helpers returning members
				// in the same order.
				EnumValues[enumNames[i]] = enumValues[i];
			}

			// With members LOADING and READY the alternation is "LOADING|READY|STATE", so
			// "IsNotLoadingOrReady_ToVisibility" yields verb IS, NOT, property captures LOADING
			// and READY, operator OR and type Visibility.
			var str = string.Join("|", enumNames.Select(Regex.Escape));
			str += "|STATE";
			ParsingRegex = new Regex("^(?<verb>((IS)|(GET)))(?<not>NOT)?(?:(?<property>"+str+")+(?<operator>OR|AND)?)+(?:_(?:TO)?(?<type>\\w+))?$",
				RegexOptions.CultureInvariant | RegexOptions.Singleline | RegexOptions.IgnoreCase);

			IsFlags = typeof(T).GetCustomAttributes(typeof(FlagsAttribute), false).Any();
			MatchState = IsFlags ? new Func<StateData, T, bool>(MatchStateWithFlags) : MatchStateNoFlags;
		}

		/// <summary>
		/// The replay flag bypasses the duplicate check, so a newly added query is computed even
		/// when the state has not changed. The entries are copied to an array first because the
		/// loop writes back into _states.
		/// </summary>
		private void PublishState(T newState, bool isReplayingLastValue = false)
		{
			if (!isReplayingLastValue && newState.Equals(_lastState))
			{
				return;
			}

			if (_trace.IsEnabled)
				_trace.WriteEvent(1, newState.ToString());

			_lastState = newState;
			foreach (var state in _states.ToArray())
			{
				var value = GetNewValueForState(state.Value, newState);
				if (!value.Equals(state.Value))
				{
					_states[state.Key] = value;
					_conditionChangedSubject.OnNext(new KeyValuePair<string, object>(state.Key, value.Value));
					RaisePropertyChanged(state.Key);
				}
			}
		}

		/// <summary>
		/// NOT inverts the match before conversion. Type is matched case-insensitively, and any
		/// unrecognised type falls through to a bool result.
		/// </summary>
		private StateData GetNewValueForState(StateData stateData, T newState)
		{
			var match = MatchState(stateData,newState);
			if (stateData.Not)
				match = !match;

			switch (stateData.Type.ToUpperInvariant())
			{
				case "VISIBILITY":
					return new StateData
					{
						Not = stateData.Not,
						Operator = stateData.Operator,
						States = stateData.States,
						Type = "VISIBILITY",
						Value = match ? Visibility.Visible : Visibility.Collapsed
					};
				// The result is the raw current state; the match result is not used.
				case "STATE":
					// we ignore the not flags because here match has no meaning
					return new StateData
					{
						Not = false,
						Operator = stateData.Operator,
						States = stateData.States,
						Type = "STATE",
						Value = newState
					};
				case "BOOL":
				case "BOOLEAN":
				default:
					return new StateData
					{
						Not = stateData.Not,
						Operator = stateData.Operator,
						States = stateData.States,
						Type = "BOOL",
						Value = match
					};
			}
		}

		private static bool MatchStateNoFlags(StateData stateData, T newState)
		{
			return stateData.States.Contains(newState);
		}

		/// <summary>
		/// With Or, a listed value matches if it equals the current value or all of its bits are
		/// set in it: listed 1 and current 3 gives true, while a listed 0 matches only a current 0.
		/// With And, every listed value's bits must be set: listed 1 and 2 with current 3 gives
		/// true, with current 1 false.
		/// </summary>
		private static bool MatchStateWithFlags(StateData stateData, T newState)
		{
			var newStateValue = Convert.ToInt64(newState);
			if (stateData.Operator == Operator.Or)
			{
				foreach (var state in stateData.States)
				{
					var stateValue = Convert.ToInt64(state);
					if (stateValue == newStateValue)
					{
						return true;
					}

					if (stateValue != 0 && ((stateValue & newStateValue) == stateValue))
					{
						return true;
					}
				}
				return false;
			}
			if (stateData.Operator == Operator.And)
			{
				return stateData.States.Select(state => Convert.ToInt64(state))
					.All(stateValue => ((stateValue & newStateValue) == stateValue));
			}

			throw new InvalidOperationException("Unknown operator " + stateData.Operator);
		}

		#region IEnumObservableSource / INotifyPropertyChanged implementation

		public object this[string query]
		{
			get
			{
				EnsureStateExists(query);
				StateData collected;
				return _states.TryGetValue(query, out collected) ? collected.Value : null;
			}
		}

		/// <summary>
		/// Stores nothing when parsing fails or a rule is broken, so the query gets no entry.
		/// </summary>
		private void EnsureStateExists(string property)
		{
			if (_states.Keys.Any(p => p.Equals(property, StringComparison.Ordinal)))
			{
				return;
			}

			var match = ParsingRegex.Match(property);
			if (!match.Success)
			{
				if (this.Log().IsErrorEnabled)
				{
					this.Log().ErrorFormat("The state [{0}] does not exist. Check that it exists in [{1}]", property, typeof(T));
				}
				return;
			}

			// GET queries track every enum value with type STATE and report the current state; any
			// NOT or type suffix is ignored.
			if (match.Groups["verb"].Success && match.Groups["verb"].Value.ToUpper() == "GET")
			{
				var enumValues = EnumValues.Values.ToArray();
				_states.Add(property, new StateData { Type = "STATE", Not = false, States = enumValues });
			}
			else
			{
			
				var not = match.Groups["not"].Success;

				if (match.Groups["property"].Captures.OfType<Capture>().Any(x => !EnumValues.ContainsKey(x.Value.ToUpperInvariant())))
				{
					if (this.Log().IsErrorEnabled)
					{
						this.Log().ErrorFormat("The state [{0}] does not exist. Check that it exists in [{1}]", property, typeof(T));
					}
					return;
				}

				var states = match.Groups["property"].Captures.OfType<Capture>()
					.Select(x => x.Value.ToUpperInvariant())
					.Distinct()
					.Select(stateName => EnumValues[stateName])
					.ToArray()
					;

				// Distinct reduces repeated operators, so a length above one means both kinds
				// appear. No operator gives an empty array, and FirstOrDefault then yields Or, the
				// enum's zero member.
				var operators = match.Groups["operator"].Captures.OfType<Capture>()
					.Select(x => x.Value.ToUpperInvariant())
					.Distinct()
					.Select(str =>
					{
						switch (str)
						{
							case "AND":
								return Operator.And;
							default:
								return Operator.Or;
						}
					})
					.ToArray()
					;
				if (operators.Length > 1)
				{
					if (this.Log().IsErrorEnabled)
					{
						this.Log().ErrorFormat("You cannot mix both 'and' and 'or' operators in the same query.");
					}
					return;
				}

				var matchOperator = operators.FirstOrDefault();
				if (matchOperator == Operator.And)
				{
					if (!IsFlags)
					{
						if (this.Log().IsErrorEnabled)
						{
							this.Log().ErrorFormat("The 'and' operator can only be used with Enums having Flags.");
						}
						return;
					}

					// A zero value has no bits, so it would always count as contained under And.
					if (states.Any(x => Convert.ToInt64(x) == 0))
					{
						if (this.Log().IsErrorEnabled)
						{
							this.Log().ErrorFormat("The 'and' operator cannot be used with a default value (=0).");
						}
						return;
					}
				}

				var type = match.Groups["type"].Success ? match.Groups["type"].Value : "BOOL";

				_states.Add(property, new StateData { Not = not, Operator = matchOperator, States = states, Type = type });
			}

			// Fills the new entry from the last state and notifies bindings if the computed value
			// differs from the empty record.
			PublishState(_lastState, true);
		}
		
		/// <summary>
		/// Holds default(T) until the first value arrives, so queries read earlier are evaluated
		/// against default(T).
		/// </summary>
		private T _lastState;
		
		private void RaisePropertyChanged(string propertyName)
		{
			if (PropertyChanged == null)
			{
				return;
			}

			// The name uses the form "Item[key]" so that bindings on that indexer path refresh.
			// Each listener is called separately, so one that throws does not stop the rest.
			var args = new PropertyChangedEventArgs("Item[" + propertyName + "]");
			foreach (PropertyChangedEventHandler listener in PropertyChanged.GetInvocationList())
			{
				try
				{
					listener(this, args);
				}
				catch (Exception e)
				{
					this.Log().Error("PropertyChanged listener exception", e);
				}
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		#endregion

		public void Dispose()
		{
			_subscription.Dispose();
			_conditionChangedSubject.Dispose();
		}

		/// <summary>
		/// Emits the query key and its new value for every changed entry, whether the change comes
		/// from the state stream or from a replay after a new query is added.
		/// </summary>
		public IObservable<KeyValuePair<string, object>> ConditionChanged
		{
			get { return _conditionChangedSubject; }
		}
	}
}
