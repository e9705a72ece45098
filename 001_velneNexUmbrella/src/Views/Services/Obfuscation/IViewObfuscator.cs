/*
 * Controls an Android view, applying a flag state asynchronously with optional transitions.
 */
namespace velneNex.Umbrella.Views.Services.Obfuscation
{
	using System.Threading;
	using System.Threading.Tasks;
	using View = global::Android.Views.View;

	public interface IViewObfuscator
	{
		View View { get; }

		Task Update(CancellationToken ct, bool isObfuscated, bool useTransitions);
	}
}
