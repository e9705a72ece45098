/*
 * Tests CompositeInitializationGate and the enum state sources. Gate raises GateStatusChanged on
 * every set, which lets the test drive the composite's status directly. EnumObservableSource is
 * fed PageState values through a subject with immediate schedulers, so each OnNext is visible at
 * once to indexer queries.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reactive.Concurrency;
using System.Reactive.Subjects;
using velneNex.Umbrella.Presentation;
using velneNex.Umbrella.Presentation.PageState;
using Windows.UI.Xaml;
using Xunit;

namespace velneNex.Umbrella.Tests.Presentation
{
	public class GateAndPageStateTests
	{
		private class Gate : IInitializationGate
		{
			private GateStatus _status;

			public GateStatus Status
			{
				get { return _status; }
				set
				{
					_status = value;
					GateStatusChanged?.Invoke(this, EventArgs.Empty);
				}
			}

			public event EventHandler GateStatusChanged;
		}

		[Fact]
		public void A_composite_gate_opens_once_all_its_gates_are_open()
		{
			var first = new Gate();
			var second = new Gate();
			var composite = CompositeInitializationGate.Build(first, second);
			var opened = 0;
			composite.OnOpened(() => opened++);

			first.Status = GateStatus.Opened;
			Assert.Equal(GateStatus.Closed, composite.Status);
			second.Status = GateStatus.Opened;
			Assert.Equal(GateStatus.Opened, composite.Status);
			// Opened fired exactly once, when the second gate opened.
			Assert.Equal(1, opened);
			// With a null among the gates, Build returns the remaining gate itself rather than a
			// composite.
			Assert.Same(first, CompositeInitializationGate.Build(first, null));
		}

		public enum PageState
		{
			Loading,
			Ready,
			Error
		}

		[Fact]
		public void EnumObservableSource_answers_queries_on_the_current_state()
		{
			var states = new Subject<PageState>();
			var source = new EnumObservableSource<PageState>(() => states, Scheduler.Immediate, Scheduler.Immediate);
			var changes = new List<string>();
			source.PropertyChanged += (s, e) => changes.Add(e.PropertyName);

			states.OnNext(PageState.Error);
			// Error is neither Loading nor Ready, so the key gives Collapsed; after Ready it gives
			// Visible.
			Assert.Equal(Visibility.Collapsed, source["IsLoadingOrReady_ToVisibility"]);
			states.OnNext(PageState.Ready);
			Assert.Equal(Visibility.Visible, source["IsLoadingOrReady_ToVisibility"]);
			Assert.Equal(true, source["IsNotLoading"]);
			Assert.Contains("Item[IsLoadingOrReady_ToVisibility]", changes);

			// Before Init the lazy source has no states to read and answers null.
			var lazy = new LazyEnumObservableSource();
			Assert.Null(lazy["IsReady"]);
			lazy.Init(() => states, Scheduler.Immediate, Scheduler.Immediate);
			states.OnNext(PageState.Ready);
			Assert.Equal(true, lazy["IsReady"]);
		}
	}
}
