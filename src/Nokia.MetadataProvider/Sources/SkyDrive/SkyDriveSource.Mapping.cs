/*
 * Turns SkyDrive JSON responses, read as dynamic objects, into Album, Item and Video metadata for
 * this source. Album mapping reads only the given data and falls back to DateTime.MinValue for
 * dates it cannot parse. The picture and video mappers first fetch the parent album through the
 * access queue to get its name. They then build a destination path from that name, the creation
 * month and year and the item name, and hash it into the checksum. Their dates are parsed
 * strictly, so a bad value throws.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Nokia.MetadataProvider.Metadata;
using System.IO;
using System.Net.Http;
using System.Globalization;
using Microsoft.Live;
using System.Threading;
using System.Security.Cryptography;
using System.Text;

namespace Nokia.MetadataProvider.Sources.SkyDrive
{
    internal partial class SkyDriveSource : MetadataSourceBase
    {
        /// <summary>
        /// The access behavior's queue: the mappers' GETs go through it.
        /// </summary>
        private SkyDriveAccessQueue _client
        {
            // The cast assumes the access behavior is a SkyDriveAccessBehavior; any other type
            // throws InvalidCastException here.
            get { return ((SkyDriveAccessBehavior)_accessBehavior).Queue; }
        }

        private static Resolution CreateResolution(int width, int height)
        {
            // Width and height come in as int and are stored as uint, so callers pass the values
            // straight from the JSON.
            return new Resolution { Width = (uint)width, Height = (uint)height };
        }

        /// <summary>
        /// A checksum of the item's destination path (album, month and year, name): the hex MD5 of its text.
        /// </summary>
        private static string MakeChecksum(string destination)
        {
            // MD5 gives 16 bytes, so the result is 32 uppercase hex characters. Items whose album,
            // month, year and name all match get the same checksum.
            return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(destination)));
        }

        #region Make Metadata Items From Source Data

        private Album MakeSkyDriveAlbum(dynamic albumData)
        {
            DateTime created = DateTime.MinValue;
            // A missing or unparseable created_time leaves MinValue instead of throwing, so one
            // bad album field does not stop the mapping.
            if (!DateTime.TryParse(Convert.ToString(albumData.created_time), out created))
            {
                created = DateTime.MinValue;
            }

            DateTime updated = DateTime.MinValue;
            if (!DateTime.TryParse(Convert.ToString(albumData.updated_time), out updated))
            {
                updated = DateTime.MinValue;
            }

            // The fields are bound at runtime from the dynamic data. SourceID takes this source's
            // ID, not the album's.
            Album album = new Album(this)
            {
                Created = created,
                ID = albumData.id,
                LastModified = updated,
                ParentId = albumData.parent_id,
                Path = albumData.link,
                Source = SourceType.SkyDrive,
                SourceID = ID,
                SourceName = SkyDriveSourceName,
                Title = albumData.name,
                Count = albumData.count
            };

            return album;
        }

        private async Task<Item> MakeSkyDriveItem(dynamic pictureData)
        {
            // One request per picture fetches its album; a trailing slash is appended to the album
            // id before the GET.
            dynamic album = (await _client.GetAsync(Convert.ToString(pictureData["album"]["id"]) + "/", CancellationToken.None)).Result;
            // Unlike the album mapper, Parse throws on a missing or malformed time and uses the
            // current culture.
            DateTime created = DateTime.Parse(Convert.ToString(pictureData["created_time"]));
            // For a picture "a.jpg" in album "Trip" created in the third month, this gives
            // "/Trip/3 <year>/a.jpg", with the month unpadded.
            string destination = String.Concat('/', Convert.ToString(album["name"]), '/', created.Date.Month.ToString(CultureInfo.InvariantCulture), ' ', created.Date.Year.ToString(CultureInfo.InvariantCulture), '/', Convert.ToString(pictureData["name"]));
            DateTime updated = DateTime.Parse(Convert.ToString(pictureData["updated_time"]));
            Item item = new Item()
            {
                ParentId =  pictureData["parent_id"] == null ? null : Convert.ToString(pictureData["parent_id"]),
                Width = (uint)Convert.ToInt32(pictureData["width"]),
                Height = (uint)Convert.ToInt32(pictureData["height"]),
                Checksum = MakeChecksum(destination),
                Created = created,
                Description = pictureData["description"] != null ? Convert.ToString(pictureData["description"]) : "",
                ID = Convert.ToString(pictureData["id"]),
                LastModified = updated,
                Path = Convert.ToString(pictureData["source"]),
                FileSize = Convert.ToUInt64(pictureData["size"]),
                Source = SourceType.SkyDrive,
                SourceID = ID,
                SourceName = SkyDriveSourceName,
                SmallThumbnailPath = Convert.ToString(pictureData["thumbnails"]["data"][0]["source"]),
                Title = Convert.ToString(pictureData["name"]),
            };
            return item;
        }

        private async Task<Video> MakeSkyDriveVideo(dynamic videoData)
        {
            dynamic uid = Convert.ToString(videoData["to"]["data"][0]["id"]);
            // For videos, the album is looked up by parent_id rather than by an album id field.
            dynamic album = (await _client.GetAsync(Convert.ToString(videoData["parent_id"]) + "/", CancellationToken.None)).Result;
            DateTime created = DateTime.Parse(Convert.ToString(videoData["created_time"]));
            string destination = String.Concat('/', Convert.ToString(album["name"]), '/', created.Date.Month.ToString(CultureInfo.InvariantCulture), ' ', created.Date.Year.ToString(CultureInfo.InvariantCulture), '/', Convert.ToString(videoData["name"]));
            DateTime updated = DateTime.Parse(Convert.ToString(videoData["updated_time"]));
            var resolution = new Resolution { Height = 0, Width = 0 };
            // The last format whose filter is "odata.default" sets the resolution; with no such
            // format, the video keeps 0 by 0.
            foreach(dynamic i in videoData["format"])
            {
                if(Convert.ToString(i["filter"]) == "odata.default")
                {
                    resolution = CreateResolution(Convert.ToInt32(i["width"]), Convert.ToInt32(i["height"]));
                }
            }
            Video video = new Video()
            {
                Checksum = MakeChecksum(destination),
                Created = created,
                ID = Convert.ToString(videoData["id"]),
                LastModified = updated,
                Path = Convert.ToString(videoData["source"]),
                Source = SourceType.SkyDrive,
                SourceID = ID,
                SourceName = SkyDriveSourceName,
                SmallThumbnailPath = Convert.ToString(videoData["picture"]),
                Title = Convert.ToString(videoData["name"]),
                Width = resolution.Width,
                Height = resolution.Height,
            };
            return video;

        #endregion
        }

    }
}
