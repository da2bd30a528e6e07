using System.Runtime.Serialization;

namespace Nokia.MetadataProvider.Sources.Nca
{
    /// <summary>
    /// Metadata for picture on NCA
    /// </summary>
    [DataContract]
    internal class NcaDirectoryPictureMetadata : NcaDirectoryItemMetadata
    {
    }
}
