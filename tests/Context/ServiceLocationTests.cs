/*
 * Tests that a ServiceLocatorContext resolves instances it published itself, falls back to its
 * parent once attached, and can act as ServiceLocator.Current. The extern alias picks the
 * CommonServiceLocator IServiceLocator that the null lookup casts to.
 */
extern alias CommonServiceLocator;
using Microsoft.Practices.ServiceLocation;
using IServiceLocator = CommonServiceLocator::Microsoft.Practices.ServiceLocation.IServiceLocator;
using velneNex.Umbrella.Context;
using velneNex.Umbrella.Extensions;
using Xunit;

namespace velneNex.Umbrella.Tests.Context
{
	public class ServiceLocationTests
	{
		private class Owner : IContextProvider
		{
			/// <summary>
			/// Exposes a context as IContextProvider, so AttachTo can link two contexts through
			/// their owners.
			/// </summary>
			public Owner(ServiceLocatorContext context)
			{
				Context = context;
			}

			public IContext Context { get; private set; }
		}

		[Fact]
		public void ServiceLocatorContext_resolves_its_own_then_its_parent_and_serves_Current()
		{
			var parent = new ServiceLocatorContext(this);
			var child = new ServiceLocatorContext(this);
			var parentChanges = 0;
			child.OnParentChanged = () => parentChanges++;
			// Attaching the child's owner to the parent's owner makes parent the child's Parent
			// and fires OnParentChanged once.
			new Owner(child).AttachTo(new Owner(parent));

			parent.Publish("from parent");
			using (child.Publish(42))
			{
				Assert.Equal(42, child.GetInstance<int>());
			}
			// The child has no string of its own, so the parent's string is returned.
			Assert.Equal("from parent", child.GetInstance<string>());
			Assert.Same(parent, child.Parent);
			Assert.Equal(1, parentChanges);
			// A type registered nowhere gives null rather than throwing.
			Assert.Null(((IServiceLocator)child).GetInstance<System.Text.StringBuilder>());

			ServiceLocator.SetLocatorProvider(() => child);
			Assert.Equal("from parent", ServiceLocator.Current.GetInstance<string>());
		}
	}
}
