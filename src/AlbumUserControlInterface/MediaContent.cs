using System;
using System.Threading.Tasks;

namespace AlbumUserControlInterface
{
    /// <summary>
    /// The album shown by the control: implemented by the control's caller.
    /// </summary>
    public interface IMediaContentList
    {
        Task<int> CountAsync();

        Task<IMediaContentItem> GetAtAsync(int index);
    }

    /// <summary>
    /// One photo or video of the album.
    /// </summary>
    public interface IMediaContentItem
    {
        string CaptionText { get; }

        DateTimeOffset CaptureTime { get; }

        bool CaptionEditingAllowed { get; }

        bool ShowPlayButton { get; }

        DominantColor DominantColor { get; }

        IMediaContentSource GetSource();
    }

    /// <summary>
    /// Where an item's media comes from.
    /// </summary>
    public interface IMediaContentSource
    {
        string Uri { get; }

        string MimeType { get; }
    }

    /// <summary>
    /// The part of the current item that the renderer shows.
    /// </summary>
    public interface IRegionOfInterest
    {
    }

    /// <summary>
    /// Value type holding the item's dominant colour. This and ColorRGB are both structs, so every
    /// copy is independent.
    /// </summary>
    public struct DominantColor
    {
        public ColorRGB RGB;
    }

    public struct ColorRGB
    {
        /// <summary>
        /// Each channel is a single byte, so values run from 0 to 255, and there is no alpha
        /// channel.
        /// </summary>
        public byte R;
        public byte G;
        public byte B;
    }
}
