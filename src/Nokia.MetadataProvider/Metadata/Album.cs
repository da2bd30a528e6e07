using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Nokia.MetadataProvider.Common;

namespace Nokia.MetadataProvider.Metadata
{
    /// <summary>
    /// Album
    /// </summary>
    public class Album : Media
    {
        /// <summary>
        /// The metadata source.
        /// </summary>
        private IMetadataSource _metadataSource;

        /// <summary>
        /// Gets a value indicating whether this instance is synthesized.
        /// </summary>
        /// <value><c>true</c> if this instance is synthesized; otherwise, <c>false</c>.</value>
        public bool IsSynthesized
        {
            // Only code in this assembly can mark an album as synthesized.
            get;
            internal set;
        }

        /// <summary>
        /// Internal constructor
        /// </summary>
        /// <param name="source">The metadata source.</param>
        internal Album(IMetadataSource source)
        {
            // Fails at construction, so EnumerateChildren can call the source without its own null
            // check.
            Ensure.IsNotNull("source", source);

            _metadataSource = source;
        }

        /// <summary>
        /// Enumerate children of an album
        /// <para>
        /// Retrieves all the the descendants from the requested source
        /// matching the given criteria.
        /// </para>
        /// </summary>
        /// <param name="newestFirst">If set to <c>true</c> switches ordering of media results to newest first.</param>
        /// <param name="onlyAlbums">If set to <c>true</c> only albums will be included in the result collection.</param>
        /// <param name="startOffset">The offset of the first item which should be returned.</param>
        /// <param name="itemCount">The amount of items which should be requested from the sources, if set to -1 then no limit count is used.</param>
        /// <param name="chunksize">The fragment size used to group results. If it is 0 or negative the value will be ignored and the query will be divided
        /// into fragments automatic to obtain one per source and return it immediately. If the chunksize is an
        /// non zero positive number every time there is chunksize items the folder preview will be sent.</param>
        /// <param name="cancel">Cancellation token used to cancel the asynchronous operation.</param>
        /// <returns>Instance of the class inheriting from Media with type defined by source. Null if not found </returns>
        public async Task<IEnumerable<Task<Media>>> EnumerateChildren(
            bool newestFirst,
            bool onlyAlbums,
            int startOffset = 0,
            int itemCount = -1,
            int chunksize = 0,
            CancellationToken cancel = default(CancellationToken))
        {
            // This album is passed as the parent. The source may return null, which GetChildren
            // treats as no children.
            return await _metadataSource.GetChildren(this, newestFirst, onlyAlbums, startOffset, itemCount, chunksize, cancel);
        }

        /// <summary>
        /// Gets the children of root.
        /// <para>
        /// Retrieves all the the descendants from the requested source
        /// matching the given criteria.
        /// </para>
        /// </summary>
        /// <param name="newestFirst">If set to <c>true</c> switches ordering of media results to newest first.</param>
        /// <param name="onlyAlbums">If set to <c>true</c> only albums will be included in the result collection.</param>
        /// <param name="startOffset">The offset of the first item which should be returned.</param>
        /// <param name="itemCount">The amount of items which should be requested from the sources, if -1 then no limit is used.</param>
        /// <param name="chunksize">The fragment size used to group results. If it is 0 or negative the value will be ignored and the query will be divided
        /// into fragments automatic to obtain one per source and return it immediately. If the chunksize is an
        /// non zero positive number every time there is chunksize items the folder preview will be sent.</param>
        /// <param name="cancel">Cancellation token used to cancel the asynchronous operation.</param>
        /// <returns>Instance of the class inheriting from Media with type defined by source.</returns>
        public async Task<List<Media>> GetChildren(
            bool newestFirst,
            bool onlyAlbums,
            int startOffset = 0,
            int itemCount = -1,
            int chunksize = 0,
            CancellationToken cancel = default(CancellationToken))
        {
            var mediaList = new List<Media>();
            // An exception from this await is not caught below; only failures while awaiting
            // individual child tasks are absorbed.
            var results = await EnumerateChildren(newestFirst, onlyAlbums, startOffset, itemCount, chunksize, cancel);

            if (results != null)
            {
                try
                {
                    // Tasks are awaited one at a time in enumeration order, so the list keeps the
                    // source's order even when later tasks finish first.
                    foreach (var task in results)
                    {
                        // The first faulted or cancelled task ends the loop. Items already added
                        // are kept and the remaining tasks are not awaited.
                        var media = await task;

                        // Null results are skipped, so the list never holds null and may be
                        // shorter than itemCount.
                        if (media != null)
                        {
                            mediaList.Add(media);
                        }
                    }
                }
                catch (System.Exception)
                {
                    // The source could not be contacted - just return the items collected so far
                }
            }

            // Never null: empty when the source returned null or the first task failed.
            return mediaList;
        }
    }
}
