/*
 * Service locator holding at most one instance per type. Types it lacks are looked up in the
 * parent context, and a callback runs when the parent is replaced.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using velneNex.Umbrella.Extensions;

namespace velneNex.Umbrella.Context
{
	public class ServiceLocatorContext : Microsoft.Practices.ServiceLocation.ServiceLocatorImplBase, IContext
	{
		public ServiceLocatorContext(object owner)
			 : this(owner, null)
		{

		}

		/// <summary>
		/// Keyed by the type argument used in Publish, not by the runtime type of the instance.
		/// </summary>
		private readonly Dictionary<Type, object> instances = new Dictionary<Type, object>();
		public ServiceLocatorContext(object owner, Action onParentChanged)
		{
			Owner = owner;
			OnParentChanged = onParentChanged;
		}

		public object Owner { get; private set; }

		public Action OnParentChanged { get; set; }

		private IContext parent;
		public IContext Parent
		{
			get { return parent; }
			set
			{
				var previous = parent;
				parent = value;
				// The callback runs only when a different parent is set, not when the same one is
				// assigned again.
				if (previous != parent)
				{
					OnParentChanged.Maybe(a => a());
				}
			}
		}


		public IDisposable Subscribe<T>(T instance)
		{
			return Publish(instance);
		}

		/// <summary>
		/// A second Publish for the same type replaces the first. Disposing either returned handle
		/// then removes whatever instance is stored under that type.
		/// </summary>
		public IDisposable Publish<T>(T instance)
		{
			var key = typeof(T);
			instances[key] = instance;
			return Actions.ToDisposable(() => instances.Remove(key));
		}

		/// <summary>
		/// Yields at most one instance, the same one a single lookup would return.
		/// </summary>
		protected override IEnumerable<object> DoGetAllInstances(Type serviceType)
		{
			var instance = DoGetInstance(serviceType, null);
			if (instance != null) yield return instance;
		}

		/// <summary>
		/// key is not used for the local lookup and is only passed on to the parent. A stored null
		/// counts as absent and also defers to the parent. The parent must be an IServiceLocator,
		/// or the cast throws.
		/// </summary>
		protected override object DoGetInstance(Type serviceType, string key)
		{
			var instance = instances.GetValueOrDefault(serviceType);
			if (instance == null)
			{
				if (Parent != null)
				{
					return ((Microsoft.Practices.ServiceLocation.IServiceLocator)Parent).GetInstance(serviceType, key);
				}
				return null;
			}
			return instance;
		}
	}
}
