using System.Collections.Generic;
using System.Text;

namespace Backend.Tests
{
    /// <summary>Builds small JPEGs: SOI, APP0 JFIF, APP1 Exif with an orientation tag, [APP1 XMP], SOF0, scan bytes, EOI.</summary>
    internal static class TestJpeg
    {
        public static byte[] Build(ushort orientation = 1, bool xmp = false, int scanBytes = 16, ushort? flash = null, int width = 1, int height = 1)
        {
            var jpeg = new List<byte> { 0xFF, 0xD8 };
            Segment(jpeg, 0xE0, Concat(Encoding.ASCII.GetBytes("JFIF\0"), new byte[] { 1, 1, 0, 0, 1, 0, 1, 0, 0 }));
            // Exif header, little-endian TIFF header, IFD0 at 8 with the orientation (tag 0x0112, SHORT, count 1)
            // and, with a flash, the Exif IFD pointer (0x8769, LONG) to an IFD at 38 holding Flash (0x9209, SHORT)
            var exif = new List<byte>
            {
                0x45, 0x78, 0x69, 0x66, 0, 0,
                0x49, 0x49, 0x2A, 0, 8, 0, 0, 0,
                (byte)(flash == null ? 1 : 2), 0,
                0x12, 0x01, 3, 0, 1, 0, 0, 0, (byte)orientation, (byte)(orientation >> 8), 0, 0,
            };
            if (flash != null)
            {
                exif.AddRange(new byte[] { 0x69, 0x87, 4, 0, 1, 0, 0, 0, 38, 0, 0, 0, 0, 0, 0, 0 });
                exif.AddRange(new byte[] { 1, 0, 0x09, 0x92, 3, 0, 1, 0, 0, 0, (byte)flash, (byte)(flash >> 8), 0, 0 });
            }
            exif.AddRange(new byte[] { 0, 0, 0, 0 });
            Segment(jpeg, 0xE1, exif.ToArray());
            if (xmp)
            {
                Segment(jpeg, 0xE1, Encoding.ASCII.GetBytes("http://ns.adobe.com/xap/1.0/\0<x:xmpmeta/>"));
            }
            Segment(jpeg, 0xC0, new byte[] { 8, (byte)(height >> 8), (byte)height, (byte)(width >> 8), (byte)width, 1, 1, 0x11, 0 });
            for (int i = 0; i < scanBytes; i++)
            {
                jpeg.Add((byte)(i * 7 + 1));
            }
            jpeg.AddRange(new byte[] { 0xFF, 0xD9 });
            return jpeg.ToArray();
        }

        /// <summary>Index of the orientation value within a JPEG built above.</summary>
        public const int OrientationOffset = 2 + 4 + 14 + 4 + 6 + 8 + 2 + 8;

        private static void Segment(List<byte> jpeg, byte marker, byte[] payload)
        {
            int length = payload.Length + 2;
            jpeg.AddRange(new byte[] { 0xFF, marker, (byte)(length >> 8), (byte)length });
            jpeg.AddRange(payload);
        }

        internal static byte[] Concat(byte[] a, byte[] b)
        {
            var all = new byte[a.Length + b.Length];
            a.CopyTo(all, 0);
            b.CopyTo(all, a.Length);
            return all;
        }
    }
}
