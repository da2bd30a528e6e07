// Stand-in for the Windows Runtime async types (Windows.Foundation.IAsyncOperation<TResult>) and for
// System.WindowsRuntimeSystemExtensions.AsTask(): an async operation here is a .NET Task.
using global::System.Threading.Tasks;

namespace Windows.Foundation
{
    public interface IAsyncOperation<TResult>
    {
    }

    internal sealed class TaskAsyncOperation<TResult> : IAsyncOperation<TResult>
    {
        internal TaskAsyncOperation(Task<TResult> task)
        {
            Task = task;
        }

        internal Task<TResult> Task { get; }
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
