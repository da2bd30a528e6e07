/*
 * Bundles one change notification: the album it concerns, the kind of change, and the media items
 * affected.
 */
namespace Nokia.MetadataProvider.Notifications
{
    using System.Collections.Generic;
    using Nokia.MetadataProvider.Metadata;

    public class MetadataChanges
    {
        public Album ParentAlbum { get; set; }
        public ChangeType Change { get; set; }
        public List<Media> ChangedMetadata { get; set; }

        /// <summary>
        /// Keeps the caller's list itself, not a copy, so later edits to that list show here.
        /// </summary>
        public MetadataChanges(Album parent, ChangeType change, List<Media> changed)
        {
            ParentAlbum = parent;
            Change = change;
            ChangedMetadata = changed;
        }
    }
}
