namespace Nokia.MetadataProvider.Common
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Generic timer.
    /// </summary>
    internal class Timer : IDisposable
    {
        /// <summary>
        /// Gets the period in ms.
        /// </summary>
        public int Period { get; private set; }

        /// <summary>
        /// Timer callback to call when time is reached.
        /// </summary>
        private TimerCallback _callback;

        /// <summary>
        /// State object for the callback.
        /// </summary>
        private object _state;

        /// <summary>
        /// Indication whether the timer is cancelled or not.
        /// </summary>
        private bool _isCancelled;

        /// <summary>
        /// Synchronization object for the timers.
        /// </summary>
        private object _syncObject;
        
        /// <summary>
        /// Wait object used for timing.
        /// </summary>
        private ManualResetEventSlim _wait;

        /// <summary>
        /// Worker to be used for timing.
        /// </summary>
        private Task _worker;

        /// <summary>
        /// Indicates whether the timer object is disposed or not.
        /// </summary>
        private bool _isDisposed;

        /// <summary>
        /// Initializes new instance of a Timer.
        /// </summary>
        /// <param name="callback">
        /// Callback to call when timer fires.
        /// </param>
        /// <param name="state">
        /// State object for the callback.
        /// </param>
        /// <param name="period">
        /// Period between timed check points.
        /// </param>
        public Timer(TimerCallback callback, object state, int period)
        {
            _callback = callback;
            _isCancelled = false;
            _state = state;
            _syncObject = new object();
            _wait = new ManualResetEventSlim();
            Period = period;
            // The worker starts at once, but the first callback fires one Period after
            // construction, not immediately.
            _worker = Task.Run(new Action(TimerWorker));
        }

        /// <summary>
        /// Cancel timer.
        /// </summary>
        public void Cancel()
        {
            lock (_syncObject)
            {
                _isCancelled = true;
            }
        }

        /// <summary>
        /// Worker responsible for timing behaviour.
        /// </summary>
        private void TimerWorker()
        {
            Action callback = null;

            while (true)
            {
                // Only Dispose sets the event, so normally this just times out after Period ms. A
                // Period of -1 waits until Dispose; other negative values make Wait throw.
                _wait.Wait(Period);

                lock (_syncObject)
                {
                    // Checked after each wait, so Cancel stops the loop within one Period, and no
                    // callback fires once it is seen.
                    if (_isCancelled)
                    {
                        break;
                    }
                }

                if (null == callback)
                {
                    callback = new Action(() =>
                    {
                        _callback(_state);
                    });
                }

                // Not awaited: a callback slower than Period overlaps the next one, and one
                // already started may still run after Dispose returns.
                Task.Run(callback);
            }
        }

        /// <summary>
        /// Disposes of the resources.
        /// </summary>
        public void Dispose()
        {
            // Calling Dispose(true) to indicate disposing of managed code.
            Dispose(true);
        }

        /// <summary>
        /// Disposes of the resources.
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            // Order matters. Cancel before waking the worker, or the set event would let it loop
            // without waiting. Wait for the worker to exit before disposing the event it waits on.
            if (!_isDisposed)
            {
                if (disposing)
                {
                    Cancel();
                    _wait.Set();
                    _worker.Wait();
                    _wait.Dispose();
                }

                _isDisposed = true;
            }
        }
    }
}
