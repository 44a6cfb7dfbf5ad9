// A stand-in for the SetBearerToken extension that Thinktecture.IdentityModel.Client gave
// HttpClient in the System.Net.Http namespace; it hands on to the served IdentityModel package.
using IdentityModel.Client;

namespace System.Net.Http
{
    public static class HttpClientExtensions
    {
        /// <summary>
        /// Sends the token as "Authorization: Bearer" on every request of the client.
        /// </summary>
        public static void SetBearerToken(this HttpClient client, string token)
        {
            AuthorizationHeaderExtensions.SetBearerToken(client, token);
        }
    }
}
