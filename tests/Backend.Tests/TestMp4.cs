/*
 * Builds MP4 bytes from boxes. Box sizes and tags each one, and nesting comes from passing one
 * box's bytes as another's content. Only the fields a reader needs are set inside otherwise zeroed
 * mvhd and tkhd bodies, and every number is big-endian.
 */
using System.Collections.Generic;
using System.Text;

namespace Backend.Tests
{
    /// <summary>Builds a small MP4: ftyp, then moov with the movie header (duration) and one track header (size).</summary>
    internal static class TestMp4
    {
        public static byte[] Build(int seconds = 5, int width = 320, int height = 240)
        {
            var mvhd = new byte[100];
            BigEndian(mvhd, 12, 1000);
            // The timescale is 1000 at offset 12 and the duration at 16 is in those units, so 5
            // seconds becomes 5000.
            BigEndian(mvhd, 16, seconds * 1000);
            var tkhd = new byte[84];
            // Width and height are 16.16 fixed point, so 320 is stored as 320 << 16.
            BigEndian(tkhd, 76, width << 16);
            BigEndian(tkhd, 80, height << 16);
            var file = new List<byte>(Box("ftyp", Encoding.ASCII.GetBytes("isom\0\0\u0002\0")));
            file.AddRange(Box("moov", TestJpeg.Concat(Box("mvhd", mvhd), Box("trak", Box("tkhd", tkhd)))));
            return file.ToArray();
        }

        private static byte[] Box(string type, byte[] content)
        {
            var box = new byte[8 + content.Length];
            // A box's size includes its own 8-byte size-and-type header.
            BigEndian(box, 0, box.Length);
            Encoding.ASCII.GetBytes(type).CopyTo(box, 4);
            content.CopyTo(box, 8);
            return box;
        }

        private static void BigEndian(byte[] data, int offset, int value)
        {
            data[offset] = (byte)(value >> 24);
            data[offset + 1] = (byte)(value >> 16);
            data[offset + 2] = (byte)(value >> 8);
            data[offset + 3] = (byte)value;
        }
    }
}
