/*
 * Holds a whole story: its ordered elements plus the output video, audio track, length, name,
 * location and date range, most of them marked for data contract serialization. Editing helpers
 * fill the list, sort it by time, and set DateRangeString along with each element's duration and
 * overlay.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace StoryRendererController
{
    public class StoryLine
    {
        public StoryLine()
        {

        }

        public List<StoryElement> StoryElements
        {
            get
            {
                return m_storyElements;
            }
        }

        [DataMember]
        public String StoryVideoFileName
        {
            get;
            set;
        }
        [DataMember]
        public String AudioTrackFileName
        {
            get;
            set;
        }
        // the story length - in seconds
        [DataMember]
        public Double DurationInSeconds
        {
            get;
            set;
        }
        [DataMember]
        public String NameString
        {
            get;
            set;
        }
        [DataMember]
        public String LocationString
        {
            get;
            set;
        }
        [DataMember]
        public String DateRangeString
        {
            get;
            set;
        }
        /// <summary>
        /// Created with each instance and never replaced, so StoryElements is never null.
        /// </summary>
        private List<StoryElement> m_storyElements = new List<StoryElement>();
    }
}
