using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Lumia.JpegApplicationDataParserLibrary
{
    /// <summary>
    /// JpegApplicationDataParser for getting and changing application marker segments from and to the JPEG data
    /// </summary>
    public class JpegApplicationDataParser
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="data">Original JPEG image data</param>
        public JpegApplicationDataParser(byte[] data)
        {
            // The caller's array is kept as is, not copied. While nothing is modified,
            // ReconstructJpeg hands back this same array.
            ByteCountExcludingDataBeforeSOF = 0;
            m_data = data;
            // On failure m_jpegElements stays null. After that, inserting returns false, lookups
            // return null and deletes do nothing.
            Success = DetectJpegMarkersUntilSOF(data);
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="stream">Stream with original JPEG image</param>
        public JpegApplicationDataParser(Stream stream)
        {
            ByteCountExcludingDataBeforeSOF = 0;
            // Detection seeks to absolute offsets from the start, so the stream must support Seek
            // and Length, and its current position is ignored. m_data is assigned only when an SOF
            // marker is found.
            Success = DetectJpegMarkersUntilSOF(stream);
        }

        /// <summary>
        /// Tells whether the constructor found markers un-til SOF or not.
        /// </summary>
        public bool Success { get; private set; }

        /// <summary>
        /// Returns the number of bytes from the Start Of Frame (SOF) marker to the end of the data
        /// </summary>
        public int ByteCountExcludingDataBeforeSOF { get; private set; }

        /// <summary>
        /// Enumerator defining known application markers in JPEG files
        /// </summary>
        public enum ApplicationMarkers
        {
            /// <summary>
            /// Application marker segment 0
            /// </summary>
            APP0 = 0xE0,

            /// <summary>
            /// Application marker segment 1
            /// </summary>
            APP1 = 0xE1,

            /// <summary>
            /// Application marker segment 2
            /// </summary>
            APP2 = 0xE2,

            /// <summary>
            /// Application marker segment 3
            /// </summary>
            APP3 = 0xE3,

            /// <summary>
            /// Application marker segment 4
            /// </summary>
            APP4 = 0xE4,

            /// <summary>
            /// Application marker segment 5
            /// </summary>
            APP5 = 0xE5,

            /// <summary>
            /// Application marker segment 6
            /// </summary>
            APP6 = 0xE6,

            /// <summary>
            /// Application marker segment 7
            /// </summary>
            APP7 = 0xE7,

            /// <summary>
            /// Application marker segment 8
            /// </summary>
            APP8 = 0xE8,

            /// <summary>
            /// Application marker segment 9
            /// </summary>
            APP9 = 0xE9,

            /// <summary>
            /// Application marker segment 0xA (10)
            /// </summary>
            APPA = 0xEA,

            /// <summary>
            /// Application marker segment 0xB (11)
            /// </summary>
            APPB = 0xEB,

            /// <summary>
            /// Application marker segment 0xC (12)
            /// </summary>
            APPC = 0xEC,

            /// <summary>
            /// Application marker segment 0xD (13)
            /// </summary>
            APPD = 0xED,

            /// <summary>
            /// Application marker segment 0xE (14)
            /// </summary>
            APPE = 0xEE,

            /// <summary>
            /// Application marker segment 0xF (15)
            /// </summary>
            APPF = 0xEF
        }

        /// <summary>
        /// Enumeration defining known application markers in JPEG files
        /// </summary>
        public enum KnownApplicationMarkers
        {
            /// <summary>
            /// JPEG File Interchange Format. JFIF specification
            /// </summary>
            JFIF,

            /// <summary>
            /// Exchangeable image file format. Exif specification
            /// </summary>
            EXIF,

            /// <summary>
            /// Metadata embedding. Extensible metadata platform specification
            /// </summary>
            XMP
        }

        /// <summary>
        /// Identifiers are matched as prefixes of the payload right after the four header bytes.
        /// The trailing zero bytes here are part of what must match.
        /// </summary>
        private const string APP_MARKER_IDENTIFIER_STRING_JFIF = "JFIF\0";
        private const string APP_MARKER_IDENTIFIER_STRING_EXIF = "Exif\0\0";
        /// <summary>
        /// The XMP identifier has no terminating zero, so only its text is compared and the byte
        /// after it is not checked.
        /// </summary>
        private const string APP_MARKER_IDENTIFIER_STRING_XMP = "http://ns.adobe.com/xap/1.0/";
        private static byte[] APP_MARKER_IDENTIFIER_JFIF = Encoding.UTF8.GetBytes(APP_MARKER_IDENTIFIER_STRING_JFIF);
        private static byte[] APP_MARKER_IDENTIFIER_EXIF = Encoding.UTF8.GetBytes(APP_MARKER_IDENTIFIER_STRING_EXIF);
        private static byte[] APP_MARKER_IDENTIFIER_XMP = Encoding.UTF8.GetBytes(APP_MARKER_IDENTIFIER_STRING_XMP);
        private const byte JPEG_MARKER_STARTCODE = 0xFF;
        private const byte JPEG_MARKER_SOF0 = 0xC0;
        private const byte JPEG_MARKER_SOF15 = 0xCF;
        private const byte JPEG_MARKER_DHT = 0xC4;
        private const byte JPEG_MARKER_JPG = 0xC8;
        private const byte JPEG_MARKER_DAC = 0xCC;
        private const byte JPEG_MARKER_SOI = 0xD8;
        private const byte JPEG_MARKER_EOI = 0xD9;
        private const int HEX_BASE = 16;
        private const int JPEG_MARKER_LENGTH = 2;
        /// <summary>
        /// Two marker bytes plus the big-endian 16-bit length field.
        /// </summary>
        private const int JPEG_MARKER_LENGTH_INCLUDING_MARKER_SIZE = 4;
        /// <summary>
        /// The length field counts itself, so this payload cap gives at most 0xfffc + 2 = 0xfffe,
        /// which still fits in 16 bits.
        /// </summary>
        private const int JPEG_MARKER_MAX_PAYLOAD_SIZE = 0xfffc;

        private byte[] m_data;
        /// <summary>
        /// Total input length seen at detection. ReconstructJpeg refuses to run when m_data is not
        /// this long.
        /// </summary>
        private int m_jpegLength;
        /// <summary>
        /// Set by an insert, or by a delete that found something. While false, ReconstructJpeg
        /// returns m_data untouched.
        /// </summary>
        private bool m_touched;
        /// <summary>
        /// Null whenever detection failed. Otherwise it holds regions in file order, and the last
        /// one always spans from the SOF marker to the end of the data.
        /// </summary>
        private List<JpegMarkerOrSegment> m_jpegElements;

        /// <summary>
        /// Inserts a specified application marker segment into the JFIF structure
        /// right before the Start Of Frame (SOF) marker.
        /// </summary>
        /// <param name="applicationMarker">Application marker to be inserted</param>
        /// <param name="data">Content of the segment to be inserted</param>
        /// <returns>True if the operation was performed succesfully, false otherwise</returns>
        public bool InsertApplicationMarkerSegment(ApplicationMarkers applicationMarker, byte[] data)
        {
            bool success = false;
            // At least two elements means something precedes the final SOF block, so the insert
            // position Count - 1 is valid.
            if (data != null && data.Length <= JPEG_MARKER_MAX_PAYLOAD_SIZE &&
                m_jpegElements != null && m_jpegElements.Count >= 2)
            {
                // Four header bytes plus the payload. A 10-byte payload gives a 14-byte segment
                // whose length field reads 12 (0x00, 0x0C).
                byte[] appMarkerSegment = new byte[data.Length + JPEG_MARKER_LENGTH_INCLUDING_MARKER_SIZE];
                if (appMarkerSegment != null)
                {
                    int length = data.Length + JPEG_MARKER_LENGTH;

                    appMarkerSegment[0] = JPEG_MARKER_STARTCODE;
                    appMarkerSegment[1] = (byte)applicationMarker;
                    // The length is written big-endian, high byte first.
                    appMarkerSegment[2] = (byte)((length >> 8) & 0xFF);
                    appMarkerSegment[3] = (byte)(length & 0xFF);
                    Buffer.BlockCopy(data, 0, appMarkerSegment, JPEG_MARKER_LENGTH_INCLUDING_MARKER_SIZE, data.Length);

                    JpegMarkerOrSegment appMarkerSegmentAsJpegMarkerOrSegment =
                        new JpegMarkerOrSegment(appMarkerSegment);

                    // Inserting before the last element places the segment directly ahead of the
                    // SOF block. Repeated inserts keep their call order.
                    m_jpegElements.Insert(m_jpegElements.Count - 1, appMarkerSegmentAsJpegMarkerOrSegment);
                    m_touched = true;
                    success = true;
                }
            }
            return success;
        }

        /// <summary>
        /// Deletes the specified application marker segment if existing
        /// </summary>
        /// <param name="applicationMarker">Application marker to be deleted</param>
        /// <param name="identifier">Application marker ID string to be looked for</param>
        public void DeleteApplicationMarkerSegment(ApplicationMarkers applicationMarker, byte[] identifier)
        {
            if (identifier != null &&
                m_jpegElements != null)
            {
                int markerAmount = m_jpegElements.Count;
                int markerToBeRemoved = -1;

                // Only the first matching segment is removed, so duplicates need one call each.
                for (int i = 0; i < markerAmount; ++i)
                {
                    if (IsStartingWithIdentifier(applicationMarker, identifier, m_jpegElements[i]))
                    {
                        // The flag is raised only when a match exists. A delete that finds nothing
                        // leaves the original array to be returned.
                        m_touched = true;
                        markerToBeRemoved = i;
                        break;
                    }
                }
                if (markerToBeRemoved >= 0)
                {
                    m_jpegElements.RemoveAt(markerToBeRemoved);
                }
            }
        }

        /// <summary>
        /// Returns a copy of the contents of the specified application marker segment from the JFIF structure
        /// if existing, otherwise returns null. When only specified by the known application identifier
        /// this method looks only for known indentifiers and not any kind. In case of unknown identifier
        /// you should use a proper method which uses unknown application markers and identifiers.
        /// </summary>
        /// <param name="knownApplicationMarkers">Known app application ID to be looked for</param>
        /// <returns>Contents of the segment</returns>
        public byte[] GetApplicationMarkerSegment(KnownApplicationMarkers knownApplicationMarkers)
        {
            byte[] marker = null;
            // For an enum input outside the switch, this stays at this undefined value and the
            // identifier stays null. No segment then matches, and null is returned.
            ApplicationMarkers applicationMarker = (ApplicationMarkers)0;

            if (m_jpegElements != null)
            {
                byte[] markerIdentifierBytes = null;
                switch (knownApplicationMarkers)
                {
                    case KnownApplicationMarkers.JFIF:
                        {
                            markerIdentifierBytes = APP_MARKER_IDENTIFIER_JFIF;
                            applicationMarker = ApplicationMarkers.APP0;
                        }
                        break;
                    case KnownApplicationMarkers.EXIF:
                        {
                            markerIdentifierBytes = APP_MARKER_IDENTIFIER_EXIF;
                            applicationMarker = ApplicationMarkers.APP1;
                        }
                        break;
                    // EXIF and XMP share APP1 and are told apart only by their identifier bytes.
                    case KnownApplicationMarkers.XMP:
                        {
                            markerIdentifierBytes = APP_MARKER_IDENTIFIER_XMP;
                            applicationMarker = ApplicationMarkers.APP1;
                        }
                        break;
                }

                marker = GetApplicationMarkerSegment(applicationMarker, markerIdentifierBytes);
            }
            return marker;
        }

        /// <summary>
        /// Returns a copy of the contents of the specified application marker segment from the JFIF structure
        /// if existing, otherwise returns null.
        /// In addition to the marker code, the identifier bytes must be specified.
        /// </summary>
        /// <param name="applicationMarker">Known application ID to be looked for</param>
        /// <param name="identifier">Application marker ID string to be looked for</param>
        /// <returns>Contents of the segment</returns>
        public byte[] GetApplicationMarkerSegment(ApplicationMarkers applicationMarker, byte[] identifier)
        {
            byte[] marker = null;

            if (m_jpegElements != null)
            {
                int markerAmount = m_jpegElements.Count;

                for (int i = 0; i < markerAmount; ++i)
                {
                    JpegMarkerOrSegment jpegMarkerOrSegment = m_jpegElements[i];
                    if (jpegMarkerOrSegment != null &&
                        IsStartingWithIdentifier(applicationMarker, identifier, jpegMarkerOrSegment))
                    {
                        // The copy drops the marker and length field but keeps the identifier: an
                        // 18-byte segment yields 14 bytes. Since it is a new array, editing it
                        // does not alter the parser.
                        marker = new byte[jpegMarkerOrSegment.Length - JPEG_MARKER_LENGTH_INCLUDING_MARKER_SIZE];
                        if (marker != null)
                        {
                            Buffer.BlockCopy(jpegMarkerOrSegment.Data,
                                             jpegMarkerOrSegment.Offset + JPEG_MARKER_LENGTH_INCLUDING_MARKER_SIZE,
                                             marker,
                                             0,
                                             jpegMarkerOrSegment.Length - JPEG_MARKER_LENGTH_INCLUDING_MARKER_SIZE);
                        }
                        // Only the first matching segment is returned.
                        break;
                    }
                }
            }
            return marker;
        }

        /// <summary>
        /// Returns a complete JPEG image including the modifications made (app marker segments)
        /// </summary>
        /// <returns>JPEG image with possible modifications</returns>
        public byte[] ReconstructJpeg()
        {
            // Throws whenever m_data does not hold the full input length recorded during
            // detection.
            if (m_jpegLength != m_data.Length)
            {
                throw new IndexOutOfRangeException();
            }

            // With no changes, the same array instance is returned rather than a copy.
            byte[] modifiedJpeg = m_data;

            // if the app marker data has changed we must spit out updated content
            if (m_touched && m_jpegElements != null)
            {
                int jpegMarkerCount = m_jpegElements.Count;
                int totalLength = 0;
                int i;
                // first acquire the buffer size
                for (i = 0; i < jpegMarkerCount; i++)
                {
                    // The output size is the sum of all region lengths, inserted segments
                    // included. Bytes outside every region, such as skipped FF fill bytes, are not
                    // written.
                    totalLength += m_jpegElements[i].Length;
                }
                // allocate the buffer
                byte[] jpeg = new byte[totalLength];

                // fil the buffer with JPEG markers and segments
                int offset = 0;
                for (int j = 0; j < jpegMarkerCount; j++)
                {
                    int markerOffset = m_jpegElements[j].Offset;
                    int markerLength = m_jpegElements[j].Length;
                    byte[] markerData = m_jpegElements[j].Data;
                    // A region may point into m_data or into its own array (inserted segments), so
                    // each copy uses that region's own array and offset.
                    System.Buffer.BlockCopy(markerData, markerOffset, jpeg, offset, markerLength);
                    offset += markerLength;
                }
                modifiedJpeg = jpeg;
            }
            return modifiedJpeg;
        }

        /// <summary>
        /// Returns true if the application marker JpegMarkerOrSegment is starting with the specified identifier, 
        /// otherwise returns false.
        /// </summary>
        /// <param name="applicationMarker">Application marker to be looked for</param>
        /// <param name="identifier">Application marker ID string to be looked for</param>
        /// <param name="jpegMarkerOrSegment">Jpeg marker or segment to look for the identifier</param>
        /// <returns>True if the identifier was found from the jpegMarkerOrSegment, false otherwise</returns>
        private bool IsStartingWithIdentifier(ApplicationMarkers applicationMarker,
                                              byte[] identifier,
                                              JpegMarkerOrSegment jpegMarkerOrSegment)
        {
            bool startsWithIdentifier = false;

            // Both the region length and the backing array length are checked, so the comparison
            // cannot index past either one.
            if (identifier != null &&
                jpegMarkerOrSegment != null &&
                jpegMarkerOrSegment.Data != null &&
                (jpegMarkerOrSegment.Length >= (identifier.Length + JPEG_MARKER_LENGTH_INCLUDING_MARKER_SIZE)) &&
                (jpegMarkerOrSegment.Data.Length >= (jpegMarkerOrSegment.Offset + identifier.Length + JPEG_MARKER_LENGTH_INCLUDING_MARKER_SIZE)) &&
                (jpegMarkerOrSegment.Data[jpegMarkerOrSegment.Offset] == JPEG_MARKER_STARTCODE) &&
                (jpegMarkerOrSegment.Data[jpegMarkerOrSegment.Offset + 1] == (byte)applicationMarker))
            {
                // An empty identifier skips the loop and matches any segment carrying the given
                // marker code.
                int identifierLength = identifier.Length;
                bool identifierFound = true;
                for (int i = 0; i < identifierLength; ++i)
                {
                    if (identifier[i] != jpegMarkerOrSegment.Data[jpegMarkerOrSegment.Offset +
                                                 JPEG_MARKER_LENGTH_INCLUDING_MARKER_SIZE +
                                                 i])
                    {
                        identifierFound = false;
                        break;
                    }
                }
                startsWithIdentifier = identifierFound;
            }
            return startsWithIdentifier;
        }

        private bool DetectJpegMarkersUntilSOF(byte[] data)
        {
            bool possibleJpegUntilSOF = false;
            // Recorded even when detection fails. A null array counts as length 0.
            m_jpegLength = (data != null) ? data.Length : 0;

            // The data must be longer than two bytes and start with FF D8 (SOI).
            if (data != null &&
                data.Length > JPEG_MARKER_LENGTH &&
                data[0] == JPEG_MARKER_STARTCODE &&
                data[1] == JPEG_MARKER_SOI)
            {
                // jpeg structure detection
                m_jpegElements = new List<JpegMarkerOrSegment>();
                int length = data.Length;
                // Stopping nine bytes short keeps the reads at cursor + 3 inside the array. An SOF
                // marker starting later than that is not found, and detection fails.
                for (int cursor = 0; cursor < (length - 9); ++cursor)
                {
                    // An FF followed by another FF is stepped over one byte at a time, so runs of
                    // fill bytes before a marker are tolerated. FF 00 is not taken as a marker,
                    // and the 00 that follows then ends detection with failure.
                    if (data[cursor] == JPEG_MARKER_STARTCODE &&
                        data[cursor + 1] != JPEG_MARKER_STARTCODE &&
                        data[cursor + 1] != 0x00)
                    {
                        byte blockID = data[cursor + 1];
                        int startPosition = cursor;
                        // The length field counts itself but not the two marker bytes. For
                        // example, FF E1 00 10 gives 0x10 + 2 = 18 bytes in total.
                        int blockLength = ((data[cursor + 2] << 8) | data[cursor + 3]) + JPEG_MARKER_LENGTH;
                        // C0 to CF are frame markers, except DHT (C4), JPG (C8) and DAC (CC),
                        // which share the range.
                        if (blockID >= JPEG_MARKER_SOF0 &&
                            blockID <= JPEG_MARKER_SOF15 &&
                            blockID != JPEG_MARKER_DHT &&
                            blockID != JPEG_MARKER_JPG &&
                            blockID != JPEG_MARKER_DAC)
                        {
                            // The SOF block swallows everything to the end, scans and EOI
                            // included, so nothing past it is ever parsed or edited.
                            blockLength = length - startPosition;
                            // Add the very last part of the data as a one JPEG marker+segment object for convenience for later usage.
                            m_jpegElements.Add(new JpegMarkerOrSegment(data, startPosition, blockLength));
                            ByteCountExcludingDataBeforeSOF = blockLength;
                            possibleJpegUntilSOF = true;
                            break;
                        }
                        else
                        {
                            // SOI and EOI carry no length field, so the two bytes read as a length
                            // are ignored.
                            if (blockID == JPEG_MARKER_SOI ||
                                blockID == JPEG_MARKER_EOI)
                            {
                                blockLength = JPEG_MARKER_LENGTH;
                            }
                            // A segment running past the end of the data rejects the whole input.
                            if (blockLength > length - startPosition)
                            {
                                m_jpegElements = null;
                                return false;
                            }
                            m_jpegElements.Add(new JpegMarkerOrSegment(data, startPosition, blockLength));
                        }
                        // Jumps to the segment's last byte, and the loop's increment then lands on
                        // the next marker. Cursor 2 with length 18 moves to 19, then to 20.
                        cursor += (blockLength - 1);
                    }
                    else if (data[cursor] != JPEG_MARKER_STARTCODE)
                    {
                        m_jpegElements = null;
                        return false;
                    }
                }
            }
            // Reaching the loop limit without an SOF also counts as failure.
            if (!possibleJpegUntilSOF)
            {
                m_jpegElements = null;
            }
            return possibleJpegUntilSOF;
        }

        private bool DetectJpegMarkersUntilSOF(Stream stream)
        {
            bool possibleJpegUntilSOF = false;
            int sofPosition = -1;
            // The stream length is cast to int, so it must fit in 32 bits.
            int length = (int)stream.Length;
            m_jpegLength = length;
            // Reused for every read. Its four bytes hold the marker code and the length field.
            byte[] markerBytes = new byte[JPEG_MARKER_LENGTH_INCLUDING_MARKER_SIZE];
            List<JpegMarkerOrSegment> jpegElements = new List<JpegMarkerOrSegment>();

            if (length > JPEG_MARKER_LENGTH)
            {
                stream.Seek(0, SeekOrigin.Begin);
                // The first two bytes must be FF D8 (SOI).
                stream.Read(markerBytes, 0, JPEG_MARKER_LENGTH);
                if (markerBytes[0] != JPEG_MARKER_STARTCODE || markerBytes[1] != JPEG_MARKER_SOI)
                {
                    return false;
                }

                // jpeg structure detection
                for (int cursor = JPEG_MARKER_LENGTH; cursor < (length - 9); ++cursor)
                {
                    stream.Seek(cursor, SeekOrigin.Begin);
                    // Four bytes are read at each position, marker plus length field, even when
                    // the marker has no length.
                    stream.Read(markerBytes, 0, JPEG_MARKER_LENGTH_INCLUDING_MARKER_SIZE);
                    if (markerBytes[0] == JPEG_MARKER_STARTCODE &&
                        markerBytes[1] != JPEG_MARKER_STARTCODE &&
                        markerBytes[1] != 0x00)
                    {
                        byte blockID = markerBytes[1];
                        int startPosition = cursor;
                        int blockLength = ((markerBytes[2] << 8) | markerBytes[3]) + JPEG_MARKER_LENGTH;
                        if (blockID >= JPEG_MARKER_SOF0 &&
                            blockID <= JPEG_MARKER_SOF15 &&
                            blockID != JPEG_MARKER_DHT &&
                            blockID != JPEG_MARKER_JPG &&
                            blockID != JPEG_MARKER_DAC)
                        {
                            sofPosition = startPosition;
                            // Add the very last part of the data as a one JPEG marker+segment object for convenience for later usage.
                            jpegElements.Add(new JpegMarkerOrSegment(null, sofPosition, length - sofPosition));
                            ByteCountExcludingDataBeforeSOF = length - sofPosition;
                            possibleJpegUntilSOF = true;
                            break;
                        }
                        else
                        {
                            if (blockID == JPEG_MARKER_SOI ||
                                blockID == JPEG_MARKER_EOI)
                            {
                                blockLength = JPEG_MARKER_LENGTH;
                            }
                            // As in the array version, a segment extending past the end of the
                            // stream fails detection.
                            if (blockLength > length - startPosition)
                            {
                                m_jpegElements = null;
                                return false;
                            }
                            jpegElements.Add(new JpegMarkerOrSegment(null, startPosition, blockLength));
                        }
                        cursor += (blockLength - 1);
                    }
                    else if (markerBytes[0] != JPEG_MARKER_STARTCODE)
                    {
                        m_jpegElements = null;
                        return false;
                    }
                }
                if (!possibleJpegUntilSOF)
                {
                    m_jpegElements = null;
                }
                else
                {
                    // Only the bytes up to nine past the SOF start are read into memory, not the
                    // rest of the stream.
                    int bufferLength = sofPosition + 9;
                    m_data = new byte[bufferLength];
                    stream.Seek(0, SeekOrigin.Begin);
                    stream.Read(m_data, 0, bufferLength);

                    int jpegMarkerOrSegmentCount = jpegElements.Count;
                    // Each region keeps its offset and length but now points into m_data.
                    m_jpegElements = new List<JpegMarkerOrSegment>();
                    for (int index = 0; index < jpegMarkerOrSegmentCount; ++index)
                    {
                        int offset = jpegElements[index].Offset;
                        int len = jpegElements[index].Length;
                        m_jpegElements.Add(new JpegMarkerOrSegment(m_data, offset, len));
                    }
                }
            }
            return possibleJpegUntilSOF;
        }

        /// <summary>
        /// Private class for JPEG markers
        /// </summary>
        private class JpegMarkerOrSegment : ByteArrayRegion
        {
            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="data">Byte arry to be regioned</param>
            /// <param name="offset">Offset</param>
            /// <param name="length">Length</param>
            public JpegMarkerOrSegment(byte[] data, int offset, int length)
                : base(data, offset, length)
            { }

            /// <summary>
            /// Constructor. Constructs a JPEG marker with offset at zero and length equaling to given array length
            /// </summary>
            /// <param name="data">Byte array to be regioned</param>
            public JpegMarkerOrSegment(byte[] data)
                : base(data)
            { }

            /// <summary>
            /// Returns true if this marker or segment is starting with the specified application marker and identifier, 
            /// otherwise returns false.
            /// </summary>
            /// <param name="applicationMarker">Application marker to be looked for</param>
            /// <param name="identifier">Application marker ID string to be looked for</param>
            /// <returns>True if the identifier was found, false otherwise</returns>
            private bool IsStartingWithIdentifier(ApplicationMarkers applicationMarker, byte[] identifier)
            {
                // This is the same test as the parser's own method, applied to this region.
                // ToString uses it to name known segments.
                bool startsWithIdentifier = false;

                if (identifier != null &&
                    Data != null &&
                    (Length >= (identifier.Length + JPEG_MARKER_LENGTH_INCLUDING_MARKER_SIZE)) &&
                    (Data.Length >= (Offset + identifier.Length + JPEG_MARKER_LENGTH_INCLUDING_MARKER_SIZE)) &&
                    (Data[Offset] == JPEG_MARKER_STARTCODE) &&
                    (Data[Offset + 1] == (byte)applicationMarker))
                {
                    int identifierLength = identifier.Length;
                    bool identifierFound = true;
                    for (int i = 0; i < identifierLength; ++i)
                    {
                        if (identifier[i] != Data[Offset + JPEG_MARKER_LENGTH_INCLUDING_MARKER_SIZE + i])
                        {
                            identifierFound = false;
                            break;
                        }
                    }
                    startsWithIdentifier = identifierFound;
                }
                return startsWithIdentifier;
            }

            /// <summary>
            /// Enumeration holding the JPEG marker or segment codes (SOF: Start Of Frame)
            /// </summary>
            public enum MarkerCodes
            {
                /// <summary>
                /// Marker code for baseline DCT
                /// </summary>
                SOF0 = 0xc0,

                /// <summary>
                /// Marker code for sequential DCT, Huffman Coding
                /// </summary>
                SOF1 = 0xc1,

                /// <summary>
                /// Marker code for progressive DCT, Huffman Coding
                /// </summary>
                SOF2 = 0xc2,

                /// <summary>
                /// Marker code for lasless(sequential), Huffman Coding
                /// </summary>
                SOF3 = 0xc3,

                /// <summary>
                /// Marker code for sequential DCT, Differential Huffman Coding
                /// </summary>
                SOF5 = 0xc5,

                /// <summary>
                /// Marker code for progressive DCT, Differential Huffman Coding
                /// </summary>
                SOF6 = 0xc6,

                /// <summary>
                /// Marker code for lasless(sequential), Huffman Coding
                /// </summary>
                SOF7 = 0xc7,

                /// <summary>
                /// Marker code for reserved for JPEG extensions
                /// </summary>
                JPG = 0xc8,

                /// <summary>
                /// Marker code for extended sequential DCT, arithmetic Coding
                /// </summary>
                SOF9 = 0xc9,

                /// <summary>
                /// Marker code for progressive DCT, arithmetic Coding
                /// </summary>
                SOF10 = 0xca,

                /// <summary>
                /// Marker code for lasless(sequential), arithmetic Coding
                /// </summary>
                SOF11 = 0xcb,

                /// <summary>
                /// Marker code for sequential DCT, Differential arithmetic Coding
                /// </summary>
                SOF13 = 0xcd,

                /// <summary>
                /// Marker code for progressive DCT, Differential arithmetic Coding
                /// </summary>
                SOF14 = 0xce,

                /// <summary>
                /// Marker code for lasless(sequential), Differential arithmetic Coding
                /// </summary>
                SOF16 = 0xcf,

                /// <summary>
                /// Marker code for Define Huffman Tables
                /// </summary>
                DHT = 0xc4,

                /// <summary>
                /// Marker code for Define arithmetic conditions (deprecated)
                /// </summary>
                DAC = 0xcc,

                /// <summary>
                /// Marker code for restart with module 8 count 0 (RSTm)
                /// </summary>
                RST0 = 0xd0,

                /// <summary>
                /// Marker code for restart with module 8 count 1 (RST1)
                /// </summary>
                RST1 = 0xd1,

                /// <summary>
                /// Marker code for restart with module 8 count 2 (RST2)
                /// </summary>
                RST2 = 0xd2,

                /// <summary>
                /// Marker code for restart with module 8 count 3 (RST3)
                /// </summary>
                RST3 = 0xd3,

                /// <summary>
                /// Marker code for restart with module 8 count 4 (RST4)
                /// </summary>
                RST4 = 0xd4,

                /// <summary>
                /// Marker code for restart with module 8 count 5 (RST5)
                /// </summary>
                RST5 = 0xd5,

                /// <summary>
                /// Marker code for restart with module 8 count 6 (RST6)
                /// </summary>
                RST6 = 0xd6,

                /// <summary>
                /// Marker code for restart with module 8 count 7 (RST7)
                /// </summary>
                RST7 = 0xd7,

                /// <summary>
                /// Marker code for start of image
                /// </summary>
                SOI = 0xd8,

                /// <summary>
                /// Marker code for end of image
                /// </summary>
                EOI = 0xd9,

                /// <summary>
                /// Marker code for start of scan
                /// </summary>
                SOS = 0xda,

                /// <summary>
                /// Marker code for define quantization tables
                /// </summary>
                DQT = 0xdb,

                /// <summary>
                /// Marker code for define the number of lines
                /// </summary>
                DNL = 0xdc,

                /// <summary>
                /// Marker code for define restart interval
                /// </summary>
                DRI = 0xdd,

                /// <summary>
                /// Marker code for define hierarchical progression
                /// </summary>
                DHP = 0xde,

                /// <summary>
                /// Marker code for expand reference components
                /// </summary>
                EXP = 0xdf,

                /// <summary>
                /// Marker code for comment
                /// </summary>
                COM = 0xfe,

                /// <summary>
                /// Marker code for temporary arithmetic coding
                /// </summary>
                TEM = 0x01,

                /// <summary>
                /// Marker code for application segment 0
                /// </summary>
                APP0 = 0xe0,

                /// <summary>
                /// Marker code for application segment 1
                /// </summary>
                APP1 = 0xe1,

                /// <summary>
                /// Marker code for application segment 2
                /// </summary>
                APP2 = 0xe2,

                /// <summary>
                /// Marker code for application segment 3
                /// </summary>
                APP3 = 0xe3,

                /// <summary>
                /// Marker code for application segment 4
                /// </summary>
                APP4 = 0xe4,

                /// <summary>
                /// Marker code for application segment 5
                /// </summary>
                APP5 = 0xe5,

                /// <summary>
                /// Marker code for application segment 6
                /// </summary>
                APP6 = 0xe6,

                /// <summary>
                /// Marker code for application segment 7
                /// </summary>
                APP7 = 0xe7,

                /// <summary>
                /// Marker code for application segment 8
                /// </summary>
                APP8 = 0xe8,

                /// <summary>
                /// Marker code for application segment 9
                /// </summary>
                APP9 = 0xe9,

                /// <summary>
                /// Marker code for application segment 10
                /// </summary>
                APPA = 0xea,

                /// <summary>
                /// Marker code for application segment 11
                /// </summary>
                APPB = 0xeb,

                /// <summary>
                /// Marker code for application segment 12
                /// </summary>
                APPC = 0xec,

                /// <summary>
                /// Marker code for application segment 13
                /// </summary>
                APPD = 0xed,

                /// <summary>
                /// Marker code for application segment 14
                /// </summary>
                APPE = 0xee,

                /// <summary>
                /// Marker code for application segment 15
                /// </summary>
                APPF = 0xef,

                /// <summary>
                /// Marker code for reserved for JPEG extensions 0
                /// </summary>
                JPG0 = 0xf0,

                /// <summary>
                /// Marker code for reserved for JPEG extensions 1
                /// </summary>
                JPG1 = 0xf1,

                /// <summary>
                /// Marker code for reserved for JPEG extensions 2
                /// </summary>
                JPG2 = 0xf2,

                /// <summary>
                /// Marker code for reserved for JPEG extensions 3
                /// </summary>
                JPG3 = 0xf3,

                /// <summary>
                /// Marker code for reserved for JPEG extensions 4
                /// </summary>
                JPG4 = 0xf4,

                /// <summary>
                /// Marker code for reserved for JPEG extensions 5
                /// </summary>
                JPG5 = 0xf5,

                /// <summary>
                /// Marker code for reserved for JPEG extensions 6
                /// </summary>
                JPG6 = 0xf6,

                /// <summary>
                /// Marker code for reserved for JPEG extensions 7
                /// </summary>
                JPG7 = 0xf7,

                /// <summary>
                /// Marker code for reserved for JPEG extensions 8
                /// </summary>
                JPG8 = 0xf8,

                /// <summary>
                /// Marker code for reserved for JPEG extensions 9
                /// </summary>
                JPG9 = 0xf9,

                /// <summary>
                /// Marker code for reserved for JPEG extensions A
                /// </summary>
                JPGA = 0xfa,

                /// <summary>
                /// Marker code for reserved for JPEG extensions B
                /// </summary>
                JPGB = 0xfb,

                /// <summary>
                /// Marker code for reserved for JPEG extensions C
                /// </summary>
                JPGC = 0xfc,

                /// <summary>
                /// Marker code for reserved for JPEG extensions D
                /// </summary>
                JPGD = 0xfd
            }

            /// <summary>
            /// Returns the marker name according to the given marker code
            /// </summary>
            /// <param name="markerCode">The given marker code</param>
            /// <returns>Marker name string</returns>
            private string CodeToString(byte markerCode)
            {
                // A byte with no MarkerCodes name converts to its decimal number as text, so 0x02
                // gives "2".
                MarkerCodes mc = (MarkerCodes)markerCode;
                return mc.ToString();
            }

            /// <summary>
            /// Returns the textual representation of the coded JPEG marker
            /// </summary>
            /// <returns>String representation of the coded JPEG marker</returns>
            public override string ToString()
            {
                string markerString = "";
                // A region that runs past its array yields an empty string.
                if (Data != null &&
                    Data.Length >= (Offset + Length))
                {
                    byte markerCode;
                    string name;
                    // Two-byte regions are standalone markers such as SOI or EOI.
                    if (Length == JPEG_MARKER_LENGTH)
                    {
                        if ((Data[Offset] == JPEG_MARKER_STARTCODE) &&
                            (Data[Offset + 1] != JPEG_MARKER_STARTCODE)
                            )
                        {
                            markerCode = Data[Offset + 1];
                            markerString += CodeToString(markerCode) + " (" + Length + " bytes) \n";
                        }
                    }
                    else if (Length >= JPEG_MARKER_LENGTH_INCLUDING_MARKER_SIZE)
                    {
                        if ((Data[Offset] == JPEG_MARKER_STARTCODE) &&
                            (Data[Offset + 1] != JPEG_MARKER_STARTCODE))
                        {
                            markerCode = Data[Offset + 1];
                            name = CodeToString(markerCode);
                            // The SOF region spans the rest of the data, hence the different
                            // label.
                            if (name.StartsWith("SOF"))
                            {
                                markerString += name + " and rest of the data (" + Length + " bytes) ";
                            }
                            else
                            {
                                markerString += CodeToString(markerCode) + " (" + Length + " bytes) ";
                            }

                            // If the app marker segment is known also append its name
                            if (markerCode == (byte)ApplicationMarkers.APP0)
                            {
                                if (IsStartingWithIdentifier(ApplicationMarkers.APP0,
                                                                       APP_MARKER_IDENTIFIER_JFIF))
                                {
                                    markerString += "JFIF";
                                }
                            }
                            else if (markerCode == (byte)ApplicationMarkers.APP1)
                            {
                                if (IsStartingWithIdentifier(ApplicationMarkers.APP1,
                                                                       APP_MARKER_IDENTIFIER_EXIF))
                                {
                                    markerString += "EXIF";
                                }
                                else if (IsStartingWithIdentifier(ApplicationMarkers.APP1,
                                                                            APP_MARKER_IDENTIFIER_XMP))
                                {
                                    markerString += "XMP";
                                }
                            }
                            markerString += "\n";
                        }
                    }
                    else
                    {
                        // Lengths 0, 1 and 3 fall here. Two-byte regions that do not start with a
                        // marker produce nothing.
                        markerString += "Erraneous data";
                    }
                }
                return markerString;
            }
        }

        /// <summary>
        /// Returns the textual representation of JPEG markers or segments
        /// </summary>
        /// <returns>String representation of the JPEG markers or segments</returns>
        public override string ToString()
        {
            // The heading is returned even when detection failed and there are no regions.
            string markerString = "Jpeg parser found the following markers or marker segments\n";

            if (m_jpegElements != null)
            {
                foreach (JpegMarkerOrSegment jpegMarkerOrSegment in m_jpegElements)
                {
                    if (jpegMarkerOrSegment != null)
                    {
                        markerString += jpegMarkerOrSegment.ToString();
                    }
                }
            }
            return markerString;
        }
    }
}
