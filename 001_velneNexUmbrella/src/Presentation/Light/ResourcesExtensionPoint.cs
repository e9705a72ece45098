/*
 * Exposes string resources to a view model. The constructor rejects a null view model and resolves
 * a resources service from its service locator. Each lookup method passes the id to that service's
 * Get.
 */
using System.ComponentModel;
using System.Threading.Tasks;
using velneNex.Umbrella.Extensions;

namespace velneNex.Umbrella.Presentation.Light
{
	public sealed class ResourcesExtensionPoint : IExtensionPoint<ViewModelBase>, IExtensionPoint
	{
		private Uno.UI.IResourcesService _resourcesService;

		public ResourcesExtensionPoint(ViewModelBase source)
		{
			source.Validation().NotNull("source");
			ExtendedValue = source;

			// Resolved once, so a later change to the view model's ServiceLocator does not affect
			// this instance.
			_resourcesService = source.ServiceLocator.GetInstance<Uno.UI.IResourcesService>();
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public string GetStringSync(string id)
		{
			return _resourcesService.Get(id);
		}

		public async Task<string> GetStringAsync(string id)
		{
			return _resourcesService.Get(id);
		}

		public string GetString(string scope, string id)
		{
			return _resourcesService.Get(id);
		}

		#region IExtensionPoint

		public ViewModelBase ExtendedValue
		{
			get;
			private set;
		}

		/// <summary>
		/// The non-generic interface sees the same view model, typed as object.
		/// </summary>
		object IExtensionPoint.ExtendedValue
		{
			get { return ExtendedValue; }
		}
		#endregion
	}
}
