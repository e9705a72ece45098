using System;
using System.Linq;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Concurrency;
using System.Diagnostics;

namespace velneNex.Umbrella.Web.Query.Cache
{
	/// <summary>
	/// Exposes a way to distinguish queries that may be aggregated as single operation.
	/// For example, when performing a data form CRUD validation, the selection of the entity,
	/// the edition of the entity and the update should be done as a single transaction.
	/// Every queries perfored by the form should should contains the same policy.
	/// </summary>
	/// <remarks>
	/// This transaction context uses <see cref="LogicalCallContext"/>.
	/// </remarks>
	[DebuggerDisplay("CacheTransaction Policy:{Policy}, TTL:{TimeToLive}")]
	public class QueryCacheTransaction : IDisposable
	{
		public QueryCacheTransaction(CachePolicy policy, TimeSpan? timeToLive = null)
		{
			UpdateStack(s => s.Push(this));

			Policy = policy;
			TimeToLive = timeToLive;
		}

		/// <summary>
		/// Get the cache policy defined by the current transaction.
		/// It may be <c>null</c> if none cache policy applies.
		/// </summary>
		public static QueryCacheTransaction Current
		{
			get
			{
				var stack = CurrentStack;

				return !stack.IsEmpty() ? stack.Peek() : null;
			}
		}

		/// <summary>
		/// Gets the cache policy managed by the current transaction.
		/// </summary>
		public CachePolicy Policy { get; private set; }

		/// <summary>
		/// Gets the TTL to use when caching a value in the context of this transaction.
		/// </summary>
		public TimeSpan? TimeToLive { get; private set; }

		public void Dispose()
		{
			try
			{
				UpdateStack(s => s.Pop());
			}
			catch (InvalidOperationException error)
			{
				var message = String.Format(
					"QueryCacheTransaction current thread stack is empty. This can be an indication that transaction instance is disposed from a thread different than the one on which is was instantiated."
					+ " This can also mean that the LogicalCallContext is not initialized properly."
					+ " Policy:{0}, TimeToLive:{1}",
					Policy, TimeToLive
				);

				this.Log().Error(message, error);

				throw new InvalidOperationException(message, error);
			}
		}

		private static TransactionStack CurrentStack
		{
			get { return LogicalCallContext.FindData<TransactionStack>("QueryCacheTransaction.Store") ?? TransactionStack.Empty; }
		}

		private void UpdateStack(Func<TransactionStack, TransactionStack> updater)
		{
			LogicalCallContext.SetData("QueryCacheTransaction.Store", t => updater(t as TransactionStack ?? TransactionStack.Empty));
		}

		public override string ToString()
		{
			return "{0} (ttl={1})".InvariantCultureFormat(Policy, TimeToLive.HasValue ? (object)TimeToLive.Value : "infinite");
		}

		private class TransactionStack : ICallContextData
		{
			/// <summary>
			/// Gets an empty stack.
			/// </summary>
			public static TransactionStack Empty { get; private set; }

			private readonly Collections.ImmutableList<QueryCacheTransaction> _stack;

			static TransactionStack()
			{
				Empty = new TransactionStack();
			}

			private TransactionStack()
			{
				_stack = Collections.ImmutableList<QueryCacheTransaction>.Empty;
			}

			private TransactionStack(Collections.ImmutableList<QueryCacheTransaction> stack)
			{
				_stack = stack;
			}

			public bool IsEmpty()
			{
				return _stack.Data.Length == 0;
			}

			public TransactionStack Push(QueryCacheTransaction transaction)
			{
				return new TransactionStack(_stack.Add(transaction));
			}

			public TransactionStack Pop()
			{
				return new TransactionStack(_stack.RemoveAt(_stack.Data.Length - 1));
			}

			public QueryCacheTransaction Peek()
			{
				if (_stack.Data.Length == 0)
				{
					throw new InvalidOperationException("The stack is empty");
				}

				return _stack.Data.Last();
			}
		}
	}
}
