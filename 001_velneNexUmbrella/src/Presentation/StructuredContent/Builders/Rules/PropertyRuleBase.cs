using System;
using System.Threading;
using System.Threading.Tasks;
using System.Reactive.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Threading.Tasks;
using System.Reactive.Disposables;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Presentation.Light;

namespace velneNex.Umbrella.Presentation.StructuredContent.Builders.Rules
{
	internal abstract class PropertyRuleBase<T> : IRule, IDisposable
	{
		private readonly IDynamicProperty<T> _property;
		private readonly IScheduler _scheduler;
		private readonly Observables.ReplayOneSubject<IRuleValidationResult> _resultSubject;
		private IDisposable _subscription;

		protected abstract Task<IRuleValidationResult> InnerValidate(T value, CancellationToken ct);

		protected PropertyRuleBase(IDynamicProperty<T> property, IScheduler scheduler)
		{
			_property = property;
			_scheduler = scheduler;
			_resultSubject = new Observables.ReplayOneSubject<IRuleValidationResult>(Scheduler.Immediate, Observables.ReplayOneSubjectMode.Default);

			InvalidateResult();
		}

		/// <summary>
		/// Starts validating the property's values; a rule calls it last in its constructor, once it is built.
		/// </summary>
		protected void SubscribeToProperty(RuleOperationMode mode)
		{
			_subscription = SubscribeToProperty(_property, mode, InnerValidate);
		}

		/// <summary>
		/// Subscribe to a new property and invoke the callback any time it produces a new value, 
		/// following the read-mode behavior of the current instance (i.e. whether it should be immediate or throttled).
		/// </summary>
		/// <returns>The handle to be used to unsubscribe from property changes</returns>
		protected IDisposable SubscribeToProperty<TProperty>(IDynamicProperty<TProperty> property, RuleOperationMode mode, Func<TProperty, CancellationToken, Task<IRuleValidationResult>> callback)
		{
			//Subscribe to property changes and invoke respective validation callback
			switch (mode)
			{
				case RuleOperationMode.Automatic:
					return property
						.Value
						.SelectManyDisposePrevious(callback)
						.Subscribe(
							r => this._resultSubject.OnNext(r),
							ex => this.Log().Error(property.Name, ex)
						);

				case RuleOperationMode.Throttled:
					return property
						.Value
						.Throttle(TimeSpan.FromMilliseconds(250), _scheduler)
						.SelectManyDisposePrevious(callback)
						.Subscribe(
							r => this._resultSubject.OnNext(r),
							ex => this.Log().Error(property.Name, ex)
						);

				case RuleOperationMode.Manual:
					return property
						.Value
						.Throttle(TimeSpan.FromMilliseconds(100), _scheduler)
						.SelectManyDisposePrevious(x => _resultSubject.Take(1))
						.Where(r => r != null && r.Level != RuleResultLevel.NotEvaluated)
						.Subscribe(r =>
							{
								this._resultSubject.OnNext(ValidationResult.NotEvaluatedResult);
							},
							ex => this.Log().Error(property.Name, ex));
			}

			return Disposable.Empty;
		}

		public IObservable<IRuleValidationResult> ObserveResult()
		{
			return _resultSubject;
		}

		public async Task<IRuleValidationResult> Validate(CancellationToken ct, bool forced = false)
		{
			if (!forced)
			{
				var r = await _resultSubject.FirstAsync(ct);

				if (r != null
					&& r.Level != RuleResultLevel.NotEvaluated)
				{
					return r;
				}
			}

			// This cannot use DynamicPropertyExtensions.When() because it allow early exit
			var value = await _property;
			var result = await InnerValidate(value, ct);

			_resultSubject.OnNext(result);

			return result;
		}

		/// <summary>
		/// Clear the actual result (Result level will be 'NotEvaluated').
		/// When rule mode is semi automatic, this is generaly used after a call to the 'Validate' method.
		/// </summary>
		public void InvalidateResult()
		{
			_resultSubject.OnNext(ValidationResult.NotEvaluatedResult);
		}

		public virtual void Dispose()
		{
			if (_subscription != null)
			{
				_subscription.Dispose();
			}

			_resultSubject.Dispose();
		}
	}
}
