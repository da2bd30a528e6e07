/*
 * Appends log text to a timestamped file in the app's local folder without making callers wait for
 * disk writes. Log first makes sure the file is created or being created, then queues the text.
 * The caller that switches the busy flag from 0 to 1 starts a thread-pool job, which joins all
 * queued entries into one string and appends it; the flag returns to 0 when that append completes.
 * All state is static, so every instance shares one file, queue and flag. Exceptions are kept in
 * _exception instead of being thrown to the caller.
 */
using System;
using System.Threading;
using System.Collections.Concurrent;
using Windows.Storage;
using Windows.Foundation;
using System.Text;
using Windows.System.Threading;

namespace Nokia.MetadataProvider.Utilities.Logging
{
    internal class LogFileWriterImpl
    {
        private const string DefaultLogDirectoryName = "MetadataProviderLogs";

        public void Log(string text)
        {
            try
            {
                InitializeFileLogging();
                // The file is created asynchronously, so text logged before that finishes is not
                // queued and never reaches the file.
                if (null != _logFile)
                {
                    _logFileQueue.Enqueue(text);
                    // Only the caller that changes the flag from 0 to 1 schedules a drain. Other
                    // callers just leave their text in the queue, and a later drain picks it up.
                    if (0 == Interlocked.CompareExchange(ref _isBusyWritingQueuedLogEntries, 1, 0))
                    {
                        Windows.System.Threading.ThreadPool.RunAsync(action =>
                        {
                            _stringBuilder.Clear();
                            string item;
                            // The queued entries are joined into one append, so several Log calls
                            // can produce a single file write.
                            while (_logFileQueue.TryDequeue(out item))
                            {
                                _stringBuilder.Append(item);
                            }
                            if (0 < _stringBuilder.Length)
                            {
                                IAsyncAction writeAction = FileIO.AppendTextAsync(_logFile, _stringBuilder.ToString());
                                writeAction.Completed = (asyncInfo, asyncStatus) =>
                                {
                                    // The flag is cleared only once the append finishes, so two
                                    // appends to the file never run at the same time.
                                    Interlocked.Exchange(ref _isBusyWritingQueuedLogEntries, 0);
                                };
                            }
                            else
                            {
                                // If another drain already emptied the queue, the flag is released
                                // here, because no write completion will do it.
                                Interlocked.Exchange(ref _isBusyWritingQueuedLogEntries, 0);
                            }
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                _exception = ex;
            }
        }

        public void Log(bool condition, string text)
        {
            if (condition)
            {
                Log(text);
            }
        }

        /// <summary>
        /// With the default prefix, the path is the MetadataProviderLogs folder, then a
        /// second-resolution timestamp, then the .nokia_studio_log extension, relative to the local
        /// folder.
        /// </summary>
        private static string GenLogFilePath(string prefix = "")
        {
            string directoryName = prefix + DefaultLogDirectoryName + '\\';
            return (directoryName + _formatter.LogFileName_TimeStamp + ".nokia_studio_log");
        }

        private static readonly StorageFolder DefaultLogBaseDirectory = ApplicationData.Current.LocalFolder;
        private static bool _isInitializing = false;
        private static StorageFile _logFile;
        private static long _isBusyWritingQueuedLogEntries = 0;
        private static Exception _exception;
        private static LogFormatterImpl _formatter = new LogFormatterImpl();
        private static ConcurrentQueue<string> _logFileQueue = new ConcurrentQueue<string>();
        private static StringBuilder _stringBuilder = new StringBuilder(string.Empty);

        private void InitializeFileLogging()
        {
            try
            {
                // _isInitializing stops repeated Log calls from starting a second create while one
                // is still pending. OpenIfExists reuses the file if one with the same timestamped
                // name already exists.
                if ((_logFile == null) && !_isInitializing)
                {
                    _isInitializing = true;
                    var task = DefaultLogBaseDirectory.CreateFileAsync(GenLogFilePath(), CreationCollisionOption.OpenIfExists);
                    task.Completed = (asyncInfo, asyncStatus) =>
                    {
                        _logFile = task.GetResults();
                        _isInitializing = false;
                    };
                }
            }
            catch (Exception ex)
            {
                _exception = ex;
            }
        }
    }
}
