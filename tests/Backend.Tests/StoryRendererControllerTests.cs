/*
 * Unit tests for the story renderer's element creation, timing, overlay and playback-file rules,
 * and for the Exif flash reader. Each test instance gets its own temporary folder, which Dispose
 * deletes recursively. WriteFile places inputs in that folder, and TestJpeg supplies the JPEG
 * bytes, some of them stamped through JpegEditDetection.AddEditDetectionCode. Story builds a
 * StoryLine from file names alone, so element types come from the extensions. Timing tests check
 * the fixed lengths at both ends and how photos and videos share the middle. The overlay test
 * checks sort order and marking, and that a second arrangement replaces the first.
 */
using System;
using System.IO;
using System.Linq;
using ExifTagReader;
using Lumia.JpegEditDetectionLibrary;
using StoryRendererController;
using Xunit;
using ElementType = StoryRendererController.StoryElement.ElementTypeEnum;
using OverlayType = StoryRendererController.StoryElement.OverlayTypeEnum;

namespace Backend.Tests
{
    public class StoryRendererControllerTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test writes into a fresh folder and
        /// file names can repeat across tests.
        /// </summary>
        private readonly string m_folder = Directory.CreateTempSubdirectory().FullName;

        public void Dispose()
        {
            Directory.Delete(m_folder, true);
        }

        private string WriteFile(string name, byte[] content)
        {
            string path = Path.Combine(m_folder, name);
            File.WriteAllBytes(path, content);
            return path;
        }

        /// <summary>
        /// Passing null as the preview makes Create decide each type from the file name only.
        /// </summary>
        private static StoryLine Story(params string[] fileNames)
        {
            var story = new StoryLine();
            story.StoryElements.AddRange(fileNames.Select(f => StoryElement.Create(f, null)));
            return story;
        }

        [Fact]
        public void CreateDetectsTheTypeAndFallsBackToThePreview()
        {
            // Extension matching ignores case, and a .mp4.thm name still counts as video. An
            // unknown extension such as .gif gives Empty, and a type passed explicitly overrides
            // the extension.
            Assert.Equal(ElementType.Photo, StoryElement.Create("a.JPG", "p.jpg").ElementType);
            Assert.Equal(ElementType.Video, StoryElement.Create("a.mp4.thm", null).ElementType);
            Assert.Equal(ElementType.Empty, StoryElement.Create("a.gif", null).ElementType);
            Assert.Equal(ElementType.Video, StoryElement.Create("a.jpg", null, ElementType.Video).ElementType);

            // With an empty file name, the preview takes its place and sets the type. With neither
            // name, Create returns null.
            StoryElement preview = StoryElement.Create("", "p.png");
            Assert.Equal(("p.png", ElementType.Photo, "p.png"), (preview.FileName, preview.ElementType, preview.PreviewFileName));
            Assert.Null(StoryElement.Create(null, null));
        }

        [Fact]
        public void FilterNullElementsKeepsTheOthersInOrder()
        {
            var story = Story("a.jpg", "b.jpg");
            story.StoryElements.Insert(1, null);

            Assert.Equal(new[] { "a.jpg", "b.jpg" }, StoryLineEdit.FilterNullElements(story).StoryElements.Select(e => e.FileName));
        }

        [Fact]
        public void SetTimingsForOneAndTwoElements()
        {
            var one = Story("a.jpg");
            StoryLineEdit.SetTimings(one, 10);
            Assert.Equal(10, one.StoryElements[0].Duration);

            // With two elements, the first gets 8 and the last gets 2 of the 10 seconds.
            var two = Story("a.jpg", "b.mp4");
            StoryLineEdit.SetTimings(two, 10);
            Assert.Equal(new[] { 8.0, 2.0 }, two.StoryElements.Select(e => e.Duration));
        }

        [Fact]
        public void SetTimingsGivesFirstAndLastThreeSecondsAndVideosLongerThanPhotos()
        {
            var story = Story("a.jpg", "b.jpg", "c.mp4", "d.jpg", "e.jpg");
            // Worked: 20 seconds less 3 for each end leaves 14 for the middle. With each photo at
            // x and the video at 2.5x, 4.5x = 14, so each photo gets about 3.11 seconds and the
            // video about 7.78.
            StoryLineEdit.SetTimings(story, 20);

            double[] d = story.StoryElements.Select(e => e.Duration).ToArray();
            Assert.Equal(3, d[0]);
            Assert.Equal(3, d[4]);
            Assert.Equal(d[1], d[3]);
            Assert.Equal(2.5, d[2] / d[1], 6);
            Assert.Equal(20, d.Sum(), 6);

            // photos would get under a second: they get one, the video the rest
            var crowded = Story("a.jpg", "1.jpg", "2.jpg", "3.jpg", "4.jpg", "5.jpg", "6.jpg", "v.wmv", "z.jpg");
            // Here 14 less the two 3-second ends leaves 8 for six photos and one video. Solving
            // 8.5x = 8 would give each photo about 0.94, so each photo takes 1 second and the
            // video the remaining 8 - 6 = 2.
            StoryLineEdit.SetTimings(crowded, 14);
            Assert.Equal(1, crowded.StoryElements[1].Duration, 6);
            Assert.Equal(2, crowded.StoryElements[7].Duration, 6);
        }

