/*
 * Lists image and NPO file extensions, each with its dotted suffix text in a Description
 * attribute.
 */
using System.ComponentModel;

namespace Nokia.MetadataProvider.Common
{
    internal enum FileExtension
    {
        [Description(".gif")]
        GIF,
        [Description(".jpg")]
        JPG,
        [Description(".jpeg")]
        JPEG,
        [Description(".npo")]
        NPO
    }
}
