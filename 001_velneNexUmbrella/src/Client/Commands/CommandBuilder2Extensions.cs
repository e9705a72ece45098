/*
 * Legacy chaining helpers that store an execute action or an error handler on a synchronous
 * command builder and return that builder; a repeated assignment is only logged by the property
 * setters.
 */
namespace velneNex.Umbrella.Client.Commands
{
	using System;

	public static class CommandBuilder2Extensions
	{
		[Legacy("NV0034")]
		public static ICommandBuilder2<TParam> Execute<TParam>(this ICommandBuilder2<TParam> builder, Action<TParam> action)
		{
			builder.ExecuteMethod = action;

			return builder;
		}

		[Legacy("NV0034")]
		public static ICommandBuilder2<TParam> Error<TParam>(this ICommandBuilder2<TParam> builder, Action<Exception> onError)
		{
			builder.ErrorMethod = onError;

			return builder;
		}
	}
}
