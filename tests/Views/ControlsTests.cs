using System;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using velneNex.Umbrella.Presentation.Light;
using velneNex.Umbrella.Presentation.Light.Extensions;
using velneNex.Umbrella.Presentation.StructuredContent;
using velneNex.Umbrella.Presentation.StructuredContent.Builders;
using velneNex.Umbrella.Views.Controls;
using velneNex.Umbrella.Web.Query.Cache;
using Windows.UI.Core;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Xunit;

namespace velneNex.Umbrella.Tests.Views
{
	public class ControlsTests
	{
		private class ValueViewModel : IAsyncValueViewModel
		{
			public readonly Subject<AsyncValueState> States = new Subject<AsyncValueState>();

			public string Name => "value";

			public bool IsDisposed => false;

			public IObservable<AsyncValueState> FullState => States;

			public void ViewInitialized()
			{
			}

			public void Dispose()
			{
			}
		}

		private static void Drain() => CoreDispatcher.Main.RunAsync(CoreDispatcherPriority.Low, () => { }).AsTask().Wait();

		[Fact]
		public void AsyncValuePresenter_shows_the_presenter_of_its_state()
		{
			TestApp.Setup();
			var parts = new[] { "Value", "Waiting", "Error", "Empty", "Refreshing" }.Select(n => new ContentPresenter { Name = "PART_" + n + "Presenter" }).ToArray();
			var vm = new ValueViewModel();
			var presenter = TestApp.OnUIThread(() =>
			{
				var p = new AsyncValuePresenter { DataSource = vm };
				p.ValueTemplate = p.WaitingTemplate = p.ErrorTemplate = p.EmptyTemplate = new DataTemplate(() => new Border());
				foreach (var part in parts)
				{
					p.AddView(part);
				}
				Window.Current.Content = p;
				return p;
			});
			Func<Visibility[]> visibilities = () => TestApp.OnUIThread(() => parts.Select(p => p.Visibility).ToArray());

			vm.States.OnNext(new AsyncValueState(AsyncValueDataState.Waiting));
			vm.States.OnNext(new AsyncValueState(AsyncValueDataState.ValuePresent, new ValueContext("x", CachePolicy.CacheOnly)));
			Drain();
			Assert.Equal(AsyncValueDataState.ValuePresent, TestApp.OnUIThread(() => presenter.DataState));
			Assert.Equal("x", TestApp.OnUIThread(() => presenter.LastValue));
			Assert.Equal("x", TestApp.OnUIThread(() => ((DataContextValue)((FrameworkElement)parts[0].Content).DataContext).Data));
			Assert.Equal(new[] { Visibility.Visible, Visibility.Collapsed, Visibility.Collapsed, Visibility.Collapsed, Visibility.Collapsed }, visibilities());

			vm.States.OnNext(new AsyncValueState(AsyncValueDataState.Error, null, new Exception("failed")));
			Drain();
			Assert.Equal(Visibility.Visible, visibilities()[2]);
			vm.States.OnNext(new AsyncValueState(AsyncValueDataState.Empty));
			Drain();
			Assert.Equal(new[] { Visibility.Collapsed, Visibility.Collapsed, Visibility.Collapsed, Visibility.Visible, Visibility.Collapsed }, visibilities());
			TestApp.OnUIThread(() => Window.Current.Content = null);
		}
	
		private class Person : ViewModelBase
		{
			public Person()
			{
				Build(vmb => vmb
					.Properties(pb => pb.Attach("Name", () => "Al").Attach("City", () => "Oslo"))
					.StructuredContent(Form, sc => sc.Template("Form")
						.Field(Name).Label("Name").Template("Text").Required("Name is required", 1)
						.Field(City).Label("City").Template("Text")));
			}

			public IDynamicProperty<IStructuredContentSource> Form => this.GetProperty<IStructuredContentSource>();

			public IDynamicProperty<string> Name => this.GetProperty<string>();

			public IDynamicProperty<string> City => this.GetProperty<string>();
		}

		private static async Task Until(Func<bool> condition)
		{
			for (var i = 0; i < 100 && !TestApp.OnUIThread(condition); i++)
			{
				await Task.Delay(50);
			}
			Assert.True(TestApp.OnUIThread(condition));
		}

		[Fact]
		public async Task StructuredContentPresenter_shows_a_form_and_writes_its_fields()
		{
			TestApp.Setup();
			var person = new Person { ServiceLocator = TestApp.Context };
			var source = await person.Form.Value.Where(x => x != null).FirstAsync().Timeout(TimeSpan.FromSeconds(5));
			var root = new ContentControl { Name = "PART_Root" };
			var presenter = TestApp.OnUIThread(() =>
			{
				var p = new StructuredContentPresenter { DataTemplateLocator = n => new DataTemplate(() => n == "Form" ? new Panel() : new FrameworkElement()) };
				p.Source = source;
				p.AddView(root);
				Window.Current.Content = p;
				return p;
			});
			Func<StructuredContentDataContext[]> fields = () => ((Panel)root.Content).Children.Select(c => (StructuredContentDataContext)((FrameworkElement)c).DataContext).ToArray();
			await Until(() => fields().Length == 2 && "Oslo".Equals(fields()[1].Value));
			Assert.Equal(new[] { "Name/Name/Al", "City/City/Oslo" }, TestApp.OnUIThread(() => fields().Select(f => f.Name + "/" + f.Label + "/" + f.Value).ToArray()));

			TestApp.OnUIThread(() => fields()[1].Value = "Rome");
			await Until(() => "Rome".Equals(person["City"]));
			TestApp.OnUIThread(() => fields()[0].Value = "");
			await Until(() => fields()[0].Errors.Contains("Name is required"));
			TestApp.OnUIThread(() => Window.Current.Content = null);
		}
	}
}
