/*
 * Async action delegates that take a cancellation token first, then zero to two arguments, and
 * return a Task.
 */
using System.Threading;
using System.Threading.Tasks;

namespace velneNex.Umbrella
{
	public delegate Task ActionAsync (CancellationToken ct);
	public delegate Task ActionAsync<in T1> (CancellationToken ct, T1 value);
	public delegate Task ActionAsync<in T1, in T2> (CancellationToken ct, T1 t1, T2 t2);
}
