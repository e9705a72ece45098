/*
 * Creates commands by name through builder factories and keeps them in a synchronized
 * name-to-command dictionary, which it disposes along with itself. Get and GetAsync store through
 * the write lock. CreateAsync builds outside the lock, replaces the stored entry and disposes the
 * previous instance. Asynchronous commands whose builder keeps GlobalExecutionNotification set are
 * pushed to an internal subject once built.
 */
namespace velneNex.Umbrella.Client.Commands
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Reactive.Subjects;
	using System.Threading;
	using System.Windows.Input;
	using velneNex.Umbrella.Collections;
	using velneNex.Umbrella.Extensions;
	using velneNex.Umbrella.Concurrency;

	public class CommandProvider2 : IDisposable
	{
		/// <summary>
		/// Given to every new builder as its initial ErrorMethod; while it is null, a factory that
		/// sets no error handler makes Build throw.
		/// </summary>
		public static Action<Exception> DefaultErrorHandler;
		private readonly SynchronizedDictionary<string, ICommand> _commands = new SynchronizedDictionary<string, ICommand>();
		private readonly Subject<IAsyncCommand2> _registeredCommands = new Subject<IAsyncCommand2>();
		private readonly Action<string> _onCreation;

		public CommandProvider2(ISchedulers schedulers, Action<string> onCreation = null)
		{
			Schedulers = schedulers;
			_onCreation = onCreation;
		}

		static CommandProvider2()
		{
			AllowUIThreadCreation = true;
			DisableEventThreadCapture = true;
		}

		public static bool AllowUIThreadCreation { get; set; }
		public static bool DisableEventThreadCapture { get; set; }

		public ISchedulers Schedulers { get; private set; }

		public IEnumerable<KeyValuePair<string, ICommand>> RegisteredCommands
		{
            // Returns an array copied under the lock, so enumerating it does not see later
            // registrations.
            get { return this._commands.ToArrayLocked(); }
		}

		[Legacy("NV0034")]
		public ICommand Get(string commandName, Func<ICommandBuilder2<object>, ICommandBuilder2<object>> factory)
		{
			var builder = new CommandBuilder2<object>(commandName, Schedulers) { ErrorMethod = DefaultErrorHandler };

			return this.CreateCommand(commandName, () => factory.Invoke(builder).Build());
		}

		public IAsyncCommand2 CreateAsync<TParam, TResult>(string commandName, Func<IAsyncCommandBuilder2<TParam,TResult>, IAsyncCommandBuilder2<TParam, TResult>> factory)
		{
			var builder = new AsyncCommandBuilder2<TParam, TResult>(commandName, Schedulers) { ErrorMethod = DefaultErrorHandler };

			return CreateAsyncCommand(commandName, () => factory.Invoke(builder).Build(), () => builder.GlobalExecutionNotification,register:false);
		}

		public IAsyncCommand2 GetAsync<TResult>(string commandName, Func<IAsyncCommandBuilder2<object, TResult>, IAsyncCommandBuilder2<object, TResult>> factory)
		{
			var builder = new AsyncCommandBuilder2<object, TResult>(commandName, Schedulers) { ErrorMethod = DefaultErrorHandler };

			return CreateAsyncCommand(commandName, () => factory.Invoke(builder).Build(), () => builder.GlobalExecutionNotification);
		}

		private IAsyncCommand2 CreateAsyncCommand(string commandName, Func<IAsyncCommand2> builder, Func<bool> globalRegister, bool register = true)
		{
			return CreateCommand(commandName, () =>
			{
				var command = builder();

				// Evaluated after builder() has run the factory, so a factory that clears
				// GlobalExecutionNotification keeps the command out of the subject.
				if (globalRegister())
				{
					_registeredCommands.OnNext(command);
				}

				return command;
			}, register);
		}

		private T CreateCommand<T>(string propertyName, Func<T> builder, bool register = true)
			where T : ICommand
		{
			var command = default(ICommand);

			// Runs on every request, before any lookup.
			if (_onCreation != null)
			{
				_onCreation(propertyName);
			}

			if (register)
			{
				this._commands.Lock.Write(
					c => c.TryGetValue(propertyName, out command),
					c => command = c[propertyName] = builder());
			}
			else
			{
				var previous = default(ICommand);
				this._commands.Lock.Read(c => c.TryGetValue(propertyName, out previous));
				// The indexer write replaces any entry. The old instance is disposed only if it is
				// disposable and is not the same object as the new one.
				_commands[propertyName] = command = builder();
				var previousDisposable = previous as IDisposable;
				if (previousDisposable != null && !ReferenceEquals(previous, command))
				{
					previousDisposable.Dispose();
				}
			}

			// The cast throws InvalidCastException when command holds a stored entry of another
			// type, such as a plain ICommand under a name later requested through GetAsync.
			return (T)command;
		}

		public void Dispose()
		{
			// Subscribers are completed first, then each stored disposable command is disposed
			// under the read lock, and the subject is disposed last.
			this._registeredCommands.OnCompleted();
            this._commands.Lock.Read(
				c => c.Select(x => x.Value).OfType<IDisposable>()
				.ForEach(command => command.Dispose()));

			this._registeredCommands.Dispose();
		}
	}
}
