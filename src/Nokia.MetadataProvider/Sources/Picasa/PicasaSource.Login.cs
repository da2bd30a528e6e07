using System;
using System.Linq;
using System.Threading.Tasks;
using Nokia.MetadataProvider.Web.WebAuthentication;
using Nokia.MetadataProvider.Sources.Picasa.API;

namespace Nokia.MetadataProvider.Sources.Picasa
{
    internal partial class PicasaSource
    {
        /// <summary>
        /// Tries to perform silent login to user's account using saved credentials.
        /// </summary>
        /// <returns>
        /// True if succeeded, false if failed
        /// </returns>
        private async Task<bool> LoginSilentlyAsync()
        {
            // Try to load the credentials first using Credentials Vault, and the token from them.
            string username;
            OAuthToken token;
            // When the vault holds nothing, login fails here and no request is sent.
            if (this.LoadCredentials(out username, out token))
            {
                // The stored token is always refreshed before use. If the refresh fails, silent
                // login fails and an interactive login is needed.
                IServiceAuthenticationResult refreshTokenResult = await _picasaApi.RefreshTokenAsync(token);

                if (refreshTokenResult.IsSuccess)
                    token = refreshTokenResult.Token;
                else
                    return false;
                        
                // Check user's info
                PicasaUserInfoRequest request = new PicasaUserInfoRequest(token);
                // The user-info call checks the token and supplies the account ID and name.
                PicasaUserInfoResponse response = await _picasaApi.UserInfo(request);
                if (response == null || !response.IsSuccess)
                    return false;

                // The token is kept only after the user-info check succeeds, so a failed check
                // leaves the earlier state as it was.
                this._currentToken = token;

                if (response != null)
                {
                    this.ID = response.Id;
                    this.CurrentAccountName = response.Name;
                }
                // IsAvailable is set last, after the token, ID and name are in place.
                this.IsAvailable = true;
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Logs in through the Picasa API and stores the received credentials in the Credentials Vault
        /// </summary>
        /// <returns></returns>
        private async Task<bool> LoginWithCredentialsAsync()
        {
            // A null result counts as a failed login.
            IServiceAuthenticationResult authenticationResult = await _picasaApi.LoginAsync();

            if (authenticationResult != null && authenticationResult.IsSuccess)
            {
                var request = new PicasaUserInfoRequest(authenticationResult.Token);
                var response = await _picasaApi.UserInfo(request);
                if (response == null || !response.IsSuccess)
                    return false;

                this._currentToken = authenticationResult.Token;

                if (response != null)
                {
                    // Credentials are stored only after the user-info check succeeds, under the
                    // account name. LoginSilentlyAsync reads them back later.
                    this.SaveCredentials(response.Name, authenticationResult.Token);

                    this.ID = response.Id;
                    this.CurrentAccountName = response.Name;
                }
                this.IsAvailable = true;
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
