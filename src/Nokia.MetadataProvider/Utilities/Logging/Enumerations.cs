namespace Nokia.MetadataProvider.Utilities.Logging
{
    /// <summary>
    /// This enum defines the different available log levels.
    /// </summary>
    internal enum LogLevel
    {
        /// <summary>
        /// ALL
        /// </summary>
        ALL,

        /// <summary>
        /// DEBUG
        /// </summary>
        DEBUG,

        /// <summary>
        /// INFO
        /// </summary>
        INFO,

        /// <summary>
        /// WARN
        /// </summary>
        WARN,

        /// <summary>
        /// ERROR
        /// </summary>
        ERROR,

        /// <summary>
        /// FATAL
        /// </summary>
        FATAL,

        /// <summary>
        /// OFF
        /// </summary>
        OFF,

        /// <summary>
        /// USE_GLOBAL_LOG_LEVEL
        /// </summary>
        USE_GLOBAL_LOG_LEVEL
    }
}
