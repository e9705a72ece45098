/*
 * Builds a synchronous-style command by adapting an Action<TParam> into the same
 * ReactiveAsyncCommand used for asynchronous commands, with Unit as the result type. Build wraps
 * ExecuteMethod and ErrorMethod in lambdas that return tasks. It hands them to the command with
 * the immediate scheduler instead of the thread pool, then applies the decorators in list order.
 * The property setters only log repeated or conflicting assignments; validation and the choice
 * between predicate and observable happen in Build.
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

	public class CommandBuilder2<TParam> : ICommandBuilder2<TParam>
	{
		private Action<TParam> _executeMethod;
		private IObservable<bool> _canExecuteProperty;
		private IObservable<Unit> _raiseCanExecute;
		private Action<Exception> _errorMethod;

		public CommandBuilder2(string name, ISchedulers schedulers)
		{
			Name = name;
			Schedulers = schedulers;

			// Assigning null through the setter never logs, because both checks require a non-null
			// value.
			ExecuteMethod = null;
			CanExecuteProperty = null;
			RaiseCanExecute = null;
			// Accepts every parameter, so Build takes the predicate path unless
			// CanExecutePredicate is set to null.
			CanExecutePredicate = _ => true;

			Dependencies = new List<ICommand>();
			Decorators = new List<Func<ICommand, ICommand>>();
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

		public IList<Func<ICommand, ICommand>> Decorators { get; set; }

		public ISchedulers Schedulers { get; set; }

		/// <summary>
		/// Gets or sets the task that will be so executed when the command get executed.
		/// </summary>
		public Action<TParam> ExecuteMethod
		{
			get { return this._executeMethod; }
			set
			{
				if (this._executeMethod != null && value != null)
				{
					this.Log().Error("Double assignation of 'ExecuteMethod', previous is lost.");
				}

				this._executeMethod = value;
			}
		}

		public ICommand Build()
		{
			#region Validation

			// Unlike the asynchronous builder, there is no async-handler alternative: a null
			// DefaultErrorHandler with no Error call ends here.
			if (ErrorMethod == null)
			{
				throw new ArgumentNullException("OnError", "You cannot create command without error handler. For convenience compatibility, you can define CommandProvider2.DefaultErrorHandler.");
			}

			if (Dependencies == null)
			{
				throw new ArgumentNullException("Dependencies");
			}

			if (Decorators == null)
			{
				throw new ArgumentNullException("Decorators");
			}

			// Build writes the fallback back into the builder, so a second Build reuses it and a
			// later Execute call logs a double assignment.
			if (ExecuteMethod == null)
			{
				this.Log().Warn("ExecuteMethod not set. Will be set to empty action as crash prevention.  To fix, you should add a .Execute() to the CommandBuilder.");
				ExecuteMethod = Actions<TParam>.Null;
			}

			#endregion

			ICommand command = null;

			// Both lambdas run synchronously inside an async wrapper and read the properties when
			// invoked. An exception from ExecuteMethod therefore becomes a faulted task rather
			// than being thrown from the call.
			var source = new Func<TParam, CancellationToken, Task<Unit>>(async (param, ct) => { ExecuteMethod(param); return Unit.Default; });
			var sourceError = new Func<Exception, CancellationToken, Task>(async (err, ct) => { ErrorMethod(err); });

			if (CanExecutePredicate != null)
			{
				// Immediate is passed where the asynchronous builder passes ThreadPool.
				// Actions<Unit>.Null is the result callback because the adapted source yields only
				// Unit.Default.
				command = RaiseCanExecute != null
					? new ReactiveAsyncCommand<TParam, Unit>(Name, Schedulers.Immediate, Schedulers.Dispatcher, RaiseCanExecute, CanExecutePredicate, source, Actions<Unit>.Null, sourceError, Dependencies.ToArray())
					: new ReactiveAsyncCommand<TParam, Unit>(Name, Schedulers.Immediate, Schedulers.Dispatcher, CanExecutePredicate, source, Actions<Unit>.Null, sourceError, Dependencies.ToArray());
			}
			else if (CanExecuteProperty != null)
			{
				command = new ReactiveAsyncCommand<TParam, Unit>(Name, Schedulers.Immediate, Schedulers.Dispatcher, CanExecuteProperty, source, Actions<Unit>.Null, sourceError, Dependencies.ToArray());
			}
			else
			{
				// Thrown only when CanExecutePredicate is null and no CanExecuteProperty was
				// given.
				throw new InvalidOperationException("Default CanExecute predicate was removed, but not replaced by another CanExecute methodology (CanExecuteProperty).");
			}

			// The first decorator wraps the raw command, and the last one is the outermost.
			return
				Decorators
				.Aggregate(command, (c, decorator) => decorator(c));
		}
	}
}
