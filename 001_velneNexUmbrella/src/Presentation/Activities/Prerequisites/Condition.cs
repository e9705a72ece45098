/*
 * Acts as a launch prerequisite that checks a condition and, when it is false, either runs an
 * acquire delegate or throws. When an observe function is supplied, Invoke also registers a
 * Validator with the launch context. The Validator then keeps watching the condition and reports
 * Satisfied, Validating or Lost. When the condition turns false, it re-runs acquisition once the
 * registered can-restore sources allow it. Launch-time and background acquisition both call the
 * same wrapped acquire delegate.
 */
using System;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Practices.ServiceLocation;
using velneNex.Umbrella.Concurrency;
using velneNex.Umbrella.Extensions;

namespace velneNex.Umbrella.Presentation.Activities.Prerequisites
{
    public sealed class Condition : IActivityConditionPrerequisite, IActivityPrerequisite
	{
		private readonly FuncAsync<IActivity, IServiceLocator, bool> _isSatisfied;
		private readonly Func<IServiceLocator, IObservable<bool>> _getAndObserveIsSatisfied;
		private readonly FuncAsync<IServiceLocator, PrerequisiteResult> _acquire;
		private readonly Func<IServiceLocator, Validator> _getValidator;

		public Condition(string name, FuncAsync<IActivity, IServiceLocator, bool> isSatisfied, Func<IServiceLocator, IObservable<bool>> getAndObserveIsSatisfied, FuncAsync<IServiceLocator, PrerequisiteResult> acquire)
		{
			this.Name = name;
			this._isSatisfied = isSatisfied;
			this._getAndObserveIsSatisfied = getAndObserveIsSatisfied;
			this._acquire = acquire.LockInvocation(InvocationLockingMode.Share);
			// The memoized factory hands repeated launches with the same service locator one
			// Validator, so they share its result stream and can-restore combiner.
			this._getValidator = Funcs.Create<IServiceLocator, Validator>(this.GetValidatorCore).AsLockedMemoized();
		}

		public string Name { get; }

		public async Task<PrerequisiteResult> Invoke(CancellationToken ct, ActivityLaunchingContext context)
		{
			// The validator is added before the synchronous check, so it is already registered
			// even when the check or acquisition throws.
			if (this._getAndObserveIsSatisfied != null)
			{
				context.AddCondition(this._getValidator(context.ServiceLocator));
			}

			var isSatisfied = await this._isSatisfied(ct, context.Activity, context.ServiceLocator);
			if (isSatisfied)
			{
				return PrerequisiteResult.Completed;
			}
			else if (this._acquire == null)
			{
				// Without an acquire delegate an unsatisfied condition cannot be obtained, so the
				// launch fails here.
				throw new InvalidOperationException($"Condition '{this.Name}' is not satisfied.");
			}
			else
			{
				return await this._acquire(ct, context.ServiceLocator);
			}
		}

		private Validator GetValidatorCore(IServiceLocator serviceLocator)
			=> new Validator(this, serviceLocator, Schedulers.Default);

		/// <summary>
		/// Turns the observed condition into a shared, replayed stream of validation states that
		/// stays subscribed once anyone has subscribed.
		/// </summary>
		private class Validator : IConditionValidator
		{
			private readonly Condition _condition;
			private readonly IServiceLocator _serviceLocator;
			private readonly IScheduler _scheduler;
			private readonly IObservable<ConditionValidationResult> _result;
			private readonly ObservableCombiner<bool> _canRestoreCombiner;

			private bool _isKeepingValidationResultAlive;

			public Validator(Condition condition, IServiceLocator serviceLocator, IScheduler scheduler)
			{
				this._condition = condition;
				this._serviceLocator = serviceLocator;
				this._scheduler = scheduler;
				// Collects the can-restore observable of every current Validate subscriber and
				// replays the latest combined values to late readers.
				this._canRestoreCombiner = ObservableCombiner<bool>.CreateWithReplay(scheduler);
				this._result = this.BuildResult();
			}

