/*
 * Implements a login-requiring Picasa metadata source whose constructor wires an API client, a
 * credential store and entry mappers. InitializeAsync attempts a silent login from stored
 * credentials, and LoginUIAsync performs a full API login that saves new credentials. Both login
 * paths set the shared token, account ID, name and availability, and LogoutAsync clears all of
 * them. Credentials are persisted as four ordered strings that LoadCredentials reads back by
 * position. CreateMediaFromSource turns photo and album entries into media stamped with this
 * source's identity.
 */
using System;
using System.Threading.Tasks;
using Nokia.MetadataProvider.Common;
using Nokia.MetadataProvider.Credentials;
using Nokia.MetadataProvider.Metadata;
using Nokia.MetadataProvider.Sources.Picasa.API;
using Nokia.MetadataProvider.Sources.Picasa.Mappers;
using Nokia.MetadataProvider.Web.WebAuthentication;

namespace Nokia.MetadataProvider.Sources.Picasa
{
    internal partial class PicasaSource : MetadataSourceBase
    {
        #region " Members "

        /// <summary>
        /// Title of the synthesized root album, also written as SourceName on every mapped media
        /// item.
        /// </summary>
        private readonly string _sourceName = "Picasa";
        /// <summary>
        /// Used as both ID and Path of the synthesized root album; IsRootAlbum compares against it
        /// to choose between listing root albums and listing album contents.
        /// </summary>
        private readonly string _rootAlbumId = "Picasa_RootAlbum";
        /// <summary>
        /// Single vault key, so only one account's credentials are kept per source.
        /// </summary>
        private readonly string _vaultResource = "NokiaStudioPicasaCredentials";

        private IPicasaApi _picasaApi;
        private ICredentialStorageProvider _vault;
        /// <summary>
        /// Assigned only after a user info request succeeds during login, replaced whenever a
        /// refresh succeeds before a child listing, and set to null on logout.
        /// </summary>
        private OAuthToken _currentToken;
        private IMapper<PicasaEntry, Item> _photoMapper;
        private IMapper<PicasaEntry, Video> _videoMapper;
        private IMapper<PicasaEntry, Album> _albumMapper;

        #endregion

        #region " Properties "
        public override DateTime MinimumDateTime
        {
            get { return DateTime.MinValue; }
        }

        public override SourceType SourceType
        {
            get
            {
                return Nokia.MetadataProvider.SourceType.Picasa;
            }
        }

        public override bool RequiresLogin
        {
            get
            {
                return true;
            }
        }
        #endregion

        #region " Constructor "

        /// <summary>
        /// Creates a new instance of PicasaSource which uses the API key and the app secret to instantiate
        /// the source.
        /// </summary>
        /// <param name="credentials"></param>
        public PicasaSource(SourceCredentials credentials)
            : this(new Nokia.MetadataProvider.Sources.Picasa.API.PicasaApi(credentials.ApiKey, credentials.AppSecret), new CredentialsVault())
        {
            
        }

        /// <summary>
        /// Test constructor
        /// </summary>
        /// <param name="picasaApi">API interface</param>
        /// <param name="vault">Credential storage implementation</param>
        internal PicasaSource(IPicasaApi picasaApi, ICredentialStorageProvider vault)
            : base(isInternetDependent: true)
        {
            Ensure.IsNotNull("picasaApi", picasaApi);
            Ensure.IsNotNull("vault", vault);

            this._photoMapper = new PhotoMapper();
            this._videoMapper = new VideoMapper();
            // The album mapper is the only mapper that receives this source instance.
            this._albumMapper = new AlbumMapper(this);

            this._picasaApi = picasaApi;
            this._vault = vault;
        }

        #endregion

        #region " Source Management Methods "

        /// <summary>
        /// Initializes the source and performs silent login if the application has been granted access (auth_token).
        /// </summary>
        /// <returns></returns>
        public override async Task<bool> InitializeAsync()
        {
            // Returns false without any interaction unless saved credentials exist, the token
            // refresh succeeds and the user info request succeeds.
            return await this.LoginSilentlyAsync();
        }

        protected override async Task<bool> LoginUIAsync() 
        {
            // No UI so just perform login with the credentials
            return await this.LoginWithCredentialsAsync();
        }

        /// <summary>
        /// Clears the previously used account's credentials.
        /// </summary>
        /// <returns></returns>
        public override async Task<bool> LogoutAsync()
        {
            // The stored credential is removed so that a later InitializeAsync finds nothing and
            // silent login returns false.
            this.DeleteCredentials();
            this._currentToken = null;
            this.ID = null;
            this.CurrentAccountName = null;
            this.IsAvailable = false;
            return true;
        }

        #endregion

        #region " Vault Save Methods "

        private void SaveCredentials(string username, OAuthToken token)
        {
            // Tokens are written in a fixed order (access token, refresh token, lifetime, creation
            // time), and LoadCredentials reads them back by index, so both methods must keep the
            // same order.
            this._vault.Save(this._vaultResource, new Credential
            {
                UserName = username,
                Tokens =
				{
					token.Token,
					token.Refresh,
					token.ExpiresIn.ToString(),
					token.Created.ToString()
				}
            });
        }

        private bool LoadCredentials(out string username, out OAuthToken token)
        {
            username = null;
            token = null;
            
            // A null result is treated as no saved account, which returns false with both outputs
            // null.
            var cred = this._vault.Retrieve(this._vaultResource);

            if (cred != null)
            {
                // Indices 0 to 3 mirror the SaveCredentials order. The lifetime and creation time
                // round-trip through ToString and Parse under the current culture; for example, an
                // ExpiresIn of 3600 is stored as "3600" and parsed back to 3600. A value that
                // cannot be parsed throws FormatException instead of returning false.
                token = new OAuthToken { Token = cred.Tokens[0], Refresh = cred.Tokens[1], ExpiresIn = int.Parse(cred.Tokens[2]), Created = DateTime.Parse(cred.Tokens[3]) };
                username = cred.UserName;
                return true;
            }

            return false;
        }

        private void DeleteCredentials()
        {
            this._vault.Delete(this._vaultResource);
        }

        #endregion

        #region " Private Methods "

        /// <summary>
        /// Verifies the ID of the Album.
        /// </summary>
        /// <param name="album">Album</param>
        /// <returns>True if ID equals _rootAlbumId, false if not</returns>
        private bool IsRootAlbum(Album album)
        {
            // A null album counts as not the root, so the caller takes its sub-album branch.
            return album != null && album.ID == this._rootAlbumId;
        }

        private async Task<Media> CreateMediaFromSource(PicasaEntry item)
        {
            Media mediaItem = null;

            // Only Photo and Album entries are mapped; any other type leaves mediaItem null, and
            // null is returned.
            switch (item.MediaType)
            {
                case PicasaEntryType.Photo:
                    mediaItem = this._photoMapper.Map(item);
                    break;
                case PicasaEntryType.Album:
                    mediaItem = this._albumMapper.Map(item);
                    // Every album except the root itself is given the root album as its parent,
                    // because albums are only listed from the root level.
                    if (mediaItem.ID != this._rootAlbumId)
                        mediaItem.ParentId = this._rootAlbumId;
                    
                    break;
            }

            // Source fields are applied after mapping, so every non-null result carries this
            // account's ID and the source name whichever mapper produced it.
            if (mediaItem != null)
            {
                mediaItem.Source = SourceType.Picasa;
                mediaItem.SourceID = this.ID;
                mediaItem.SourceName = this._sourceName;
            }

            return mediaItem;
        }

        #endregion
    }
}
