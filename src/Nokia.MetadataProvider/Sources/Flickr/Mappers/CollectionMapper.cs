namespace Nokia.MetadataProvider.Sources.Flickr.Mappers
{
	using Nokia.MetadataProvider.Common;
	using Nokia.MetadataProvider.Sources.Flickr.API;

	/// <summary>
	/// Maps between <see cref="FlickrCollection"/> and <see cref="Nokia.MetadataProvider.Metadata.Album"/>.
	/// </summary>
	internal class CollectionMapper : BaseMapper<FlickrCollection, Metadata.Album>
	{
		#region Private Fields

		private IMetadataSource _metadataSource;

		#endregion

		#region Public Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="CollectionMapper"/> class.
		/// </summary>
		/// <param name="metadataSource">Used to query for more metadata afterwards.</param>
		public CollectionMapper(IMetadataSource metadataSource)
		{
			// Checked once here because every album built by Map receives this source.
			Ensure.IsNotNull("metadataSource", metadataSource);

			this._metadataSource = metadataSource;
		}

		#endregion

		#region Inherited Methods

		/// <include file='_inherit.xml' path='doc/inherit[@name="BaseMapper.Map"]'/>
		public override Metadata.Album Map(FlickrCollection source)
		{
			// Each album keeps the source so it can query further metadata later; only ID and
			// Title are copied from the collection.
			var result = new Metadata.Album(this._metadataSource);
			{
				result.ID = source.Id;
				result.Title = source.Title;
			}

			return result;
		}

		#endregion
	}
}
