/*
 * Collects the parts of an asynchronous command (source task, error handler, can-execute rule,
 * dependencies and decorators) through settable properties and turns them into a
 * ReactiveAsyncCommand in Build. The setters log a second assignment or a conflicting can-execute
 * choice but still store the value, so only Build rejects invalid combinations. Build chooses the
 * can-execute mode by checking CanExecutePredicate first and then CanExecuteProperty. It passes
 * the thread-pool and dispatcher schedulers, then wraps the command in each decorator in list
 * order. The error wrapper it creates reads ErrorMethod again on each failure.
 */
namespace velneNex.Umbrella.Client.Commands
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Reactive;
	using System.Threading;
	using System.Threading.Tasks;
	using System.Windows.Input;
	using velneNex.Umbrella;
	using velneNex.Umbrella.Concurrency;
	using velneNex.Umbrella.Extensions;

	public class AsyncCommandBuilder2<TParam, TResult> : IAsyncCommandBuilder2<TParam, TResult>
	{
		private Action<TResult> _executeMethod;
		private Func<TParam, CancellationToken, Task<TResult>> _source;
		private Action<Exception> _errorMethod;
		private IObservable<bool> _canExecuteProperty;
		private IObservable<Unit> _raiseCanExecute;
		private Func<Exception, CancellationToken, Task> _asyncErrorHandlerFactory;

		public AsyncCommandBuilder2(string name, ISchedulers schedulers)
		{
			Name = name;
			Schedulers = schedulers;

			CanExecuteProperty = null;
			RaiseCanExecute = null;
			// The default predicate accepts every parameter, so an untouched builder takes the
			// predicate path in Build. For CanExecuteProperty to be used, this must be set to
			// null.
			CanExecutePredicate = _ => true;

			Dependencies = new List<ICommand>();
			Decorators = new List<Func<IAsyncCommand2, IAsyncCommand2>>();

			// Read by CommandProvider2 after the factory has run, to decide whether the built
			// command is pushed to its registered-commands subject.
			GlobalExecutionNotification = true;
		}

		public string Name { get; private set; }

		/// <summary>
		/// Gets or sets the <see cref="IObservable{Boolean}" /> that allows to determine if the command can be executed.
		/// </summary>
		public IObservable<bool> CanExecuteProperty
		{
			get
			{
				return this._canExecuteProperty;
			}
			set
			{
				// Both checks only log; the new value is stored regardless and replaces any
				// earlier one.
				if (this._canExecuteProperty != null && value != null)
				{
					this.Log().Error("Double assignation of 'CanExecuteProperty', previous is lost.");
				}

				if (this.RaiseCanExecute != null && value != null)
				{
					this.Log().Error("Cannot assign both 'CanExecuteProperty' and 'RaiseCanExecute', 'CanExecuteProperty' will be ignored.");
				}

				this._canExecuteProperty = value;
			}
		}

		/// <summary>
		/// Gets or sets the <see cref="IObservable{Unit}"/> that allows to precompute the need to call the CanExecute method.
		/// </summary>
		public IObservable<Unit> RaiseCanExecute
		{
			get
			{
				return this._raiseCanExecute;
			}
			set
			{
				if (this._raiseCanExecute != null && value != null)
				{
					this.Log().Error("Double assignation of 'RaiseCanExecute', previous is lost.");
				}

				if (this.CanExecuteProperty != null && value != null)
				{
					this.Log().Error("Cannot assign both 'CanExecuteProperty' and 'RaiseCanExecute', 'CanExecuteProperty' will be ignored.");
				}

				this._raiseCanExecute = value;
			}
		}

		/// <summary>
		/// Gets or sets the method that allows to determine if the command can be executed.
		/// </summary>
		public Func<TParam, bool> CanExecutePredicate { get; set; }

		public Action<Exception> ErrorMethod
		{
			get { return this._errorMethod; }
			set
			{
				if (this._errorMethod != null && value != null)
				{
					this.Log().Warn("Double assignation of 'ErrorMethod', previous is lost.");
				}

				this._errorMethod = value;
			}
		}

		public IList<ICommand> Dependencies { get; set; }

		public ISchedulers Schedulers { get; set; }

		/// <summary>
		/// Gets or sets the task that will be so executed when the command get executed.
		/// </summary>
		public Func<TParam, CancellationToken, Task<TResult>> Source
		{
			get { return this._source; }
			set
			{
				if (this._source != null && value != null)
				{
					this.Log().Error("Double assignation of 'Source', previous is lost.");
				}

				this._source = value;
			}
		}

		public Action<TResult> ExecuteMethod
		{
			get { return this._executeMethod; }
		}

		public IList<Func<IAsyncCommand2, IAsyncCommand2>> Decorators { get; set; }

		public Func<Exception, CancellationToken, Task> AsyncErrorHandlerFactory
		{
			get { return this._asyncErrorHandlerFactory; }
			set 
			{
				this._asyncErrorHandlerFactory = value; 
			}
		}

		public bool GlobalExecutionNotification { get; set; }

		public IAsyncCommand2 Build()
		{
			#region Validation

			// Exactly one of the two handlers must be set. Builders made by CommandProvider2
			// already carry DefaultErrorHandler in ErrorMethod, so when that default is non-null,
			// adding AsyncErrorHandlerFactory throws below unless ErrorMethod is set to null.
			if (ErrorMethod == null && AsyncErrorHandlerFactory == null)
			{
				throw new ArgumentNullException("OnError", "You cannot create command without error handler. For convenience compatibility, you can define CommandProvider2.DefaultErrorHandler.");
			}

			if (ErrorMethod != null && AsyncErrorHandlerFactory != null)
			{
				throw new InvalidOperationException("Cannot both 'AsyncErrorHandlerFactory' and 'ErrorMethod' on the same builder.");
			}

			if(Dependencies == null)
			{
				throw new ArgumentNullException("Dependencies");
			}

			if(Decorators == null)
			{
				throw new ArgumentNullException("Decorators");
			}

			if(Source == null)
			{
				throw new ArgumentNullException("Source");
			}

			#endregion

			IAsyncCommand2 command = null;

			// The predicate wins over CanExecuteProperty: while the default predicate is still in
			// place, an assigned observable is only logged and then ignored.
			if (CanExecutePredicate != null)
			{
				if(CanExecuteProperty != null)
				{
					this.Log().Warn("CanExecuteProperty is defined but won't be used, overriden be CanExecutePredicate.");
				}
				
				if(AsyncErrorHandlerFactory != null)
				{
					// When RaiseCanExecute is set, the overload that also takes that signal is
					// used; otherwise only the predicate is passed. Dependencies are copied to an
					// array, so later changes to the list do not reach the command.
					command = RaiseCanExecute != null && RaiseCanExecute != null
						? new ReactiveAsyncCommand<TParam, TResult>(Name, Schedulers.ThreadPool, Schedulers.Dispatcher, RaiseCanExecute, CanExecutePredicate, Source, ExecuteMethod, AsyncErrorHandlerFactory, Dependencies.ToArray())
						: new ReactiveAsyncCommand<TParam, TResult>(Name, Schedulers.ThreadPool, Schedulers.Dispatcher, CanExecutePredicate, Source, ExecuteMethod, AsyncErrorHandlerFactory, Dependencies.ToArray());
				}
				else
				{
					// ErrorMethod is wrapped as an async handler that ignores the token. The
					// wrapper reads the ErrorMethod property at each failure, so reassigning it
					// after Build changes the handler, and an exception it throws ends up in the
					// returned task.
					command = RaiseCanExecute != null && RaiseCanExecute != null
						? new ReactiveAsyncCommand<TParam, TResult>(Name, Schedulers.ThreadPool, Schedulers.Dispatcher, RaiseCanExecute, CanExecutePredicate, Source, ExecuteMethod, async (err, ct) => ErrorMethod(err), Dependencies.ToArray())
						: new ReactiveAsyncCommand<TParam, TResult>(Name, Schedulers.ThreadPool, Schedulers.Dispatcher, CanExecutePredicate, Source, ExecuteMethod, async (err, ct) => ErrorMethod(err), Dependencies.ToArray());
				}
			}
			else if (CanExecuteProperty != null)
			{
				if(AsyncErrorHandlerFactory != null)
				{
					command = new ReactiveAsyncCommand<TParam, TResult>(Name, Schedulers.ThreadPool, Schedulers.Dispatcher, CanExecuteProperty, Source, ExecuteMethod, AsyncErrorHandlerFactory, Dependencies.ToArray());
				}
				else
				{
					command = new ReactiveAsyncCommand<TParam, TResult>(Name, Schedulers.ThreadPool, Schedulers.Dispatcher, CanExecuteProperty, Source, ExecuteMethod, async (err, ct) => ErrorMethod(err), Dependencies.ToArray());
				}
			}
			else
			{
				// Reached only when both CanExecutePredicate and CanExecuteProperty are null.
				throw new InvalidOperationException("Default CanExecute predicate was removed, but not replaced by another CanExecute methodology (CanExecuteProperty).");
			}

			// Decorators apply in list order, each wrapping the previous result: with [A, B] the
			// caller gets B(A(command)). An empty list returns the command itself.
			return
				Decorators
				.Aggregate(command, (c, decorator) => decorator(c));
		}
	}
}
