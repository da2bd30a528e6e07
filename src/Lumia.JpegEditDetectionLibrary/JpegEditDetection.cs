using System;
using System.Threading.Tasks;
using Windows.Storage;
using Lumia.JpegApplicationDataParserLibrary;
using System.IO;

namespace Lumia.JpegEditDetectionLibrary
{
    /// <summary>
    /// JPEG Edit Detection
    /// Detects whether a JPEG picture has been edited by a digital image editor or
    /// application.
    /// 
    /// Overview
    /// JPEG (Joint Photographic Experts Group, an ISO/IEC working group) is a commonly
    /// used compression algorithm for digital photos. The compression is always lossy,
    /// meaning that some information is lost, in order to achieve smaller file sizes.
    /// There are many ways for one to edit a JPEG photo and produce an essentially an
    /// equal photo with small or even no difference.
    /// 
    /// For example:
    /// A user takes a photo in the camera application in a phone. The photo is saved in
    /// the library. The user then transfers the photo to a PC and edits it in Adobe Photoshop
    /// by changing the aspect ratio. The photo is saved by Adobe Phoshop and then restored
    /// to the library on the phone.
    /// 
    /// Because of the new aspect ratio, the composition of the picture has changed, and
    /// so has the aspect ratio property in the metadata, converting to a new JPEG using
    /// another method, effectively discarding the original compression.
    /// 
    /// Implementation
    /// Results:
    /// - EditDetectionMarkerNotFound (default value if marker is not found)
    /// - ByteCountExcludingDataBeforeSOFChanged
    /// - ExifOrientationChanged
    /// - Reframed
    /// - Edited
    /// 
    /// When the Edit Detection marker segment is added, it is added using ApplicationMarker 15.
    /// The marker segment will itself contain an orientation.
    /// </summary>
    public class JpegEditDetection
    {
        /// <summary>
        /// Flags: the checks OR their bits together, and 0 means every check matched.
        /// EditDetectionMarkerNotFound is only ever returned alone.
        /// </summary>
        public enum EditDetectionResult
        {
            IdentityConfirmed = 0,
            EditDetectionMarkerNotFound = 1 << 0,
            ByteCountExcludingDataBeforeSOFChanged = 1 << 1,
            ExifOrientationChanged = 1 << 2,
            Reframed = 1 << 3,
            Edited = 1 << 4,
        }

        /// <summary>
        /// Perform edit detection on a JPEG based on AppFF marker 15 data.
        /// </summary>
        /// <param name="jpegByteArray">ByteArray representing a jpeg file</param>
        /// <returns>A EditDetectionResult</returns>
        public static JpegEditDetection.EditDetectionResult Detect(byte[] jpegByteArray)
        {
            JpegApplicationDataParser jpegContainer = new JpegApplicationDataParser(jpegByteArray);
            return GenerateEditDetectionResult(jpegContainer, jpegContainer.ByteCountExcludingDataBeforeSOF);
        }

        /// <summary>
        /// Perform edit detection on a JPEG based on AppFF marker 15 data.
        /// </summary>
        /// <param name="fileName">Filename for a jpeg file</param>
        /// <returns>A EditDetectionResult</returns>
        public static JpegEditDetection.EditDetectionResult Detect(string fileName)
        {
            // Task.Run runs the WinRT calls off the caller's context, so blocking on Result does
            // not need that context to resume them; failures surface as AggregateException.
            StorageFile jpegFile = Task.Run(() => StorageFile.GetFileFromPathAsync(fileName).AsTask()).Result;
            using (var sourceImageStream = Task.Run(() => jpegFile.OpenReadAsync().AsTask()).Result) // using IRandomAccessStreamWithContentType
            {
                // The whole file is read into memory, so its Size must fit in an array length.
                byte[] buf = new byte[sourceImageStream.Size];
                using (var dataReader = new Windows.Storage.Streams.DataReader(sourceImageStream))
                {
                    // LoadAsync must finish before ReadBytes, which takes exactly buf.Length bytes
                    // from the loaded buffer.
                    Task.Run(() => dataReader.LoadAsync((uint)sourceImageStream.Size).AsTask()).Wait();
                    dataReader.ReadBytes(buf);
                }
                JpegApplicationDataParser jpegContainer = new JpegApplicationDataParser(buf);
                return GenerateEditDetectionResult(jpegContainer, jpegContainer.ByteCountExcludingDataBeforeSOF);
            }
        }

        /// <summary>
        /// Perform edit detection on a JPEG based on AppFF marker 15 data.
        /// </summary>
        /// <param name="jpegStream">Stream containing a (valid) jpeg file</param>
        /// <returns>A EditDetectionResult</returns>
        public static JpegEditDetection.EditDetectionResult Detect(Stream jpegStream)
        {
            JpegApplicationDataParser jpegContainer = new JpegApplicationDataParser(jpegStream);
            return GenerateEditDetectionResult(jpegContainer, jpegContainer.ByteCountExcludingDataBeforeSOF);
        }

