/*
 * Produces a text overlay bitmap for one story element. RenderTextIntoBitmap picks a XAML template
 * by overlay type, collects the text for each named TextBlock, and parses the template.
 * FixImageSources then rewrites and preloads the image URIs, after which the texts are filled in
 * and the root is laid out at 320 by 180. The root is briefly hosted in the supplied container so
 * RenderTargetBitmap can draw it scaled to the requested height. The container's children are
 * cleared before and after rendering, and the pixel bytes are packed into ints for the returned
 * Bitmap.
 */
using StoryRendererComponent;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using Windows.Graphics.Display;
using Windows.Storage;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Media.Imaging;
using Windows.UI.Xaml.Resources;
using Windows.UI.Xaml.Markup;
using Windows.UI.Xaml;
using StoryRendererController;

namespace StoryRendererController
{
    class OverlayRendering
    {
        const string templateNameDefault = "ms-appx:///StoryRendererController/Assets/OverlayTemplates/Default.xaml";
        const string templateNameStart = "ms-appx:///StoryRendererController/Assets/OverlayTemplates/Start.xaml";
        const string templateNameEnding = "ms-appx:///StoryRendererController/Assets/OverlayTemplates/Ending.xaml";

        public static async Task<Bitmap> RenderTextIntoBitmap(
            StoryLine storyLine,
            StoryElement storyElement,
            int width,
            int height,
            Grid overlayContainer)
        {
            // Maps a TextBlock name in the template to its text. A null value blanks the block,
            // and names absent from the template are ignored.
            Dictionary<string, string> templateAssignments = new Dictionary<string, string>();
            string templateName = null;

            Grid overlayRoot = null;

            switch (storyElement.mOverlayType)
            {
                case StoryElement.OverlayTypeEnum.Default:
                    // With a date, the month is the culture's abbreviated name upper-cased and the
                    // day has no padding; for example, 5 March gives "MAR" and "5" in English
                    // cultures.
                    if (storyElement.ShowDate)
                    {
                        var date = storyElement.DateTime;

                        String month = date.ToString("MMM").ToUpper();
                        String day = date.Day.ToString();
                        templateAssignments.Add("Text_Month", month);
                        templateAssignments.Add("Text_Day", day);

                        // Use location text as caption if there's no description text and location available
                        if (storyElement.CaptionString != null)
                        {
                            templateAssignments.Add("Text_Caption", storyElement.CaptionString);
                        }
                        else if (storyElement.LocationString != null)
                        {
                            templateAssignments.Add("Text_Caption", storyElement.LocationString);
                        }
                        else
                        {
                            templateAssignments.Add("Text_Caption", null);
                        }
                    }
                    else
                    {
                        // Without a date the month and day blocks are cleared, and the caption is
                        // used as is with no location fallback.
                        templateAssignments.Add("Text_Month", null);
                        templateAssignments.Add("Text_Day", null);
                        templateAssignments.Add("Text_Caption", storyElement.CaptionString);
                    }

                    templateName = templateNameDefault;
                    break;

                case StoryElement.OverlayTypeEnum.StartOfTheStory:
                    templateAssignments.Add("Text_Title", storyLine.NameString);
                    templateAssignments.Add("Text_Location", storyLine.LocationString);

                    templateName = templateNameStart;
                    break;

                case StoryElement.OverlayTypeEnum.EndOfTheStory:
                    // A fixed label prefix is joined to the story line's date range text.
                    templateAssignments.Add("Text_DateRange", "Lumia Storyteller " + storyLine.DateRangeString);

                    templateName = templateNameEnding;
                    break;

                // Any other overlay type produces no bitmap.
                default:
                    return null;
            }

            if (templateName == null)
            {
                return null;
            }


            // Load the XAML
            StorageFile overlayFile = await StorageFile.GetFileFromApplicationUriAsync(new Uri(templateName));
            using (StreamReader sr = new StreamReader(await overlayFile.OpenStreamForReadAsync()))
            {
                // The template text is parsed in one piece, and its root element is expected to be
                // a Grid.
                overlayRoot = XamlReader.Load(
                    sr.ReadToEnd()) as Grid;
            }

            // Awaited before the texts and layout are applied, so the template's images are
            // already loaded when the bitmap is taken.
            await FixImageSources(overlayRoot);


            foreach (var item in templateAssignments)
            {
                if (item.Key != null)
                {
                    TextBlock target = overlayRoot.FindName(item.Key) as TextBlock;
                    if (target != null)
                    {
                        if (item.Value != null)
                        {
                            target.Text = item.Value;
                        }
                        else
                        {
                            target.Text = "";
                        }
                    }
                }
            }

            // Size the container
            overlayRoot.Width = 1280;
            overlayRoot.Height = 720;
            overlayRoot.Width = 320;
            overlayRoot.Height = 180;
            // The layout size is fixed at 320 by 180; the requested height only scales the render
            // below.
            overlayRoot.Arrange(new Windows.Foundation.Rect(0, 0, overlayRoot.Width, overlayRoot.Height));
            overlayRoot.Measure(new Windows.Foundation.Size(overlayRoot.Width, overlayRoot.Height));
            overlayRoot.UpdateLayout();
            overlayRoot.Arrange(new Windows.Foundation.Rect(0, 0, overlayRoot.Width, overlayRoot.Height));
            overlayRoot.UpdateLayout();

            // Render into bitmap
            // Also scale to overlay target scale factor
            overlayContainer.Children.Clear();
            // RenderTargetBitmap draws elements that are in the visual tree. The root is therefore
            // placed in the container only for the render and removed right after, which leaves
            // the container empty.
            overlayContainer.Children.Add(overlayRoot);

            RenderTargetBitmap rtb = new RenderTargetBitmap();
            // The height is divided as a double: a requested 720 gives 720 / 180 = 4, so the
            // render is 1280 by 720 pixels.
            double scaleFactor = height / overlayRoot.Height;
            await rtb.RenderAsync(overlayRoot, (int)(overlayRoot.Width * scaleFactor), (int)(overlayRoot.Height * scaleFactor));

            overlayContainer.Children.Clear();

            // Extract pixels

            Windows.Storage.Streams.IBuffer buffer = await rtb.GetPixelsAsync();
            Stream srcStr = buffer.AsStream();
            // The returned Bitmap uses the sizes the rendered bitmap reports rather than the
            // values passed to RenderAsync.
            uint srcW = (uint)rtb.PixelWidth, srcH = (uint)rtb.PixelHeight;
            int[] pixels = new int[srcW * srcH];
            // GetPixelsAsync yields four bytes per pixel. The copy runs on a thread-pool thread
            // and packs each group of four bytes into one int; for example, 1280 by 720 means
            // 3,686,400 bytes become 921,600 ints.
            await Task.Run(() => 
            {
                byte[] readBytes = new byte[4 * srcW * srcH];
                srcStr.Read(readBytes, 0, 4 * (int)srcW * (int)srcH);

                Buffer.BlockCopy(readBytes, 0, pixels, 0, readBytes.Length);
            });

            return new Bitmap(pixels, (int)srcW, (int)srcH);
        }

