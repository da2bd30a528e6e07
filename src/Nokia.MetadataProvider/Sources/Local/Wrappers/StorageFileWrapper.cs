/*
 * Adapts a Windows Runtime StorageFile to the IFile interface, passing name, path, creation date
 * and deletion straight to the wrapped file. Media kind is judged from the file's content type,
 * and the info getters await the native basic, image or video properties and return them in
 * matching wrapper types.
 */
using System;
using System.Threading.Tasks;
using Nokia.MetadataProvider.Common;
using Nokia.MetadataProvider.Extensions;
using Nokia.MetadataProvider.Sources.Local.Wrappers.Interfaces;
using Windows.Storage;
using Windows.Storage.FileProperties;

namespace Nokia.MetadataProvider.Sources.Local.Wrappers
{
	internal class StorageFileWrapper : IFile
	{
		private const string ImageType = "image";
		private const string VideoType = "video";

		public DateTime DateCreated
		{
			// DateTimeOffset.DateTime drops the offset and keeps the recorded clock time.
			get { return this.InnerFile.DateCreated.DateTime; }
		}

		public string DisplayName
		{
			get { return this.InnerFile.DisplayName; }
		}

		public StorageFile InnerFile { get; private set; }

		public bool IsImage
		{
			// Matches by prefix of the trimmed content type, so "image/jpeg" counts as an image
			// and "video/mp4" does not.
			get { return this.InnerFile.ContentType.Trim().StartsWithIgnoreCase(ImageType); }
		}

		public bool IsVideo
		{
			get { return this.InnerFile.ContentType.Trim().StartsWithIgnoreCase(VideoType); }
		}

		public string Name
		{
			get { return this.InnerFile.Name; }
		}

		public string Path
		{
			get { return this.InnerFile.Path; }
		}

		public StorageFileWrapper(StorageFile file)
		{
			// The check runs before assignment, so InnerFile only ever holds the argument that
			// passed it.
			Ensure.IsNotNull("file", file);

			this.InnerFile = file;
		}

		public async Task DeleteAsync()
		{
			await this.InnerFile.DeleteAsync();
		}

		public async Task<IBasicInfo> GetBasicInfoAsync()
		{
			BasicProperties nativeBasicInfo = await this.InnerFile.GetBasicPropertiesAsync();

			return new BasicPropertiesWrapper(nativeBasicInfo);
		}

		public async Task<IImageInfo> GetImageInfoAsync()
		{
			ImageProperties nativeImage = await this.InnerFile.Properties.GetImagePropertiesAsync();

			return new ImagePropertiesWrapper(nativeImage);
		}

		public async Task<IVideoInfo> GetVideoInfoAsync()
		{
			VideoProperties nativeVideo = await this.InnerFile.Properties.GetVideoPropertiesAsync();

			return new VideoPropertiesWrapper(nativeVideo);
		}
	}
}
