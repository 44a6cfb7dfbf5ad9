using System;

namespace PrideNex.ClientApi
{
    /// <summary>
    /// A client of one part of the PrideNex Api.
    /// </summary>
    public interface IApiClient
    {
        /// <summary>
        /// The timeout for all http requests.
        /// </summary>
        TimeSpan Timeout { get; set; }
    }
}
