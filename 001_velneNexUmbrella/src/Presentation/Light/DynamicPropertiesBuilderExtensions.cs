/*
 * Extension methods that register named dynamic properties on a view-model builder, turning
 * different value sources into property definitions through AddProperty. Most overloads only
 * reshape their arguments and forward to a few core Attach overloads: a plain factory value, an
 * observable, a task-computed value, or a two-way property that pairs a source observable with a
 * setter. Commands and async value view models are created inside the factory handed to Attach,
 * through the owner view model's providers. User commands also pass through the static
 * UserCommandDefaultBehavior configurator, which is meant to be replaced before AttachUserCommand
 * is used.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using velneNex.Umbrella.Client;
using velneNex.Umbrella.Client.Commands;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Presentation.Light.Extensions.DynamicProperties;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using velneNex.Umbrella.Presentation.Light.Extensions;

namespace velneNex.Umbrella.Presentation.Light
{
	public static class DynamicPropertiesBuilderExtensions
	{
		#region AsyncValueViewModel properties

		/// <summary>
		/// The property's value is the async value view model itself, not a T. It is created by the
		/// owner's provider under the same name as the property, with the caller's function
		/// configuring it.
		/// </summary>
		public static IDynamicPropertiesViewModelBuilder AttachAvvm<T>(this IDynamicPropertiesViewModelBuilder builder, string propertyName, Func<IAsyncValueViewModelBuilder<T, T>, IAsyncValueViewModelBuilder<T, T>> avvmBuilder, Action<IDynamicPropertyBuilder> innerBuilder = null)
			where T : class
		{
			builder.Attach<IAsyncValueViewModel<T>>(propertyName, () => builder.ParentBuilder.Owner.AsyncValueViewModelProvider()
				.Create<T>(propertyName, avvmBuilder), innerBuilder);

			return builder;
		}

		/// <summary>
		/// Shortcut for the overload above: the task factory becomes the view model's Execute step,
		/// and the cancellation token is passed through to it.
		/// </summary>
		public static IDynamicPropertiesViewModelBuilder AttachAvvm<T>(this IDynamicPropertiesViewModelBuilder builder, string propertyName, Func<CancellationToken, Task<T>> value, Action<IDynamicPropertyBuilder> innerBuilder = null)
			where T : class
		{
			builder.Attach<IAsyncValueViewModel<T>>(propertyName, () => builder.ParentBuilder.Owner.AsyncValueViewModelProvider()
				.Create<T>(propertyName, b => b.Execute(value)), innerBuilder);

			return builder;
		}

		#endregion

		#region UserCommand properties

		/// <summary>
		/// Unlike AttachUserCommand, this applies no default behavior and accepts no inner property
		/// builder.
		/// </summary>
		public static IDynamicPropertiesViewModelBuilder AttachCommand<TParam, TResult>(this IDynamicPropertiesViewModelBuilder builder, string name, Func<IAsyncCommandBuilder2<TParam, TResult>, IAsyncCommandBuilder2<TParam, TResult>> commandBuilder)
		{
			builder.Attach<IAsyncCommand2>(name, ()
				=> builder.ParentBuilder.Owner.CommandProvider().CreateAsync(name, commandBuilder));

			return builder;
		}

		/// <summary>
		/// Define a property that will return an UserCommand, handling its execution if needed, surfacing any error and configuring it's Default behavior.
		/// </summary>
		/// <typeparam name="TParam">Parameter type of the user command</typeparam>
		/// <typeparam name="TResult">Return type of the user command</typeparam>
		/// <param name="name">Name of the dynamic property.</param>
		private static IDynamicPropertiesViewModelBuilder AttachUserCommand<TParam, TResult>(
			this IDynamicPropertiesViewModelBuilder builder,
			string name,
			Func<IAsyncCommandBuilder2<TParam, TResult>, IAsyncCommandBuilder2<TParam, TResult>> commandBuilder,
			Action<IDynamicPropertyBuilder> innerBuilder = null)
		{
			builder
				.Attach<IAsyncCommand2>(name, () =>
				{
					// Owner is read when the factory runs, not when the property is attached.
					var vm = builder.ParentBuilder.Owner;
					return vm.CommandProvider()
						.CreateAsync<TParam, TResult>(name, cb =>
						{
							// The default behavior is applied first, and the caller's function
							// then receives the configured builder. UserCommandDefaultBehavior is
							// read at this point, so a configurator set after attaching but before
							// the factory runs still applies. If it has been set to null, this
							// line throws.
							return commandBuilder(UserCommandDefaultBehavior.Configure(vm, cb));
						});
				}, innerBuilder);

			return builder;
		}

		/// <summary>
		/// Commands built here produce no meaningful result, so the result type is fixed to Unit.
		/// </summary>
		public static IDynamicPropertiesViewModelBuilder AttachUserCommand<TParam>(this IDynamicPropertiesViewModelBuilder builder, string name, Func<IAsyncCommandBuilder2<TParam, Unit>, IAsyncCommandBuilder2<TParam, Unit>> commandBuilder, Action<IDynamicPropertyBuilder> innerBuilder = null)
		{
			return builder.AttachUserCommand<TParam, Unit>(name, commandBuilder, innerBuilder);
		}

		/// <summary>
		/// The command parameter is typed as object and ignored; only the cancellation token
		/// reaches execute.
		/// </summary>
		public static IDynamicPropertiesViewModelBuilder AttachUserCommand(this IDynamicPropertiesViewModelBuilder builder, string name, Func<CancellationToken, Task> execute, Action<IDynamicPropertyBuilder> innerBuilder = null)
		{
			return builder.AttachUserCommand<object, Unit>(name, b => b.Execute((_, ct) => execute(ct)), innerBuilder);
		}

		/// <summary>
		/// Same as the overload above, except execute receives no cancellation token.
		/// </summary>
		[Legacy("NV0047")]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public static IDynamicPropertiesViewModelBuilder AttachUserCommand(this IDynamicPropertiesViewModelBuilder builder, string name, Func<Task> execute, Action<IDynamicPropertyBuilder> innerBuilder = null)
		{
			return builder.AttachUserCommand<object, Unit>(name, b => b.Execute(() => execute()), innerBuilder);
		}

		/// <summary>
		/// canExecute is invoked once, when the command is built, and the observable it returns
		/// gates execution.
		/// </summary>
		public static IDynamicPropertiesViewModelBuilder AttachUserCommand(this IDynamicPropertiesViewModelBuilder builder, string name, Func<IObservable<bool>> canExecute, Func<CancellationToken, Task> execute, Action<IDynamicPropertyBuilder> innerBuilder = null)
		{
			return builder.AttachUserCommand<object, Unit>(name, b => b.CanExecute(canExecute()).Execute((_, ct) => execute(ct)), innerBuilder);
		}

		/// <summary>
		/// Resolves the name from property, so a null property throws before anything is
		/// registered.
		/// </summary>
		public static IDynamicPropertiesViewModelBuilder AttachUserCommand(this IDynamicPropertiesViewModelBuilder builder, IDynamicProperty property, Func<CancellationToken, Task> execute, Action<IDynamicPropertyBuilder> innerBuilder = null)
		{
			return builder.AttachUserCommand<object, Unit>(property.Name, b => b.Execute((_, ct) => execute(ct)), innerBuilder);
		}

		public static IDynamicPropertiesViewModelBuilder AttachUserCommand(this IDynamicPropertiesViewModelBuilder builder, IDynamicProperty property, Func<IObservable<bool>> canExecute, Func<CancellationToken, Task> execute, Action<IDynamicPropertyBuilder> innerBuilder = null)
		{
			return builder.AttachUserCommand<object, Unit>(property.Name, b => b.CanExecute(canExecute()).Execute((_, ct) => execute(ct)), innerBuilder);
		}

		/// <summary>
		/// The command parameter keeps its type TParam and is passed to execute together with the
		/// cancellation token.
		/// </summary>
		public static IDynamicPropertiesViewModelBuilder AttachUserCommand<TParam>(this IDynamicPropertiesViewModelBuilder builder, string name, Func<TParam, CancellationToken, Task> execute, Action<IDynamicPropertyBuilder> innerBuilder = null)
		{
			return builder.AttachUserCommand<TParam, Unit>(name, b => b.Execute((p, ct) => execute(p, ct)), innerBuilder);
		}

		#endregion

		#region Any type properties

		/// <summary>
		/// The IDynamicProperty overloads in this region only forward property.Name to the matching
		/// string-name overload.
		/// </summary>
		public static IDynamicPropertiesViewModelBuilder Attach<T>(this IDynamicPropertiesViewModelBuilder builder, IDynamicProperty property, Func<T> propertyBuilder, Action<IDynamicPropertyBuilder> innerBuilder = null)
		{
			return builder.Attach(property.Name, propertyBuilder, innerBuilder);
		}

		public static IDynamicPropertiesViewModelBuilder Attach<T>(this IDynamicPropertiesViewModelBuilder builder, string name, Func<T> propertyBuilder, Action<IDynamicPropertyBuilder> innerBuilder = null)
		{
			// Only this plain-value variant requests KeepSubscriptionAlive. The innerBuilder is
			// appended last, so it can adjust what was set before it.
			builder.AddProperty(b => b.Name(name).KeepSubscriptionAlive().Value<T>(propertyBuilder).AppendBuilder(innerBuilder));

			return builder;
		}

		public static IDynamicPropertiesViewModelBuilder Attach<T>(this IDynamicPropertiesViewModelBuilder builder, IDynamicProperty property, Func<IObservable<T>> propertyBuilder, Action<IDynamicPropertyBuilder> innerBuilder = null)
		{
			return builder.Attach(property.Name, propertyBuilder, innerBuilder);
		}

		public static IDynamicPropertiesViewModelBuilder Attach<T>(this IDynamicPropertiesViewModelBuilder builder, string name, Func<IObservable<T>> propertyBuilder, Action<IDynamicPropertyBuilder> innerBuilder = null)
		{
			// The property follows the observable returned by propertyBuilder.
			builder.AddProperty(b => b.Name(name).Observe(propertyBuilder).AppendBuilder(innerBuilder));

			return builder;
		}

		public static IDynamicPropertiesViewModelBuilder Attach<T>(this IDynamicPropertiesViewModelBuilder builder, IDynamicProperty property, Func<CancellationToken, Task<T>> propertyBuilder, Action<IDynamicPropertyBuilder> innerBuilder = null)
		{
			return builder.Attach(property.Name, propertyBuilder, innerBuilder);
		}

		public static IDynamicPropertiesViewModelBuilder Attach<T>(this IDynamicPropertiesViewModelBuilder builder, string name, Func<CancellationToken, Task<T>> propertyBuilder, Action<IDynamicPropertyBuilder> innerBuilder = null)
		{
			// The property value comes from the task, which receives a cancellation token.
			builder.AddProperty(b => b.Name(name).Value(propertyBuilder).AppendBuilder(innerBuilder));

			return builder;
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public static IDynamicPropertiesViewModelBuilder Attach<T>(this IDynamicPropertiesViewModelBuilder builder, IDynamicProperty property, Func<IObservable<T>> observableBuilder, Func<T, IAsyncValue<Unit>> observerBuilder, Action<IDynamicPropertyBuilder> innerBuilder = null)
		{
			return builder.Attach(property.Name, observableBuilder, observerBuilder, innerBuilder);
		}

		public static IDynamicPropertiesViewModelBuilder Attach<T>(this IDynamicPropertiesViewModelBuilder builder, IDynamicProperty property, Func<IObservable<T>> observableBuilder, Func<T, CancellationToken, Task> propertySetter, Action<IDynamicPropertyBuilder> innerBuilder = null)
		{
			// Each value to set becomes its own Unit async value, which awaits propertySetter with
			// that value's token.
			return builder.Attach(property, observableBuilder, value => AsyncValue.FromTask(async ct =>
			{
				await propertySetter(value, ct);
			}), innerBuilder);
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public static IDynamicPropertiesViewModelBuilder Attach<T>(this IDynamicPropertiesViewModelBuilder builder, string name, Func<IObservable<T>> observableBuilder, Func<T, IAsyncValue<Unit>> observerBuilder, Action<IDynamicPropertyBuilder> innerBuilder = null)
		{
			builder.AddProperty(b => b
				.Name(name)
				.Subject(s =>
				{
					// Holds exactly the two subscriptions made below. The first subscription
					// handles incoming values that did not originate from this builder. A null
					// value becomes default(T) (for T = int, null gives 0), and it is then written
					// back through observerBuilder.
					var disposables = new CompositeDisposable(2);

					//Changes, observed before the first value can show
					s
						.Where(m => m.Source != builder)
						.Select(m => (T)(m.Value ?? default(T)))
						.SelectMany(value => Observable.Catch<Unit, Exception>(observerBuilder(value), e =>
						{
							// A failure in one setter call is logged and turned into an empty
							// sequence, so later values are still handled.
							e.Log().Error("An error occured in the dynamic property", e);
							return Observable.Empty<Unit>();
						}))
						.Subscribe(Actions<Unit>.Null, e =>
						{
							// Errors outside a setter call, such as a failed cast or
							// observerBuilder throwing before it returns, end this subscription
							// after they are logged.
							e.Log().Error("An error occured in the dynamic property", e);
						})
						.DisposeWith(disposables);

					// Source values are tagged with builder as their Source. The filter above
					// drops them, so values read from the source are not fed back into the setter.
					observableBuilder()
						.Select(v => new PropertyChangedMessage(builder, v))
						.Subscribe(s)
						.DisposeWith(disposables);

					// Disposing the returned composite ends both the setter pipeline and the
					// source subscription.
					return disposables;
				})
				.AppendBuilder(innerBuilder)
			);

			return builder;
		}

		public static IDynamicPropertiesViewModelBuilder Attach<T>(this IDynamicPropertiesViewModelBuilder builder, string name,
			Func<CancellationToken, Task<T>> propertyGetter,
			Func<T, CancellationToken, Task> propertySetter,
			Action<IDynamicPropertyBuilder> innerBuilder = null)
		{
			// The getter's single result is merged with Never, so the property stream does not
			// complete after the first value. Sets go through the setter, one async value per
			// value.
			return builder.Attach(name, () => AsyncValue.FromTask(async ct => await propertyGetter(ct)).Merge(Observable.Never<T>()),
				value => AsyncValue.FromTask(async ct =>
				{
					await propertySetter(value, ct);
				}), innerBuilder);
		}

		#endregion

		/// <summary>
		/// A single process-wide configurator, shared by every builder, that AttachUserCommand
		/// applies to each command it creates.
		/// </summary>
		public static ICommandConfigurator UserCommandDefaultBehavior { get; set; }
		/// <summary>
		/// Placeholder used until a real configurator is assigned.
		/// </summary>
		private class NotConfiguredCommandConfigurator : ICommandConfigurator
		{
			public IAsyncCommandBuilder2<TParam, TResult> Configure<TParam, TResult>(
				ViewModelBase vm, IAsyncCommandBuilder2<TParam, TResult> builder)
			{
				// This is logged each time a user command is configured while the placeholder is
				// still installed.
				vm.Log().Error("Default behavior for UserCommand was not configured ! You have to set DynamicPropertiesBuilderExtensions.UserCommandDefaultBehavior prior use AttachUserCommand extensions method", null);
				// The command still works, with its errors logged as generic command errors.
				return builder.Error(e => vm.Log().Error("Generic command error", e));
			}
		}

		/// <summary>
		/// Runs before any member is used, so UserCommandDefaultBehavior starts non-null.
		/// </summary>
		static DynamicPropertiesBuilderExtensions()
		{
			UserCommandDefaultBehavior = new NotConfiguredCommandConfigurator();
		}

		/// <summary>
		/// A configurator receives the owning view model and the command builder. It returns the
		/// builder that the caller's own configuration will continue from.
		/// </summary>
		public interface ICommandConfigurator
		{
			IAsyncCommandBuilder2<TParam, TResult> Configure<TParam, TResult>(ViewModelBase vm, IAsyncCommandBuilder2<TParam, TResult> builder);
		}
	}
}
