using System;
using System.Collections.Generic;
using System.Linq;

namespace StoryRendererController
{
    class StoryLineEdit
    {
        public static StoryLine FilterNullElements(StoryLine input)
        {
            // Builds a new StoryLine that holds only the non-null elements. The input is only
            // read, and none of its other properties are copied.
            StoryLine output = new StoryLine();
            if (input.StoryElements != null)
            {
                foreach (StoryElement element in input.StoryElements)
                {
                    if (element != null)
                    {
                        output.StoryElements.Add(element);
                    }
                }
            }
            return output;
        }

        public static void SetTimings(StoryLine storyLine, Double storyDuration)
        {
            // Durations are in seconds. With zero elements nothing is set. One element takes the
            // whole story, and two split 80/20: 10 s gives 8 s and 2 s.
            var storyElements = storyLine.StoryElements;
            int totalNumberOfElements = storyElements.Count;
            int firstElementIndex = 0;
            int lastElementIndex = storyElements.Count - 1;
            double firstElementDurationInSeconds = 3;
            double lastElementDurationInSeconds = 3;
            double shortestElementDurationInSeconds = 1;
            double videoShorteningFactor = 2.5;

            // set a duration for a storyline with just 1 element
            if (totalNumberOfElements == 1)
            {
                storyElements[firstElementIndex].Duration = storyDuration;
                return;
            }
            // set a duration for a storyline with just 2 elements
            else if (totalNumberOfElements == 2)
            {
                storyElements[firstElementIndex].Duration = 0.8 * storyDuration;
                storyElements[lastElementIndex].Duration = 0.2 * storyDuration;
                return;
            }
            // for a very short story, give all elements the same duration
            else if ((totalNumberOfElements >= 3) && (storyDuration <= firstElementDurationInSeconds + shortestElementDurationInSeconds + lastElementDurationInSeconds))
            {
                // With 3 or more elements and at most 7 s (3 + 1 + 3), every element gets equal
                // time. For example, 6 s over 4 elements gives 1.5 s each.
                double elementDurationInSeconds = storyDuration / totalNumberOfElements;
                for (int elementIndex = 0; elementIndex < totalNumberOfElements; elementIndex += 1)
                {
                    if (storyElements[elementIndex] != null)
                    {
                        storyElements[elementIndex].Duration = elementDurationInSeconds;
                    }
                }
                return;
            }
            // set a duration for the first and last element and see that all others are shortened to fit in the story
            else if (totalNumberOfElements >= 3)
            {
                // The first and last elements get a fixed 3 s whatever their type, so only middle
                // videos are counted below.
                storyElements[firstElementIndex].Duration = firstElementDurationInSeconds;
                storyElements[lastElementIndex].Duration = lastElementDurationInSeconds;

                // the remaining duration for the story elements between the first and the last one
                double firstLastDuration = storyDuration - (2 * firstElementDurationInSeconds);
                int firstLastElements = 2;

                // count how many videos we have
                int videoElements = 0;
                for (int elementIndex = 1; elementIndex < (totalNumberOfElements - 1); elementIndex += 1)
                {
                    if (FileDetection.IsVideo(storyElements[elementIndex].FileName))
                    {
                        videoElements += 1;
                    }
                }

                // deduct the first and last element from all story elements
                int totalMidElements = totalNumberOfElements - firstLastElements;
                int totalMidPhotoElements = totalMidElements - videoElements;

                // A video gets 2.5 times a photo's slot. With 14 s left, 2 photos and 2 videos, a
                // photo gets 14 / (2 + 5) = 2 s and a video 5 s.
                double photoDurationInSeconds = 0;
                double videoDurationInSeconds = 0;
                double videoToPhotoRatio = videoShorteningFactor;

                // first attempt to distribute times evenly by taking running videos into account
                // calculate time of the remaining elements to fit into the duration
                // take videos into account first - run them somewhat faster if needed
                photoDurationInSeconds = firstLastDuration / (totalMidPhotoElements + (videoToPhotoRatio * videoElements));
                videoDurationInSeconds = videoToPhotoRatio * photoDurationInSeconds;

                // see that the shorter clips are long enough but that the video are not too fast
                // if the videos get very fast, or the photos very short, instead just shorten all clips
                if (videoElements > 0)
                {
                    // When a slot falls under 1 s, the ratio is recomputed so each photo gets
                    // exactly 1 s and the videos share the rest. For example, with 5 s left, 3
                    // photos and 1 video, the ratio is (5 - 3) / 1 = 2, so a photo gets 1 s and
                    // the video 2 s.
                    if ((photoDurationInSeconds < shortestElementDurationInSeconds) || (videoDurationInSeconds < shortestElementDurationInSeconds))
                    {
                        videoToPhotoRatio = (firstLastDuration - (shortestElementDurationInSeconds * totalMidPhotoElements)) / (shortestElementDurationInSeconds * videoElements);
                        photoDurationInSeconds = firstLastDuration / (totalMidPhotoElements + (videoToPhotoRatio * videoElements));
                        videoDurationInSeconds = videoToPhotoRatio * photoDurationInSeconds;
                    }
                }

                // do all elements at the same speed instead
                if ((photoDurationInSeconds < shortestElementDurationInSeconds) || (videoDurationInSeconds < shortestElementDurationInSeconds))
                {
                    // After the recompute a photo is always 1 s, so this case is reached only when
                    // less than 1 s per middle element remains. Then every middle element gets an
                    // equal share.
                    photoDurationInSeconds = firstLastDuration / totalMidElements;
                    videoDurationInSeconds = firstLastDuration / totalMidElements;
                }

                for (int elementIndex = 1; elementIndex < (totalNumberOfElements - 1); elementIndex += 1)
                {
                    if (FileDetection.IsVideo(storyElements[elementIndex].FileName))
                    {
                        storyElements[elementIndex].Duration = videoDurationInSeconds;
                    }
                    else
                    {
                        storyElements[elementIndex].Duration = photoDurationInSeconds;
                    }
                }
            }
        }

