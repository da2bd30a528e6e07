using System;
using System.Threading.Tasks;
using System.Net.Http;
using Nokia.MetadataProvider.Metadata;
using Microsoft.Live;

namespace Nokia.MetadataProvider.Sources.SkyDrive
{
    internal partial class SkyDriveSource : MetadataSourceBase
    {
        private async Task<Media> MakeSkyDriveMediaAsync(dynamic item)
        {
            Media media = null;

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

            return media;
        }
    }
}
