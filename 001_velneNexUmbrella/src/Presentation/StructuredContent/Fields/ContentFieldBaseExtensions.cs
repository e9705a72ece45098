/*
 * Collapses a field's rule validation results into a single level, the highest one returned.
 */
namespace velneNex.Umbrella.Presentation.StructuredContent.Fields
{
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using velneNex.Umbrella.Extensions;

	public static class ContentFieldBaseExtensions
	{
		public static async Task<RuleResultLevel> ValidateRules(this IContentFieldBase field, CancellationToken ct, bool forced = false)
		{
			var results = await field.ValidateRulesAndGetResults(ct, forced);
			// With no results the answer is Success, not whatever MaxOrDefault yields for an empty
			// sequence.
			if (results.None()) {
				return RuleResultLevel.Success;
			}

			return results.Select(x => x.Level).MaxOrDefault();
		}
		
	}
}
