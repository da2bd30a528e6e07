using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Runtime.Serialization;
using Windows.Foundation;

namespace Nokia.MetadataProvider.Utilities.Logging
{
    /// <summary>
    /// Logger class for log output.
    /// </summary>
    /// <remarks>
    /// Levels are defined on a stack with DEBUG being the lowest and FATAL being
    /// the highest level. By default, the logger is configured to record everything
    /// that is defined between the level defined for the class and the highest level.
    /// For example, if the logging Level is set to INFO, every log entry of the same level
    /// or higher (WARN, ERROR and FATAL) is recorded.
    /// </remarks>
    internal class Logger
    {
        [DataMember]
        private Type ClientType { get; set; }

        public LogLevel Level { get; set; }

        #region ShortCuts.

        /// <summary>
        /// These let callers skip building a costly message when that level is filtered out.
        /// </summary>
        public bool IsDebugEnabled
        {
            get { return IsEnabled(LogLevel.DEBUG); }
        }

        public bool IsInfoEnabled
        {
            get { return IsEnabled(LogLevel.INFO); }
        }

        public bool IsWarnEnabled
        {
            get { return IsEnabled(LogLevel.WARN); }
        }

        public bool IsErrorEnabled
        {
            get { return IsEnabled(LogLevel.ERROR); }
        }

        public bool IsFatalEnabled
        {
            get { return IsEnabled(LogLevel.FATAL); }
        }

        #endregion
        
        /// <summary>
        /// New loggers start at USE_GLOBAL_LOG_LEVEL, which IsEnabled treats as DEBUG, so every
        /// level is recorded until Level is changed.
        /// </summary>
        private Logger(Type t)
        {
            ClientType = t;
            Level = LogLevel.USE_GLOBAL_LOG_LEVEL;
        }

        /// <summary>
        /// Acts as a proxy to the LogWriter class to provide logging functions.
        /// </summary>
        private static LogFileWriterImpl LOG
        {
            get
            {
                return _logWriter;
            }
        }

        /// <summary>
        /// Acts as a proxy to the LogFormatter class to provide logging formatting.
        /// </summary>
        private static LogFormatterImpl Format
        {
            get
            {
                return _format;
            }
        }

        /// <summary>
        /// Keeps one Logger per client type.
        /// </summary>
        private static Dictionary<Type, Logger> Loggers
        {
            get
            {
                return _loggers;
            }
        }

        #region Public Helper Methods

        /// <summary>
        /// Get the Logger.
        /// </summary>
        /// <param name="t"> Defines for what class the Logging framework will be used on. </param>
        /// <returns>The Logger object.</returns>
        /// <example>
        /// - To record traces: Log.GetLogger().Debug("This is my trace");
        /// - To log an exception: Log.GetLogger().Error ("This is caused by exception x", exception);
        /// - To disable the trace level for some class: Log.GetLogger().Level = LogLevel.FATAL;
        /// </example>
        public static Logger GetLogger(Type t)
        {
            // The lock ensures one Logger per type even when calls overlap. Setting Level on the
            // returned instance affects every holder of that type's logger.
            lock (Loggers)
            {
                if (!Loggers.ContainsKey(t))
                {
                    Logger logger = new Logger(t);
                    Loggers.Add(t, logger);
                }
                return Loggers[t];
            }
        }

        /// <summary>
        /// To check if a certain log level is enabled for the Logger
        /// </summary>
        /// <param name="level">The log level to be checked</param>
        /// <returns>True if the level is enabled, false otherwise</returns>
        public bool IsEnabled(LogLevel level)
        {
            // Relies on the enum's numeric order. With Level = WARN, ERROR passes and INFO does
            // not.
            LogLevel compareToLevel = Level == LogLevel.USE_GLOBAL_LOG_LEVEL ? LogLevel.DEBUG : Level;
            return compareToLevel <= level;
        }

        /// <summary>
        /// Print out the debug level entry with exception.
        /// </summary>
        /// <param name="message">The message to be output</param>
        /// <param name="exception">The caught exception to be output</param>
        public void Debug(string message, Exception e = null)
        {
            Log(LogLevel.DEBUG, message, e);
        }

        /// <summary>
        /// Print out the information level entry with exception.
        /// </summary>
        /// <param name="message">The message to be output</param>
        /// <param name="exception">The caught exception to be output</param>
        public void Info(string message, Exception e = null)
        {
            Log(LogLevel.INFO, message, e);
        }

