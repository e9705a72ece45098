using System;

namespace velneNex.Umbrella.Presentation.Light
{
	/// <summary>
	/// Resolves the services of a view model into its fields.
	/// </summary>
	public interface IServiceReferenceBuilder
	{
		IServiceReferenceBuilder Resolve<T>(out T fieldSetter, string name = null)
			where T : class;

		IServiceReferenceBuilder Resolve<T>(out Func<T> lazyFieldSetter, string name = null)
			where T : class;
	}
}
