// Stand-in for Windows.UI.Core.DispatchedHandler and Windows.System.Threading.ThreadPool: work items run on the
// .NET thread pool.
using global::System.Threading.Tasks;
using Windows.Foundation;

namespace Windows.UI.Core
{
    public delegate void DispatchedHandler();
}

namespace Windows.System.Threading
{
    public delegate void WorkItemHandler(IAsyncAction operation);

    public static class ThreadPool
    {
        public static IAsyncAction RunAsync(WorkItemHandler handler)
        {
            var completion = new TaskCompletionSource();
            var action = new TaskAsyncAction(completion.Task);
            Task.Run(() =>
            {
                try
                {
                    handler(action);
                    completion.SetResult();
                }
                catch (global::System.Exception e)
                {
                    completion.SetException(e);
                }
            });
            return action;
        }
    }
}
