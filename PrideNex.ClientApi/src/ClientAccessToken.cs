using System;

namespace PrideNex.Models
{
    /// <summary>
    /// A client token, the scope it was fetched for, and when it expires (UTC).
    /// </summary>
    public class ClientAccessToken
    {
        public string AccessToken { get; set; }

        public DateTime ExpiresAt { get; set; }

        public string Scope { get; set; }

        public bool IsExpired => DateTime.UtcNow >= ExpiresAt;
    }
}
