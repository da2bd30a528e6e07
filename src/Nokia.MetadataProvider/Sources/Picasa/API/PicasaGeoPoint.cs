/*
 * Holds a GML pos string and exposes it as latitude and longitude. Parsing happens on the first
 * read of either property, and both results are cached.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.ServiceModel;
using System.Xml.Serialization;

namespace Nokia.MetadataProvider.Sources.Picasa.API
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    [XmlSerializerFormat]
    [XmlRoot("Point")]
    public class PicasaGeoPoint
    {
        [XmlElement(ElementName = "pos")]
        public string Position { get; set; }

        public double Latitude
        {
            get
            {
                ParsePoint();
                return _latitude;
            }
        }

        public double Longitude
        {
            get
            {
                ParsePoint();
                return _longitude;
            }
        }

        /// <summary>
        /// While Position is null or blank, both coordinates read as 0 and parsing is tried again
        /// on the next read. After one successful pass, later changes to Position are ignored.
        /// </summary>
        private void ParsePoint()
        {
            if (!_hasParsedPosition && !string.IsNullOrWhiteSpace(Position))
            {
                // The string is split on single spaces, so "60.5 24.9" gives latitude 60.5 and
                // longitude 24.9 in invariant culture. A part that fails to parse leaves 0, and
                // text with no space throws at parts[1].
                var parts = Position.Split(new[] {' '});
                double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out _latitude);
                double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out _longitude);
                _hasParsedPosition = true;
            }
        }

        private bool _hasParsedPosition;
        private double _latitude;
        private double _longitude;
    }
}
