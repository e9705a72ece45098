/*
 * Fluent extensions that fill in an IDynamicPropertyBuilder: its name, its behavior flags and its
 * value source. A push-based source is set through SubjectBuilder, by Subject or Observe. A
 * one-shot source is set through TaskBuilder, by Task or either Value overload. Each method writes
 * to the builder and returns that same builder for chaining.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using velneNex.Umbrella.Presentation.Light.Extensions.DynamicProperties;

namespace velneNex.Umbrella.Presentation.Light
{
	public static class DynamicPropertyBuilderExtensions
	{
		public static IDynamicPropertyBuilder Name(this IDynamicPropertyBuilder builder, string name)
		{
			builder.PropertyName = name;

			return builder;
		}

		public static IDynamicPropertyBuilder KeepSubscriptionAlive(this IDynamicPropertyBuilder builder)
		{
			// OR adds the flag and leaves the other flags as they were.
			builder.PropertyBehavior |= DynamicPropertyBehavior.KeepAlive;

			return builder;
		}

		public static IDynamicPropertyBuilder SubscribeOnGetValue(this IDynamicPropertyBuilder builder)
		{
			// The flag is added and SubscribeOnCreate is cleared, so the lazy trigger replaces the
			// creation-time subscription instead of adding to it. Calling both this and
			// SubscribeOnViewLoaded leaves both lazy flags set.
			builder.PropertyBehavior |= DynamicPropertyBehavior.SubscribeOnGetValue;

			// Remove default registration.
			builder.PropertyBehavior &= ~DynamicPropertyBehavior.SubscribeOnCreate;

			return builder;
		}

		public static IDynamicPropertyBuilder SubscribeOnViewLoaded(this IDynamicPropertyBuilder builder)
		{
			builder.PropertyBehavior |= DynamicPropertyBehavior.SubscribeOnViewLoaded;

			// Remove default registration.
			builder.PropertyBehavior &= ~DynamicPropertyBehavior.SubscribeOnCreate;
			
			return builder;
		}

		public static IDynamicPropertyBuilder Subject(this IDynamicPropertyBuilder builder,
		                                              Func<ISubject<PropertyChangedMessage>, IDisposable> subject)
		{
			// This is a plain assignment, so a later call replaces an earlier one. Subject and
			// Task write different properties, so using both leaves both set.
			builder.SubjectBuilder = subject;

			return builder;
		}

		public static IDynamicPropertyBuilder Task(this IDynamicPropertyBuilder builder,
		                                           Func<CancellationToken, Task<PropertyChangedMessage>> task)
		{
			builder.TaskBuilder = task;

			return builder;
		}

		public static
			IDynamicPropertyBuilder
			Observe<T>(this IDynamicPropertyBuilder builder, Func<IObservable<T>> propertyBuilder)
		{
			// Each value from the observable becomes a PropertyChangedMessage with the builder as
			// its sender and is pushed into the supplied subject. The subscription returned is
			// what the SubjectBuilder hands back.
			return Subject(builder,
						   subject => propertyBuilder()
						   	.Select(v => new PropertyChangedMessage(builder, v))
						   	.Subscribe(subject));
		}

		public static
			IDynamicPropertyBuilder
			Value<T>(this IDynamicPropertyBuilder builder, Func<T> propertyBuilder)
		{
			// propertyBuilder runs when the task is invoked, not when Value is called, and the
			// cancellation token is not used.
			return Task(builder,
			            async ct => new PropertyChangedMessage(builder, propertyBuilder()));
		}

		public static IDynamicPropertyBuilder Value<T>(this IDynamicPropertyBuilder builder,
		                                               Func<CancellationToken, Task<T>> propertyBuilder)
		{
			// The cancellation token is passed through to the caller's async factory, and its
			// awaited result becomes the message value.
			return Task(builder,
			            async ct => new PropertyChangedMessage(builder, await propertyBuilder(ct)));
		}

		public static IDynamicPropertyBuilder AppendBuilder(this IDynamicPropertyBuilder builder, Action<IDynamicPropertyBuilder> other)
		{
			// A null action is a no-op.
			if (other != null)
			{
				other(builder);
			}

			return builder;
		}
	}
}
