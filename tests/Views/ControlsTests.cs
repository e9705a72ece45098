using System;
using System.Linq;
using System.Reactive.Subjects;
using velneNex.Umbrella.Presentation.Light.Extensions;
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
	}
}
