/*
 * Async function delegates that take a cancellation token first, then zero to two contravariant
 * arguments, and return a result task.
 */
using System.Threading;
using System.Threading.Tasks;

namespace velneNex.Umbrella
{
	public delegate Task<TResult> FuncAsync<TResult>(CancellationToken ct);
	public delegate Task<TResult> FuncAsync<in T1, TResult>(CancellationToken ct, T1 t1);
	public delegate Task<TResult> FuncAsync<in T1, in T2, TResult>(CancellationToken ct, T1 t1, T2 t2);
}
