namespace Nokia.MetadataProvider.Sources.Flickr.Mappers
{
	using Nokia.MetadataProvider.Common;
	using Nokia.MetadataProvider.Sources.Flickr.API;

	/// <summary>
	/// Maps between <see cref="FlickrPhotoSet"/> and <see cref="Nokia.MetadataProvider.Metadata.Album"/>.
	/// </summary>
	internal class PhotoSetMapper : BaseMapper<FlickrPhotoSet, Metadata.Album>
	{
		#region Private Fields

		private IMetadataSource _metadataSource;

		#endregion

		#region Public Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="PhotoSetMapper"/> class.
		/// </summary>
		/// <param name="metadataSource">Used to query for more metadata afterwards.</param>
		public PhotoSetMapper(IMetadataSource metadataSource)
		{
			Ensure.IsNotNull("metadataSource", metadataSource);

			this._metadataSource = metadataSource;
		}

		#endregion

		#region Inherited Methods

		/// <include file='_inherit.xml' path='doc/inherit[@name="BaseMapper.Map"]'/>
		public override Metadata.Album Map(FlickrPhotoSet source)
		{
			// Parse the required stuff into proper formats
			var dateCreate = ParseUnixTime(source.DateCreate);
			var dateUpdate = ParseUnixTime(source.DateUpdate);

			var result = new Metadata.Album(this._metadataSource)
			{
				Created = dateCreate,
				ID = source.Id,
				LastModified = dateUpdate,
				Title = source.Title,
			};

			return result;
		}

		#endregion
	}
}
