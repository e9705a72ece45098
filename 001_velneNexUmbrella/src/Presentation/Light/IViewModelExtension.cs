using System;
using System.Collections.Generic;
using velneNex.Umbrella.Collections;
using velneNex.Umbrella.Threading;

namespace velneNex.Umbrella.Presentation.Light
{
	/// <summary>
	/// Marks what a view model keeps as an extension, one per type.
	/// </summary>
	public interface IViewModelExtension
	{
	}

	public interface IViewModelExtensionProvider
	{
		TExtension FindOrCreateExtension<TExtension>(Func<TExtension> builder)
			where TExtension : IViewModelExtension;

		void ApplyExtensions(ViewModelBase viewModel);
	}

	/// <summary>
	/// The stores of a view model that its extensions use.
	/// </summary>
	public interface IViewModelExtensionSource
	{
		ISynchronizable<IDictionary<string, object>> VolatileStore { get; }

		SynchronizedDictionary<string, object> PropertyStore { get; set; }

		IDynamicProperties DynamicProperties { get; }
	}
}