        [Fact]
        public void SetTimingsSharesEquallyWhenTheStoryIsShortOrCrowded()
        {
            var shortStory = Story("a.jpg", "b.mp4", "c.jpg");
            // Six seconds can't hold two 3-second ends plus a middle, so all three elements get an
            // equal 2 seconds, the video included.
            StoryLineEdit.SetTimings(shortStory, 6);
            Assert.All(shortStory.StoryElements, e => Assert.Equal(2, e.Duration));

            var crowded = Story(Enumerable.Range(0, 12).Select(i => i + ".jpg").ToArray());
            // Each of the ten middle photos gets 0.8, which is 8 seconds split ten ways, as
            // remains if the two ends keep 3 seconds each. Unlike the crowded case above, with no
            // video in the story the middle photos go below one second.
            StoryLineEdit.SetTimings(crowded, 14);
            Assert.All(crowded.StoryElements.Skip(1).Take(10), e => Assert.Equal(0.8, e.Duration, 6));
        }

        [Fact]
        public void SetOverlaysSortsMarksStartAndEndAndDatesTheBusiestDay()
        {
            var story = Story("end.jpg", "busy1.jpg", "captioned.jpg", "busy2.jpg", "plain.jpg", "start.jpg");
            DateTime day = new DateTime(2014, 5, 3, 12, 0, 0);
            // Start, busy1 and busy2 fall on one day at 12:00, 13:00 and 14:00, making it the
            // busiest day. The other dates are one, two and nine days later.
            DateTime[] dates = { day.AddDays(9), day.AddHours(1), day.AddDays(1), day.AddHours(2), day.AddDays(2), day };
            for (int i = 0; i < dates.Length; i++)
            {
                story.StoryElements[i].DateTime = dates[i];
            }
            story.StoryElements[2].CaptionString = "Beach";

            StoryLineEdit.SetOverlays(story);

            var byName = story.StoryElements.ToDictionary(e => e.FileName);
            // Elements come back sorted by DateTime, earliest first, not in the order they were
            // added.
            Assert.Equal(new[] { "start.jpg", "busy1.jpg", "busy2.jpg", "captioned.jpg", "plain.jpg", "end.jpg" }, story.StoryElements.Select(e => e.FileName));
            Assert.Equal(OverlayType.StartOfTheStory, byName["start.jpg"].mOverlayType);
            Assert.Equal(OverlayType.EndOfTheStory, byName["end.jpg"].mOverlayType);
            // The busiest day's first photo carries the start-of-story overlay, so the date goes
            // on the next one, busy1, with a Default overlay, while busy2 gets neither.
            Assert.True(byName["busy1.jpg"].ShowDate);
            Assert.Equal(OverlayType.Default, byName["busy1.jpg"].mOverlayType);
            Assert.False(byName["busy2.jpg"].ShowDate);
            Assert.Equal(OverlayType.None, byName["busy2.jpg"].mOverlayType);
            // A caption alone earns the Default overlay, on a day that holds only this photo.
            Assert.Equal(OverlayType.Default, byName["captioned.jpg"].mOverlayType);
            Assert.Equal(OverlayType.None, byName["plain.jpg"].mOverlayType);
            string pattern = System.Globalization.DateTimeFormatInfo.CurrentInfo.ShortDatePattern;
            // DateRangeString joins the earliest and latest dates, each in the current culture's
            // short date pattern, with " - ".
            Assert.Equal(day.ToString(pattern) + " - " + day.AddDays(9).ToString(pattern), story.DateRangeString);

            // arranged again with an earlier and a later photo: the earlier arrangement's overlays are gone
            story.StoryElements.Add(StoryElement.Create("earlier.jpg", null));
            story.StoryElements[^1].DateTime = day.AddDays(-1);
            story.StoryElements.Add(StoryElement.Create("later.jpg", null));
            story.StoryElements[^1].DateTime = day.AddDays(10);
            // After re-sorting, earlier.jpg takes the start and later.jpg the end, so end.jpg
            // drops to None. Start.jpg, now second, carries the busiest day's date with a Default
            // overlay, and busy1 loses both.
            StoryLineEdit.SetOverlays(story);
            Assert.Equal(new[] { OverlayType.StartOfTheStory, OverlayType.Default, OverlayType.None, OverlayType.None, OverlayType.Default, OverlayType.None, OverlayType.None, OverlayType.EndOfTheStory },
                story.StoryElements.Select(e => e.mOverlayType));
            Assert.Equal(new[] { "start.jpg" }, story.StoryElements.Where(e => e.ShowDate).Select(e => e.FileName));
        }