        /// <summary>
        /// Generate edit detection results based on a jpeg container and a computed bytecount
        /// </summary>
        /// <param name="jpegContainer">JPEG Container for the input image</param>
        /// <param name="byteCountExcludingDataBeforeSOF">bytecount excluding day ebefore SOF (already computed)</param>
        /// <returns></returns>
        static JpegEditDetection.EditDetectionResult GenerateEditDetectionResult(JpegApplicationDataParser jpegContainer, int byteCountExcludingDataBeforeSOF)
        {
            // Without a segment carrying this identifier no check runs and the result stays
            // EditDetectionMarkerNotFound.
            byte[] editDetectionData = jpegContainer.GetApplicationMarkerSegment(JpegApplicationDataParser.ApplicationMarkers.APPF, JpegEditDetectionAppMarker.MarkerSegmentIdentifier);
            JpegEditDetection.EditDetectionResult result = JpegEditDetection.EditDetectionResult.EditDetectionMarkerNotFound;
            if (editDetectionData != null)
            {
                try
                {
                    // Get orientation from the JPEG EXIF data
                    byte[] exifData = jpegContainer.GetApplicationMarkerSegment(JpegApplicationDataParser.KnownApplicationMarkers.EXIF);
                    // Missing EXIF yields 0 here, the same value AddEditDetectionCode stores when
                    // EXIF is absent, so such files compare equal.
                    UInt16 orientationFromExif = ExifOrientationParser.GetExifOrientation(exifData);

                    JpegEditDetectionAppMarker marker = new JpegEditDetectionAppMarker(editDetectionData);

                    // Cleared to IdentityConfirmed so the checks below can OR in their flags.
                    result = 0;

                    // The byte count has changed
                    if (marker.ByteCountExcludingDataBeforeSOF != byteCountExcludingDataBeforeSOF)
                    {
                        // The stored count was taken from the input before the marker was
                        // inserted, so this matches only while the bytes it counts are unchanged.
                        result |= JpegEditDetection.EditDetectionResult.ByteCountExcludingDataBeforeSOFChanged;
                    }

                    if (marker.ExifOrientation != orientationFromExif)
                    {
                        result |= JpegEditDetection.EditDetectionResult.ExifOrientationChanged;
                    }

                    // 0 - Created
                    // 1 - Reframed
                    // 2 - Edited
                    if (marker.ActionCode != ActionCodes.Created)
                    {
                        // Created adds no flag, and codes other than Reframed and Edited add none
                        // either.
                        if (marker.ActionCode == ActionCodes.Reframed)
                        {
                            result |= JpegEditDetection.EditDetectionResult.Reframed;
                        }
                        if (marker.ActionCode == ActionCodes.Edited)
                        {
                            result |= JpegEditDetection.EditDetectionResult.Edited;
                        }
                    }
                }
                catch
                {
                    // Any failure reading EXIF or the marker discards flags set so far and reports
                    // the marker as not found.
                    result = JpegEditDetection.EditDetectionResult.EditDetectionMarkerNotFound;
                }
            }
            return result;
        }

        /// <summary>
        /// Generate and embed edit detection information in a jpeg's 
        /// ApplicationSegment marker 
        /// </summary>
        /// <param name="input">imput image to stamp with edit detection information</param>
        /// <param name="actionCode">optional parameter (default 'Created')</param>
        /// <returns>edit detected jpeg as byte[]</returns>
        public static byte[] AddEditDetectionCode(byte[] input, ActionCodes actionCode = ActionCodes.Created)
        {
            // Null input returns null; input the parser cannot read comes back as the same array,
            // unchanged.
            byte[] result = null;
            if (input != null)
            {
                JpegApplicationDataParser jpegContainer = new JpegApplicationDataParser(input);
                if (jpegContainer.Success)
                {
                    // Measured on the input before the new marker goes in; Detect later compares
                    // it with the count of the stamped file.
                    uint numberOfBytesScannedExcludingDataBeforeSOF = (uint)jpegContainer.ByteCountExcludingDataBeforeSOF;
                    // Stays 0 without EXIF, matching what Detect reads from such a file.
                    UInt16 orientationFromEXIF = 0;

                    // Get orientation from the JPEG EXIF data
                    byte[] exifData = jpegContainer.GetApplicationMarkerSegment(JpegApplicationDataParser.KnownApplicationMarkers.EXIF);
                    if (exifData != null)
                    {
                        orientationFromEXIF = ExifOrientationParser.GetExifOrientation(exifData);
                    }

                    // Generate the edit detection app marker
                    JpegEditDetectionAppMarker appMarkerForEditDetection = new JpegEditDetectionAppMarker(numberOfBytesScannedExcludingDataBeforeSOF, orientationFromEXIF, actionCode);

                    // Remove it's the Application Marker is already present in the input .jpg if any
                    jpegContainer.DeleteApplicationMarkerSegment(JpegApplicationDataParser.ApplicationMarkers.APPF, JpegEditDetectionAppMarker.MarkerSegmentIdentifier);

                    // Add the edit detection application marker
                    jpegContainer.InsertApplicationMarkerSegment(JpegApplicationDataParser.ApplicationMarkers.APPF, appMarkerForEditDetection.ConvertToBinary());

                    result = jpegContainer.ReconstructJpeg();
                }
                else
                {
                    result = input; // we failed, no changes to the input
                }

            }
            return result;
        }
    }
}
