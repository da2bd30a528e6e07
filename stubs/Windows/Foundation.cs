// Stand-in for the Windows Runtime async types (Windows.Foundation: IAsyncOperation<TResult>, IAsyncAction, their
// Completed handlers) and for System.WindowsRuntimeSystemExtensions.AsTask(): an async operation here is a .NET Task.
using global::System.Threading.Tasks;

namespace Windows.Foundation
{
    public enum AsyncStatus
    {
        Started,
        Completed,
        Canceled,
        Error,
    }

    public delegate void AsyncOperationCompletedHandler<TResult>(IAsyncOperation<TResult> asyncInfo, AsyncStatus asyncStatus);

    public delegate void AsyncActionCompletedHandler(IAsyncAction asyncInfo, AsyncStatus asyncStatus);

    public interface IAsyncOperation<TResult>
    {
        AsyncOperationCompletedHandler<TResult> Completed { get; set; }

        TResult GetResults();
    }

    public interface IAsyncAction
    {
        AsyncActionCompletedHandler Completed { get; set; }
    }

    internal sealed class TaskAsyncOperation<TResult> : IAsyncOperation<TResult>
    {
        private AsyncOperationCompletedHandler<TResult> completed;

        internal TaskAsyncOperation(Task<TResult> task)
        {
            Task = task;
        }

        internal Task<TResult> Task { get; }

        /// <summary>Called once the operation has finished (at once when it already has).</summary>
        public AsyncOperationCompletedHandler<TResult> Completed
        {
            get { return completed; }
            set
            {
                completed = value;
                // Each assignment adds a further continuation, so every handler ever set runs;
                // WinRT lets Completed be set only once.
                Task.ContinueWith(t => value(this, TaskAsyncAction.StatusOf(t)), TaskScheduler.Default);
            }
        }

        public TResult GetResults()
        {
            // This blocks until the task ends, where WinRT throws if the operation has not yet
            // finished.
            return Task.GetAwaiter().GetResult();
        }
    }

    internal sealed class TaskAsyncAction : IAsyncAction
    {
        private AsyncActionCompletedHandler completed;

        internal TaskAsyncAction(Task task)
        {
            Task = task;
        }

        internal Task Task { get; }

        public AsyncActionCompletedHandler Completed
        {
            get { return completed; }
            set
            {
                completed = value;
                Task.ContinueWith(t => value(this, StatusOf(t)), TaskScheduler.Default);
            }
        }

        internal static AsyncStatus StatusOf(Task task)
        {
            return task.IsCanceled ? AsyncStatus.Canceled : task.IsFaulted ? AsyncStatus.Error : AsyncStatus.Completed;
        }
    }
}

namespace System
{
    public static class WindowsRuntimeSystemExtensions
    {
        public static Task<TResult> AsTask<TResult>(this global::Windows.Foundation.IAsyncOperation<TResult> source)
        {
            return ((global::Windows.Foundation.TaskAsyncOperation<TResult>)source).Task;
        }
    }
}
