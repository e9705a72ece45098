/*
 * Adapts a begin/end asynchronous method pair to an IAsyncService invocation that hands the result
 * to a plain callback, with an error handler that rethrows the exception.
 */
using System;
using Microsoft.Practices.Unity;

namespace velneNex.Umbrella.Async
{
    public static class AsyncServiceExtensions
    {
        #region Invoke Extensions

        public static void Invoke<TResult>(this IAsyncService service, Func<AsyncCallback, object, IAsyncResult> begin, Func<IAsyncResult, TResult> end, Action<TResult> callback)
        {
            service.Invoke(begin, end, new Observer<TResult>(callback, ex => { throw ex; }, () => { }));
        }

        #endregion
    }
}
