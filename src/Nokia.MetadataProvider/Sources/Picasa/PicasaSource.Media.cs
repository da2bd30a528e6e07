using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Nokia.MetadataProvider.Common;
using Nokia.MetadataProvider.Metadata;
using Nokia.MetadataProvider.Web.WebAuthentication;
using Nokia.MetadataProvider.Sources.Picasa.API;

namespace Nokia.MetadataProvider.Sources.Picasa
{
    internal partial class PicasaSource
    {
        /// <summary>
        /// Returns the children in the album.
        /// </summary>
        /// <param name="album">Album where the Album/Photos are located</param>
        /// <param name="newestFirst">Sort direction</param>
        /// <param name="onlyAlbums">If true return only albums, otherwise return items</param>
        /// <param name="startOffset">Return the next files after startOffset</param>
        /// <param name="itemCount">Items to return after the startOffset</param>
        /// <param name="chunksize">Unused, because the Picasa does not support multithreading</param>
        /// <param name="cancel">Unused, because the Picasa does not support multithreading</param>
        /// <returns>List of Files / Folders</returns>
        protected override async Task<IEnumerable<Task<Media>>> GetChildrenInternal(Album album, bool newestFirst, bool onlyAlbums, int startOffset, int itemCount, int chunksize, CancellationToken cancel)
        {
            // Initializer runs once for the album to fetch the entries. Each entry is then turned
            // into Media by GetMediaAsync.
            var asyncEnumerator = new AsyncEnumerator<Album, Media, PicasaEntry>()
            {
                Initializer = async a =>
                {
                    List<PicasaEntry> collection = new List<PicasaEntry>();

                    // The token is refreshed on every listing. If the refresh fails, the current
                    // token is kept and the request still goes out.
                    var refreshToken = await this._picasaApi.RefreshTokenAsync(this._currentToken);
                    if (refreshToken.IsSuccess)
                        this._currentToken = refreshToken.Token;

                    // For the root, all of the user's albums are listed whatever onlyAlbums says.
                    if (this.IsRootAlbum(a)) // Target is root directory
                    {
                        var request = new PicasaRootAlbumsRequest(this.ID, this._currentToken);

                        var albums = await this._picasaApi.GetRootAlbums(request);

                        if (albums != null)
                            collection.AddRange(albums.Entries);

                    }
                    // Target is sub album
                    else if (!onlyAlbums)
                    {
                        // This branch runs only for a sub album with onlyAlbums false. A sub album
                        // with onlyAlbums true gives an empty list.
                        var request = new PicasaAlbumContentRequest(this.ID, a.ID, this._currentToken );

                        var albumItems = await this._picasaApi.GetAlbumContents(request);

                        if (albumItems != null)
                            collection.AddRange(albumItems.Entries);

                        // Only photos are kept; videos and album entries are dropped. They are
                        // collected first and removed afterwards because a List cannot change
                        // while foreach walks it.
                        var nonPhotoItems = new List<PicasaEntry>();
                        foreach (var content in collection)
                        {
                            if (content.MediaType != PicasaEntryType.Photo)
                                nonPhotoItems.Add(content);
                        }
                        foreach (var nonPhotoItem in nonPhotoItems)
                            collection.Remove(nonPhotoItem);

                        // The count is reported after filtering, so listeners get the number of
                        // photos. A root listing never reports a count.
                        this.OnChildFilesChanged(collection.Count);
                    }
                    return collection;
                },
                CurrentAsyncGetter = this.GetMediaAsync
            };

            // Initializer finishes before the method returns, so the entries are fetched before
            // the caller starts enumerating.
            await asyncEnumerator.Initialize(album);

            return asyncEnumerator;
        }

        /// <summary>
        /// The root album is made locally, with no request. Its ID and Path are _rootAlbumId, which
        /// is what IsRootAlbum matches.
        /// </summary>
        protected override async Task<Album> GetRootAlbumInternal()
        {
            return new Album(this)
            {
                Created = DateTime.Now,
                SourceID = this.ID,
                Path = _rootAlbumId,
                Source = SourceType.Picasa,
                ID = _rootAlbumId,
                IsSynthesized = true,
                Title = _sourceName
            };
        }
    }
}
