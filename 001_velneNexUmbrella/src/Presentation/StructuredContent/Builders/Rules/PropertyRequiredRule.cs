/*
 * Checks that a dynamic property holds a value, and for strings that the trimmed text reaches a
 * minimum length. Each result is published through a subject that holds the latest one. The
 * constructor seeds that subject with NotEvaluated and then wires the property's value stream
 * according to the mode. Validate either returns the held evaluated result or re-reads the
 * property and recomputes, while InvalidateResult resets the held result so the next Validate
 * recomputes.
 */
using System;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading;
using System.Threading.Tasks;
using velneNex.Umbrella.Observables;
using velneNex.Umbrella.Presentation.Light;
using velneNex.Umbrella.Extensions;

namespace velneNex.Umbrella.Presentation.StructuredContent.Builders.Rules
{
	internal class PropertyRequiredRule : IRule, IDisposable
	{
		private readonly IDynamicProperty _property;
		private readonly ushort _minLength;
		private readonly Func<string> _errorMessage;
		private readonly RuleResultLevel _invalidLevel;
		private readonly IScheduler _scheduler;
		private readonly ReplayOneSubject<IRuleValidationResult> _resultSubject;
		private readonly IDisposable _subscription;

		public PropertyRequiredRule(IDynamicProperty property, ushort minLength, RuleOperationMode mode, Func<string> errorMessage, RuleResultLevel invalidLevel, IScheduler scheduler)
		{
			_property = property;
			_minLength = minLength;
			_errorMessage = errorMessage;
			_invalidLevel = invalidLevel;
			_scheduler = scheduler;
			_resultSubject = new ReplayOneSubject<IRuleValidationResult>(scheduler, ReplayOneSubjectMode.Default);

			// Seeding before subscribing gives Validate's FirstAsync a value to read even before
			// any change has arrived.
			InvalidateResult();
			_subscription = SubscribeToProperty(_property, mode, InnerValidate);
		}

		private IDisposable SubscribeToProperty(IDynamicProperty property, RuleOperationMode mode, Func<object, IRuleValidationResult> callback)
		{
			switch (mode)
			{
				case RuleOperationMode.Automatic:

					return property.Value.Select(x => x.Value).Select(callback)
						.Subscribe(r => _resultSubject.OnNext(r), ex => this.Log().Error(property.Name, ex));

				case RuleOperationMode.Throttled:

					// Validates only after the value has been quiet for 250 ms; errors are logged
					// with the property name and end the subscription.
					return property.Value.Throttle(TimeSpan.FromMilliseconds(250), _scheduler).Select(x => x.Value).Select(callback)
						.Subscribe(r => _resultSubject.OnNext(r), ex => this.Log().Error(property.Name, ex));

				case RuleOperationMode.Manual:

					// Never validates on change: 100 ms after edits settle, it takes one result
					// from the subject and, if that result was evaluated, replaces it with
					// NotEvaluated so a later Validate recomputes.
					return property.Value.Throttle(TimeSpan.FromMilliseconds(100), _scheduler)
						.SelectManyDisposePrevious(x => _resultSubject.Take(1))
						.Where(r => r != null && r.Level != RuleResultLevel.NotEvaluated)
						.Subscribe(r => _resultSubject.OnNext(ValidationResult.NotEvaluatedResult), ex => this.Log().Error(property.Name, ex));

				default:

					return Disposable.Empty;
			}
		}

		public IObservable<IRuleValidationResult> ObserveResult()
		{
			return _resultSubject;
		}

		public async Task<IRuleValidationResult> Validate(CancellationToken ct, bool forced = false)
		{
			if (!forced)
			{
				var currentResult = await _resultSubject.FirstAsync(ct);
				if (currentResult != null && currentResult.Level != RuleResultLevel.NotEvaluated)
				{
					return currentResult;
				}
			}

			var value = await _property.Value.Select(x => x.Value).FirstAsync(ct);
			var r = InnerValidate(value);
			_resultSubject.OnNext(r);

			return r;
		}

		private IRuleValidationResult InnerValidate(object value)
		{
			// Strings pass when their trimmed length reaches _minLength, e.g. "  ab " trims to
			// length 2 and fails with a minimum of 3; other values pass when non-null, and null
			// fails even with a minimum of 0.
			if (!(value is string string_value ? string_value.Trim().Length >= _minLength : value != null))
			{
				return new ValidationResult(_invalidLevel, _errorMessage != null ? _errorMessage() : string.Empty);
			}

			return new ValidationResult(RuleResultLevel.Success);
		}

		public void InvalidateResult()
		{
			_resultSubject.OnNext(ValidationResult.NotEvaluatedResult);
		}

		public void Dispose()
		{
			if (_subscription != null)
			{
				_subscription.Dispose();
			}

			_resultSubject.Dispose();
		}
	}
}
