/*
 * Maps a Picasa entry to a video: PhotoMapper.Fill sets the fields photos also have, then the
 * entry's original-video part, when present, adds the duration in seconds and the frame rate.
 */
namespace Nokia.MetadataProvider.Sources.Picasa.Mappers
{
	using System;
	using Nokia.MetadataProvider.Common;
	using Nokia.MetadataProvider.Sources.Picasa.API;

	internal class VideoMapper : BaseMapper<PicasaEntry, Metadata.Video>
	{
		#region Inherited Methods

		public override Metadata.Video Map(PicasaEntry source)
		{
			var video = new Metadata.Video();
			PhotoMapper.Fill(this, video, source);

			// Without this part, Duration and Framerate keep the defaults of a new Video.
			if (source.OriginalVideo != null)
			{
				video.Duration = TimeSpan.FromSeconds(ParseDouble(source.OriginalVideo.Duration));
				video.Framerate = ParseFloat(source.OriginalVideo.Fps);
			}

			return video;
		}

		#endregion
	}
}