        public static void SetOverlays(StoryLine storyLine)
        {
            // Clears every overlay and sorts StoryElements by time in place, so the caller's list
            // is reordered. It then marks the start, end and the dated or captioned middle
            // elements.
            var storyElements = storyLine.StoryElements;
            foreach (StoryElement element in storyElements)
            {
                element.mOverlayType = StoryElement.OverlayTypeEnum.None;
                element.ShowDate = false;
            }
            // Sorting must come first, because the date range, the first and last overlays and the
            // date pick all rely on time order.
            storyElements.Sort((x, y) => x.DateTime.CompareTo(y.DateTime));

            // create date range string
            if (storyElements.Count > 0)
            {
                DateTime dateFirst = storyElements[0].DateTime.Date;
                DateTime dateLast = storyElements[storyElements.Count - 1].DateTime.Date;

                // One day gives a single short date. Several days give "first - last" in the
                // current culture's short date pattern.
                String dateRangeString = dateFirst.ToString(System.Globalization.DateTimeFormatInfo.CurrentInfo.ShortDatePattern);
                if (dateLast != dateFirst)
                {
                    dateRangeString += " - " + dateLast.ToString(System.Globalization.DateTimeFormatInfo.CurrentInfo.ShortDatePattern);
                }

                storyLine.DateRangeString = dateRangeString;
            }

            // count how many elements per day
            Dictionary<DateTime, int> itemsPerDay = new Dictionary<DateTime, int>();
            foreach (StoryElement element in storyElements)
            {
                DateTime currentDate = element.DateTime.Date;
                if (itemsPerDay.ContainsKey(currentDate))
                {
                    itemsPerDay[currentDate] = itemsPerDay[currentDate] + 1;
                }
                else
                {
                    itemsPerDay.Add(currentDate, 1);
                }
            }

            int totalItemCount = storyElements.Count;
            int maxItems = 0;
            DateTime maxItemsOnDay = new DateTime();

            // On a tie, the first day the dictionary enumerates wins. With no elements,
            // maxItemsOnDay keeps DateTime's default and matches nothing.
            foreach (var dayItem in itemsPerDay)
            {
                if (dayItem.Value > maxItems)
                {
                    maxItemsOnDay = dayItem.Key;
                    maxItems = dayItem.Value;
                }
            }

            // display long date on day with highest number of assets
            for (int elementIndex = 1; elementIndex < (totalItemCount - 1); elementIndex += 1)
            {
                // Only the earliest middle element on that day shows the date, because the first
                // and last elements get the start and end overlays. If the busiest day holds only
                // those two, no date is shown.
                if (storyElements[elementIndex].DateTime.Date == maxItemsOnDay)
                {
                    storyElements[elementIndex].ShowDate = true;
                    break;
                }
            }

            for (int elementIndex = 1; elementIndex < (totalItemCount - 1); elementIndex += 1)
            {
                // A middle element gets the default overlay when it has a non-empty caption or was
                // picked to show the date.
                if (((storyElements[elementIndex].CaptionString != null) && (storyElements[elementIndex].CaptionString.Length > 0)) ||
                    (storyElements[elementIndex].ShowDate))
                {
                    storyElements[elementIndex].mOverlayType = StoryElement.OverlayTypeEnum.Default;
                }
            }
            if (totalItemCount >= 1)
            {
                // End is set before start, so a single-element story ends up with the start
                // overlay.
                storyElements[totalItemCount - 1].mOverlayType = StoryElement.OverlayTypeEnum.EndOfTheStory;
                storyElements[0].mOverlayType = StoryElement.OverlayTypeEnum.StartOfTheStory;
            }
        }
    }
}
