using System;

namespace Nokia.MetadataProvider.Metadata
{
    /// <summary>
    /// Video
    /// </summary>
    public class Video : Item
    {
        /// <summary>
        /// Gets the bitrate.
        /// </summary>
        /// <value>
        /// The bitrate.
        /// </value>
        public UInt32 Bitrate
        {
            // Unsigned, so a source holding a signed bitrate has to map negatives before
            // assigning.
            get;
            internal set;
        }

        /// <summary>
        /// Gets the duration.
        /// </summary>
        /// <value>The duration.</value>
        public TimeSpan Duration
        {
            // Stays TimeSpan.Zero when the source gives no duration.
            get;
            internal set;
        }

        /// <summary>
        /// Gets the framerate.
        /// </summary>
        /// <value>The framerate.</value>
        public float Framerate
        {
            // Zero when the source gives no framerate.
            get;
            internal set;
        }

        /// <summary>
        /// Internal default constructor
        /// </summary>
        internal Video()
        {
            // Intentionally blank
        }
    }
}
