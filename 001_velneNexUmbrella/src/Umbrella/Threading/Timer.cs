/*
 * Calls a callback once after a delay and then repeatedly at a period, on a task started with
 * Task.Run. A period of zero or -1 ms stops after the first call. Dispose cancels the token, which
 * ends any pending Task.Delay and so the loop.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Umbrella.Threading
{
    public class Timer : IDisposable
    {
        TimeSpan _dueTime;
        TimeSpan _period;

        
        Action<object> _callback;
        object _state;

        Task _worker;
        CancellationTokenSource _tokenSource;

        public Timer(Action<object> callback, object state, TimeSpan dueTime, TimeSpan period)
        {
            _dueTime = dueTime;
            _period = period;
            
            _callback = callback;
            _state = state;

            _tokenSource = new CancellationTokenSource();
            _worker = Task.Run(() => WorkerTask(), _tokenSource.Token);
        }

        private async Task WorkerTask()
        {
            await Task.Delay(_dueTime, _tokenSource.Token);

            do
            {
                _callback(_state);

                // For example, a period of one second calls at dueTime and then about one second
                // after each callback returns.
                if (_period.TotalMilliseconds != -1 && _period != TimeSpan.Zero)
                    await Task.Delay(_period, _tokenSource.Token);
            } while (_period.TotalMilliseconds != -1 && _period != TimeSpan.Zero);
        }

        public void Dispose()
        {
            if (!_worker.IsCompleted)
                _tokenSource.Cancel();
        }
    }
}
