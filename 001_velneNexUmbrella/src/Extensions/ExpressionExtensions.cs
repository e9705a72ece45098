using System;
using System.Linq.Expressions;

namespace velneNex.Umbrella.Extensions
{
	public static class ExpressionExtensions
	{
		/// <summary>
		/// The name of the member that the selector reads: "Author" for f => f.Author.
		/// </summary>
		public static string GetSelectedMemberName<T, TResult>(this Expression<Func<T, TResult>> selector)
		{
			var body = selector.Body;
			var conversion = body as UnaryExpression;
			if (conversion != null && conversion.NodeType == ExpressionType.Convert)
			{
				body = conversion.Operand;
			}
			return ((MemberExpression)body).Member.Name;
		}
	}
}
