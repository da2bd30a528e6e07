/*
 * Tests JpegEditDetection. AddEditDetectionCode stamps a JPEG, optionally with an ActionCodes
 * value, and Detect reports through EditDetectionResult whether the image is unchanged, which
 * action was recorded, or what changed. Detect is exercised on bytes, a stream and a file path.
 * The change results name the EXIF orientation and the byte count from SOF onward as values the
 * stamp records.
 */
using System;
using System.IO;
using System.Linq;
using Lumia.JpegEditDetectionLibrary;
using Xunit;
using Result = Lumia.JpegEditDetectionLibrary.JpegEditDetection.EditDetectionResult;

namespace Backend.Tests
{
    public class JpegEditDetectionTests
    {
        [Fact]
        public void StampedJpegIsDetectedUneditedFromBytesStreamAndFile()
        {
            byte[] stamped = JpegEditDetection.AddEditDetectionCode(TestJpeg.Build(orientation: 6));
            // A Guid file name keeps runs from colliding; the finally block deletes the file even
            // when an assertion fails.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".jpg");
            File.WriteAllBytes(path, stamped);
            try
            {
                Assert.Equal(Result.IdentityConfirmed, JpegEditDetection.Detect(stamped));
                Assert.Equal(Result.IdentityConfirmed, JpegEditDetection.Detect(new MemoryStream(stamped)));
                Assert.Equal(Result.IdentityConfirmed, JpegEditDetection.Detect(path));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void RestampingReplacesTheSegmentWithItsActionCode()
        {
            byte[] stamped = JpegEditDetection.AddEditDetectionCode(TestJpeg.Build());
            byte[] reframed = JpegEditDetection.AddEditDetectionCode(stamped, ActionCodes.Reframed);
            byte[] edited = JpegEditDetection.AddEditDetectionCode(reframed, ActionCodes.Edited);

            // Restamping replaces the existing segment instead of adding another, so the length
            // stays that of a single stamp, and Detect reports the most recent action.
            Assert.Equal(stamped.Length, edited.Length);
            Assert.Equal(Result.Reframed, JpegEditDetection.Detect(reframed));
            Assert.Equal(Result.Edited, JpegEditDetection.Detect(edited));
        }

        [Fact]
        public void ChangesAfterStampingAreFlagged()
        {
            byte[] stamped = JpegEditDetection.AddEditDetectionCode(TestJpeg.Build(orientation: 1));

            byte[] rotated = (byte[])stamped.Clone();
            // Overwrites the stamped image's orientation value after stamping, so it no longer
            // matches the recorded one.
            rotated[TestJpeg.OrientationOffset] = 8;
            Assert.Equal(Result.ExifOrientationChanged, JpegEditDetection.Detect(rotated));

            // Drops the last two bytes and appends one extra byte before FF D9, so the data from
            // SOF onward is one byte longer.
            byte[] recompressed = stamped.Take(stamped.Length - 2).Concat(new byte[] { 0x55, 0xFF, 0xD9 }).ToArray();
            Assert.Equal(Result.ByteCountExcludingDataBeforeSOFChanged, JpegEditDetection.Detect(recompressed));
        }

        [Fact]
        public void UnstampedJpegHasNoMarker()
        {
            Assert.Equal(Result.EditDetectionMarkerNotFound, JpegEditDetection.Detect(TestJpeg.Build()));
            // Even three arbitrary bytes report a missing marker instead of throwing.
            Assert.Equal(Result.EditDetectionMarkerNotFound, JpegEditDetection.Detect(new byte[] { 1, 2, 3 }));
        }

        [Fact]
        public void StampingANonJpegReturnsTheInputUnchanged()
        {
            byte[] notJpeg = { 0x47, 0x49, 0x46, 0x38, 0x39, 0x61, 0, 0, 0, 0, 0, 0 };
            // Assert.Same shows the very same array comes back, not a copy; a null input returns
            // null.
            Assert.Same(notJpeg, JpegEditDetection.AddEditDetectionCode(notJpeg));
            Assert.Null(JpegEditDetection.AddEditDetectionCode(null));
        }
    }
}
