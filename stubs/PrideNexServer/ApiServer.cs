// A plain stand-in for the PrideNex Api server and its OAuth2 token endpoint, which cannot be had
// here. It listens on 127.0.0.1 only. POST /connect/token issues a new random bearer token for the
// one client it accepts (client credentials grant); every other path needs one of its tokens. GET
// answers a JSON object made from the request's path and query; POST and PUT answer the JSON body
// they received.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PrideNexServer
{
    public class ApiServer : IDisposable
    {
        public const string TokenPath = "/connect/token";

        private readonly HttpListener listener = new HttpListener();
        private readonly string clientId;
        private readonly string clientSecret;
        private readonly int tokenLifetimeSeconds;
        private readonly ConcurrentDictionary<string, DateTime> tokens = new ConcurrentDictionary<string, DateTime>();
        private int tokenRequests;

        /// <summary>
        /// How many requests reached the token endpoint.
        /// </summary>
        public int TokenRequests => tokenRequests;

        public ApiServer(int port, string clientId, string clientSecret, int tokenLifetimeSeconds)
        {
            this.clientId = clientId;
            this.clientSecret = clientSecret;
            this.tokenLifetimeSeconds = tokenLifetimeSeconds;
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        }

        public void Start()
        {
            listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            listener.Close();
        }

        private void Listen()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception) when (!listener.IsListening)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string body;
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                body = reader.ReadToEnd();

            if (request.Url.AbsolutePath == TokenPath && request.HttpMethod == "POST")
            {
                Interlocked.Increment(ref tokenRequests);
                IssueToken(context, request, body);
                return;
            }

            string authorization = request.Headers["Authorization"] ?? string.Empty;
            DateTime expires;
            if (!authorization.StartsWith("Bearer ") || !tokens.TryGetValue(authorization.Substring(7), out expires) || expires < DateTime.UtcNow)
            {
                Reply(context, HttpStatusCode.Unauthorized, new JObject(new JProperty("error", "invalid_token")));
                return;
            }

            switch (request.HttpMethod)
            {
                case "GET":
                    var query = new JObject(request.QueryString.AllKeys.Where(k => k != null).Select(k => new JProperty(k, request.QueryString[k])));
                    Reply(context, HttpStatusCode.OK, new JObject(new JProperty("path", request.Url.AbsolutePath), new JProperty("query", query)));
                    break;
                case "POST":
                case "PUT":
                    JToken received;
                    try
                    {
                        received = JToken.Parse(body);
                    }
                    catch (JsonReaderException)
                    {
                        Reply(context, HttpStatusCode.BadRequest, new JObject(new JProperty("error", "the body is not JSON")));
                        return;
                    }
                    Reply(context, HttpStatusCode.OK, received);
                    break;
                default:
                    Reply(context, HttpStatusCode.MethodNotAllowed, new JObject(new JProperty("error", "method not allowed")));
                    break;
            }
        }

        /// <summary>
        /// The client may send its id and secret as a Basic authorization header (URL-encoded) or
        /// in the form.
        /// </summary>
        private void IssueToken(HttpListenerContext context, HttpListenerRequest request, string body)
        {
            var form = body.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(pair => pair.Split(new[] { '=' }, 2))
                .ToDictionary(pair => WebUtility.UrlDecode(pair[0]), pair => pair.Length > 1 ? WebUtility.UrlDecode(pair[1]) : string.Empty);
            string id, secret;
            form.TryGetValue("client_id", out id);
            form.TryGetValue("client_secret", out secret);
            string authorization = request.Headers["Authorization"] ?? string.Empty;
            if (authorization.StartsWith("Basic "))
            {
                string[] credentials = Encoding.UTF8.GetString(Convert.FromBase64String(authorization.Substring(6))).Split(new[] { ':' }, 2);
                id = WebUtility.UrlDecode(credentials[0]);
                secret = credentials.Length > 1 ? WebUtility.UrlDecode(credentials[1]) : null;
            }

            string grant;
            if (!form.TryGetValue("grant_type", out grant) || grant != "client_credentials")
            {
                Reply(context, HttpStatusCode.BadRequest, new JObject(new JProperty("error", "unsupported_grant_type")));
                return;
            }
            if (id != clientId || secret != clientSecret)
            {
                Reply(context, HttpStatusCode.BadRequest, new JObject(new JProperty("error", "invalid_client")));
                return;
            }

            byte[] random = new byte[32];
            using (var generator = RandomNumberGenerator.Create())
                generator.GetBytes(random);
            string token = Convert.ToBase64String(random).TrimEnd('=').Replace('+', '-').Replace('/', '_');
            tokens[token] = DateTime.UtcNow.AddSeconds(tokenLifetimeSeconds);

            var answer = new JObject(
                new JProperty("access_token", token),
                new JProperty("token_type", "Bearer"),
                new JProperty("expires_in", tokenLifetimeSeconds));
            string scope;
            if (form.TryGetValue("scope", out scope))
                answer.Add("scope", scope);
            Reply(context, HttpStatusCode.OK, answer);
        }

        private static void Reply(HttpListenerContext context, HttpStatusCode status, JToken json)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(json.ToString(Formatting.None));
            context.Response.StatusCode = (int)status;
            context.Response.ContentType = "application/json; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
    }
}
