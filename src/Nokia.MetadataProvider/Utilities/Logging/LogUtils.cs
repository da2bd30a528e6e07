using System;

namespace Nokia.MetadataProvider.Utilities.Logging
{
    /// <summary>
    /// Provides common utility methods for other log framework classes.
    /// </summary>
    internal static class LogUtils
    {
        /// <summary>
        /// Default logging level if not overridden by application or class itself.
        /// </summary>
        internal const LogLevel DefaultLogLevel = LogLevel.DEBUG;

        private static readonly Logger Log = Logger.GetLogger(typeof(LogUtils));

        /// <summary>
        /// Converts a string representing a log level (such as "debug") into the
        /// appropriate <see cref="LogLevel"/> enum value.
        /// </summary>
        /// <param name="level">A string representing a log level.</param>
        /// <returns>A <see cref="LogLevel"/> enum value corresponding to the <paramref name="level"/>.</returns>
        /// <exception cref="ArgumentException"><paramref name="level"/> is a null string or an invalid enum name.</exception>
        public static LogLevel ToLogLevel(string level)
        {
            string logMethod = String.Format("ToLogLevel({0})", level);
            if (String.IsNullOrEmpty(level))
            {
                string text = logMethod + ": logLevelStr may not be null or empty";
                Log.Error(text);
                throw new ArgumentException(text);
            }

            string s;
            try
            {
                // Matching ignores case: "debug", "Debug" and "DEBUG" all give DEBUG.
                s = level.ToUpperInvariant();
            }
            catch (Exception)
            {
                // Fallback to DEBUG, the default level.
                return DefaultLogLevel;
            }

            // Each known name is compared in turn. Any other string, including
            // USE_GLOBAL_LOG_LEVEL, ends in the ArgumentException below.
            if (null != LogLevel.ALL.ToString() && s.Equals(LogLevel.ALL.ToString()))
            {
                return LogLevel.ALL;
            }
            
            if (null != LogLevel.DEBUG.ToString() && s.Equals(LogLevel.DEBUG.ToString()))
            {
                return LogLevel.DEBUG;
            }
            
            if (null != LogLevel.INFO.ToString() && s.Equals(LogLevel.INFO.ToString()))
            {
                return LogLevel.INFO;
            }
            
            if (null != LogLevel.WARN.ToString() && s.Equals(LogLevel.WARN.ToString()))
            {
                return LogLevel.WARN;
            }

            if (null != LogLevel.ERROR.ToString() && s.Equals(LogLevel.ERROR.ToString()))
            {
                return LogLevel.ERROR;
            }

            if (null != LogLevel.FATAL.ToString() && s.Equals(LogLevel.FATAL.ToString()))
            {
                return LogLevel.FATAL;
            }

            // An unsupported name is logged at ERROR before being thrown, so it shows up in the
            // log file too.
            string message = String.Format("{0}: Unsupported log level string value.", level);
            Log.Error(message);

            throw new ArgumentException(message);
        }
    }
}
