/*
 * Turns a Picasa entry into an Album tied to the source given at construction. The entry's
 * Published and Updated text are parsed into Created and LastModified, and its URL becomes the
 * Path.
 */
namespace Nokia.MetadataProvider.Sources.Picasa.Mappers
{
	using Nokia.MetadataProvider.Common;
	using Nokia.MetadataProvider.Sources.Picasa.API;

	internal class AlbumMapper : BaseMapper<PicasaEntry, Metadata.Album>
	{
		#region Private Fields

		private IMetadataSource _metadataSource;

		#endregion

		#region Public Constructors

		public AlbumMapper(IMetadataSource metadataSource)
		{
			Ensure.IsNotNull("metadataSource", metadataSource);

			this._metadataSource = metadataSource;
		}

		#endregion

		#region Inherited Methods

		public override Metadata.Album Map(PicasaEntry source)
		{
			return new Metadata.Album(this._metadataSource)
			{
				Created = ParseDateTime(source.Published),
				ID = source.Id,
				LastModified = ParseDateTime(source.Updated),
				Path = source.Url,
				Title = source.Title,
			};
		}

		#endregion
	}
}
