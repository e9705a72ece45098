/*
 * Looks up a view model's dynamic properties by name, defaulting to the calling member's name. The
 * untyped lookup registers the name against DynamicProperties. The typed lookup wraps that result
 * in a DynamicProperty<T> cached per name in the VolatileStore. DeclareProperty declares a
 * property through the builder's Properties extension.
 */
using System;
using System.Runtime.CompilerServices;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Presentation.Light;
using velneNex.Umbrella.Presentation.Light.Extensions.DynamicProperties;

namespace velneNex.Umbrella.Presentation.Light
{
	public static class ViewModelExtensions
	{
		public static IDynamicProperty GetProperty(this ViewModelBase model, [CallerMemberName] string name = null)
		{
			name.Validation().NotNullOrEmpty("name");

			// DynamicProperties stays null until the view model has been set up, so asking earlier
			// throws with a hint instead of a null reference.
			if (((IViewModelExtensionSource)model).DynamicProperties == null)
			{
				throw new InvalidOperationException("DynamicProperties not available yet.  Ensure you're setting the ServiceLocator.");
			}

			return ((IViewModelExtensionSource)model).DynamicProperties.Register(name);
		}

		public static IDynamicProperty<T> GetProperty<T>(this ViewModelBase model,
			[CallerMemberName] string propertyName = null)
		{
			// The cache key holds only the property name, not T, so one typed wrapper is reused
			// per name. A second request for the same name with a different T fails the cast.
			return (IDynamicProperty<T>)((IViewModelExtensionSource)model).VolatileStore.FindOrCreate(
				"TypedProperty_" + propertyName,
				() => new DynamicProperty<T>(model, model.GetProperty(propertyName)));
		}


		[Legacy("NV0039")]
		public static void DeclareProperty<T>(this ViewModelBase model,
			string propertyName, Func<T> factory)
		{
			model.Build(vmb => vmb.Properties(pb => pb.Attach(propertyName, factory, null)));
		}
	}
}
