/*
 * Stand-in for Uno's binding metadata, not the platform: the application may hand in a provider
 * which knows how to create the bindable types; without one, callers create the types themselves.
 */
using global::System;

namespace Uno.Presentation.Binding
{
	public interface IBindableType
	{
		Func<object> CreateInstance();
	}

	public interface IBindableMetadataProvider
	{
		IBindableType GetBindableTypeByType(Type type);
	}

	public static class BindingPropertyHelper
	{
		public static IBindableMetadataProvider BindableMetadataProvider { get; set; }
	}
}