        [Fact]
        public void DecidePlaybackFileChoosesTheLivingImageOnlyForAnUnchangedPhotoWithoutFlash()
        {
            // The photo is stamped with the default action and has flash value 0x10, which these
            // tests treat as no flash. With a companion .mp4.thm beside it, the companion is the
            // playback file.
            string living = WriteFile("living.jpg", JpegEditDetection.AddEditDetectionCode(TestJpeg.Build(flash: 0x10)));
            string livingVideo = WriteFile("living.mp4.thm", new byte[] { 0 });
            Assert.Equal(livingVideo, FileDetection.DecidePlaybackFile(living));

            // unstamped, so uncertain: the file times decide
            string unstamped = WriteFile("unstamped.jpg", TestJpeg.Build());
            // The companion is written after the photo, and here it is the file returned.
            string unstampedVideo = WriteFile("unstamped.mp4.thm", new byte[] { 0 });
            Assert.Equal(unstampedVideo, FileDetection.DecidePlaybackFile(unstamped));

            // An edited stamp keeps the photo even when a companion exists.
            string edited = WriteFile("edited.jpg", JpegEditDetection.AddEditDetectionCode(TestJpeg.Build(), ActionCodes.Edited));
            WriteFile("edited.mp4.thm", new byte[] { 0 });
            Assert.Equal(edited, FileDetection.DecidePlaybackFile(edited));

            string flash = WriteFile("flash.jpg", JpegEditDetection.AddEditDetectionCode(TestJpeg.Build(flash: 0x19)));
            WriteFile("flash.mp4.thm", new byte[] { 0 });
            Assert.Equal(flash, FileDetection.DecidePlaybackFile(flash));

            // Without a companion file, the stamped photo itself is returned.
            string still = WriteFile("still.jpg", JpegEditDetection.AddEditDetectionCode(TestJpeg.Build()));
            Assert.Equal(still, FileDetection.DecidePlaybackFile(still));
        }

        [Fact]
        public void DecidePlaybackFileForCinemagraphsVideosAndMissingFiles()
        {
            // The _Cinemagraph name decides the outcome: the companion wins, even though the JPEG
            // has no stamp and carries the flash value that keeps flash.jpg above a photo.
            string cinemagraph = WriteFile("x_Cinemagraph.jpg", TestJpeg.Build(flash: 0x19));
            string cinemagraphVideo = WriteFile("x_Cinemagraph.mp4.thm", new byte[] { 0 });
            Assert.Equal(cinemagraphVideo, FileDetection.DecidePlaybackFile(cinemagraph));

            string video = WriteFile("v.mp4", new byte[] { 0 });
            Assert.Equal(video, FileDetection.DecidePlaybackFile(video));

            // Missing files give null whatever their extension, and so does an existing file of an
            // unsupported type.
            Assert.Null(FileDetection.DecidePlaybackFile(Path.Combine(m_folder, "missing.jpg")));
            Assert.Null(FileDetection.DecidePlaybackFile(Path.Combine(m_folder, "missing.mp4")));
            Assert.Null(FileDetection.DecidePlaybackFile(WriteFile("notes.txt", new byte[] { 0 })));
        }

        [Fact]
        public void ExifReadsTheFlashTagOrZero()
        {
            // One Exif instance decodes all three files, so Flash must reset on each Decode
            // instead of keeping the earlier 0x19.
            var exif = new Exif();

            exif.Decode(WriteFile("flash.jpg", TestJpeg.Build(flash: 0x19)));
            Assert.Equal(0x19u, exif.Flash);

            exif.Decode(WriteFile("none.jpg", TestJpeg.Build()));
            Assert.Equal(0u, exif.Flash);

            // Three bytes that aren't a JPEG must leave Flash at 0 rather than throw.
            exif.Decode(WriteFile("bad.jpg", new byte[] { 1, 2, 3 }));
            Assert.Equal(0u, exif.Flash);
        }
    }
}
