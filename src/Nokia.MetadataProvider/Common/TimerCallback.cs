/*
 * A callback that takes one untyped state object and returns nothing.
 */
namespace Nokia.MetadataProvider.Common
{
    internal delegate void TimerCallback(object state);
}
