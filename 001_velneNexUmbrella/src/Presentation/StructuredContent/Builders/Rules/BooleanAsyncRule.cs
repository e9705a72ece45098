/*
 * Turns an async true/false predicate over one dynamic property into a rule result: true gives
 * Success, and false gives the configured invalid level with the factory's message, or an empty
 * text when no factory is given. The base class decides when InnerValidate runs, according to the
 * mode passed to SubscribeToProperty.
 */
using System;
using System.Reactive.Concurrency;
using System.Threading;
using System.Threading.Tasks;
using velneNex.Umbrella.Presentation.Light;

namespace velneNex.Umbrella.Presentation.StructuredContent.Builders.Rules
{
	internal class BooleanAsyncRule<T> : PropertyRuleBase<T>
	{
		private readonly Func<T, CancellationToken, Task<bool>> _validation;
		private readonly Func<string> _errorMessage;
		private readonly RuleResultLevel _invalidLevel;

		public BooleanAsyncRule(
			IDynamicProperty<T> property,
			Func<T, CancellationToken, Task<bool>> validation,
			Func<string> errorMessage,
			RuleOperationMode mode,
			RuleResultLevel invalidLevel,
			IScheduler scheduler)
			: base(property, scheduler)
		{
			_validation = validation;
			_errorMessage = errorMessage;
			_invalidLevel = invalidLevel;

			SubscribeToProperty(mode);
		}

		protected async override Task<IRuleValidationResult> InnerValidate(T value, CancellationToken ct)
		{
			return await _validation(value, ct)
				? new ValidationResult(RuleResultLevel.Success)
				: new ValidationResult(_invalidLevel, _errorMessage != null ? _errorMessage() : string.Empty);
		}
	}
}
