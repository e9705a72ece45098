/*
 * Creates a value once through an asynchronous factory, and an async lock serializes concurrent
 * first callers so the factory never runs for two of them at the same time.
 */
using System;
using System.Threading.Tasks;
using System.Threading;
using velneNex.Umbrella.Extensions;
using Microsoft.Practices.ServiceLocation;

namespace velneNex.Umbrella
{
	public class LazyAsync<T> 
	{
        private readonly FuncAsync<T> _valueFactory;

		public LazyAsync(FuncAsync<T> valueFactory)
		{
            _valueFactory = valueFactory;
        }

        public bool IsValueCreated { get; private set; }

        private readonly Threading.AsyncLock _valueGate = new Threading.AsyncLock();
        private T _value;

        public T Value
        {
            // Returns default(T) until GetOrCreateValue has completed successfully.
            get { return _value; }
        }

        public async Task<T> GetOrCreateValue(CancellationToken ct)
        {
            if (IsValueCreated)
            {
                return _value;
            }

            using (await _valueGate.LockAsync(ct))
            {
                // Checked again inside the lock because another caller may have created the value
                // while this one waited.
                if (IsValueCreated)
                {
                    return _value;
                }

                // If the factory throws or is cancelled, IsValueCreated stays false and a later
                // call retries.
                var value = await _valueFactory(ct);
                _value = value;
                IsValueCreated = true;

                return value;
            }
        }
    }
}
