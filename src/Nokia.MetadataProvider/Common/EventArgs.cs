/*
 * Event argument carrying a single settable payload of any type.
 */
namespace Nokia.MetadataProvider.Common
{
    public class EventArgs<T> : System.EventArgs
    {
        public T Args
        {
            get;
            set;
        }

        public EventArgs(T args)
        {
            this.Args = args;
        }
    }
}
