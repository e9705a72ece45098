/*
 * Checks three things. LoadSchema builds dotted paths for nested loads and refuses a member loaded
 * twice. CultureContext sets both current cultures and restores them on dispose. The static Clock
 * reads whatever IClock the current service locator provides: real time from an empty Unity
 * container, or a frozen value once FixedClock.Register is called.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using Microsoft.Practices.ServiceLocation;
using Microsoft.Practices.Unity;
using velneNex.Umbrella.Calendar;
using velneNex.Umbrella.Loading;
using velneNex.Umbrella.Localisation;
using Xunit;

namespace velneNex.Umbrella.Tests.Infrastructure
{
	public class LoadingAndLocalisationTests
	{
		private class Person
		{
			public string Owner { get; set; }
		}

		private class Book
		{
			public Person Author { get; set; }
			public List<Person> Tags { get; set; }
		}

		[Fact]
		public void LoadSchema_gives_the_dotted_paths_of_its_tree()
		{
			var schema = new LoadSchema<Book>()
				.Load(b => b.Author)
				.Load(b => b.Tags, () => new LoadSchema<Person>().Load(p => p.Owner));

			// A nested schema's paths get the parent's path and a dot as prefix, so Owner under
			// Tags becomes Tags.Owner; the order follows the Load calls.
			Assert.Equal(new[] { "Author", "Tags", "Tags.Owner" }, schema.Paths);
			Assert.True(schema.FindFor("Tags").IsCollection);
			Assert.Equal(new[] { "Owner" }, schema.FindSchemaFor("Tags").Paths);
			// Loading a member that the schema already holds throws ArgumentException.
			Assert.Throws<ArgumentException>(() => schema.Load(b => b.Author));
		}

		[Fact]
		public void CultureContext_sets_and_restores_the_cultures()
		{
			var before = CultureInfo.CurrentCulture;
			using (CultureContext.Create("fr-FR"))
			{
				Assert.Equal("fr-FR", CultureInfo.CurrentCulture.Name);
				Assert.Equal("fr-FR", CultureInfo.CurrentUICulture.Name);
			}
			Assert.Equal(before, CultureInfo.CurrentCulture);
		}

		/// <summary>
		/// Returns one constant time for every property, so any date or time read through Clock can
		/// be predicted.
		/// </summary>
		private class Clock2000 : IClock
		{
			public DateTime Now => new DateTime(2000, 1, 1, 12, 0, 0);
			public DateTime UtcNow => Now;
			public DateTime Today => Now.Date;
		}

		[Fact]
		public void Clock_follows_the_registered_clock()
		{
			try
			{
				// This context becomes the global locator, so Clock.Today comes from the published
				// Clock2000.
				var context = new velneNex.Umbrella.Context.ServiceLocatorContext(this);
				context.Publish<IClock>(new Clock2000());
				ServiceLocator.SetLocatorProvider(() => context);
				Assert.Equal(new DateTime(2000, 1, 1), Clock.Today);

				var container = new UnityContainer();
				var locator = new UnityLocator(container);
				ServiceLocator.SetLocatorProvider(() => locator);
				// With nothing registered in the Unity container, Clock.Now must fall between two
				// readings of DateTime.Now.
				var before = DateTime.Now;
				Assert.InRange(Clock.Now, before, DateTime.Now);
				FixedClock.Register();
				var first = Clock.Now;
				// After FixedClock.Register, Clock.Now keeps the first value read, even after a 20
				// ms pause.
				Thread.Sleep(20);
				Assert.Equal(first, Clock.Now);
				Assert.Equal(first.Date, Clock.Today);
			}
			finally
			{
				// The global locator provider is shared by all tests, so it is reset through the
				// test app setup even when an assertion fails.
				TestApp.Setup();
			}
		}
	}
}
