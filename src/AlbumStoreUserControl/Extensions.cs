/*
 * Converts the platform's display orientation into the Orientation type from AlbumStoreComp.
 */
using AlbumStoreComp;
using Windows.Graphics.Display;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Media.Imaging;
using Windows.Storage;

namespace AlbumStoreUserControl
{
    public static class Extensions
    {
        /// <summary>
        /// Each of the five listed values maps to its counterpart. Any other value falls to the
        /// default case and returns Unknown, including a combination of DisplayOrientations flags
        /// such as Portrait | Landscape.
        /// </summary>
        public static Orientation AlbumStoreCompOrientation(this DisplayOrientations displayOrientation)
        {
            Orientation orientation = Orientation.Unknown;
            switch (displayOrientation)
            {
                case DisplayOrientations.None:
                    orientation = Orientation.Unknown;
                    break;
                case DisplayOrientations.Portrait:
                    orientation = Orientation.NormalPortrait;
                    break;
                case DisplayOrientations.PortraitFlipped:
                    orientation = Orientation.UpsideDownPortrait;
                    break;
                case DisplayOrientations.Landscape:
                    orientation = Orientation.NormalLandscape;
                    break;
                case DisplayOrientations.LandscapeFlipped:
                    orientation = Orientation.UpsideDownLandscape;
                    break;
                default:
                    break;
            }
            return orientation;
        }
    }
}
