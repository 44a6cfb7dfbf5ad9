using System;
using System.Collections.Generic;
using System.Linq;

namespace PrideNex.Extensions
{
    public static class QueryStringExtensions
    {
        /// <summary>
        /// "?name=value&amp;…" to append to an endpoint, names and values URL-encoded as UTF-8; an
        /// empty dictionary gives an empty string.
        /// </summary>
        public static string ToQueryString(this IDictionary<string, string> queryDictionary)
        {
            if (queryDictionary.Count == 0)
                return string.Empty;

            return "?" + string.Join("&", queryDictionary.Select(kv => Uri.EscapeDataString(kv.Key) + "=" + Uri.EscapeDataString(kv.Value ?? string.Empty)));
        }
    }
}
