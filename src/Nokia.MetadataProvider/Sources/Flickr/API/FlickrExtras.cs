using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using Nokia.MetadataProvider.Common;

namespace Nokia.MetadataProvider.Sources.Flickr.API
{
    /// <summary>
    /// Represents a strongly typed extra parameter for a Flickr web request.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class FlickrExtras : List<FlickrExtra>
    {
        /// <summary>
        /// Initializes a new instance of the FlickrExtras class.
        /// </summary>
        public FlickrExtras() { }

        /// <summary>
        /// The extras that make a listed photo usable: its media and media status, the URLs and sizes of the
        /// original, large and medium images, its dates, owner name, original format and location.
        /// </summary>
        internal static FlickrExtras PhotoListExtras
        {
            // A new list on every read, so a caller adding to it changes no one else's extras.
            get
            {
                return new FlickrExtras
                {
                    FlickrExtra.media, FlickrExtra.url_o, FlickrExtra.url_l, FlickrExtra.url_z, FlickrExtra.url_m,
                    FlickrExtra.date_upload, FlickrExtra.date_taken, FlickrExtra.last_update,
                    FlickrExtra.owner_name, FlickrExtra.original_format, FlickrExtra.geo
                };
            }
        }

        #region List Overrides
        /// <summary>
        /// Returns a string that represents the extras element of a Flickr web request.
        /// </summary>
        /// <returns>A string representing the extras element of a Flickr web request.</returns>
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            foreach (FlickrExtra current in this)
            {
                // Each extra's text, followed by a comma. The trailing comma is removed below.
                builder.Append(current.ToString());
                builder.Append(',');
            }

            // remove last object delimiter
            if (builder.Length > 0)
            {
                // Drops the comma after the last extra. An empty list skips this and gives an
                // empty string.
                builder.Remove(builder.Length - 1, 1);
            }

            return builder.ToString();
        }
        #endregion
    }
}
