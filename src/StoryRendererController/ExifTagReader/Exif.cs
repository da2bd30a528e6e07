using System;
using System.Threading.Tasks;
using Lumia.JpegApplicationDataParserLibrary;
using Windows.Storage;
using Windows.Storage.Streams;

namespace ExifTagReader
{
    /// <summary>
    /// Reads tags of a JPEG file's Exif segment (APP1): the TIFF header after "Exif\0\0", IFD0, and the Exif
    /// sub-IFD that IFD0's tag 0x8769 points to. Each IFD is a 2-byte entry count followed by 12-byte entries
    /// (tag, type, count, value); offsets count from the TIFF header.
    /// </summary>
    public class Exif
    {
        /// <summary>
        /// The Exif segment starts with "Exif\0\0" (6 bytes), so every TIFF offset is shifted by
        /// this much.
        /// </summary>
        private const int TIFF_HEADER_OFFSET = 6;
        private const ushort TAG_EXIF_IFD_POINTER = 0x8769;
        private const ushort TAG_FLASH = 0x9209;
        private const ushort TYPE_SHORT = 3;

        /// <summary>
        /// The Flash tag (bit 0: the flash fired); 0 when the file has no such tag or can't be read.
        /// </summary>
        public uint Flash { get; private set; }

        public void Decode(string fileName)
        {
            Flash = 0;
            try
            {
                byte[] exifData;
                // The async calls run on the thread pool through Task.Run, so their continuations
                // do not need the context of the thread blocking on Result.
                StorageFile file = Task.Run(() => StorageFile.GetFileFromPathAsync(fileName).AsTask()).Result;
                using (var stream = Task.Run(() => file.OpenReadAsync().AsTask()).Result)
                using (var dataReader = new DataReader(stream))
                {
                    byte[] buf = new byte[stream.Size];
                    Task.Run(() => dataReader.LoadAsync((uint)stream.Size).AsTask()).Wait();
                    dataReader.ReadBytes(buf);
                    exifData = new JpegApplicationDataParser(buf).GetApplicationMarkerSegment(JpegApplicationDataParser.KnownApplicationMarkers.EXIF);
                }
                if (exifData == null)
                {
                    return;
                }

                // Byte order comes from the TIFF header: "II" (0x49 0x49) means little-endian, and
                // anything else is read as big-endian. IFD0's offset sits 4 bytes into the header.
                bool littleEndian = exifData[TIFF_HEADER_OFFSET] == 0x49 && exifData[TIFF_HEADER_OFFSET + 1] == 0x49;
                uint? exifIfdOffset = FindTag(exifData, littleEndian, ReadUInt32(exifData, 4, littleEndian), TAG_EXIF_IFD_POINTER);
                if (exifIfdOffset.HasValue)
                {
                    // Flash stays 0 when the Exif sub-IFD has no Flash tag.
                    Flash = FindTag(exifData, littleEndian, exifIfdOffset.Value, TAG_FLASH) ?? 0;
                }
            }
            catch (Exception)
            {
                // Any read or parse failure, including data shorter than the offsets point to,
                // leaves Flash at 0 instead of throwing.
                Flash = 0;
            }
        }

        // The value of the tag in the IFD at the given offset, or null when the IFD has no such tag.
        private static uint? FindTag(byte[] exifData, bool littleEndian, uint ifdOffset, ushort tag)
        {
            int entryCount = ReadUInt16(exifData, ifdOffset, littleEndian);
            // Entries are 12 bytes each after the 2-byte count. For example, an IFD at 8 with 3
            // entries is scanned at 10, 22 and 34.
            for (uint entry = ifdOffset + 2; entry < ifdOffset + 2 + entryCount * 12; entry += 12)
            {
                if (ReadUInt16(exifData, entry, littleEndian) == tag)
                {
                    // A SHORT value sits in the first two bytes of the 4-byte value field, so only
                    // those are read. Other types read all four bytes as a value or offset.
                    return ReadUInt16(exifData, entry + 2, littleEndian) == TYPE_SHORT
                        ? ReadUInt16(exifData, entry + 8, littleEndian)
                        : ReadUInt32(exifData, entry + 8, littleEndian);
                }
            }
            return null;
        }

        private static ushort ReadUInt16(byte[] exifData, uint offset, bool littleEndian)
        {
            // Offsets are relative to the TIFF header, not to the start of the segment.
            int index = TIFF_HEADER_OFFSET + (int)offset;
            return littleEndian
                ? (ushort)(exifData[index] | exifData[index + 1] << 8)
                : (ushort)(exifData[index] << 8 | exifData[index + 1]);
        }

        private static uint ReadUInt32(byte[] exifData, uint offset, bool littleEndian)
        {
            return littleEndian
                ? ReadUInt16(exifData, offset, true) | (uint)ReadUInt16(exifData, offset + 2, true) << 16
                : (uint)ReadUInt16(exifData, offset, false) << 16 | ReadUInt16(exifData, offset + 2, false);
        }
    }
}
