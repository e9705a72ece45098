/*
 * Validates a pair of values from two dynamic properties with one async predicate, giving Success
 * or a result at the configured invalid level. The base class watches the first property and calls
 * InnerValidate. The constructor also subscribes to the second property with the same mode, so
 * InnerValidate2 runs when that property changes. Each path reads the other property's current
 * value with FirstAsync, so both paths feed the same predicate and the same message.
 */
using System;
using System.Reactive.Concurrency;
using System.Reactive.Threading.Tasks;
using System.Threading;
using System.Threading.Tasks;
using velneNex.Umbrella.Presentation.Light;
using velneNex.Umbrella.Extensions;

namespace velneNex.Umbrella.Presentation.StructuredContent.Builders.Rules
{
	internal class BooleanAsyncRule<T1, T2> : PropertyRuleBase<T1>
	{
		private readonly IDynamicProperty<T1> _property1;
		private readonly IDynamicProperty<T2> _property2;
		private readonly Func<T1, T2, CancellationToken, Task<bool>> _validation;
		private readonly Func<string> _errorMessage;
		private readonly RuleResultLevel _invalidLevel;
		private readonly IDisposable _subscriptionToProperty2;

		public BooleanAsyncRule(
			IDynamicProperty<T1> property1,
			IDynamicProperty<T2> property2,
			Func<T1, T2, CancellationToken, Task<bool>> validation,
			Func<string> errorMessage,
			RuleOperationMode mode,
			RuleResultLevel invalidLevel,
			IScheduler scheduler)
			: base(property1, scheduler)
		{
			_property1 = property1;
			_property2 = property2;
			_validation = validation;
			_errorMessage = errorMessage;
			_invalidLevel = invalidLevel;

			// Kept in a field so Dispose can release it; this subscription is made before the base
			// subscription is started on the next line.
			_subscriptionToProperty2 = this.SubscribeToProperty(property2, mode, InnerValidate2);
			SubscribeToProperty(mode);
		}

		protected async override Task<IRuleValidationResult> InnerValidate(T1 value, CancellationToken ct)
		{
			// The second property's value is awaited before the predicate runs; a null message
			// factory gives an empty error text.
			return await _validation(value, await _property2.GetValue<T2>().FirstAsync(ct), ct)
				? new ValidationResult(RuleResultLevel.Success)
				: new ValidationResult(_invalidLevel, _errorMessage != null ? _errorMessage() : string.Empty);
		}

		private async Task<IRuleValidationResult> InnerValidate2(T2 value, CancellationToken ct)
		{
			return await _validation(await _property1.GetValue<T1>().FirstAsync(ct), value, ct)
				? new ValidationResult(RuleResultLevel.Success)
				: new ValidationResult(_invalidLevel, _errorMessage != null ? _errorMessage() : string.Empty);
		}

		public override void Dispose()
		{
			_subscriptionToProperty2.Dispose();
			base.Dispose();
		}
	}
}
