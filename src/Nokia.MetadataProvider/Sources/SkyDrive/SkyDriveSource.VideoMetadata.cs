/*
 * Builds a Video record from one dynamically typed SkyDrive item. Each optional field is read
 * behind a null check, falling back to zero, an empty string or DateTime.MinValue when it is
 * absent. People tags need a separate awaited call, made only when the source wants them and the
 * item reports tags.
 */
using Nokia.MetadataProvider.Metadata;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Windows.Storage;

namespace Nokia.MetadataProvider.Sources.SkyDrive
{
	internal partial class SkyDriveSource : MetadataSourceBase
	{
		private async Task<Video> GetVideoMetadataAsync(dynamic videoData)
		{
			var id = (string)videoData.id;
			var filename = (string)videoData.name;
			var title = videoData.description;
			DateTime createdDate, lastModifiedDate;
			// A timestamp that is missing or fails to parse becomes DateTime.MinValue instead of
			// throwing.
			if (!DateTime.TryParse(videoData.created_time, out createdDate))
			{
				createdDate = DateTime.MinValue;
			}
			if (!DateTime.TryParse(videoData.updated_time, out lastModifiedDate))
			{
				lastModifiedDate = DateTime.MinValue;
			}

			uint height = 0;
			uint width = 0;
			
			// Both dimensions must be present, so a lone height or width leaves both at zero.
			if (videoData.height != null && videoData.width != null)
			{
				height = (uint)videoData.height;
				width = (uint)videoData.width;
			}

			uint durationInMs = 0;

			if (videoData.duration != null)
			{
				durationInMs = (uint)videoData.duration;
			}

			// The duration value is taken as milliseconds, so 90000 gives one minute thirty
			// seconds.
			var duration = TimeSpan.FromMilliseconds(durationInMs);

			uint bitrate = 0;

			if (videoData.bitrate != null)
			{
				bitrate = (uint)videoData.bitrate;
			}

			var thumbnailUrl = string.Empty;

			// This one picture URL fills both the large and the small thumbnail paths below.
			if (videoData.picture != null)
			{
				thumbnailUrl = (string) videoData.picture;
			}
			var sourcePath = string.Empty;

			if (videoData.source != null)
			{
				sourcePath = (string) videoData.source;
			}

			ulong sizeInBytes = 0;

			if (videoData.size != null)
			{
				sizeInBytes = (ulong)videoData.size;
			}

			var author = string.Empty;

			if (videoData.from != null && videoData.@from.name != null)
			{
				author = (string) videoData.@from.name;
			}

			string[] people = null;
			// If this check fails, People stays null rather than becoming an empty array.
			if (this.ArePeopleTagsNeeded && videoData.tags_enabled && videoData.tags_count > 0)
			{
				var peopleIds = await this.GetPeopleTags(id);
				people = peopleIds;
			}
			
			var sourceId = this.ID;

			// An empty or null description makes the title the file name without its extension, so
			// "clip.mp4" gives "clip".
			return new Video
			{
				Author = author,
				Bitrate = bitrate,
				Created = createdDate,
				Duration = duration,
				FileName = filename,
				FileSize = sizeInBytes,
				Height = height,
				ID = id,
				LargeThumbnailPath = thumbnailUrl,
				LastModified = lastModifiedDate,
				SmallThumbnailPath = thumbnailUrl,
				Source = SourceType.SkyDrive,
				SourceID = sourceId,
				SourceName = SkyDriveSourceName,
				Title = string.IsNullOrEmpty(title) ? Path.GetFileNameWithoutExtension(filename) : title, 
				Path = sourcePath,
				Width = width,
				People = people
			};
		}
	}
}
