using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using PrideNex;
using PrideNex.ClientApi;
using PrideNex.Models;
using PrideNexServer;
using Xunit;

namespace BRASATEC.Tests
{
    /// <summary>
    /// Each test starts the stand-in server on the port the test App.config names, and clears the
    /// process-wide token cache.
    /// </summary>
    public class ApiClientTests : IDisposable
    {
        /// <summary>
        /// Server repeats this port; the two must be kept in step by hand.
        /// </summary>
        private const int Port = 38517;
        private const string Server = "http://127.0.0.1:38517";
        /// <summary>
        /// Replaced by StartServer, so a test can restart the server on the same port with a
        /// different accepted secret.
        /// </summary>
        private ApiServer server;

        /// <summary>
        /// Round-trips through the server's POST and PUT echo, which answers with the JSON body it
        /// received.
        /// </summary>
        public class Item
        {
            public string Name { get; set; }
            public int Count { get; set; }
        }

        /// <summary>
        /// Shape of the server's GET answer: the request path and an object of the query's keys and
        /// values.
        /// </summary>
        public class Echo
        {
            public string Path { get; set; }
            public Dictionary<string, string> Query { get; set; }
        }

        /// <summary>
        /// Opens the protected request helpers of ApiClientBase. Each call names only "items", and
        /// the base endpoint "api" is put in front, as the expected path "/api/items" shows.
        /// </summary>
        private class ItemsClient : ApiClientBase
        {
            public ItemsClient(string baseServerUri, string accessToken, string baseEndpoint = "api") : base(baseServerUri, accessToken, baseEndpoint)
            { }

            public Echo Get(IDictionary<string, string> query) => GetWebRequest<Echo>("items", query);
            public Task<Echo> GetAsync(IDictionary<string, string> query) => GetWebRequestAsync<Echo>("items", query);
            public Item Post(Item item) => PostWebRequest<Item, Item>("items", item);
            public Task<Item> PostAsync(Item item) => PostWebRequestAsync<Item, Item>("items", item);
            public void PostOnly(Item item) => PostWebRequest("items", item);
            public Task PostOnlyAsync(Item item) => PostWebRequestAsync("items", item);
            public void Put(Item item) => PutWebRequest("items/1", item);
            public Task PutAsync(Item item) => PutWebRequestAsync("items/1", item);
        }

