/*
 * Builds Album objects for the SkyDrive camera roll, the root and the albums under the root, and
 * reads per-item details such as whether an item is a video and which faces are tagged in it. Each
 * album method awaits _accessBehavior.GetAlbumMetadata with a fixed path and hands the result to
 * MakeSkyDriveAlbum. The camera roll and root-album methods replace any exception with an
 * InvalidOperationException. Child-file count changes raised by the access behavior are passed on
 * through OnChildFilesChanged.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Nokia.MetadataProvider.Common;
using Nokia.MetadataProvider.Metadata;
using Nokia.MetadataProvider.Utilities;
using Nokia.MetadataProvider.Utilities.Logging;

namespace Nokia.MetadataProvider.Sources.SkyDrive
{
    internal partial class SkyDriveSource : MetadataSourceBase
    {
        #region Constructor & variable

        private static readonly Logger LOG = Logger.GetLogger(typeof (SkyDriveSource));

        #endregion

        #region Private methods

        /// <summary>
        /// Returns true for items typed "video", and for items typed "file" whose source URL ends
        /// in an extension the OS player accepts; any other type, or a file with a null source,
        /// gives false.
        /// </summary>
        private bool IsVideo(dynamic item)
        {
            if (item.type == "video")
            {
                return true;
            }
            if (item.type == "file")
            {
                string url = item.source;
                if (url != null)
                {
                    // Drops the query string so the extension check sees the path end, e.g.
                    // "clip.mp4?t=1" becomes "clip.mp4"; a URL without "?" is checked unchanged.
                    int idxQuery = url.LastIndexOf("?");
                    if (idxQuery != -1)
                    {
                        url = url.Substring(0, idxQuery);
                    }

                    // Check to see if the file has proper extension for the formats supported by the media player
                    if (FileTypes.IsOsSupportedVideoFile(url))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Fetches the item's metadata by appending its id to the API URL, then collects the name
        /// of each face whose Kind is "faceTag" or absent. Returns an empty array when there are no
        /// tags, no faces or no named faces.
        /// </summary>
        private async Task<string[]> GetPeopleTags(string id)
        {
            var tags = new List<string>();
            string url = Constants.SKYDRIVE_API_URL + id;
            dynamic photo = await _accessBehavior.GetMetadataWithStreams(url);
            if (photo.tags != null)
            {
                if (photo.tags.faces != null)
                {
                    foreach (var face in photo.tags.faces)
                    {
                        if (face.Kind == "faceTag" || face.Kind == null)
                        {
                            if (face.name != null)
                            {
                                tags.Add(face.name);
                            }
                        }
                    }
                }
            }
            return tags.ToArray();
        }

        /// <summary>
        /// Forwards the count carried by the access behavior's event unchanged.
        /// </summary>
        private void _accessBehavior_GetChildFilesChanged(object sender, EventArgs<int> e)
        {
            OnChildFilesChanged(e.Args);
        }

        #endregion

        #region IMetadataSource methods

        private async Task<Media> OnGetMediaMetadata(object item)
        {
            return await MakeSkyDriveMediaAsync(item);
        }

        private bool Logout()
        {
            return _accessBehavior.Logout();
        }

        protected override async Task<Album> GetCameraRollInternal()
        {
            try
            {
                IDictionary<string, object> rollAlbum =
                    await _accessBehavior.GetAlbumMetadata(SkyDriveCameraRollPath);
                return MakeSkyDriveAlbum(rollAlbum);
            }
            catch (Exception)
            {
                // The original exception is not attached, so callers only see this message.
                throw new InvalidOperationException("Getting camera roll not failed.");
            }
        }

        protected override async Task<Album> GetRootAlbumInternal()
        {
            IDictionary<string, object> result = await _accessBehavior.GetAlbumMetadata(SkyDriveRootPath);

            Album album = MakeSkyDriveAlbum(result);
            // The root album's title from the service is replaced with the source's display name.
            album.Title = SkyDriveSourceName;
            return album;
        }

        protected override async Task<List<Album>> GetRootAlbumsInternal()
        {
            try
            {
                // The response's data member is enumerated, and each entry becomes one album in
                // response order.
                dynamic albumsDic = await _accessBehavior.GetAlbumMetadata(AlbumsRootPath);
                var foldersData = albumsDic.data;
                List<Album> albums = new List<Album>();
                foreach (var item in foldersData)
                {
                    albums.Add(MakeSkyDriveAlbum(item));
                }
                return albums;
            }
            catch (Exception)
            {
                throw new InvalidOperationException("Getting root albums failed.");
            }
        }

        #endregion
    }
}