        /// <summary>
        /// Print out the warning level entry with exception.
        /// </summary>
        /// <param name="message">The message to be output</param>
        /// <param name="exception">The caught exception to be output</param>
        public void Warn(string message, Exception e = null)
        {
            Log(LogLevel.WARN, message, e);
        }

        /// <summary>
        /// Print out the error level entry with exception.
        /// </summary>
        /// <param name="message">The message to be output</param>
        /// <param name="exception">The caught exception to be output</param>
        public void Error(string message, Exception e = null)
        {
            Log(LogLevel.ERROR, message, e);
        }

        /// <summary>
        /// Print out the fatal level entry with exception.
        /// </summary>
        /// <param name="message">The message to be output</param>
        /// <param name="exception">The caught exception to be output</param>
        public void Fatal(string message, Exception e = null)
        {
            Log(LogLevel.FATAL, message, e);
        }

        /// <summary>
        /// Print out the debug level entry without exception.
        /// </summary>
        /// <param name="message">The message to be output</param>
        public void Debug(string message)
        {
            // The explicit null picks the (string, Exception) overload. A one-argument call such
            // as Debug("x") binds here first, because C# prefers the overload without omitted
            // optional parameters.
            Debug(message, null);
        }

        /// <summary>
        /// Print out the information level entry without exception.
        /// </summary>
        /// <param name="message">The message to be output</param>
        public void Info(string message)
        {
            Info(message, null);
        }

        /// <summary>
        /// Print out the warning level entry without exception.
        /// </summary>
        /// <param name="message">The message to be output</param>
        public void Warn(string message)
        {
            Warn(message, null);
        }

        /// <summary>
        /// Print out the error level entry without exception.
        /// </summary>
        /// <param name="message">The message to be output</param>
        public void Error(string message)
        {
            Error(message, null);
        }

        /// <summary>
        /// Print out the fatal level entry without exception.
        /// </summary>
        /// <param name="message">The message to be output</param>
        public void Fatal(string message)
        {
            Fatal(message, null);
        }

        /// <summary>
        /// Print out the debug level entry with exception.
        /// </summary>
        /// <param name="ex">The caught exception to be output</param>
        public void Debug(Exception e)
        {
            // A null message is skipped by the formatter, so only the header and the exception
            // details are written.
            Debug(null, e);
        }

        /// <summary>
        /// Print out the information level entry with exception.
        /// </summary>
        /// <param name="ex">The caught exception to be output</param>
        public void Info(Exception e)
        {
            Info(null, e);
        }

        /// <summary>
        /// Print out the warning level entry with exception.
        /// </summary>
        /// <param name="ex">The caught exception to be output</param>
        public void Warn(Exception e)
        {
            Warn(null, e);
        }

        /// <summary>
        /// Print out the error level entry with exception.
        /// </summary>
        /// <param name="ex">The caught exception to be output</param>
        public void Error(Exception e)
        {
            Error(null, e);
        }

        /// <summary>
        /// Print out the fatal level entry with exception.
        /// </summary>
        /// <param name="ex">The caught exception to be output</param>
        public void Fatal(Exception e)
        {
            Fatal(null, e);
        }

        /// <summary>
        /// The function to interface to the log framework. Use this method to print format alike messages out.
        /// </summary>
        /// <param name="level">The logging level of current message</param>
        /// <param name="message">The message to be output</param>
        /// <param name="exception">The caught exception to be output</param>
        public void Log(LogLevel level, string message, Exception e = null)
        {
            // Filtering comes before formatting, so disabled levels cost no string building.
            if (!IsEnabled(level))
            {
                return;
            }

            // All loggers share one formatter and one file writer, so entries from every class go
            // to the same file.
            LOG.Log(Format.GetMessage(ClientType, level, e, message));
        }

        #endregion

        /// <summary>
        /// Static fields are initialized before the first GetLogger call, so the dictionary exists
        /// for the lock.
        /// </summary>
        private static Dictionary<Type, Logger> _loggers = new Dictionary<Type, Logger>();
        private static LogFileWriterImpl _logWriter = new LogFileWriterImpl();
        private static LogFormatterImpl _format = new LogFormatterImpl();
    }
}
