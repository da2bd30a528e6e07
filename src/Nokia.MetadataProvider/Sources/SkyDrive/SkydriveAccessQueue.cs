/*
 * Limits how many GetAsync calls run against a shared Live Connect client at once. Callers beyond
 * the limit of 100 wait on a TaskCompletionSource held in a list, and that list is also the lock
 * for the pending count. Each request retries LiveConnectException failures with a growing delay.
 * When a call finishes, it either releases the oldest waiter or, if it failed, fails every waiter
 * with the same exception.
 */
namespace Nokia.MetadataProvider.Sources.SkyDrive
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;
    using Microsoft.Live;

    public class SkydriveAccessQueueTaskResult
    {
        public LiveOperationResult operationResult;

        public SkydriveAccessQueueTaskResult(LiveOperationResult result)
        {
            operationResult = result;
        }

    }

    public sealed class SkyDriveAccessQueue
    {

        private const int maxPendingTasks = 100;
        private LiveConnectClient _liveClient;
        private List<TaskCompletionSource<object>> waitingTcsList;
        /// <summary>
        /// Counts both running and waiting calls. Each call raises it on entry and lowers it once
        /// at the end.
        /// </summary>
        private int cntPendingTasks;

        public SkyDriveAccessQueue(LiveConnectClient liveClient)
        {
            _liveClient = liveClient;
            waitingTcsList = new List<TaskCompletionSource<object>>();
        }



        public async Task<LiveOperationResult> GetAsync(string url, CancellationToken cancel)
        {
            TaskCompletionSource<object> tcs = null;
            Exception exception = null;
            LiveOperationResult result = null;

            lock (waitingTcsList)
            {
                cntPendingTasks++;
                // For example, the 101st concurrent caller gets a TaskCompletionSource and waits
                // until an earlier call finishes.
                if (cntPendingTasks > maxPendingTasks)
                {
                    tcs = new TaskCompletionSource<object>();
                    waitingTcsList.Add(tcs);
                }
            }

            if (tcs != null)
            {
                try
                {
                    await tcs.Task;
                }
                catch (Exception e)
                {
                    // A waiter faulted by another call's error skips its own request and rethrows
                    // that error at the end.
                    exception = e;
                }

                lock (waitingTcsList)
                {
                    // Faulted waiters are still in the list at this point, so each one removes
                    // itself here. A waiter that was released has already been removed, so this
                    // Remove finds nothing.
                    waitingTcsList.Remove(tcs);
                }

            }

            // If cancellation was requested before the request started, the method returns null
            // without throwing.
            if ((exception == null) && (!cancel.IsCancellationRequested))
            {
                var task = _liveClient.GetAsync(url, cancel);

                int retryCnt = 0;
                int cntMax = 3;
                do
                {
                    try
                    {
                        exception = null;
                        result = await task;
                    }
                    catch (Exception e)
                    {
                        exception = e;
                    }

                    // Only a LiveConnectException is retried. Success and any other error leave
                    // the loop.
                    if (exception is LiveConnectException)
                    {
                        retryCnt++;

                        if (retryCnt >= cntMax)
                        {
                            break;
                        }
                        else
                        {
                            result = null;
                            // Waits 1 s after the first failure and 2 s after the second. A third
                            // failure breaks out with the exception kept.
                            await Task.Delay(retryCnt * 1000);
                            task = _liveClient.GetAsync(url, cancel);
                        }
                    }
                    else
                    {
                        break;
                    }
                } while ((retryCnt < cntMax) && (!cancel.IsCancellationRequested));
            }

            lock (waitingTcsList)
            {
                if (waitingTcsList.Count > 0)
                {
                    if (exception != null)
                    {
                        foreach (var w in waitingTcsList)
                        {
                            w.TrySetException(exception);
                        }
                    }
                    else
                    {
                        // On success, the freed slot goes to the oldest waiter, in first-in,
                        // first-out order.
                        var w = waitingTcsList[0];
                        waitingTcsList.RemoveAt(0);
                        w.TrySetResult(null);
                    }
                }

                // Lowered under the same lock as the list, so the count and the queue stay
                // consistent.
                cntPendingTasks--;
            }

            if (exception != null)
            {
                throw exception;
            }

            return result;
        }
    }
}