			/// <summary>
			/// Each subscriber's source joins the combiner only while its subscription lives;
			/// Observable.Using disposes the handle returned by Add on unsubscribe.
			/// </summary>
			public IObservable<ConditionValidationResult> Validate(IObservable<bool> getAndObserveCanRestore)
				=> Observable.Using(
					() => this._canRestoreCombiner.Add(getAndObserveCanRestore),
					_ => this._result
				);

			/// <summary>
			/// Materialize turns an error or completion of the condition into an ordinary value, so
			/// TryRestore can map it to Lost. SelectManyDisposePrevious drops an in-progress
			/// restore when a newer value arrives. When the stream ends it emits a final Lost, and
			/// when it errors the error is logged and mapped to Lost.
			/// </summary>
			private IObservable<ConditionValidationResult> BuildResult()
				=> this._condition._getAndObserveIsSatisfied
					.Invoke(this._serviceLocator)
					.DistinctUntilChanged()
					.Materialize()
					.SelectManyDisposePrevious(this.TryRestore)
					.DistinctUntilChanged()
					.Concat(Observable.Return(new ConditionValidationResult(this._condition.Name, ConditionValidationState.Lost), Schedulers.Default))
					.CatchAndLog(
						_ => $"Condition '{this._condition.Name}' failed",
						() => new ConditionValidationResult(this._condition.Name, ConditionValidationState.Lost),
						this._scheduler
					)
					.LogInfo(this.Log(), $"Condition '{this._condition.Name}'")
					.ReplayOneRefCount(this._scheduler)
					.DoOnSubscribe(this.KeepValidationResultAlive);

			private IObservable<ConditionValidationResult> TryRestore(Notification<bool> isSatisfied)
				=> Observable.Create<ConditionValidationResult>(
					async (observer, ct) =>
					{
						// Once the source has ended or failed, the condition can no longer be
						// watched, so it is reported as Lost.
						if (isSatisfied.Kind == NotificationKind.OnError || isSatisfied.Kind == NotificationKind.OnCompleted)
						{
							observer.OnNext(new ConditionValidationResult(this._condition.Name, ConditionValidationState.Lost));
						}
						else if (isSatisfied.Value)
						{
							observer.OnNext(new ConditionValidationResult(this._condition.Name, ConditionValidationState.Satisfied));
						}
						else if (this._condition._acquire == null)
						{
							observer.OnNext(new ConditionValidationResult(this._condition.Name, ConditionValidationState.Lost));
						}
						else
						{
							observer.OnNext(new ConditionValidationResult(this._condition.Name, ConditionValidationState.Validating));

							ConditionValidationState result;
							try
							{
								// Waits until some can-restore source emits true, or until none
								// are registered. For example, [false, true] proceeds, while
								// [false] keeps waiting.
								await this._canRestoreCombiner.Where(canRestores => canRestores.AnyTrueOrDefault(true)).FirstAsync(ct);
								result = await this._condition._acquire(ct, this._serviceLocator) == PrerequisiteResult.Completed
									? ConditionValidationState.Satisfied
									: ConditionValidationState.Lost;
							}
							catch (OperationCanceledException)
							{
								// Cancellation, for example when a newer condition value replaces
								// this restore, ends the attempt without reporting a state.
								return;
							}
							catch (Exception error)
							{
								this.Log().Error($"An exception was thrown while restoring condition '{this._condition.Name}'. Mark it as Lost.", error);
								result = ConditionValidationState.Lost;
							}

							observer.OnNext(new ConditionValidationResult(this._condition.Name, result));
						}

						observer.OnCompleted();
					}
				);

			/// <summary>
			/// The flag limits this to one internal subscription. That subscription keeps the
			/// ref-counted result alive after outside subscribers leave.
			/// </summary>
			private void KeepValidationResultAlive()
			{
				if (this._isKeepingValidationResultAlive)
				{
					return;
				}

				this._isKeepingValidationResultAlive = true;

				this._result
					.Subscribe(
						_ => { },
						e => this.Log().Error("Error during subscription of ValidationResult.", e)
					)
					.DisposeWith(new CompositeDisposable());
			}
		}
	}
}
