/*
 * Maps the attributes of an entry's originalvideo element: type, frame rate, audio codec, sampling
 * rate, channels, duration and dimensions, all as unparsed strings. PicasaEntry.MediaType uses
 * only its presence, classing an entry with a photoid URL as video instead of photo.
 */
using System.ComponentModel;
using System.ServiceModel;
using System.Xml.Serialization;

namespace Nokia.MetadataProvider.Sources.Picasa.API
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    [XmlRoot("originalvideo")]
    [XmlSerializerFormat]
    public class PicasaVideoContent
    {
        [XmlAttribute(AttributeName = "type")]
        public string Type { get; set; }

        [XmlAttribute(AttributeName = "fps")]
        public string Fps { get; set; }

        [XmlAttribute(AttributeName = "audioCodec")]
        public string AudioCodec { get; set; }

        [XmlAttribute(AttributeName = "samplingrate")]
        public string SamplingRate { get; set; }

        [XmlAttribute(AttributeName = "channels")]
        public string Channels { get; set; }

        [XmlAttribute(AttributeName = "duration")]
        public string Duration { get; set; }

        [XmlAttribute(AttributeName = "height")]
        public string Height { get; set; }

        [XmlAttribute(AttributeName = "width")]
        public string Width { get; set; }
    }
}
