// A stand-in for Thinktecture.IdentityModel.Client's OAuth2Client and TokenResponse, which the
// package registry does not serve: only what the token cache calls. The request itself is made by
// the served IdentityModel package.
using System;
using System.Net.Http;
using System.Threading.Tasks;
using IdentityModel.Client;

namespace Thinktecture.IdentityModel.Client
{
    /// <summary>
    /// An OAuth2 client of one token endpoint, sending its client id and secret.
    /// </summary>
    public class OAuth2Client
    {
        private readonly Uri address;
        private readonly string clientId;
        private readonly string clientSecret;

        public OAuth2Client(Uri address, string clientId, string clientSecret)
        {
            this.address = address;
            this.clientId = clientId;
            this.clientSecret = clientSecret;
        }

        /// <summary>
        /// Requests a token by the client credentials grant, for the scope when one is given.
        /// </summary>
        public async Task<TokenResponse> RequestClientCredentialsAsync(string scope = null)
        {
            using (var client = new HttpClient())
            {
                var response = await client.RequestClientCredentialsTokenAsync(new ClientCredentialsTokenRequest
                {
                    Address = address.AbsoluteUri,
                    ClientId = clientId,
                    ClientSecret = clientSecret,
                    Scope = scope
                }).ConfigureAwait(false);
                return new TokenResponse(response);
            }
        }
    }

    /// <summary>
    /// The token endpoint's answer: an access token, an OAuth2 error, or an HTTP failure.
    /// </summary>
    public class TokenResponse
    {
        public bool IsError { get; private set; }
        public bool IsHttpError { get; private set; }
        /// <summary>
        /// The OAuth2 error code, or the message of a request that failed before an answer.
        /// </summary>
        public string Error { get; private set; }
        public string HttpErrorReason { get; private set; }
        public string AccessToken { get; private set; }
        public long ExpiresIn { get; private set; }

        internal TokenResponse(global::IdentityModel.Client.TokenResponse response)
        {
            IsHttpError = response.ErrorType == ResponseErrorType.Http;
            IsError = response.IsError && !IsHttpError;
            Error = IsError ? response.Error : null;
            HttpErrorReason = response.HttpErrorReason;
            AccessToken = response.AccessToken;
            ExpiresIn = response.ExpiresIn;
        }
    }
}