        public ApiClientTests()
        {
            StartServer("test-secret");
            // The token cache is a process-wide static, and clearing its private field makes each
            // test's first token call reach the fresh server. That server's token table is empty
            // and its TokenRequests starts at 0. A token cached from an earlier test's server
            // would be refused with 401 and would throw off the request counts.
            typeof(ClientAccessTokenSingleton).GetField("clientAccessToken", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
        }

        private void StartServer(string acceptedSecret)
        {
            // The old listener is closed first, or the new one could not take the same port.
            server?.Dispose();
            // The 3600-second lifetime is what the ExpiresAt range in
            // Token_IsCachedPerScopeUntilItExpires is checked against.
            server = new ApiServer(Port, "test-client", acceptedSecret, 3600);
            server.Start();
        }

        public void Dispose()
        {
            server.Dispose();
        }

        [Fact]
        public async Task Client_SendsRequestsWithTheBearerTokenAndReadsTheAnswers()
        {
            // A token fetched through the cache, so the server accepts every request below.
            var client = new ItemsClient(Server + "/", ClientAccessTokenSingleton.Instance.Token().AccessToken);
            // The '&' and space in a value, the non-ASCII key and the '=' in a value only come
            // back unchanged if the client URL-encodes them, since the server decodes the query
            // before echoing it.
            var query = new Dictionary<string, string> { { "name", "tea & coffee" }, { "ü", "a=b" } };

            Echo echo = client.Get(query);
            Assert.Equal("/api/items", echo.Path);
            Assert.Equal(query, echo.Query);
            Assert.Equal(query, (await client.GetAsync(query)).Query);

            var item = new Item { Name = "Tea", Count = 3 };
            Assert.Equal(3, client.Post(item).Count);
            Assert.Equal("Tea", (await client.PostAsync(item)).Name);
            // The void helpers discard the echoed answer; these calls only have to finish without
            // throwing.
            client.PostOnly(item);
            await client.PostOnlyAsync(item);
            client.Put(item);
            await client.PutAsync(item);
        }

        [Fact]
        public async Task Client_ReportsFailuresAndRefusesEmptySettings()
        {
            // An unknown token makes the server answer 401. The test expects that to surface as a
            // PrideNexException wrapping an HttpRequestException, with the path in its message.
            var client = new ItemsClient(Server, "not-a-token");
            var failure = Assert.Throws<PrideNexException>(() => client.Get(null));
            Assert.IsType<HttpRequestException>(failure.InnerException);
            Assert.Contains("items", failure.Message);
            var asyncFailure = await Assert.ThrowsAsync<PrideNexException>(() => client.PutAsync(new Item()));
            Assert.IsType<HttpRequestException>(asyncFailure.InnerException);

            // An empty server URI, an empty token and a null base endpoint each throw
            // ArgumentNullException from the constructor, before any request.
            Assert.Throws<ArgumentNullException>(() => new ItemsClient("", "token"));
            Assert.Throws<ArgumentNullException>(() => new ItemsClient(Server, ""));
            Assert.Throws<ArgumentNullException>(() => new ItemsClient(Server, "token", null));
        }

        [Fact]
        public async Task Token_IsCachedPerScopeUntilItExpires()
        {
            var token = ClientAccessTokenSingleton.Instance.Token("a");
            Assert.Same(token, await ClientAccessTokenSingleton.Instance.TokenAsync("a"));
            Assert.Equal(1, server.TokenRequests);
            Assert.False(token.IsExpired);
            // The lifetime is 3600 s, so ExpiresAt should land near now plus 3600; the lower bound
            // leaves ten seconds for the fetch.
            Assert.InRange(token.ExpiresAt, DateTime.UtcNow.AddSeconds(3590), DateTime.UtcNow.AddSeconds(3600));

            // A different scope is a separate cache entry and costs a second request.
            var other = await ClientAccessTokenSingleton.Instance.TokenAsync("b");
            Assert.NotEqual(token.AccessToken, other.AccessToken);
            Assert.Equal("b", other.Scope);
            Assert.Equal(2, server.TokenRequests);

            // Moving ExpiresAt into the past is enough for the cache to treat the token as stale,
            // so the next call for "b" fetches a third.
            other.ExpiresAt = DateTime.UtcNow.AddSeconds(-1);
            Assert.True(other.IsExpired);
            Assert.NotSame(other, ClientAccessTokenSingleton.Instance.Token("b"));
            Assert.Equal(3, server.TokenRequests);

            // Callers at the same time wait for one fetch, and each gets a token of its own scope.
            var same = Together(Enumerable.Repeat("c", 8).ToArray());
            // Eight simultaneous calls for "c" add only one request, from 3 to 4.
            Assert.Equal(4, server.TokenRequests);
            Assert.All(same, t => Assert.Same(same[0], t));
            // Scopes alternate s0, s1, s0 and so on. With Together's even/odd split, every s0 call
            // goes through TokenAsync and every s1 call through Token, and each result must carry
            // its own caller's scope, in order.
            var scopes = Enumerable.Range(0, 8).Select(i => "s" + i % 2).ToArray();
            Assert.Equal(scopes, Together(scopes).Select(t => t.Scope));
        }

        /// <summary>
        /// Asks for a token of each scope on threads of their own, Token and TokenAsync in turn, all
        /// let go at once.
        /// </summary>
        private static ClientAccessToken[] Together(string[] scopes)
        {
            // A gate held shut until every task exists, so the calls start as close together as
            // possible.
            var start = new ManualResetEventSlim();
            // LongRunning gives each call a thread of its own, so all of them can wait at the gate
            // at once without waiting for the thread pool to grow.
            var calls = scopes.Select((scope, i) => Task.Factory.StartNew(() =>
            {
                start.Wait();
                // .Result blocks this worker until the async fetch finishes, so both branches
                // return a finished token.
                return i % 2 == 0 ? ClientAccessTokenSingleton.Instance.TokenAsync(scope).Result : ClientAccessTokenSingleton.Instance.Token(scope);
            }, TaskCreationOptions.LongRunning)).ToArray();
            start.Set();
            // Results are read in the order of scopes, so element i of the answer belongs to
            // scopes[i].
            return calls.Select(call => call.Result).ToArray();
        }

        [Fact]
        public async Task Token_ReportsTheTokenEndpointsError()
        {
            // The restarted server accepts only "another-secret", so the client's own secret is
            // refused with invalid_client. The cache emptied in the constructor makes sure the
            // call reaches the server.
            StartServer("another-secret");
            var failure = Assert.Throws<PrideNexException>(() => ClientAccessTokenSingleton.Instance.Token());
            Assert.Contains("invalid_client", failure.Message);
            failure = await Assert.ThrowsAsync<PrideNexException>(() => ClientAccessTokenSingleton.Instance.TokenAsync());
            Assert.Contains("invalid_client", failure.Message);
        }
    }
}
