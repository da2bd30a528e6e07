/*
 * Represents one entry of a story: a photo or video file with its preview, capture time, caption,
 * location, display duration, date flag, overlay kind and media type, all marked for data contract
 * serialization. The constructor is private, so instances come only from Create, which resolves
 * the media type and the preview fallback. Duration, date flag and overlay are filled in later by
 * the story line timing and overlay steps.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;

namespace StoryRendererController
{
    [DataContractAttribute]
    public class StoryElement
    {
        // Create one story element from a photo or video file. If no usable file name is given, the preview file is used as a photo.
        // An explicit type can be supplied; otherwise the type is detected from the file name.
        public static StoryElement Create(string fileName, string previewFileName, ElementTypeEnum type = ElementTypeEnum.Empty)
        {
            // Stays null when there is neither a non-empty file name nor a preview, so callers can
            // get null back.
            StoryElement element = null;

            // create storyline entry
            if ((fileName != null) && (fileName.Length > 0))
            {
                // only look at photos/videos if type was not explicitly supplied
                if (type == ElementTypeEnum.Empty)
                {
                    // A name that is neither a photo nor a video leaves the type Empty, and the
                    // element is still created.
                    if (FileDetection.IsPhoto(fileName))
                    {
                        type = ElementTypeEnum.Photo;
                    }
                    else if (FileDetection.IsVideo(fileName))
                    {
                        type = ElementTypeEnum.Video;
                    }
                }

                element = new StoryElement(fileName, type);
            }

            // The fallback runs only for a null or empty file name; an empty preview string still
            // produces an element.
            if ((element == null) && (previewFileName != null))
            {
                element = new StoryElement(previewFileName, StoryElement.ElementTypeEnum.Photo);
            }
            
            if (element != null)
            {
                // In the fallback case the preview name is the same as FileName.
                element.PreviewFileName = previewFileName;
            }

            return element;
        }
        
        public enum ElementTypeEnum { Empty, Photo, Video };

        private StoryElement(string fileName, ElementTypeEnum elementType)
        {
            FileName = fileName;
            ElementType = elementType;
        }

        [DataMember]
        public string FileName
        {
            get;
            private set;
        }

        [DataMember]
        public string PreviewFileName
        {
            get;
            private set;
        }

        [DataMember]
        public DateTime DateTime
        {
            get;
            set;
        }

        [DataMember]
        public String CaptionString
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
        public Double Duration
        {
            // Seconds; SetTimings assigns it, for example 80% of the story to the first of two
            // elements.
            get;
            set;
        }

        [DataMember]
        public bool ShowDate
        {
            get;
            set;
        }

        public enum OverlayTypeEnum { None, Default, StartOfTheStory, EndOfTheStory };

        [DataMember]
        public OverlayTypeEnum mOverlayType 
        { 
            get; set; 
        }
        
        [DataMember]
        public ElementTypeEnum ElementType
        {
            get;
            set;
        }
    }
}
