using System;
using System.Threading;
using System.Threading.Tasks;

namespace velneNex.Umbrella.Presentation.StructuredContent
{
	public interface IRule
	{
		IObservable<IRuleValidationResult> ObserveResult();

		/// <summary>
		/// Validates the rule; unless forced, an already evaluated result is returned as is.
		/// </summary>
		Task<IRuleValidationResult> Validate(CancellationToken ct, bool forced = false);
	}
}
