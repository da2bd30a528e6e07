namespace Nokia.MetadataProvider.Sources.Picasa.API
{
    using System.Xml.Serialization;
    using System.ComponentModel;
    using System.ServiceModel;

    /// <summary>
    /// The root "tags" has no namespace set, but each child must be in the exif namespace, or it
    /// stays null.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    [XmlSerializerFormat]
    [XmlRoot("tags")]
    public class PicasaExifTags
    {
        /// <summary>
        /// The time value is kept as the raw string, not parsed into a date.
        /// </summary>
        [XmlElement("time", Namespace = "http://schemas.google.com/photos/exif/2007", ElementName = "time")]
        public string DateTaken { get; set; }

        /// <summary>
        /// Gets or sets the name of the manufacturer of the camera.
        /// </summary>
        [XmlElement("make", Namespace = "http://schemas.google.com/photos/exif/2007", ElementName = "make")]
        public string Make { get; set; }

        /// <summary>
        /// Gets or sets the model name of the camera.
        /// </summary>
        [XmlElement("model", Namespace = "http://schemas.google.com/photos/exif/2007", ElementName = "model")]
        public string Model { get; set; }
    }
}
