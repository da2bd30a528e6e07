using System;
using System.Diagnostics;

using System.Runtime.CompilerServices;//for caller member name

namespace Nokia.MetadataProvider.Utilities
{
    /// <summary>
    /// Manages performance data collection
    /// </summary>
    internal class PerformanceTimer : IDisposable
    {
        /// <summary>
        /// Underlying performance/timing engine
        /// </summary>
        private Stopwatch _timer;
        
        /// <summary>
        /// Gets Elapsed time
        /// </summary>
        public TimeSpan Elapsed
        {
            get
            {
                return this._timer.Elapsed;
            }
        }
        
        /// <summary>
        /// Gets true if running and false otherwise
        /// </summary>
        public bool IsRunning
        {
            get
            {
                return this._timer.IsRunning;
            }
        }

        /// <summary>
        /// Gets or sets Name of the the "Session" for differentiating reporting
        /// </summary>
        public string SessionName
        {
            get;
            set;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PerformanceTimer"/> class.
        /// Constructor of PerformanceTimer class
        /// </summary>
        /// <param name="sessionName">Name of the Session for differentiating</param>
        public PerformanceTimer([CallerMemberName]string sessionName = null)
        {
            // When the argument is omitted, the compiler supplies the calling member's name; an
            // explicit null stays null.
            SessionName = sessionName;
            _timer = new Stopwatch();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PerformanceTimer"/> class and starts performance instance
        /// </summary>
        /// <param name="sessionName">Unique identifier</param>
        /// <returns>Performance instance</returns>
        public static PerformanceTimer StartNew([CallerMemberName]string sessionName = null)
        {
            // Passing sessionName on keeps the name of StartNew's caller rather than "StartNew"
            // itself.
            PerformanceTimer timer = new PerformanceTimer(sessionName);
            timer.Start();

            return timer;
        }

        /// <summary>
        /// Disposes this object.
        /// </summary>
        public void Dispose()
        {
            // Stop's printResults defaults to true, so ending a using block stops the timer and
            // prints once. Calling Dispose again stops an already stopped Stopwatch, which changes
            // nothing, and prints again.
            this.Stop();
        }
        
        /// <summary>
        /// Prints the elapsed time.
        /// </summary>
        public void PrintElapsedTime()
        {
        }
        
        /// <summary>
        /// Resets performance instance
        /// </summary>
        public void Reset()
        {
            // Reset stops the timer and zeroes it; Restart zeroes it but leaves it running.
            _timer.Reset();
        }

        /// <summary>
        /// Restarts performance data collection
        /// </summary>
        public void Restart()
        {
            _timer.Restart();
        }

        /// <summary>
        /// Starts the this instance.
        /// </summary>
        public void Start()
        {
            // After Stop this resumes adding to the earlier total rather than starting again from
            // zero.
            this._timer.Start();
        }

        /// <summary>
        /// Stops the this instance.
        /// </summary>
        /// <param name="printResults">if set to <c>true</c> [print results].</param>
        /// <returns>Elapsed time of this performance instance</returns>
        public TimeSpan Stop(bool printResults = true)
        {
            this._timer.Stop();
            if (printResults)
            {
                this.PrintElapsedTime();
            }
            
            // Read after Stop, so the returned value no longer grows.
            return this._timer.Elapsed;
        }

        /// <summary>
        /// For Debug purpose
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>A <see cref="System.String" /> that represents this instance.</returns>
        public override string ToString()
        {
            // While running, the elapsed value is still growing. TotalMilliseconds keeps
            // fractions, for example 1.5 for 1500 microseconds.
            return string.Format(IsRunning ? "{0} has taken {1} ms." : "{0} took {1} ms.",
                                SessionName,
                                _timer.Elapsed.TotalMilliseconds);
        }
    }
}
