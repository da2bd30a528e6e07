/*
 * Chooses what to play for a story item: a still photo, a video, or a photo's companion video.
 * DecidePlaybackFile classifies the path by extension through IsPhoto and IsVideo. For photos it
 * checks the EXIF flash bit or the cinemagraph suffix, then accepts a sibling .mp4.thm file only
 * when edit detection confirms the pair or, when there is no marker, AreFileTimesCloseEnough finds
 * the creation times within a minute. Storage lookups are waited on synchronously through Result.
 */
using System;
using Lumia.JpegEditDetectionLibrary;
using Windows.Storage;
using ExifTagReader;

namespace StoryRendererController
{
    public class FileDetection
    {
        /// <summary>
        /// Largest allowed gap in seconds between the photo's and the video's creation times. The
        /// comparison is inclusive, so a gap of exactly 60 still matches.
        /// </summary>
        private const double MAX_TIME_DIFF_FOR_LIVING_IMAGES = 60; // seconds

        /// <summary>
        /// Blocks on the async lookup. A missing or inaccessible path throws inside Result and is
        /// reported as false; otherwise the file's IsAvailable flag decides.
        /// </summary>
        private static bool FileExists(string filename)
        {
            bool ret = false;

            var task = Windows.Storage.StorageFile.GetFileFromPathAsync(filename);

            try
            {
                var result = task.AsTask().Result;
                if (result != null)
                {
                    ret = result.IsAvailable;
                }
            }
            catch (Exception)
            {
                ret = false;
            }

            return ret;
        }

        /// <summary>
        /// Returns the creation time, not a write time. Lookup failures propagate to the caller,
        /// and AreFileTimesCloseEnough catches them.
        /// </summary>
        private static DateTime FileWriteTime(string filename)
        {
            StorageFile file = StorageFile.GetFileFromPathAsync(filename).AsTask().Result;
            return file.DateCreated.DateTime;
        }

        /// <summary>
        /// Case-insensitive suffix match against the configured list, so "CLIP.MP4" and
        /// "photo.mp4.thm" both count. Null yields false.
        /// </summary>
        public static bool IsVideo(string fileName)
        {
            bool isvideo = false;

            if (fileName != null)
            {
                foreach (string extension in Settings.SupportedVideoFileExtensions)
                {
                    if (fileName.EndsWith(extension, StringComparison.OrdinalIgnoreCase))
                    {
                        isvideo = true;
                        break;
                    }
                }
            }

            return isvideo;
        }

        /// <summary>
        /// Same suffix test as IsVideo but against the image list, so ".JPG" and ".jpeg" both
        /// match.
        /// </summary>
        public static bool IsPhoto(string fileName)
        {
            bool isphoto = false;

            if (fileName != null)
            {
                foreach (string extension in Settings.SupportedImageFileExtensions)
                {
                    if (fileName.EndsWith(extension, StringComparison.OrdinalIgnoreCase))
                    {
                        isphoto = true;
                        break;
                    }
                }
            }

            return isphoto;
        }

        // Determine what type of content to playback
        // Can be static image (if video not supported or living detection not enabled or phone flash flag is set or video not found)
        // Or video (if living image or cinemagraph and video playback is supported etc)
        public static string DecidePlaybackFile(string fileName)
        {
            bool isphoto = false;
            string playbackFile = null;

            isphoto = IsPhoto(fileName);

            if (isphoto)
            {
                bool potentialLivingImageFound = false;

                // Try detecting living image
                if (Settings.EnableLivingImages && !fileName.EndsWith("_Cinemagraph.jpg"))
                {
                    Exif exif = new Exif();
                    exif.Decode(fileName);

                    // Bit 0 of the flash tag tells whether the flash fired
                    if ((exif.Flash & 1u) == 0)
                    {
                        potentialLivingImageFound = true;
                    }
                }
                else if (Settings.EnableCinemagraphs && fileName.EndsWith("_Cinemagraph.jpg"))
                {
                    potentialLivingImageFound = true;
                }

                // If EnableLivingImages and FlashBitOff show a video (if file present otherwise stick to still image)
                if (potentialLivingImageFound && PlatformDetection.Instance.IsVideoPlaybackSupported)
                {
                    // Replaces the last four characters with the video suffix; for example
                    // "WP_001.jpg" becomes "WP_001.mp4.thm".
                    string livingFile = fileName.Substring(0, fileName.Length - ".jpg".Length) + ".mp4.thm";
                    if (FileExists(livingFile))
                    {
                        // Check whether the jpg still matches the video
                        JpegEditDetection.EditDetectionResult result = JpegEditDetection.EditDetectionResult.EditDetectionMarkerNotFound;
                        // If Detect throws, result keeps its initial MarkerNotFound value, so the
                        // timestamp check below still runs.
                        try
                        {
                            result = JpegEditDetection.Detect(fileName);
                        }
                        catch (Exception)
                        {

                        }

                        // Any outcome other than these two leaves playbackFile null, and the code
                        // falls back to the still image.
                        if (result == JpegEditDetection.EditDetectionResult.IdentityConfirmed)
                        {
                            playbackFile = livingFile;
                        }
                        else if (result == JpegEditDetection.EditDetectionResult.EditDetectionMarkerNotFound)
                        {
                            if (AreFileTimesCloseEnough(fileName, livingFile))
                            {
                                playbackFile = livingFile;
                            }
                        }
                    }
                }

                // This is also the fallback when the companion video is absent, rejected or
                // unplayable. A missing photo yields null.
                if (playbackFile == null && FileExists(fileName))
                {
                    playbackFile = fileName;
                }
            }
            else
            {
                bool isvideo = IsVideo(fileName);

                // A video needs all three conditions, or null is returned. Null is also returned
                // for paths that match neither extension list, including a null path.
                if (isvideo && PlatformDetection.Instance.IsVideoPlaybackSupported && FileExists(fileName))
                {
                    playbackFile = fileName;
                }
            }

            return playbackFile;
        }

        // Jpg can't contain modifications when living detection is enabled
        // However, living detection result may not be exact, so compare dates to avoid mixups
        public static bool AreFileTimesCloseEnough(string fileName, string livingFileName)
        {
            // Example: a photo created at 10:00:00 and a video at 10:00:45 differ by 45 s, which
            // is within the limit. Abs makes the order of the two files irrelevant, and any lookup
            // failure yields false.
            bool timesCloseEnough;

            try
            {
                DateTime jpgTime = FileWriteTime(fileName);
                DateTime mp4Time = FileWriteTime(livingFileName);

                double timeDiffInSecs = Math.Abs((mp4Time - jpgTime).TotalSeconds);

                timesCloseEnough = (timeDiffInSecs <= MAX_TIME_DIFF_FOR_LIVING_IMAGES);
            }
            catch
            {
                timesCloseEnough = false;
            }

            return timesCloseEnough;
        }
    }
}
