using System;
using System.Threading;

namespace Thorlabs.FW102C.Shared.PoolingService
{
    public class PoolingExecuteEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Raises PoolingExecuteEvent at a fixed interval on one background thread, so two raises
    /// never overlap.
    /// </summary>
    public class PoolingService : IDisposable
    {
        private const int IntervalMilliseconds = 200;
        private CancellationTokenSource _stop;

        public event EventHandler<PoolingExecuteEventArgs> PoolingExecuteEvent;

        public void StartPooling()
        {
            if (_stop != null)
            {
                return;
            }
            var stop = new CancellationTokenSource();
            _stop = stop;
            new Thread(() =>
            {
                while (!stop.Token.WaitHandle.WaitOne(IntervalMilliseconds))
                {
                    PoolingExecuteEvent?.Invoke(this, new PoolingExecuteEventArgs());
                }
            })
            { IsBackground = true, Name = "Polling" }.Start();
        }

        /// <summary>
        /// Ends the raises. A raise already under way finishes; this does not wait for it, so a
        /// handler may call it.
        /// </summary>
        public void StopPooling()
        {
            _stop?.Cancel();
            _stop = null;
        }

        public void Dispose()
        {
            StopPooling();
        }
    }
}
