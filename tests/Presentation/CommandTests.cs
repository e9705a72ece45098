/*
 * Tests commands. Editor attaches a Save command that records whether it ran on the UI dispatcher,
 * waits for Release, and then throws. Its errors go to Errors and its CanExecute follows CanSave.
 * The other tests run ReactiveAsyncCommand on a TestScheduler to show that a new execution cancels
 * the previous one, and check the guard of DelegateCommand.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using velneNex.Umbrella.Client;
using velneNex.Umbrella.Client.Commands;
using velneNex.Umbrella.Presentation;
using velneNex.Umbrella.Presentation.Light;
using Windows.UI.Core;
using Xunit;

namespace velneNex.Umbrella.Tests.Presentation
{
	public class CommandTests
	{
		private class Editor : ViewModelBase
		{
			public readonly BehaviorSubject<bool> CanSave = new BehaviorSubject<bool>(false);
			public readonly TaskCompletionSource<bool> Release = new TaskCompletionSource<bool>();
			public readonly List<string> Runs = new List<string>();
			public readonly List<Exception> Errors = new List<Exception>();

			public Editor()
			{
				Build(vmb => vmb.Properties(pb => pb.AttachCommand<object, Unit>("Save", b => b
					.Execute(async ct =>
					{
						// Records which thread the body runs on, so the test can assert that it
						// ran off the UI thread.
						Runs.Add(CoreDispatcher.Main.HasThreadAccess ? "ui" : "pool");
						await Release.Task;
						throw new InvalidOperationException("save failed");
					})
					.Error(Errors.Add)
					.CanExecute(CanSave))));
			}
		}

		[Fact]
		public async Task An_attached_command_runs_in_the_background_and_hands_its_error_to_the_handler()
		{
			TestApp.Setup();
			var vm = new Editor { ServiceLocator = TestApp.Context };
			await ViewModelBuildingTests.Until(() => vm["Save"] is IAsyncCommand2);
			var command = (ICommand)vm["Save"];
			var canExecuteChanges = 0;
			command.ObserveCanExecute().Subscribe(_ => Interlocked.Increment(ref canExecuteChanges));
			var executing = new List<bool>();
			((INotifyPropertyChanged)command).PropertyChanged += (s, e) => { lock (executing) executing.Add(((ReactiveAsyncCommand<object, Unit>)command).IsExecuting); };

			Assert.False(command.CanExecute(null));
			// CanSave is still false here, so this call does nothing; the single "pool" entry in
			// Runs later shows that only the second call ran.
			command.ExecuteIfPossible();
			vm.CanSave.OnNext(true);
			await ViewModelBuildingTests.Until(() => command.CanExecute(null) && canExecuteChanges > 0);

			command.ExecuteIfPossible();
			await ViewModelBuildingTests.Until(() => vm.Runs.Count == 1);
			vm.Release.SetResult(true);
			await ViewModelBuildingTests.Until(() => vm.Errors.Count == 1);
			Assert.Equal("save failed", vm.Errors[0].Message);
			Assert.Equal(new[] { "pool" }, vm.Runs);
			// IsExecuting must have been true at some change and false at the last one, which
			// shows the flag is reset after the failure.
			await ViewModelBuildingTests.Until(() => { lock (executing) return executing.Contains(true) && executing[executing.Count - 1] == false; });
		}

		[Fact]
		public void Executing_again_cancels_the_previous_execution()
		{
			var scheduler = new Microsoft.Reactive.Testing.TestScheduler();
			var results = new List<string>();
			ICommand command = new ReactiveAsyncCommand<string, string>("Twice", scheduler, scheduler, _ => true, (p, ct) => Task.FromResult(p + (ct.IsCancellationRequested ? " cancelled" : " done")), results.Add, (e, ct) => Task.CompletedTask);

			// Both executions are queued before the scheduler runs; the second cancels the first
			// one's token, so the first result ends in " cancelled".
			command.Execute("first");
			command.Execute("second");
			scheduler.Start();
			Assert.Equal(new[] { "first cancelled", "second done" }, results);
		}

		[Fact]
		public void DelegateCommand_runs_its_action_when_it_can()
		{
			var runs = new List<int>();
			ICommand command = new DelegateCommand<int>(runs.Add, value => value > 0, false);
			// 0 fails the value > 0 predicate and is skipped, so only 2 runs.
			command.ExecuteIfPossible(0);
			command.ExecuteIfPossible(2);
			Assert.Equal(new[] { 2 }, runs);
		}
	}
}
