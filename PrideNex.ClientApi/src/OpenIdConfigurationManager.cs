/*
 * Reads the token server's endpoint and client-credentials id and secret from appSettings, looking
 * the key up again on every property access; a key that is absent gives null.
 */
using System.Configuration;

namespace PrideNex.Configuration
{
    /// <summary>
    /// The token server settings, read from the program's appSettings.
    /// </summary>
    public static class OpenIdConfigurationManager
    {
        public static string TokenEndpoint => ConfigurationManager.AppSettings["PrideNex.TokenEndpoint"];

        public static string ClientCredentialsClientId => ConfigurationManager.AppSettings["PrideNex.ClientCredentialsClientId"];

        public static string ClientCredentialsClientSecret => ConfigurationManager.AppSettings["PrideNex.ClientCredentialsClientSecret"];
    }
}
