/*
 * Builds and reads the payload of the edit detection application segment: the identifier string
 * followed by 12 bytes holding a big-endian version, a big-endian byte count, a one-byte action
 * code, a big-endian orientation and a zero pad byte. The byte-array constructor decodes a stored
 * payload, and the other constructor creates a version 1 record that ConvertToBinary writes in the
 * same layout.
 */
using System;
using System.Text;

namespace Lumia.JpegEditDetectionLibrary
{
    /// <summary>
    /// Stored in the payload as a single byte.
    /// </summary>
    public enum ActionCodes
    {
        Created = 0,
        Reframed = 1,
        Edited = 2,
    }

    class JpegEditDetectionAppMarker
    {
        /// <summary>
        /// The trailing NUL belongs to the identifier, so all 14 encoded bytes prefix the payload
        /// and shift every field offset.
        /// </summary>
        private static string MarkerSegmentIdentifierString = "EditDetection\0";
        public static byte[] MarkerSegmentIdentifier = Encoding.UTF8.GetBytes(MarkerSegmentIdentifierString);

        public UInt32 Version { get; private set; }
        public UInt32 ByteCountExcludingDataBeforeSOF { get; private set; }
        public ActionCodes ActionCode { get; private set; }
        public UInt16 ExifOrientation { get; private set; }

        public JpegEditDetectionAppMarker(byte[] data)
        {
            // Only 11 of the 12 bytes after the identifier are read; the last is the pad. The
            // identifier bytes themselves are not compared here.
            if (data != null && data.Length >= (MarkerSegmentIdentifier.Length + 12))
            {
                int index = MarkerSegmentIdentifier.Length;
                this.Version = (UInt32)((data[index++] << 24) | (data[index++] << 16) | (data[index++] << 8) | data[index++]);
                this.ByteCountExcludingDataBeforeSOF = (UInt32)((data[index++] << 24) | (data[index++] << 16) | (data[index++] << 8) | data[index++]);
                this.ActionCode = (ActionCodes)data[index++];
                // For example, bytes 00 06 give orientation 6.
                this.ExifOrientation = (UInt16)((data[index++] << 8) | (data[index++]));
            }
            else
            {
                throw new ArgumentException();
            }
        }


        public JpegEditDetectionAppMarker(UInt32 byteCountExcludingDataBeforeSOF, UInt16 exifOrientation, ActionCodes actionCode)
        {
            this.Version = 1;
            this.ByteCountExcludingDataBeforeSOF = byteCountExcludingDataBeforeSOF;
            this.ExifOrientation = exifOrientation;
            this.ActionCode = actionCode;
        }

        public byte[] ConvertToBinary()
        {
            // With the 14-byte identifier this is 26 bytes: version at 14 to 17, byte count at 18
            // to 21, action at 22, orientation at 23 and 24, pad at 25.
            byte[] data = new byte[MarkerSegmentIdentifier.Length + 12];
            Buffer.BlockCopy(MarkerSegmentIdentifier, 0, data, 0, MarkerSegmentIdentifier.Length);
            int index = MarkerSegmentIdentifier.Length;
            data[index++] = (byte)((this.Version >> 24) & 0xFF);
            data[index++] = (byte)((this.Version >> 16) & 0xFF);
            data[index++] = (byte)((this.Version >> 8) & 0xFF);
            data[index++] = (byte)((this.Version >> 0) & 0xFF);
            data[index++] = (byte)((this.ByteCountExcludingDataBeforeSOF >> 24) & 0xFF);
            data[index++] = (byte)((this.ByteCountExcludingDataBeforeSOF >> 16) & 0xFF);
            data[index++] = (byte)((this.ByteCountExcludingDataBeforeSOF >> 8) & 0xFF);
            data[index++] = (byte)((this.ByteCountExcludingDataBeforeSOF >> 0) & 0xFF);
            data[index++] = (byte)(this.ActionCode);
            data[index++] = (byte)((this.ExifOrientation >> 8) & 0xFF);
            data[index++] = (byte)((this.ExifOrientation >> 0) & 0xFF);
            data[index++] = 0;
            return data;
        }
    }
}
