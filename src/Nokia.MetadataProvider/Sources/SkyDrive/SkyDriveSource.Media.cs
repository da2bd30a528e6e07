/*
 * Fetches a page of an album's children through the access behavior and turns each raw item into
 * media, choosing album, photo or video by its type.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Net.Http;
using Nokia.MetadataProvider.Common;
using Nokia.MetadataProvider.Metadata;
using Microsoft.Live;

namespace Nokia.MetadataProvider.Sources.SkyDrive
{
    internal partial class SkyDriveSource : MetadataSourceBase
    {
        /// <summary>
        /// The album's page of children, as the access behavior gets it, each made into media by the dispatcher below.
        /// </summary>
        protected override async Task<IEnumerable<Task<Media>>> GetChildrenInternal(Album album, bool newestFirst, bool onlyAlbums, int startOffset, int itemCount, int chunksize, CancellationToken cancel)
        {
            // The Initializer casts the fetched metadata to objects so the enumerator's third type
            // argument fits, while the item-to-media conversion happens per item as the caller
            // reads each one.
            var enumerator = new AsyncEnumerator<Album, Media, object>()
            {
                Initializer = async a => (IEnumerable<object>)await _accessBehavior.GetChildrenMetadata(a, newestFirst, onlyAlbums, startOffset, itemCount, chunksize, cancel),
                CurrentAsyncGetter = OnGetMediaMetadata
            };
            await enumerator.Initialize(album);
            return enumerator;
        }

        /// <summary>
        /// The item is dynamic, so its type field is read at runtime.
        /// </summary>
        private async Task<Media> MakeSkyDriveMediaAsync(dynamic item)
        {
            Media media = null;

            // Albums and folders both become albums, made without awaiting.
            if (item.type == "album" || item.type == "folder")
			{
                media = MakeSkyDriveAlbum(item);
            }
			else if (item.type == "photo")
            {
                media = await MakeSkyDriveItem(item);
            }
			else if (IsVideo(item))
			{
                media = await MakeSkyDriveVideo(item);
			}

            // Null when no branch matched, for example a type that is neither album, folder, photo
            // nor video.
            return media;
        }
    }
}
