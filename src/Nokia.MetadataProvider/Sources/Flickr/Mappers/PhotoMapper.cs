/*
 * Converts a FlickrPhoto into a Metadata.Item: the inherited parse helpers turn its text fields
 * into dates, coordinates and pixel sizes, and a file name is built from the title and the file
 * extension.
 */
namespace Nokia.MetadataProvider.Sources.Flickr.Mappers
{
	using Nokia.MetadataProvider.Common;
	using Nokia.MetadataProvider.Sources.Flickr.API;

	/// <summary>
	/// Maps between <see cref="FlickrPhoto"/> and <see cref="Nokia.MetadataProvider.Metadata.Item"/>.
	/// </summary>
	internal class PhotoMapper : BaseMapper<FlickrPhoto, Metadata.Item>
	{
		#region Inherited Methods

		/// <include file='_inherit.xml' path='doc/inherit[@name="BaseMapper.Map"]'/>
		public override Metadata.Item Map(FlickrPhoto source)
		{
			// Parse the required stuff into proper formats
			var dateTaken = ParseDateTime(source.DateTaken);
			// The upload time becomes the item's Created value, and LastUpdate becomes
			// LastModified.
			var dateUpload = ParseUnixTime(source.DateUpload);
			var dateUpdated = ParseUnixTime(source.LastUpdate);
			var latitude = ParseNullableDouble(source.Latitude);
			var longitude = ParseNullableDouble(source.Longitude);
			var height = ParseUInt(source.Height);
			var width = ParseUInt(source.Width);

			// Generate a file name
			var extension = source.FileExtension;
			// Title "Beach" with extension "jpg" gives "Beach.jpg"; string.Format writes a null
			// argument as empty text, so a null extension gives "Beach.".
			var fileName = string.Format("{0}.{1}", source.Title, extension);

			PathUtil.GetDirectoryName(source.Path);

			// Path and both thumbnail paths are copied over unchanged.
			return new Metadata.Item
			{
				Author = source.OwnerName,
				Created = dateUpload,
				Taken = dateTaken,
				FileName = fileName,
				Height = height,
				ID = source.Id,
				LargeThumbnailPath = source.LargeThumbnailPath,
				LastModified = dateUpdated,
				Latitude = latitude,
				Longitude = longitude,
				Path = source.Path,
				SmallThumbnailPath = source.SmallThumbnailPath,
				Title = source.Title,
				Width = width
			};
		}

		#endregion
	}
}
