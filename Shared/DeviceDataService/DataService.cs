using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace Thorlabs.FW102C.Shared.DeviceDataService
{
    /// <summary>
    /// Base of a device's data service: the open handle, and one worker thread that runs the
    /// queued device calls one at a time, so polling and the UI never call the driver at once.
    /// </summary>
    public abstract class DataService
    {
        /// <summary>
        /// The open device's handle, -1 when none is open.
        /// </summary>
        protected int deviceHandle = -1;

        private BlockingCollection<Action> _queue;
        private Thread _queueThread;

        public string SerialNO { get; protected set; }

        public bool IsConnected
        {
            get { return deviceHandle >= 0; }
        }

        public abstract int TryOpenDevice(string serialNo);
        public abstract int TryCloseDevice();

        protected void StartQueueThread()
        {
            StopQueueThread();
            var queue = new BlockingCollection<Action>();
            _queueThread = new Thread(() =>
            {
                foreach (var call in queue.GetConsumingEnumerable())
                {
                    call();
                }
            })
            { IsBackground = true, Name = "Device queue" };
            _queue = queue;
            _queueThread.Start();
        }

        /// <summary>
        /// Lets the calls already queued finish, then ends the worker; later calls are refused.
        /// </summary>
        protected void StopQueueThread()
        {
            var queue = _queue;
            if (queue == null)
            {
                return;
            }
            _queue = null;
            queue.CompleteAdding();
            if (_queueThread != Thread.CurrentThread)
            {
                _queueThread.Join();
            }
        }

        /// <summary>
        /// Runs the call on the worker thread, waits, and hands back its result or its exception.
        /// </summary>
        protected int Invoke(Func<int> call)
        {
            var queue = _queue;
            if (queue == null)
            {
                throw new InvalidOperationException("The device is not open.");
            }
            var result = new TaskCompletionSource<int>();
            queue.Add(() =>
            {
                try
                {
                    result.SetResult(call());
                }
                catch (Exception ex)
                {
                    result.SetException(ex);
                }
            });
            return result.Task.GetAwaiter().GetResult();
        }
    }
}
