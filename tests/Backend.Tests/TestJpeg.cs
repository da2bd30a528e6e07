/*
 * Assembles JPEG byte arrays in memory, with Build writing each marker segment through Segment and
 * the Exif payload through Tiff. Build gathers IFD0 entries and optional sub-IFDs as Entry
 * records. Tiff lays the IFDs out one after another, appends a pointer entry to IFD0 for each
 * sub-IFD, and stores values longer than four bytes after their IFD. TIFF numbers are
 * little-endian, while segment lengths and frame sizes are big-endian, as JPEG requires.
 * OrientationOffset works out to 48 and holds only while orientation stays IFD0's first entry.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Backend.Tests
{
    /// <summary>
    /// Builds small JPEGs: SOI, APP0 JFIF, APP1 Exif (IFD0 with the orientation first, then camera make and model,
    /// and, when given, an Exif IFD with Flash and DateTimeOriginal ("yyyy:MM:dd HH:mm:ss") and a GPS IFD), [APP1 XMP],
    /// SOF0, scan bytes, EOI.
    /// </summary>
    internal static class TestJpeg
    {
        public static byte[] Build(ushort orientation = 1, bool xmp = false, int scanBytes = 16, ushort? flash = null, int width = 1, int height = 1,
            string make = null, string model = null, double? latitude = null, double? longitude = null, string taken = null)
        {
            var jpeg = new List<byte> { 0xFF, 0xD8 };
            // The JFIF payload is the identifier, version 1.1, density unit 0 with both densities
            // 1, and a zero-sized thumbnail.
            Segment(jpeg, 0xE0, Concat(Encoding.ASCII.GetBytes("JFIF\0"), new byte[] { 1, 1, 0, 0, 1, 0, 1, 0, 0 }));

            var ifd0 = new List<Entry> { new Entry(0x0112, 3, 1, Short(orientation)) };
            var subIfds = new List<(ushort Pointer, List<Entry> Entries)>();
            if (make != null)
            {
                // ASCII counts include the terminating NUL, so a make of "ABC" has count 4.
                ifd0.Add(new Entry(0x010F, 2, (uint)make.Length + 1, Encoding.ASCII.GetBytes(make + "\0")));
            }
            if (model != null)
            {
                ifd0.Add(new Entry(0x0110, 2, (uint)model.Length + 1, Encoding.ASCII.GetBytes(model + "\0")));
            }
            var exifIfd = new List<Entry>();
            if (flash != null)
            {
                exifIfd.Add(new Entry(0x9209, 3, 1, Short(flash.Value)));
            }
            if (taken != null)
            {
                exifIfd.Add(new Entry(0x9003, 2, (uint)taken.Length + 1, Encoding.ASCII.GetBytes(taken + "\0")));
            }
            if (exifIfd.Count > 0)
            {
                subIfds.Add((0x8769, exifIfd));
            }
            if (latitude != null)
            {
                // Degrees are stored unsigned, so the sign goes into the N/S and E/W reference
                // letters.
                subIfds.Add((0x8825, new List<Entry>
                {
                    new Entry(1, 2, 2, Encoding.ASCII.GetBytes(latitude < 0 ? "S\0" : "N\0")), new Entry(2, 5, 3, Degrees(latitude.Value)),
                    new Entry(3, 2, 2, Encoding.ASCII.GetBytes(longitude < 0 ? "W\0" : "E\0")), new Entry(4, 5, 3, Degrees(longitude.Value)),
                }));
            }
            Segment(jpeg, 0xE1, Concat(Encoding.ASCII.GetBytes("Exif\0\0"), Tiff(ifd0, subIfds)));
            if (xmp)
            {
                // An XMP segment is told apart from Exif by this namespace identifier; the packet
                // after it is a bare, empty xmpmeta element.
                Segment(jpeg, 0xE1, Encoding.ASCII.GetBytes("http://ns.adobe.com/xap/1.0/\0<x:xmpmeta/>"));
            }
            // SOF0 payload: precision 8, height then width as big-endian 16-bit values, and one
            // component with id 1, 1x1 sampling and quantization table 0.
            Segment(jpeg, 0xC0, new byte[] { 8, (byte)(height >> 8), (byte)height, (byte)(width >> 8), (byte)width, 1, 1, 0x11, 0 });
            // Filler scan data. No byte equals 0xFF, which would start a marker, until i = 146,
            // far above the default of 16.
            for (int i = 0; i < scanBytes; i++)
            {
                jpeg.Add((byte)(i * 7 + 1));
            }
            jpeg.AddRange(new byte[] { 0xFF, 0xD9 });
            return jpeg.ToArray();
        }

        /// <summary>
        /// Tag, TIFF field type, value count and raw bytes. Values of four bytes or less are
        /// written inline in the entry, padded with zeros.
        /// </summary>
        private record Entry(ushort Tag, ushort Type, uint Count, byte[] Value);

        /// <summary>A little-endian TIFF: IFD0 at 8 (with a pointer entry to each sub-IFD), each IFD followed by its values of over 4 bytes.</summary>
        private static byte[] Tiff(List<Entry> ifd0, List<(ushort Pointer, List<Entry> Entries)> subIfds)
        {
            // Header: II byte order, magic 42 and the IFD0 offset 8, all little-endian. Every
            // offset below is counted from this header's start.
            var tiff = new List<byte> { 0x49, 0x49, 0x2A, 0, 8, 0, 0, 0 };
            var ifds = new List<List<Entry>> { ifd0 };
            ifds.AddRange(subIfds.Select(s => s.Entries));
            int offset = 8;
            var starts = new List<int>();
            foreach (var ifd in ifds)
            {
                starts.Add(offset);
                int pointers = ifd == ifd0 ? subIfds.Count : 0;
                // The first pass only sizes each IFD to find where the next one starts: 2 for the
                // count, 12 per entry (counting IFD0's pointer entries, not added yet), 4 for the
                // link, then the out-of-line values. With orientation plus an Exif IFD holding
                // flash, IFD0 is 2 + 24 + 4 = 30 bytes, so the Exif IFD starts at 38.
                offset += 2 + 12 * (ifd.Count + pointers) + 4 + ifd.Where(e => e.Value.Length > 4).Sum(e => e.Value.Length);
            }
            for (int i = 0; i < subIfds.Count; i++)
            {
                // Pointer entries are appended to the caller's IFD0 list after orientation, make
                // and model. The second pass therefore writes them, and orientation stays first.
                ifd0.Add(new Entry(subIfds[i].Pointer, 4, 1, Long(starts[i + 1])));
            }
            for (int i = 0; i < ifds.Count; i++)
            {
                // data is where this IFD's out-of-line values begin, just after its 4-byte
                // next-IFD link. Each larger value takes the next slot in entry order, which is
                // the order they are appended after the link.
                int data = starts[i] + 2 + 12 * ifds[i].Count + 4;
                tiff.AddRange(Short((ushort)ifds[i].Count));
                foreach (Entry entry in ifds[i])
                {
                    tiff.AddRange(Short(entry.Tag).Concat(Short(entry.Type)).Concat(Long((int)entry.Count)));
                    tiff.AddRange(entry.Value.Length > 4 ? Long(data) : entry.Value.Concat(new byte[4 - entry.Value.Length]));
                    data += entry.Value.Length > 4 ? entry.Value.Length : 0;
                }
                // Every next-IFD link is zero; sub-IFDs are reached only through IFD0's pointer
                // entries.
                tiff.AddRange(new byte[4]);
                tiff.AddRange(ifds[i].Where(e => e.Value.Length > 4).SelectMany(e => e.Value));
            }
            return tiff.ToArray();
        }

        /// <summary>
        /// Low byte first, matching the II byte order in the header.
        /// </summary>
        private static byte[] Short(ushort value)
        {
            return new[] { (byte)value, (byte)(value >> 8) };
        }

        private static byte[] Long(int value)
        {
            return new[] { (byte)value, (byte)(value >> 8), (byte)(value >> 16), (byte)(value >> 24) };
        }

        /// <summary>Degrees, minutes and seconds as three RATIONALs (seconds in hundredths).</summary>
        private static byte[] Degrees(double value)
        {
            value = System.Math.Abs(value);
            int degrees = (int)value, minutes = (int)((value - degrees) * 60);
            // Worked: 48.8566 gives 48 degrees and 51 minutes (0.8566 × 60 = 51.396). The seconds
            // are round(0.396 × 6000) = 2376 hundredths, i.e. 23.76 seconds.
            int hundredths = (int)System.Math.Round(((value - degrees) * 60 - minutes) * 6000);
            return Long(degrees).Concat(Long(1)).Concat(Long(minutes)).Concat(Long(1)).Concat(Long(hundredths)).Concat(Long(100)).ToArray();
        }

        /// <summary>Index of the orientation value within a JPEG built above.</summary>
        public const int OrientationOffset = 2 + 4 + 14 + 4 + 6 + 8 + 2 + 8;

        private static void Segment(List<byte> jpeg, byte marker, byte[] payload)
        {
            // A JPEG segment length counts its two length bytes and the payload but not the
            // marker, so the 14-byte JFIF payload is written with length 16.
            int length = payload.Length + 2;
            jpeg.AddRange(new byte[] { 0xFF, marker, (byte)(length >> 8), (byte)length });
            jpeg.AddRange(payload);
        }

        /// <summary>
        /// Also used by TestMp4 to nest boxes.
        /// </summary>
        internal static byte[] Concat(byte[] a, byte[] b)
        {
            var all = new byte[a.Length + b.Length];
            a.CopyTo(all, 0);
            b.CopyTo(all, a.Length);
            return all;
        }
    }
}
