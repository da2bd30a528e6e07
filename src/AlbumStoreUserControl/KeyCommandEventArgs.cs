/*
 * Carries one virtual key as event data, set at construction and read-only afterwards.
 */
using Windows.System;

namespace AlbumStoreUserControl
{
    public class KeyCommandEventArgs : System.EventArgs
    {
        public VirtualKey Key { get; private set; }

        public KeyCommandEventArgs(VirtualKey key)
        {
            Key = key;
        }
    }
}
