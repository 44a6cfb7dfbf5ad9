using PrideNex.Extensions;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace PrideNex.ClientApi
{
    /// <summary>
    /// Abstract base class for all Api Client classes.
    /// Each Api client class inherits from this one and represents a
    /// handler for a Api client type. Each api client type has access to basic http
    /// request methods like GET, POST and PUT.
    /// This class also provides initialization functionality for all
    /// subclasses.
    /// </summary>
    public abstract class ApiClientBase : IApiClient
    {

        /// <summary>
        /// Atributes
        /// <remarks> Defaults </remarks>
        /// </summary>
        protected string BaseServerUri { get; }
        /// <summary>
        /// Fixed at construction; a token renewed later by ClientAccessTokenSingleton reaches
        /// requests only through a new client instance.
        /// </summary>
        protected string AccessToken { get; }
        protected string BaseEndpoint { get; }
        
        /// <summary>
        /// The timeout for all http requests. (1) min.
        /// </summary>
        public TimeSpan Timeout { get; set; }

        /// <summary>
        /// Base constructor for the Api client class.
        /// </summary>
        /// <param name="baseServerUri">The base server url.</param>
        /// <param name="accessToken">The access token of the client for the PrideNex server. See <see cref="ClientAccessTokenSingleton"/></param>
        /// <param name="baseEndpoint">The base endpoint of the Api client type.</param>
        public ApiClientBase(string baseServerUri, string accessToken, string baseEndpoint)
        {
            // Empty strings are rejected too, and are still reported as ArgumentNullException.
            if (string.IsNullOrEmpty(baseServerUri))
                throw new ArgumentNullException(nameof(baseServerUri), "ApiClients cannot be initialized without a valid base server Uri.");

            if (string.IsNullOrEmpty(accessToken))
                throw new ArgumentNullException(nameof(accessToken), "ApiClients cannot be initialized without a valid access token.");

            // BaseEndpoint is used as given, so a leading or trailing '/' would produce a doubled
            // slash in BaseAddress.
            if (string.IsNullOrEmpty(baseEndpoint))
                throw new ArgumentNullException(nameof(baseEndpoint), "ApiClients cannot be initialized without a valid base endpoint.");

            BaseServerUri = baseServerUri.TrimEnd('/');
            AccessToken = accessToken;
            BaseEndpoint = baseEndpoint;
            // Read each time a request builds its HttpClient, so a change applies only to later
            // calls.
            Timeout = TimeSpan.FromMinutes(1);
        }

        /// <summary>
        /// Performs a GET request
        /// </summary>
        /// <typeparam name="TResult">The type of the result</typeparam>
        /// <param name="endpoint">Any custom url path added to the Base server url.</param>
        /// <param name="queryDictionary">Form-url encoded dictionary. Property names and values will be encoded with UTF-8 encoding.</param>
        /// <returns></returns>
        protected async Task<TResult> GetWebRequestAsync<TResult>(string endpoint, IDictionary<string, string> queryDictionary = null)
        {
            // Every failure surfaces as PrideNexException with the original as the inner
            // exception, including a non-success status, a timeout or a failure in ToQueryString.
            try
            {
                using (var client = CreateHttpClient(AccessToken))
                {
                    // The query string is appended before the request, so a later failure's
                    // message shows the endpoint with its query.
                    if (queryDictionary != null)
                        endpoint += queryDictionary.ToQueryString();

                    // The endpoint is resolved relative to BaseAddress; a leading '/' would
                    // resolve against the host root and drop the base endpoint.
                    var response = await client.GetAsync(endpoint).ConfigureAwait(false);
                    // Any non-success status throws here, so the body is never deserialized as
                    // TResult.
                    response.EnsureSuccessStatusCode();

                    // ReadAsAsync picks a formatter from the response content type.
                    var result = await response.Content.ReadAsAsync<TResult>().ConfigureAwait(false);
                    return result;
                }
            }
            catch (Exception ex)
            {
                throw new PrideNexException($"Api call {endpoint} failed, see inner exception.", ex);
            }
        }

        /// <summary>
        /// Performs a GET request
        /// </summary>
        /// <typeparam name="TResult">The type of the result</typeparam>
        /// <param name="endpoint">Any custom url path added to the Base server url.</param>
        /// <param name="queryDictionary">Form-url encoded dictionary. Property names and values will be encoded with UTF-8 encoding.</param>
        /// <returns></returns>
        protected TResult GetWebRequest<TResult>(string endpoint, IDictionary<string, string> queryDictionary = null)
        {
            // Same steps as GetWebRequestAsync, but the caller's thread blocks until the response
            // is read.
            try
            {
                using (var client = CreateHttpClient(AccessToken))
                {
                    if (queryDictionary != null)
                        endpoint += queryDictionary.ToQueryString();

                    // GetAwaiter().GetResult() rethrows the original exception rather than an
                    // AggregateException, so the inner exception matches the async variant.
                    var response = client.GetAsync(endpoint).GetAwaiter().GetResult();
                    response.EnsureSuccessStatusCode();

                    var result = response.Content.ReadAsAsync<TResult>().GetAwaiter().GetResult();
                    return result;
                }
            }
            catch (Exception ex)
            {
                throw new PrideNexException($"Api call {endpoint} failed, see inner exception.", ex);
            }
        }

        /// <summary>
        /// Performs a POST web request.
        /// </summary>
        /// <typeparam name="TModel">The model class type to be posted.</typeparam>
        /// <typeparam name="TResult">The <see cref="HttpResponseMessage"/> content return class type</typeparam>
        /// <param name="endpoint">Any custom url path added to the Base server url.</param>
        /// <param name="model">The Web api request class model.</param>
        /// <param name="queryDictionary">Form-url encoded dictionary. Property names and values will be encoded with UTF-8 encoding.</param>
        /// <returns></returns>
        protected async Task<TResult> PostWebRequestAsync<TModel, TResult>(string endpoint, TModel model, IDictionary<string, string> queryDictionary = null)
        {
            try
            {
                using (var client = CreateHttpClient(AccessToken))
                {
                    if (queryDictionary != null)
                        endpoint += queryDictionary.ToQueryString();

                    // The model is serialized as a JSON request body.
                    var response = await client.PostAsJsonAsync(endpoint, model).ConfigureAwait(false);
                    response.EnsureSuccessStatusCode();

                    var result = await response.Content.ReadAsAsync<TResult>().ConfigureAwait(false);
                    return result;
                }
            }
            catch (Exception ex)
            {
                throw new PrideNexException($"Api call {endpoint} failed, see inner exception.", ex);
            }
        }

        /// <summary>
        /// Performs a POST web request.
        /// </summary>
        /// <typeparam name="TModel">The model class type to be posted.</typeparam>
        /// <typeparam name="TResult">The <see cref="HttpResponseMessage"/> content return class type</typeparam>
        /// <param name="endpoint">Any custom url path added to the Base server url.</param>
        /// <param name="model">The Web api request class model.</param>
        /// <param name="queryDictionary">Form-url encoded dictionary. Property names and values will be encoded with UTF-8 encoding.</param>
        /// <returns></returns>
        protected TResult PostWebRequest<TModel, TResult>(string endpoint, TModel model, IDictionary<string, string> queryDictionary = null)
        {
            // Same steps as the async variant, but the caller's thread blocks until the response
            // is read.
            try
            {
                using (var client = CreateHttpClient(AccessToken))
                {
                    if (queryDictionary != null)
                        endpoint += queryDictionary.ToQueryString();

                    var response = client.PostAsJsonAsync(endpoint, model).GetAwaiter().GetResult();
                    response.EnsureSuccessStatusCode();

                    var result = response.Content.ReadAsAsync<TResult>().GetAwaiter().GetResult();
                    return result;
                }
            }
            catch (Exception ex)
            {
                throw new PrideNexException($"Api call {endpoint} failed, see inner exception.", ex);
            }
        }

        /// <summary>
        /// Performs a POST web request
        /// </summary>
        /// <typeparam name="TModel">The model class type to be posted.</typeparam>
        /// <param name="endpoint">Any custom url path added to the Base server url.</param>
        /// <param name="model">The Web api request class model</param>
        /// <param name="queryDictionary">Form-url encoded dictionary. Property names and values will be encoded with UTF-8 encoding.</param>
        /// <returns></returns>
        protected async Task PostWebRequestAsync<TModel>(string endpoint, TModel model, IDictionary<string, string> queryDictionary = null)
        {
            // Only the status is checked; any response body is ignored.
            try
            {
                using (var client = CreateHttpClient(AccessToken))
                {
                    if (queryDictionary != null)
                        endpoint += queryDictionary.ToQueryString();

                    var response = await client.PostAsJsonAsync(endpoint, model).ConfigureAwait(false);
                    response.EnsureSuccessStatusCode();
                }
            }
            catch (Exception ex)
            {
                throw new PrideNexException($"Api call {endpoint} failed, see inner exception.", ex);
            }
        }

        /// <summary>
        /// Performs a POST web request.
        /// </summary>
        /// <typeparam name="TModel">The model class type to be posted.</typeparam>
        /// <param name="endpoint">Any custom url path added to the Base server url.</param>
        /// <param name="model">The Web api request class model.</param>
        /// <param name="queryDictionary">Form-url encoded dictionary. Property names and values will be encoded with UTF-8 encoding.</param>
        /// <returns></returns>
        protected void PostWebRequest<TModel>(string endpoint, TModel model, IDictionary<string, string> queryDictionary = null)
        {
            // Blocks the caller; only the status is checked and any response body is ignored.
            try
            {
                using (var client = CreateHttpClient(AccessToken))
                {
                    if (queryDictionary != null)
                        endpoint += queryDictionary.ToQueryString();

                    var response = client.PostAsJsonAsync(endpoint, model).GetAwaiter().GetResult();
                    response.EnsureSuccessStatusCode();
                }
            }
            catch (Exception ex)
            {
                throw new PrideNexException($"Api call {endpoint} failed, see inner exception.", ex);
            }
        }


        /// <summary>
        /// Performs a PUT web request
        /// </summary>
        /// <typeparam name="TModel">The model class type to be posted.</typeparam>
        /// <param name="endpoint">Any custom url path added to the Base server url.</param>
        /// <param name="model">The Web api request class model</param>
        /// <param name="queryDictionary">Form-url encoded dictionary. Property names and values will be encoded with UTF-8 encoding.</param>
        /// <returns></returns>
        protected async Task PutWebRequestAsync<TModel>(string endpoint, TModel model, IDictionary<string, string> queryDictionary = null)
        {
            // Only the status is checked; any response body is ignored.
            try
            {
                using (var client = CreateHttpClient(AccessToken))
                {
                    if (queryDictionary != null)
                        endpoint += queryDictionary.ToQueryString();

                    var response = await client.PutAsJsonAsync(endpoint, model).ConfigureAwait(false);
                    response.EnsureSuccessStatusCode();
                }
            }
            catch (Exception ex)
            {
                throw new PrideNexException($"Api call {endpoint} failed, see inner exception.", ex);
            }
        }

        /// <summary>
        /// Performs a PUT web request.
        /// </summary>
        /// <typeparam name="TModel">The model class type to be posted.</typeparam>
        /// <param name="endpoint">Any custom url path added to the Base server url.</param>
        /// <param name="model">The Web api request class model.</param>
        /// <param name="queryDictionary">Form-url encoded dictionary. Property names and values will be encoded with UTF-8 encoding.</param>
        /// <returns></returns>
        protected void PutWebRequest<TModel>(string endpoint, TModel model, IDictionary<string, string> queryDictionary = null)
        {
            // Blocks the caller; only the status is checked and any response body is ignored.
            try
            {
                using (var client = CreateHttpClient(AccessToken))
                {
                    if (queryDictionary != null)
                        endpoint += queryDictionary.ToQueryString();

                    var response = client.PutAsJsonAsync(endpoint, model).GetAwaiter().GetResult();
                    response.EnsureSuccessStatusCode();
                }
            }
            catch (Exception ex)
            {
                throw new PrideNexException($"Api call {endpoint} failed, see inner exception.", ex);
            }
        }



        /// <summary>
        /// A new handler and client are built and disposed for every call, so each request uses the
        /// current Timeout and system proxy settings.
        /// </summary>
        private HttpClient CreateHttpClient(string accessToken)
        {
            var handler = new HttpClientHandler()
            {
                Proxy = WebRequest.GetSystemWebProxy()
            };

            // The trailing slash on BaseAddress is required: without it, a relative endpoint would
            // replace the base endpoint's last segment instead of being appended after it.
            var httpClient = new HttpClient(handler)
            {
                Timeout = Timeout,
                BaseAddress = new Uri($"{BaseServerUri}/{BaseEndpoint}/"),
            };

            // Sends the token as "Authorization: Bearer" on every request from this client.
            httpClient.SetBearerToken(accessToken);
            return httpClient;
        }
    }
}
