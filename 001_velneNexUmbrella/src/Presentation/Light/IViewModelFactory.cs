using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Practices.ServiceLocation;

namespace velneNex.Umbrella.Presentation.Light
{
	/// <summary>
	/// Creates view models by type, injects them and binds them to their views.
	/// </summary>
	public interface IViewModelFactory
	{
		Task<ViewModelBase> CreateAndBind(CancellationToken ct, Type type, FuncAsync<Android.Views.View> viewProvider, IServiceLocator serviceLocator = null, IDictionary<string, object> parameters = null, Action<IViewModelBuilder> extraBuildAction = null);

		void AppendViewModelBuilder(Func<IViewModelBuilder, IViewModelBuilder> builderSelector);
	}
}
