/*
 * Supplies on-demand dynamic properties to a view model. Names starting with Show_ resolve to
 * cached commands that start an activity through the controller, or restore the previous one for
 * Show_Previous. Names starting with IsVisible_ register a property fed from the controller's
 * stack. Each command allows one run at a time, runs its work on the given scheduler, and reports
 * failures through the error callback with the activity name. It re-enables itself on the UI
 * thread when one is current.
 */
using velneNex.Umbrella.Collections;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Presentation.Activities.Prerequisites;
using velneNex.Umbrella.Presentation.Light;
using velneNex.Umbrella.Views.Services;
using System;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using System.Windows.Input;

namespace velneNex.Umbrella.Presentation.Activities.ViewActivities
{
	public class ViewActivityPropertiesProvider : IOnDemandDynamicPropertyProvider
	{
		public static string ShowCommandPrefix { get; } = "Show_";
		public static string StopCommandName { get; } = "Show_Previous";
		public static string IsVisiblePrefix { get; } = "IsVisible_";

		private readonly IViewActivitiesController _controller;
		private readonly ActionAsync<Exception, string> _onError;
		private readonly IScheduler _scheduler;
		private readonly ViewModelBase _viewModel;

		private readonly SynchronizedDictionary<string, ViewActivityCommand> _commands = new SynchronizedDictionary<string, ViewActivityCommand>();

		public ViewActivityPropertiesProvider(IViewActivitiesController controller, ViewModelBase targetVm, ActionAsync<Exception, string> onError, IScheduler scheduler)
		{
			_controller = controller.Validation().NotNull(nameof(controller));
			_viewModel = targetVm.Validation().NotNull(nameof(targetVm));
			_onError = onError.Validation().NotNull(nameof(onError));
			_scheduler = scheduler.Validation().NotNull(nameof(scheduler));
		}

		public bool TryGetValue(IDynamicProperties dynamicProperties, string propertyName, out object value)
		{
			// Show_ is matched ignoring case and IsVisible_ with exact case; a command is built
			// once per property name and then reused.
			if (propertyName.StartsWith(ShowCommandPrefix, StringComparison.OrdinalIgnoreCase))
			{
				value = _commands.GetOrAdd(propertyName, CreateCommand);
				return true;
			}
			if (propertyName.StartsWith(IsVisiblePrefix, StringComparison.Ordinal))
			{
				// The value arrives later through the registered property, so null is returned
				// here.
				CreateVisibleProperty(dynamicProperties, propertyName);
				value = null;
				return true;
			}

			value = null;
			return false;
		}

		private void CreateVisibleProperty(IDynamicProperties dynamicProperties, string propertyName)
		{
			var prop = dynamicProperties.Register(propertyName);
			// Example: IsVisible_Search watches activity Search; each stack change is mapped to
			// its visibility, only changes are pushed, and the subscription lives as long as the
			// view model's subscriptions.
			var activity = propertyName.TrimStart(IsVisiblePrefix, StringComparison.OrdinalIgnoreCase);
			_controller
				.GetAndObserveStack()
				.Select(stack => stack.IsVisible(activity))
				.DistinctUntilChanged()
				.Select(isVisible => new PropertyChangedMessage(this, isVisible))
				.Subscribe(prop.Value)
				.DisposeWith(_viewModel.Subscriptions);
		}

		public bool TrySetValue(IDynamicProperties dynamicProperties, string propertyName, object value)
		{
			// Every property from this provider is read-only.
			return false;
		}

		private ViewActivityCommand CreateCommand(string propertyName)
		{
			// Show_Previous maps to a null activity name, which makes the command restore the
			// previous activity; Show_Search maps to Search.
			var activityName = StopCommandName.Equals(propertyName, StringComparison.OrdinalIgnoreCase) ? null : propertyName.TrimStart(ShowCommandPrefix, StringComparison.OrdinalIgnoreCase);
			ActionAsync<Exception> onError = _onError.CurryLast(activityName);

			return new ViewActivityCommand(_controller, activityName, onError, _scheduler);
		}

		private class ViewActivityCommand : ICommand
		{
			private readonly IViewActivitiesController _controller;
			private readonly string _activityName;
			private readonly ActionAsync<Exception> _onError;
			private readonly IScheduler _scheduler;

			private readonly SerialDisposable _execution = new SerialDisposable();
			private int _isExecuting;
			private IViewActivity _activity;

			public event EventHandler CanExecuteChanged;

			public ViewActivityCommand(
				IViewActivitiesController controller,
				string activityName,
				ActionAsync<Exception> onError,
				IScheduler scheduler)
			{
				_controller = controller;
				_activityName = activityName;
				_onError = onError;
				_scheduler = scheduler;
			}

			public bool CanExecute(object parameter) => _isExecuting == 0;

			public void Execute(object parameter)
			{
				// Calls arriving while a run is pending are ignored, not queued.
				if (Interlocked.CompareExchange(ref _isExecuting, 1, 0) == 0)
				{
					CanExecuteChanged?.Invoke(this, new EventArgs());

					// Captured on the calling thread so EndExecuting and CanExecuteChanged run
					// back on the UI thread, or inline when there is none.
					var dispatcher = UIThread.Current ?? Scheduler.Immediate;
					try
					{
						var execute = _activityName != null
							? ct => StartActivity(ct, parameter)
							: (ActionAsync)(ct => RestorePrevious(ct));

						_execution.Disposable = _scheduler.ScheduleTask(async (ct, _) =>
						{
							try
							{
								await execute(ct);
							}
							catch (Exception e)
							{
								this.Log().Error("Failed to start activity '{0}'".InvariantCultureFormat(_activityName), e);
								await _onError(ct, e);
							}
							finally
							{
								// The flag is reset only after the work or its error handling
								// ends; assigning the serial disposable disposes the scheduled
								// task's handle.
								_execution.Disposable = dispatcher.Schedule(EndExecuting);
							}
						});
					}
					catch (Exception e)
					{
						this.Log().Fatal("Failed to SCHEDULE to start activity '{0}'".InvariantCultureFormat(_activityName), e);
						// If scheduling itself throws, the command is re-enabled at once.
						EndExecuting();
					}
				}
			}

			private void EndExecuting()
			{			
				_isExecuting = 0;
				CanExecuteChanged?.Invoke(this, new EventArgs());
			}

			private async System.Threading.Tasks.Task RestorePrevious(CancellationToken ct, int? windowId = null)
			{
				await _controller.RestorePrevious(ct, windowId);
			}

			private async System.Threading.Tasks.Task StartActivity(CancellationToken ct, object parameter)
			{
				if (_activity == null)
				{
					// Resolved on first use and cached for later runs.
					_activity = _controller.ActivityRegistry.GetActivity(_activityName).Activity;
				}

				// A non-null parameter becomes one entry keyed by the first parameter
				// prerequisite's name, else by its runtime type name; a Customer passed to an
				// activity without that prerequisite is keyed Customer.
				var actRequest = new ViewActivityRequest(
					_activityName,
					parameter == null
						? null
						: new System.Collections.Generic.Dictionary<string, object>
						{
							// resolve the correct parameter
							{
								_activity.Prerequisites.OfType<IActivityParameterPrerequisite>().FirstOrDefault()?.Name ?? parameter.GetType().Name,
								parameter
							}
						});
				
				await _controller.Start(ct, actRequest);
			}
		}
	}
}
