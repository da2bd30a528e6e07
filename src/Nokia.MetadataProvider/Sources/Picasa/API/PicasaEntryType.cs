/*
 * Kinds of Picasa entries; Photo is 0 and therefore the default.
 */
namespace Nokia.MetadataProvider.Sources.Picasa.API
{
    public enum PicasaEntryType
    {
        Photo,
        Video,
        Album
    }
}
