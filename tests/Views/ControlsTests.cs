/*
 * Tests view controls, always touching them through TestApp.OnUIThread. AsyncValuePresenter must
 * switch its presenter parts by data state. StructuredContentPresenter must build form fields from
 * a view model, write edits back, validate, keep one subscription and reuse its views. A group of
 * controls must change visual state or content as their properties change. Drain flushes work
 * already queued on the dispatcher, and each test clears Window.Current.Content at the end.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using velneNex.Umbrella.Presentation.Light;
using velneNex.Umbrella.Presentation.Light.Extensions;
using velneNex.Umbrella.Presentation.StructuredContent;
using velneNex.Umbrella.Presentation.StructuredContent.Builders;
using velneNex.Umbrella.Views.Controls;
using velneNex.Umbrella.Views.Panels;
using velneNex.Umbrella.Views.UI.Xaml.Controls.Legacy;
using velneNex.Umbrella.Web.Query.Cache;
using Windows.UI.Core;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Xunit;

namespace velneNex.Umbrella.Tests.Views
{
	public class ControlsTests
	{
		/// <summary>
		/// Minimal IAsyncValueViewModel whose FullState is a Subject the test pushes states into.
		/// </summary>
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

		/// <summary>
		/// Queues an empty callback at Low priority and waits for it, so Normal priority work
		/// queued earlier has run by the time it returns.
		/// </summary>
		private static void Drain() => CoreDispatcher.Main.RunAsync(CoreDispatcherPriority.Low, () => { }).AsTask().Wait();

		[Fact]
		public void AsyncValuePresenter_shows_the_presenter_of_its_state()
		{
			TestApp.Setup();
			// The parts are named PART_ plus the state plus Presenter, in the order Value,
			// Waiting, Error, Empty, Refreshing. The visibility arrays use the same order, so
			// index 2 is Error and index 3 is Empty.
			var parts = new[] { "Value", "Waiting", "Error", "Empty", "Refreshing" }.Select(n => new ContentPresenter { Name = "PART_" + n + "Presenter" }).ToArray();
			var vm = new ValueViewModel();
			var presenter = TestApp.OnUIThread(() =>
			{
				var p = new AsyncValuePresenter { DataSource = vm };
				// Four templates share one DataTemplate that makes a Border; the refreshing
				// template is left unset.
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
			// Waiting is followed at once by ValuePresent. Only the state after Drain is asserted,
			// so Waiting's part ends up collapsed.
			vm.States.OnNext(new AsyncValueState(AsyncValueDataState.ValuePresent, new ValueContext("x", CachePolicy.CacheOnly)));
			Drain();
			Assert.Equal(AsyncValueDataState.ValuePresent, TestApp.OnUIThread(() => presenter.DataState));
			Assert.Equal("x", TestApp.OnUIThread(() => presenter.LastValue));
			// The value part's content receives a DataContextValue whose Data is the value.
			Assert.Equal("x", TestApp.OnUIThread(() => ((DataContextValue)((FrameworkElement)parts[0].Content).DataContext).Data));
			Assert.Equal(new[] { Visibility.Visible, Visibility.Collapsed, Visibility.Collapsed, Visibility.Collapsed, Visibility.Collapsed }, visibilities());

			vm.States.OnNext(new AsyncValueState(AsyncValueDataState.Error, null, new Exception("failed")));
			Drain();
			Assert.Equal(Visibility.Visible, visibilities()[2]);
			vm.States.OnNext(new AsyncValueState(AsyncValueDataState.Empty));
			Drain();
			// Empty collapses the Error part that was visible before and shows only the Empty
			// part.
			Assert.Equal(new[] { Visibility.Collapsed, Visibility.Collapsed, Visibility.Collapsed, Visibility.Visible, Visibility.Collapsed }, visibilities());
			TestApp.OnUIThread(() => Window.Current.Content = null);
		}
	
		/// <summary>
		/// The form has a Name field that is required, with a message, and a City field whose
		/// reference data comes from Towns. Towns is a BehaviorSubject, so the first list is there
		/// from the start and later lists are pushed to the field.
		/// </summary>
		private class Person : ViewModelBase
		{
			public readonly BehaviorSubject<string[]> Towns = new BehaviorSubject<string[]>(new[] { "Oslo" });

			public Person()
			{
				Build(vmb => vmb
					.Properties(pb => pb.Attach("Name", () => "Al").Attach("City", () => "Oslo"))
					.StructuredContent(Form, sc => sc.Template("Form")
						.Field(Name).Label("Name").Template("Text").Required("Name is required", 1)
						.Field(City).Label("City").Template("Text").ReferenceData(Towns)));
			}

			public IDynamicProperty<IStructuredContentSource> Form => this.GetProperty<IStructuredContentSource>();

			public IDynamicProperty<string> Name => this.GetProperty<string>();

			public IDynamicProperty<string> City => this.GetProperty<string>();
		}

		/// <summary>
		/// Unlike the Until helpers in the other classes, this one evaluates the condition on the
		/// UI thread, polling every 50 ms for up to 100 tries.
		/// </summary>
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
			// Form's value is null until the builder has made the source, so the first non-null
			// value is awaited for up to five seconds.
			var source = await person.Form.Value.Where(x => x != null).FirstAsync().Timeout(TimeSpan.FromSeconds(5));
			var root = new ContentControl { Name = "PART_Root" };
			var presenter = TestApp.OnUIThread(() =>
			{
				// The locator gives a Panel for the "Form" template and a plain FrameworkElement
				// for each field template. So the root's content is a Panel whose children are the
				// fields, in declaration order.
				var p = new StructuredContentPresenter { DataTemplateLocator = n => new DataTemplate(() => n == "Form" ? new Panel() : new FrameworkElement()) };
				p.Source = source;
				p.AddView(root);
				Window.Current.Content = p;
				return p;
			});
			Func<StructuredContentDataContext[]> fields = () => ((Panel)root.Content).Children.Select(c => (StructuredContentDataContext)((FrameworkElement)c).DataContext).ToArray();
			// City's value can arrive after the field views exist, so the test waits for both.
			await Until(() => fields().Length == 2 && "Oslo".Equals(fields()[1].Value));
			Assert.Equal(new[] { "Name/Name/Al", "City/City/Oslo" }, TestApp.OnUIThread(() => fields().Select(f => f.Name + "/" + f.Label + "/" + f.Value).ToArray()));

			// Setting the field's value writes it back to the view model's City property.
			TestApp.OnUIThread(() => fields()[1].Value = "Rome");
			await Until(() => "Rome".Equals(person["City"]));
			// Clearing Name breaks the required rule, and its message appears in the field's
			// Errors.
			TestApp.OnUIThread(() => fields()[0].Value = "");
			await Until(() => fields()[0].Errors.Contains("Name is required"));
			TestApp.OnUIThread(() => Window.Current.Content = null);
		}

		[Fact]
		public async Task StructuredContentPresenter_keeps_one_value_subscription_and_reuses_its_views_by_default()
		{
			TestApp.Setup();
			// Each person stays paired with its form source, so the first can be changed later and
			// the second swapped in.
			var sources = await Task.WhenAll(Enumerable.Range(0, 2).Select(_ => new Person { ServiceLocator = TestApp.Context }).Select(async p => (p, await p.Form.Value.Where(x => x != null).FirstAsync().Timeout(TimeSpan.FromSeconds(5)))));
			var root = new ContentControl { Name = "PART_Root" };
			var presenter = TestApp.OnUIThread(() =>
			{
				var p = new StructuredContentPresenter { DataTemplateLocator = n => new DataTemplate(() => n == "Form" ? new Panel() : new FrameworkElement()) };
				p.Source = sources[0].Item2;
				p.AddView(root);
				Window.Current.Content = p;
				return p;
			});
			// Gives an empty array while the root has no Panel content, as it does after Source is
			// cleared.
			Func<Android.Views.View[]> views = () => ((Panel)root.Content)?.Children.ToArray() ?? new Android.Views.View[0];
			Func<StructuredContentDataContext> city = () => (StructuredContentDataContext)((FrameworkElement)views()[1]).DataContext;
			await Until(() => views().Length == 2 && "Oslo".Equals(city().Value));

			sources[0].p.Towns.OnNext(new[] { "Oslo", "Rome" });
			// A new town list pushed through Towns reaches the City field's Reference.
			await Until(() => ((string[])city().Reference).Length == 2);
			var changes = 0;
			// Counts only Value notifications on the City field that carry "Bergen".
			TestApp.OnUIThread(() => city()).PropertyChanged += (s, e) => changes += e.PropertyName == "Value" && "Bergen".Equals(((StructuredContentDataContext)s).Value) ? 1 : 0;
			sources[0].p["City"] = "Bergen";
			await Until(() => changes > 0);
			// Waits and drains first, so a second subscription to the property would have raised a
			// second notification before the count is checked.
			await Task.Delay(100);
			Drain();
			Assert.Equal(1, changes);

			var shown = TestApp.OnUIThread(views);
			// Clearing Source empties the root at once, without waiting for the dispatcher.
			TestApp.OnUIThread(() => presenter.Source = null);
			Assert.Null(TestApp.OnUIThread(() => root.Content));
			TestApp.OnUIThread(() => presenter.Source = sources[1].Item2);
			await Until(() => views().Length == 2);
			// Every field view shown for the second source was shown for the first, so the views
			// are reused instead of created again.
			Assert.All(TestApp.OnUIThread(views), v => Assert.Contains(v, shown));
			TestApp.OnUIThread(() => Window.Current.Content = null);
		}
	
		/// <summary>
		/// IWaitable whose WaitUntilReady fires when the test pushes on Ready.
		/// </summary>
		private class Waitable : IWaitable
		{
			public readonly Subject<Unit> Ready = new Subject<Unit>();

			public IObservable<Unit> WaitUntilReady => Ready;
		}

		/// <summary>
		/// Records the panel it is attached to. Disposing the attachment sets it back to null,
		/// which is how the panel test sees the old strategy detached.
		/// </summary>
		private class Strategy : IPanelStrategy
		{
			public StrategyBasedPanel AttachedTo;

			public IDisposable Attach(StrategyBasedPanel panel)
			{
				AttachedTo = panel;
				return Disposable.Create(() => AttachedTo = null);
			}

			/// <summary>
			/// Measure and Arrange return the size they are given.
			/// </summary>
			public SizeF Measure(StrategyBasedPanel parent, IEnumerable<Android.Views.View> children, SizeF availableSize) => availableSize;

			public SizeF Arrange(StrategyBasedPanel parent, IEnumerable<Android.Views.View> children, SizeF finalSize) => finalSize;
		}

		/// <summary>
		/// Adds the parts as children and makes the element the window content so it loads. It must
		/// run on the UI thread.
		/// </summary>
		private static T Loaded<T>(T element, params FrameworkElement[] parts) where T : FrameworkElement
		{
			foreach (var part in parts)
			{
				element.AddView(part);
			}
			Window.Current.Content = element;
			return element;
		}

		[Fact]
		public async Task Controls_follow_their_properties()
		{
			TestApp.Setup();
			var template = new DataTemplate(() => new Border());
			TestApp.OnUIThread(() =>
			{
				// Two pools with the same PoolName share content: once the first is unloaded, the
				// second shows the same instance.
				var first = Loaded(new DataTemplatePool { PoolName = "p", PooledDataTemplate = template });
				var pooled = first.Content;
				Window.Current.Content = null;
				Assert.Same(pooled, Loaded(new DataTemplatePool { PoolName = "p", PooledDataTemplate = template }).Content);

				// Expander and ShowMore each start Closed and switch to Opened when their own
				// IsOpened property is set.
				foreach (var expander in new ContentControl[] { new Expander(), new ShowMore() })
				{
					Loaded(expander);
					Assert.Equal("Closed", VisualStateManager.GetCurrentState(expander));
					expander.SetValue(expander is Expander ? Expander.IsOpenedProperty : ShowMore.IsOpenedProperty, true);
					Assert.Equal("Opened", VisualStateManager.GetCurrentState(expander));
				}

				// The placeholder stays visible until Date is set.
				var picker = Loaded(new WatermarkedDatePicker { PlaceholderDate = new DateTimeOffset(2000, 1, 1, 0, 0, 0, TimeSpan.Zero) });
				Assert.Equal("PlaceholderVisible", VisualStateManager.GetCurrentState(picker));
				picker.Date = new DateTimeOffset(2020, 1, 1, 0, 0, 0, TimeSpan.Zero);
				Assert.Equal("PlaceholderInvisible", VisualStateManager.GetCurrentState(picker));

				var show = new velneNex.Umbrella.Presentation.DelegateCommand(() => { });
				// With Activity "X", the button takes its Command from the DataContext's "Show_X"
				// entry and its Visible state from "IsVisible_X".
				var button = new ViewActivityButton { DataContext = new Dictionary<string, object> { ["Show_X"] = show, ["IsVisible_X"] = true } };
				button.Activity = "X";
				Assert.Same(show, button.Command);
				Assert.Equal("Visible", VisualStateManager.GetCurrentState(button));

				var panel = new StrategyBasedPanel();
				var strategies = new[] { new Strategy(), new Strategy() };
				panel.Strategy = strategies[0];
				Assert.Same(panel, strategies[0].AttachedTo);
				panel.Strategy = strategies[1];
				// Replacing the strategy disposes the first attachment, leaving null, and attaches
				// the second.
				Assert.Equal(new[] { null, panel }, strategies.Select(s => s.AttachedTo));

				var content = new ExpanderContent { Content = new Border { Width = 10, Height = 20 } };
				content.Measure(100, 100);
				// While collapsed, ExpanderContent measures zero by zero; once expanded, it
				// measures its content at 10 by 20.
				Assert.Equal(new[] { 0, 0 }, new[] { content.MeasuredWidth, content.MeasuredHeight });
				content.IsExpanded = true;
				content.Measure(100, 100);
				Assert.Equal(new[] { 10, 20 }, new[] { content.MeasuredWidth, content.MeasuredHeight });
				// The return value only satisfies OnUIThread's function signature.
				return 0;
			});

			var waitable = new Waitable();
			var part = new ContentPresenter { Name = "PART_Content" };
			var shown = new Border();
			// IfDataContext shows WaitingTemplate in its part until the DataContext's
			// WaitUntilReady fires, and then it shows Content.
			TestApp.OnUIThread(() => Loaded(new IfDataContext { WaitingTemplate = template, Content = shown, DataContext = waitable }, part));
			// The part first holds a Border made from the waiting template, not the content
			// Border.
			Assert.IsType<Border>(TestApp.OnUIThread(() => part.GetChildAt(0)));
			Assert.NotSame(shown, TestApp.OnUIThread(() => part.Content));
			waitable.Ready.OnNext(Unit.Default);
			await Until(() => part.Content == shown);

			// Given a one byte stream as Source, the test waits for the ImageVisible state.
			var image = new ImageEx { Source = new MemoryStream(new byte[1]) };
			TestApp.OnUIThread(() => Loaded(image, new Image { Name = "PART_Image" }, new Image { Name = "PART_DefaultImage" }));
			await Until(() => VisualStateManager.GetCurrentState(image) == "ImageVisible");
			TestApp.OnUIThread(() => Window.Current.Content = null);
		}
	}
}
