/*
 * Fluent helpers that set properties on an asynchronous command builder and return the same
 * builder for chaining. Each CanExecute overload sets one can-execute mode and clears the others
 * so that Build picks it. The Execute overloads adapt tasks that lack a result, a parameter or a
 * token to the builder's Source signature.
 */
namespace velneNex.Umbrella.Client.Commands
{
	using System;
	using System.ComponentModel;
	using System.Reactive;
	using System.Threading;
	using System.Threading.Tasks;

	public static class AsyncCommandBuilder2Extensions
	{
		public static IAsyncCommandBuilder2<TParam, TResult> CanExecute<TParam, TResult>(this IAsyncCommandBuilder2<TParam, TResult> builder, IObservable<bool> canExecute)
		{
			// Clearing CanExecutePredicate is what lets Build use this observable, because Build
			// checks the predicate first.
			builder.CanExecuteProperty = canExecute;
			builder.RaiseCanExecute = null;
			builder.CanExecutePredicate = null;

			return builder;
		}

		public static IAsyncCommandBuilder2<TParam, TResult> CanExecute<TParam, TResult>(this IAsyncCommandBuilder2<TParam, TResult> builder, IObservable<Unit> raiseCanExecute, Func<TParam, bool> canExecute)
		{
			builder.RaiseCanExecute = raiseCanExecute;
			builder.CanExecutePredicate = canExecute;
			builder.CanExecuteProperty = null;

			return builder;
		}

		public static IAsyncCommandBuilder2<TParam, TResult> Error<TParam, TResult>(this IAsyncCommandBuilder2<TParam, TResult> builder, Action<Exception> onError)
		{
			builder.ErrorMethod = onError;

			return builder;
		}

		public static IAsyncCommandBuilder2<TParam, TResult> ErrorAsync<TParam, TResult>(this IAsyncCommandBuilder2<TParam, TResult> builder, Func<Exception, CancellationToken, Task> asyncErrorHandlerFactory)
		{
			builder.AsyncErrorHandlerFactory = asyncErrorHandlerFactory;

			return builder;
		}

		public static IAsyncCommandBuilder2<TParam, TResult> Execute<TParam, TResult>(this IAsyncCommandBuilder2<TParam, TResult> builder, Func<TParam, CancellationToken, Task<TResult>> source)
		{
			builder.Source = source;

			return builder;
		}

		public static IAsyncCommandBuilder2<TParam, TResult> Execute<TParam, TResult>(this IAsyncCommandBuilder2<TParam, TResult> builder, Func<TParam, CancellationToken, Task> source)
		{
			// The completed command yields default(TResult), for example null for a reference
			// type.
			builder.Source = async (param, ct) => { await source(param, ct); return default(TResult); };

			return builder;
		}

		public static IAsyncCommandBuilder2<object, Unit> Execute(this IAsyncCommandBuilder2<object, Unit> builder, Func<CancellationToken, Task> source)
		{
			// The command parameter is ignored, and the result is always Unit.Default.
			builder.Source = async (param, ct) => { await source(ct); return Unit.Default; };

			return builder;
		}

		[Legacy("NV0047")]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public static IAsyncCommandBuilder2<object, Unit> Execute(this IAsyncCommandBuilder2<object, Unit> builder, Func<Task> source)
		{
			// No token reaches the task, so the task cannot observe cancellation of the command.
			builder.Source = async (param, ct) => { await source(); return Unit.Default; };

			return builder;
		}
	}
}
