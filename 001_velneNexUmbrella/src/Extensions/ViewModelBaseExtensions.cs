/*
 * Stores and reads back the view activity instance linked to a view model, kept in one static
 * dictionary shared by every view model under the key "instance".
 */
namespace velneNex.Umbrella.Extensions
{
	using System.ComponentModel;
	using Presentation.Light;
	using Umbrella.Collections;
	using velneNex.Umbrella.Presentation.Activities.ViewActivities;

	public static class ViewModelBaseExtensions
	{
		#region ViewActivityInstance related extensions

		private static readonly WeakAttachedDictionary<ViewModelBase, string> _properties = new WeakAttachedDictionary<ViewModelBase, string>();

		[EditorBrowsable(EditorBrowsableState.Never)]
		public static void SetInstance(this ViewModelBase vm, IViewActivityInstance instance)
			=> _properties.SetValue(vm, "instance", instance);

		/// <summary>
		/// The factory gives null as the fallback for a view model that has no instance set.
		/// </summary>
		public static IViewActivityInstance GetActivity(this ViewModelBase vm)
			=> _properties.GetValue(vm, "instance", () => default(IViewActivityInstance));

		#endregion
	}
}
