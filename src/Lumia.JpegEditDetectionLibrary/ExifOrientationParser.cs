using System;

namespace Lumia.JpegEditDetectionLibrary
{
    // Very much the same as TagLib
    // TIFF HEADER
    // APP1 JPEG SEGMENT -> Exif 00 records A:6-11 (A = 0)
    // 2 bytes for byte order, endianness B:0-1
    // little endian II : 0x4949
    // big endian     MM: 0x4D4D
    //
    // 2 bytes of must be 42 B:2-3 (0x2A00) or (0x002A)

    internal class ExifOrientationParser
    {
        /// <summary>
        /// None marks a header whose byte order was not recognised; the readers below only
        /// distinguish Little from everything else.
        /// </summary>
        enum Endian { None, Little, Big };

        /// <summary>
        /// Returns the IFD0 orientation value, or 0 for null, short or unrecognised data, or when
        /// no SHORT orientation entry with count 1 is found.
        /// </summary>
        public static UInt16 GetExifOrientation(byte[] exifData)
        {
            UInt16 result = 0;
            if (exifData == null)
            {
                return result; // 0
            }

            try
            {
                // Fills the data in order to be able to check if the marker contains Exif data that
                // is recognized.
                int index = 0;

                // We require the jpeg data to be more than 20 bytes
                if(exifData.Length <= 20)
                {
                    // More than 20 bytes keeps the fixed header reads, up to byte 13, in range;
                    // reads past that rely on the catch below.
                    return result; // 0
                }

                // EXIF00
                if (exifData[index++] != 0x45) return result;
                if (exifData[index++] != 0x78) return result;
                if (exifData[index++] != 0x69) return result;
                if (exifData[index++] != 0x66) return result;
                if (exifData[index++] != 0x00) return result;
                if (exifData[index++] != 0x00) return result;

                Endian endian = Endian.None;
                // Bytes 6-9 are the TIFF header: "II" then 42 as 2A 00, or "MM" then 00 2A.
                if ((exifData[index] == 0x49) && (exifData[index + 1] == 0x49) && (exifData[index + 2] == 0x2A) && (exifData[index + 3] == 0x00))
                {
                    endian = Endian.Little;
                }
                else if ((exifData[index] == 0x4D) && (exifData[index + 1] == 0x4D) && (exifData[index + 2] == 0x00) && (exifData[index + 3] == 0x2A))
                {
                    endian = Endian.Big;
                } 

                if(endian == Endian.None)
                {
                    return result; // 0
                }

                // The stored offset counts from the TIFF header, which starts after the 6 Exif
                // bytes; an offset of 8 gives index 14.
                uint ifd0Offset = ReadUInt32(exifData, (uint)index + 4, endian) + 6;
                UInt16 ifdEntriesCount = ReadUInt16(exifData, ifd0Offset, endian);

                // The 2 first bytes of the IFD0 is the total number of entries (which we have)
                // Each entry is 12 bytes and there are ifdEntriesCount of them, we want to loop
                // while the current byte index is less than the entriesCount times 12 (each 
                // entry is 12 bytes)
                // Start at byte 2 to skip the first two bytes defining the number of entries
                for (int currentEntryOffset = 2; currentEntryOffset < ifdEntriesCount * 12; currentEntryOffset += 12)
                {
                    UInt16 tagId = ReadUInt16(exifData, ifd0Offset + (uint)currentEntryOffset, endian);

                    // According to EXIF 2.2 Specification Tags are only stored in IFD0 
                    // (0th Image Fileds Directory)
                    // If the Tag Id is 0x0112 (orientation) we know it's the orientation
                    if (tagId == 0x0112)
                    {
                        // The orientation is expected to be a single SHORT value (type 3, count 1)
                        UInt16 tagType = ReadUInt16(exifData, ifd0Offset + (uint)currentEntryOffset + 2, endian);
                        UInt32 dataCount = ReadUInt32(exifData, ifd0Offset + (uint)currentEntryOffset + 4, endian);
                        if (tagType == 3 && dataCount == 1)
                        {
                            // A SHORT value sits in the first two bytes of the 4-byte value field;
                            // a later duplicate entry overwrites an earlier one.
                            result = ReadUInt16(exifData, ifd0Offset + (uint)currentEntryOffset + 8, endian);
                        }
                    } 
                }
            }
            catch
            {
                // Out-of-range reads from bad counts or offsets end here, keeping any orientation
                // already read.
                return result;
            }

            return result;
        }

        private static UInt16 ReadUInt16(byte[] data, uint index, Endian endian)
        {
            byte first = data[index];
            byte second = data[index + 1];
            // Little endian 06 00 gives 6; big endian 00 06 also gives 6.
            return endian == Endian.Little ? (UInt16)((second << 8) | first) : (UInt16)((first << 8) | second);
        }

        private static UInt32 ReadUInt32(byte[] data, uint index, Endian endian)
        {
            byte first = data[index];
            byte second = data[index + 1];
            byte third = data[index + 2];
            byte forth = data[index + 3];
            return endian == Endian.Little ? ((UInt32)forth << 24 | (UInt32)third << 16 | (UInt32)second << 8 | first) : ((UInt32)first << 24 | (UInt32)second << 16 | (UInt32)third << 8 | forth);
        }
    }
}
