using System;
using System.Threading;
using System.Threading.Tasks;
using PrideNex.Configuration;
using PrideNex.Models;
using Thinktecture.IdentityModel.Client;

namespace PrideNex.ClientApi
{
    /// <summary>
    /// A singleton to manage fetching and caching a Client token.
    /// </summary>
    public class ClientAccessTokenSingleton
    {
        /// <summary>
        /// Lazy creates the single instance once, thread-safely, on first use of Instance.
        /// </summary>
        private static readonly Lazy<ClientAccessTokenSingleton> _instance = new Lazy<ClientAccessTokenSingleton>(() => new ClientAccessTokenSingleton());
        /// <summary>
        /// Static, so one token is cached per process for all callers, and only for the last scope
        /// requested.
        /// </summary>
        private static ClientAccessToken clientAccessToken;
        /// <summary>
        /// Held by Token and TokenAsync while they read, fetch and return the cached token.
        /// </summary>
        private static readonly SemaphoreSlim cacheLock = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Singleton instance for fetching a Client token.
        /// </summary>
        public static ClientAccessTokenSingleton Instance => _instance.Value;

        private ClientAccessTokenSingleton()
        { }

        /// <summary>
        /// Fetches or from cache returns a valid client token.
        /// </summary>
        /// <param name="scope">The scopes that client token has access to. <see cref="ClientAccessToken"/>.</param>
        /// <remarks>Should be used in Asp.Net Core websites.</remarks>
        /// <returns>A valid <see cref="ClientAccessToken"/></returns>
        public async Task<ClientAccessToken> TokenAsync(string scope = null)
        {
            await cacheLock.WaitAsync();
            try
            {
                // A scope change forces a new fetch, so alternating calls with scopes "a", "b", "a"
                // request three tokens. A null scope matches a cached null scope.
                if (clientAccessToken == null || clientAccessToken.IsExpired || clientAccessToken.Scope != scope)
                {
                    var response = await new OAuth2Client(
                                        new Uri(OpenIdConfigurationManager.TokenEndpoint),
                                        OpenIdConfigurationManager.ClientCredentialsClientId,
                                        OpenIdConfigurationManager.ClientCredentialsClientSecret)
                                        .RequestClientCredentialsAsync(scope);

                    // On failure the previously cached token stays unchanged; the reason shown is
                    // Error, or HttpErrorReason when Error is null.
                    if (response.IsError || response.IsHttpError)
                        throw new PrideNexException($"Get Client Access Token failed. Reason: {response.Error ?? response.HttpErrorReason}");

                    // Expiry is counted from when the response is handled; ExpiresIn 3600 gives a
                    // token that expires one hour after this line runs.
                    clientAccessToken = new ClientAccessToken()
                    {
                        AccessToken = response.AccessToken,
                        ExpiresAt = DateTime.UtcNow.AddSeconds(response.ExpiresIn),
                        Scope = scope
                    };
                }

                return clientAccessToken;
            }
            finally
            {
                cacheLock.Release();
            }
        }

        /// <summary>
        /// Fetches or from cache returns a valid client token.
        /// </summary>
        /// <param name="scope">The scopes that client token has access to. <see cref="ClientAccessToken"/>.</param>
        /// <remarks>Should be used in .Net Framework websites.</remarks>
        /// <returns>A valid <see cref="ClientAccessToken"/></returns>
        public ClientAccessToken Token(string scope = null)
        {
            cacheLock.Wait();
            try
            {
                if (clientAccessToken == null || clientAccessToken.IsExpired || clientAccessToken.Scope != scope)
                {
                    var client = new OAuth2Client(
                                        new Uri(OpenIdConfigurationManager.TokenEndpoint),
                                        OpenIdConfigurationManager.ClientCredentialsClientId,
                                        OpenIdConfigurationManager.ClientCredentialsClientSecret);

                    // Task.Run moves the request to the thread pool, so the blocking wait does not
                    // depend on the caller's synchronization context.
                    var response = Task.Run(() => client.RequestClientCredentialsAsync(scope)).GetAwaiter().GetResult();

                    if (response.IsError || response.IsHttpError)
                        throw new PrideNexException($"Get Client Access Token failed. Reason: {response.Error ?? response.HttpErrorReason}");

                    clientAccessToken = new ClientAccessToken()
                    {
                        AccessToken = response.AccessToken,
                        ExpiresAt = DateTime.UtcNow.AddSeconds(response.ExpiresIn),
                        Scope = scope
                    };
                }

                return clientAccessToken;
            }
            finally
            {
                cacheLock.Release();
            }
        }
    }
}
