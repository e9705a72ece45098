using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Microsoft.Practices.ServiceLocation;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Presentation.Activities.Prerequisites;

namespace velneNex.Umbrella.Presentation.Activities
{
	public class ActivityInstance : IDisposable, IServiceLocatorProvider
	{
		public static ActivityInstance Aborted { get; } = new ActivityInstance();

		private readonly IServiceLocator _serviceLocator;

		private readonly IActivity _activity;

		public ReadOnlyDictionary<string, object> Parameters { get; }

		private readonly IObservable<ConditionsValidationSummary> _conditions;

		private readonly IDisposable _conditionsSubscription; // Must be kept alive allow the permanent validation
		private readonly ObservableCombiner<bool> _restoreGateCombiner; // The internal gate, is updated by public methods AddConditionsRestoreGate

		private ActivityInstance()
		{
			Parameters = new ReadOnlyDictionary<string, object>(new Dictionary<string, object>(0));
		}

		internal ActivityInstance(
			IActivity activity,
			IServiceLocator serviceLocator,
			IDictionary<string, object> parameters,
			IEnumerable<IConditionValidator> conditions,
			IScheduler conditionsScheduler
		)
		{
			_activity = activity.Validation().NotNull(nameof(activity));
			_serviceLocator = serviceLocator.Validation().NotNull(nameof(serviceLocator));
			Parameters = new ReadOnlyDictionary<string, object>(parameters.Validation().NotNull(nameof(parameters)));

			var scheduler = conditionsScheduler.Validation().NotNull(nameof(conditionsScheduler));
			var c = conditions.Validation().NotNull(nameof(conditions)).ToArray();
			_restoreGateCombiner = ObservableCombiner<bool>.CreateWithReplay(scheduler);
			var instances = Validate(c, scheduler);
			_conditions = instances;

			_conditionsSubscription = instances.Connect();
		}

		IServiceLocator IServiceLocatorProvider.ServiceLocator => _serviceLocator;

		/// <summary>
		/// Get the replayed conditions result and observe all future validations
		/// </summary>
		/// <remarks>
		/// Not all the conditions has been yet evaluated (cf. predicate is not null). Use IsCompleted to ensure all conditions has been validated
		/// </remarks>
		public IObservable<ConditionsValidationSummary> GetAndObserveConditionSummary()
		{
			return _conditions;
		}

		/// <summary>
		/// Adds a observable gate that may be used by IConditionValidator to ignore condition restore.
		/// </summary>
		/// <param name="gate">The gate that will disable the restoration of the conditions</param>
		/// <remarks>
		/// Gates may be added and removed, code using AddConditionsRestoreGate is resposible to Dispose added gates.
		/// </remarks>
		/// <returns>A disposable that can be used to remove the gate</returns>
		public IDisposable AddConditionsRestoreGate(IObservable<bool> gate)
		{
			return _restoreGateCombiner.Add(gate.DistinctUntilChanged());
		}

		private IConnectableObservable<ConditionsValidationSummary> Validate(
			IConditionValidator[] conditions,
			IScheduler scheduler
		)
		{
			if (conditions.None())
			{
				return Observable.Return(ConditionsValidationSummary.Empty, scheduler).Replay(1, scheduler);
			}

			var canRestore = _restoreGateCombiner.Select(canRestores => canRestores.AllTrue());

			return conditions
					.Select(condition => condition.Validate(canRestore))
					.CombineLatest()
					.Select(validations => new ConditionsValidationSummary(validations.ToArray()))
					.TakeWhileWithLast( // On last => Removes the last conditions as we don't want to restart evaluating the following activity step.
						summary => summary.GlobalState < ConditionState.Completed
					)
					.Replay(1, scheduler);
		}

		public void Dispose()
		{
			_restoreGateCombiner?.Dispose();
			_conditionsSubscription?.Dispose();
		}
	}
}
