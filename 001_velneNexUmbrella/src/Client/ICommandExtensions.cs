/*
 * Command helpers: ObserveCanExecute emits a Unit each time CanExecuteChanged fires, with no
 * initial value, and ExecuteIfPossible does nothing for a null command or one that cannot execute.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Windows.Input;

namespace velneNex.Umbrella.Client
{
	public static class ICommandExtensions
	{
		public static IObservable<Unit> ObserveCanExecute(this ICommand command)
		{
			return Observable.FromEventPattern(h => command.CanExecuteChanged += h, h => command.CanExecuteChanged -= h, Scheduler.Immediate)
				.Select(_ => Unit.Default);
		}

		public static void ExecuteIfPossible(this ICommand command, object parameter = null)
		{
			if ((command != null) && command.CanExecute(parameter))
			{
				command.Execute(parameter);
			}
		}
	}
}
