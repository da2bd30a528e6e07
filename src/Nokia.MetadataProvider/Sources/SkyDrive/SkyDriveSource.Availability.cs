using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Windows.Foundation;

using Media = Nokia.MetadataProvider.Metadata.Media;
using Nokia.MetadataProvider.Common;
using Nokia.MetadataProvider.Metadata;

namespace Nokia.MetadataProvider.Sources.SkyDrive
{
    internal partial class SkyDriveSource : MetadataSourceBase
    {
        #region Availability

        async override public Task<bool> InitializeAsync()
        {
            IsAvailable = await _accessBehavior.InitializeAsync();
            if (IsAvailable == true)
            {
                CurrentAccountName = _accessBehavior.CurrentAccountName;
            }

            return IsAvailable;
        }

        async override protected Task<bool> LoginUIAsync()
        {
            IsAvailable = await _accessBehavior.LoginUIAsync();
            if (IsAvailable == true)
            {
                CurrentAccountName = _accessBehavior.CurrentAccountName;
            }

            return IsAvailable;
        }

        async override public Task<bool> LogoutAsync()
        {
            IsAvailable = false;
            return await Task.Run(() => _accessBehavior.Logout());

        }

        async public Task<bool> LoginUIAsNewUser()
        {
            if (await _accessBehavior.LoginUIAsync() == true)
            {
                IsAvailable = true;
                CurrentAccountName = _accessBehavior.CurrentAccountName;
                return true;
            }
            else
            {
                IsAvailable = false;
                return false;
            }
        }

        #endregion

        #region Albums

        async override public Task<int> GetFilesCount()
        {
            _totalFilesCount = await _accessBehavior.GetFilesCount();
            return _totalFilesCount;
        }

        #endregion

        #region Media
#if LOOK_AHEAD_MODEL // needs a look-ahead model that exists nowhere: GetChildrenInternal stands beside MakeSkyDriveMediaAsync

        async override public Task<IEnumerable<Task<Media>>> GetMediaFromAlbumAsync(Album album,
                                                                                  bool newestFirst,
                                                                                  bool onlyAlbums,
                                                                                  int startOffset,
                                                                                  int itemCount,
                                                                                  int chunksize,
                                                                                  System.Threading.CancellationToken cancel)
        {
            if (album == null)
            {
                throw new System.NullReferenceException("'album' is null.");
            }

            var enumerator = new AsyncEnumerator<Album, Media, object>()
            {
                Initializer = async (src_album) =>
                {
                    int totalItemCount = await src_album.LookAheadMediaCountAsync(
                                                onlyAlbums ? MediaItemType.OnlyAlbums : MediaItemType.OnlyPhotos,
                                                false,
                                                cancel);

                    return Enumerable
                                .Range(0, totalItemCount)
                                .Select(i =>
                                {
                                    if (onlyAlbums == true)
                                    {
                                        return MediaItemType.OnlyAlbums as object;
                                    }
                                    else
                                    {
                                        return CreatePhotoCoreInformation();
                                    }
                                });
                },
                CurrentAsyncGetter = async item =>
                {
                    IDictionary<MediaInfoID, object> infos = (IDictionary<MediaInfoID, object>)item;
                    if (infos[MediaInfoID.CICPhoto] is MediaItemType)
                    {
                        return await album.GetMedia((int)infos[MediaInfoID.CICOffset], (MediaItemType)infos[MediaInfoID.CICPhoto]);
                    }
                    else
                    {
                        return await Photo.LookAheadGetCurrentAsync(infos, album);
                    }
                }
            };

            await enumerator.Initialize(album);
            return enumerator;
        }
#endif

        #endregion
    }
}
