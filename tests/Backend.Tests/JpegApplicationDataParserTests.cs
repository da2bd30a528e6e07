/*
 * Tests JpegApplicationDataParser on JPEGs built by TestJpeg.Build. The parser walks marker
 * segments up to the start of frame, returns application segments by known kind or by marker plus
 * identifier, and can insert or delete a segment and rebuild the bytes. SofOffset finds the SOF0
 * marker so tests can predict ByteCountExcludingDataBeforeSOF, the length from that marker to the
 * end. Parsing from a byte array and from a stream are expected to agree, including on malformed
 * input.
 */
using System.IO;
using System.Linq;
using System.Text;
using Lumia.JpegApplicationDataParserLibrary;
using Xunit;
using static Lumia.JpegApplicationDataParserLibrary.JpegApplicationDataParser;

namespace Backend.Tests
{
    public class JpegApplicationDataParserTests
    {
        /// <summary>
        /// Returns the index of the first FF C0 byte pair, the SOF0 marker. The loop has no end
        /// condition, so it relies on the input containing that pair.
        /// </summary>
        private static int SofOffset(byte[] jpeg)
        {
            for (int i = 0; ; i++)
            {
                if (jpeg[i] == 0xFF && jpeg[i + 1] == 0xC0) return i;
            }
        }

        [Fact]
        public void ParsesMarkersUntilStartOfFrameAndListsThem()
        {
            byte[] jpeg = TestJpeg.Build(xmp: true);
            var parser = new JpegApplicationDataParser(jpeg);

            Assert.True(parser.Success);
            // For example, a 1000-byte file whose SOF0 starts at offset 200 gives 800.
            Assert.Equal(jpeg.Length - SofOffset(jpeg), parser.ByteCountExcludingDataBeforeSOF);
            string[] lines = parser.ToString().Split('\n', System.StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal(6, lines.Length);
            Assert.StartsWith("SOI (2 bytes)", lines[1]);
            Assert.EndsWith("JFIF", lines[2]);
            Assert.EndsWith("EXIF", lines[3]);
            Assert.EndsWith("XMP", lines[4]);
            // The last entry folds SOF0 and everything after it into one line whose byte count
            // equals ByteCountExcludingDataBeforeSOF.
            Assert.StartsWith("SOF0 and rest of the data (" + parser.ByteCountExcludingDataBeforeSOF + " bytes)", lines[5]);
        }

        [Fact]
        public void ParsesFromAStreamLikeFromBytes()
        {
            byte[] jpeg = TestJpeg.Build();
            var parser = new JpegApplicationDataParser(new MemoryStream(jpeg));

            Assert.True(parser.Success);
            Assert.Equal(new JpegApplicationDataParser(jpeg).ByteCountExcludingDataBeforeSOF, parser.ByteCountExcludingDataBeforeSOF);
            // Assert.Equal compares the two byte arrays by content, so both constructors must
            // extract identical EXIF data.
            Assert.Equal(new JpegApplicationDataParser(jpeg).GetApplicationMarkerSegment(KnownApplicationMarkers.EXIF),
                         parser.GetApplicationMarkerSegment(KnownApplicationMarkers.EXIF));
        }

        [Fact]
        public void ReadsKnownSegmentsAndOneByIdentifier()
        {
            var parser = new JpegApplicationDataParser(TestJpeg.Build(xmp: true));

            // Segment data starts with its identifier; for EXIF it is followed by "II", the
            // little-endian TIFF byte-order mark.
            Assert.StartsWith("JFIF\0", Encoding.ASCII.GetString(parser.GetApplicationMarkerSegment(KnownApplicationMarkers.JFIF)));
            Assert.StartsWith("Exif\0\0II", Encoding.ASCII.GetString(parser.GetApplicationMarkerSegment(KnownApplicationMarkers.EXIF)));
            Assert.EndsWith("<x:xmpmeta/>", Encoding.ASCII.GetString(parser.GetApplicationMarkerSegment(KnownApplicationMarkers.XMP)));
            byte[] jfif = parser.GetApplicationMarkerSegment(ApplicationMarkers.APP0, Encoding.ASCII.GetBytes("JFIF"));
            // 14 bytes is the JFIF APP0 payload: "JFIF\0" (5), version (2), units (1), two
            // densities (2 each) and two thumbnail sizes (1 each). The returned data excludes the
            // marker and the length field.
            Assert.Equal(14, jfif.Length);
            // The lookup needs both marker and identifier to match, so JFIF looked up under APP1
            // gives null.
            Assert.Null(parser.GetApplicationMarkerSegment(ApplicationMarkers.APP1, Encoding.ASCII.GetBytes("JFIF")));
        }

        [Fact]
        public void InsertsDeletesAndReconstructs()
        {
            byte[] jpeg = TestJpeg.Build();
            byte[] payload = Encoding.ASCII.GetBytes("Test\0payload");
            var parser = new JpegApplicationDataParser(jpeg);

            // With no edits, ReconstructJpeg returns the same array instance it was given.
            Assert.Same(jpeg, parser.ReconstructJpeg());
            Assert.True(parser.InsertApplicationMarkerSegment(ApplicationMarkers.APPE, payload));
            byte[] inserted = parser.ReconstructJpeg();
            // The file grows by the payload plus 4 bytes for the FF EE marker and the two-byte
            // length; the 12-byte payload adds 16.
            Assert.Equal(jpeg.Length + payload.Length + 4, inserted.Length);

            var reparsed = new JpegApplicationDataParser(inserted);
            // The segment returned by identifier is the whole payload, identifier included.
            Assert.Equal(payload, reparsed.GetApplicationMarkerSegment(ApplicationMarkers.APPE, Encoding.ASCII.GetBytes("Test\0")));
            // Inserting before SOF0 leaves the byte count from SOF0 onward unchanged.
            Assert.Equal(parser.ByteCountExcludingDataBeforeSOF, reparsed.ByteCountExcludingDataBeforeSOF);
            int sof = SofOffset(inserted);
            // The new segment sits directly before SOF0: payload length plus 4 bytes back from
            // SOF0 is its FF EE marker.
            Assert.Equal(new byte[] { 0xFF, 0xEE }, inserted.Skip(sof - payload.Length - 4).Take(2));

            reparsed.DeleteApplicationMarkerSegment(ApplicationMarkers.APPE, Encoding.ASCII.GetBytes("Test\0"));
            // Deleting the inserted segment restores the original bytes exactly.
            Assert.Equal(jpeg, reparsed.ReconstructJpeg());
        }

        [Fact]
        public void RejectsWhatIsNotAJpeg()
        {
            Assert.False(new JpegApplicationDataParser(Encoding.ASCII.GetBytes("GIF89a, not a JPEG at all")).Success);
            Assert.False(new JpegApplicationDataParser(new MemoryStream(Encoding.ASCII.GetBytes("GIF89a, not a JPEG at all"))).Success);
            // Non-JPEG data and null input set Success to false instead of throwing.
            Assert.False(new JpegApplicationDataParser((byte[])null).Success);

            byte[] tooLong = TestJpeg.Build();
            // Index 4 is the high byte of APP0's length, after the two SOI bytes and the two
            // marker bytes, so 0x7F makes the length at least 32512.
            tooLong[2 + 2] = 0x7F; // APP0 claims more bytes than the data holds
            Assert.False(new JpegApplicationDataParser(tooLong).Success);
            Assert.False(new JpegApplicationDataParser(new MemoryStream(tooLong)).Success);
        }
    }
}
