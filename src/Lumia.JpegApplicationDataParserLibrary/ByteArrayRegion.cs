using System;

namespace Lumia.JpegApplicationDataParserLibrary
{
    /// <summary>
    /// Span within a byte array; the array is shared, not copied.
    /// </summary>
    internal class ByteArrayRegion
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="data">Byte array to be regioned</param>
        /// <param name="offset">Offset of the region</param>
        /// <param name="length">Length of the region</param>
        public ByteArrayRegion(byte[] data, int offset, int length)
        {
            // No range check is made here; callers must keep Offset plus Length within Data.
            Data = data;
            Offset = offset;
            Length = length;
        }

        /// <summary>
        /// Constructor. Constructs a JPEG marker with offset at zero and length equaling to given array length
        /// </summary>
        /// <param name="data">Byte array to be regioned</param>
        public ByteArrayRegion(byte[] data)
        {
            Data = data;
            // With null data, Offset and Length keep their default of zero, so the region reads as
            // empty.
            if (data != null)
            {
                Offset = 0;
                Length = data.Length;
            }
        }

        /// <summary>
        /// The array region this class is defining
        /// </summary>
        public byte[] Data { get; private set; }

        /// <summary>
        /// The offset to the byte array
        /// </summary>
        public int Offset { get; private set; }

        /// <summary>
        /// The length to the byte array
        /// </summary>
        public int Length { get; private set; }
    }
}
