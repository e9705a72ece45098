/*
 * What a builder shares with the builders it makes: the actions to run once it is built.
 */
using System;
using System.Collections.Generic;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Presentation.Light;

namespace velneNex.Umbrella.Builder
{
	public class BuilderContext
	{
		private readonly List<Action> _dependencies = new List<Action>();

		public void RegisterBuildDependency(Action action)
		{
			_dependencies.Add(action);
		}

		public void BuildDependencies()
		{
			_dependencies.ForEach(action => action());
		}

		/// <summary>
		/// The builder kept under the key for the view model that the owner builds, made by the factory the first time.
		/// </summary>
		public static TBuilder GetOrCreateBuilder<TBuilder>(IViewModelBuilder owner, string key, Func<TBuilder> factory)
		{
			return (TBuilder)((IViewModelExtensionSource)owner.Owner).VolatileStore.FindOrCreate(key, () => (object)factory());
		}
	}

	public class BuilderContext<T> : BuilderContext
	{
		public BuilderContext(T owner)
		{
			Owner = owner;
		}

		public T Owner { get; private set; }
	}
}
