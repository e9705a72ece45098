/*
 * Configures an async command: a named source taking a parameter and a cancellation token, sync
 * and async error handlers, and can-execute inputs from observables or a predicate; Build produces
 * the command.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using velneNex.Umbrella.Extensions;

namespace velneNex.Umbrella.Client.Commands
{
	public interface IAsyncCommandBuilder2<TParam, TResult>
	{
		String Name { get; }

		Func<TParam, CancellationToken, Task<TResult>> Source { set; }

		Action<Exception> ErrorMethod { set; }

		IObservable<Boolean> CanExecuteProperty { set; }

		IObservable<System.Reactive.Unit> RaiseCanExecute { set; }

		Func<TParam, Boolean> CanExecutePredicate { set; }
		
		Func<Exception, CancellationToken, Task> AsyncErrorHandlerFactory { set; }

		IAsyncCommand2 Build();
	}
}