        private static async Task FixImageSources(UIElement element)
        {
            Panel panel = element as Panel;
            if (panel != null)
            {
                foreach (var child in panel.Children)
                {
                    await FixImageSources(child);
                }
                return;
            }

            Image image = element as Image;
            if (image != null)
            {
                BitmapImage bmpImage = image.Source as BitmapImage;
                if (bmpImage != null)
                {
                    string sourceName = bmpImage.UriSource.ToString();

                    string targetName = sourceName;
                    if (targetName.StartsWith("ms-resource:/Files"))
                    {
                        targetName = sourceName.Replace("ms-resource:/Files", "ms-appx://");
                    }
                    else if (targetName.StartsWith("ms-appx:/") && !targetName.StartsWith("ms-appx://"))
                    {
                        targetName = sourceName.Replace("ms-appx:/", "ms-appx://");
                    }

                    try
                    {
                        bmpImage.UriSource = new Uri(targetName);

                        // Access file to ensure failures get notified and the image as a result is set properly
                        StorageFile imageStorageFile = await StorageFile.GetFileFromApplicationUriAsync(new Uri(targetName));
                        using (Stream imageStream = await imageStorageFile.OpenStreamForReadAsync())
                        {
                            await bmpImage.SetSourceAsync(imageStream.AsRandomAccessStream());
                        }
                    }
                    catch (Exception)
                    {
                        // Failures are only logged. The image keeps the rewritten UriSource, and
                        // the overlay still renders.
                        Debug.WriteLine("Failed to load picture resource");
                    }
                }
            }
        }
    }
}
