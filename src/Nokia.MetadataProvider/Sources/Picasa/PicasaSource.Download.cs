/*
 * Resolves one Picasa entry to a Media object through CreateMediaFromSource; the child listing
 * uses it as the enumerator's CurrentAsyncGetter.
 */
using System;
using System.Threading.Tasks;
using Nokia.MetadataProvider.Metadata;
using Nokia.MetadataProvider.Sources.Picasa.API;

namespace Nokia.MetadataProvider.Sources.Picasa
{
    internal partial class PicasaSource
    {
        private async Task<Media> GetMediaAsync(PicasaEntry item)
        {
            return await this.CreateMediaFromSource(item);
        }
    }
}
