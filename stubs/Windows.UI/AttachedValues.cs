/*
 * Stand-in for the Uno-on-Android extensions which read and write a dependency property on an
 * object known only as an object, not the platform: the object must be a dependency object.
 */
namespace Windows.UI.Xaml
{
	public static class ObjectDependencyPropertyExtensions
	{
		public static object GetValue(this object instance, DependencyProperty property) => ((IDependencyObject)instance).GetValue(property);

		public static void SetValue(this object instance, DependencyProperty property, object value) => ((IDependencyObject)instance).SetValue(property, value);
	}
}
