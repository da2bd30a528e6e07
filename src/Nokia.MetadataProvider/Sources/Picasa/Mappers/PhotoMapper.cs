namespace Nokia.MetadataProvider.Sources.Picasa.Mappers
{
	using System;
	using System.Linq;
	using Nokia.MetadataProvider.Common;
	using Nokia.MetadataProvider.Sources.Picasa.API;

	/// <summary>
	/// Maps a photo entry. VideoMapper reuses Fill for the fields a video shares with a photo.
	/// </summary>
	internal class PhotoMapper : BaseMapper<PicasaEntry, Metadata.Item>
	{
		#region Inherited Methods

		public override Metadata.Item Map(PicasaEntry source)
		{
			var item = new Metadata.Item();
			Fill(this, item, source);
			return item;
		}

		#endregion

		/// <summary>
		/// Sets the fields a photo and a video share: the gphoto id, the dates (published, updated, and the timestamp
		/// in milliseconds as the time taken), the media content's URL and dimensions, the thumbnails (smallest and
		/// largest), the size, the georss position and the exif camera.
		/// </summary>
		internal static void Fill<T>(BaseMapper<PicasaEntry, T> mapper, Metadata.Item item, PicasaEntry source)
		{
			// Only the first media content is used. Without Media or Content, Path is null and
			// Width and Height are 0.
			var content = source.Media != null && source.Media.Content != null ? source.Media.Content.FirstOrDefault() : null;
			// Missing thumbnails become an empty list, so both thumbnail paths end up null.
			var thumbnails = source.Media != null && source.Media.Thumbnails != null ? source.Media.Thumbnails : new System.Collections.Generic.List<PicasaMediaContent>();
			var point = source.Location != null ? source.Location.Point : null;
			long timestamp;

			item.ID = source.Id;
			item.Title = source.Title;
			item.FileName = source.Title;
			item.Created = mapper.ParseDateTime(source.Published);
			item.LastModified = mapper.ParseDateTime(source.Updated);
			// Timestamp is Unix time in milliseconds, shown in local time. For example, "86400000"
			// is 1970-01-02 00:00 UTC. A missing or non-numeric value gives DateTime.MinValue.
			item.Taken = long.TryParse(source.Timestamp, out timestamp) ? DateTimeOffset.FromUnixTimeMilliseconds(timestamp).LocalDateTime : DateTime.MinValue;
			item.FileSize = mapper.ParseULong(source.Size);
			item.Path = content != null ? content.Url : null;
			item.Width = content != null ? mapper.ParseUInt(content.Width) : 0;
			item.Height = content != null ? mapper.ParseUInt(content.Height) : 0;
			// Thumbnails are taken as listed: the first is the small one and the last is the large
			// one. With a single thumbnail, both paths are the same.
			item.SmallThumbnailPath = thumbnails.Select(t => t.Url).FirstOrDefault();
			item.LargeThumbnailPath = thumbnails.Select(t => t.Url).LastOrDefault();
			// Without a georss point both values are null. A point with no pos reads 0 and 0.
			item.Latitude = point != null ? point.Latitude : (double?)null;
			item.Longitude = point != null ? point.Longitude : (double?)null;
			item.CameraManufacturer = source.Tags != null ? source.Tags.Make : null;
			item.CameraModel = source.Tags != null ? source.Tags.Model : null;
		}
	}
}
