using System;

namespace Nokia.MetadataProvider.Metadata
{
    /// <summary>
    /// Class representing an item in metadata tree.
    /// <para>This is base class for classes, which describe any kind of item in
    /// Metadata Access Client.</para>
    /// </summary>
    public class Media
    {
        /// <summary>
        /// Gets the date created.
        /// </summary>
        /// <value>The date created.</value>
        public DateTime Created
        {
            get;
            // Every setter in this class is internal, so outside the assembly these values are
            // read-only and only sources here fill them.
            internal set;
        }

        /// <summary>
        /// Gets the globally unique identifier.
        /// <para>The ID returned is a globally unique ID that the client can use to reference the object in the future
        /// or share it with other applications. For example, ID can be Uri for the object.
        /// </para>
        /// </summary>
        public string ID
        {
            get;
            // Distinct from SourceID: this is the reference clients keep, while SourceID is what
            // service-specific calls need.
            internal set;
        }

        /// <summary>
        /// Gets the media last modify date.
        /// </summary>
        /// <value>The media latest modify date.</value>
        public DateTime LastModified
        {
            get;
            // If a source never sets this, it stays default(DateTime), the same as Created.
            internal set;
        }

        /// <summary>
        /// Gets the parent identifier.
        /// <para>The <c>ID</c> of the item that contains this item in the metadata tree.</para>
        /// <para>This property can be <c>null</c> if (and only if) there is no parent item (in other words, it is the top folder of the tree).</para>
        /// </summary>
        public string ParentId
        {
            get;
            internal set;
        }

        /// <summary>
        /// Gets the full path to media on source.
        /// </summary>
        /// <value>The full path to media on source, eg. Local/Pictures/PictureOne.jpg</value>
        public string Path
        {
            get;
            internal set;
        }

        /// <summary>
        /// Gets the type of the media source.
        /// </summary>
        /// <value>The source type.</value>
        public SourceType Source
        {
            // An unset value reads as default(SourceType), not as the real origin of the item.
            get;
            internal set;
        }

        /// <summary>
        /// Gets the globally unique identifier of the item on source service.
        /// <para>The SourceID returned is a unique ID that the client can use to reference the object on external services.
        /// </para>
        /// </summary>
        /// <value>The source item Id, which can be used to call service specific operations.</value>
        public string SourceID
        {
            get;
            internal set;
        }

        /// <summary>
        /// Gets the name of a source, up to date version string from source configuration.
        /// </summary>
        /// <value>The name of the source.</value>
        public string SourceName
        {
            get;
            internal set;
        }

        /// <summary>
        /// Gets the title.
        /// </summary>
        /// <value>The item title.</value>
        public string Title
        {
            // String properties are null until a source assigns them; callers should not assume
            // empty strings.
            get;
            internal set;
        }

        /// <summary>
        /// Gets the count of items.
        /// <para>For video and picture, always return 0.</para>
        /// </summary>
        /// <value>The count of items.</value>
        public int Count
        {
            get;
            // Settable only internally, so the zero rule for video and picture depends on the
            // sources that build them.
            internal set;
        }

        /// <summary>
        /// Internal constructor
        /// </summary>
        internal Media()
        {
            // Intentionally blank
        }
    }
}
