/*
 * Routes the app's outgoing WebRequests for chosen hosts to one in-process HttpListener, so tests
 * can script answers and inspect what was asked. The single Instance binds a loopback port when it
 * is built and starts a background Serve loop. Map registers it as the WebRequest creator for each
 * host's http and https prefixes, and Create rewrites the URI onto BaseUrl. Set stores a handler
 * per key, and Serve logs each request into Requests before picking a handler. Requests and
 * handlers are each locked, because the loop runs on a pool thread while tests read and write
 * them.
 */
using System.Collections.Specialized;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Music.Tests
{
    /// <summary>
    /// One HttpListener on a free localhost port standing in for the outside hosts the app names.
    /// <c>LocalServer.Map("en.wikipedia.org")</c> sends every WebRequest for https://host/ and
    /// http://host/ here; <c>Set(pathAndQuery, ...)</c> gives the answer (exact path+query first,
    /// then the path alone; otherwise 404). <c>Requests</c> records what was asked.
    /// </summary>
    public sealed class LocalServer : IWebRequestCreate
    {
        /// <summary>
        /// Built on first use of the class; Map, Set and every test share it, so handlers and
        /// recorded requests carry over from test to test.
        /// </summary>
        public static readonly LocalServer Instance = new LocalServer();

        public string BaseUrl { get; }
        /// <summary>
        /// Serve appends in arrival order and nothing here clears it, so tests compare counts
        /// before and after an action rather than absolute numbers.
        /// </summary>
        public List<(string PathAndQuery, NameValueCollection Headers)> Requests { get; } = new();

        readonly HttpListener listener = new HttpListener();
        /// <summary>
        /// Keys are either a full path with query (e.g. "/tracks?q=x") or a bare path ("/tracks").
        /// Serve tries the full form first, so an exact entry overrides a path-wide one for that
        /// query only.
        /// </summary>
        readonly Dictionary<string, Func<HttpListenerRequest, (int Status, byte[] Body)>> handlers = new();
        /// <summary>
        /// Hosts already registered: Add returns false for a repeat, so RegisterPrefix runs once
        /// per host however often Map is called.
        /// </summary>
        readonly HashSet<string> mapped = new();

        LocalServer()
        {
            // Port 0 lets the OS pick a free port; the TcpListener is stopped at once so
            // HttpListener can bind that same port.
            var tcp = new TcpListener(IPAddress.Loopback, 0);
            tcp.Start();
            int port = ((IPEndPoint)tcp.LocalEndpoint).Port;
            tcp.Stop();
            BaseUrl = $"http://127.0.0.1:{port}";
            listener.Prefixes.Add(BaseUrl + "/");
            listener.Start();
            // Serve runs on the thread pool for the server's lifetime; the constructor does not
            // wait for it.
            Task.Run(Serve);
        }

        public static LocalServer Map(params string[] hosts)
        {
            lock (Instance.mapped)
            {
                foreach (var host in hosts)
                {
                    if (Instance.mapped.Add(host))
                    {
                        // Both schemes go to the same instance, and Create always builds a plain
                        // http request to BaseUrl, so an https host is answered without TLS.
                        WebRequest.RegisterPrefix("https://" + host + "/", Instance);
                        WebRequest.RegisterPrefix("http://" + host + "/", Instance);
                    }
                }
            }

            return Instance;
        }

        public LocalServer Set(string pathAndQuery, int status, string body)
        {
            // A null body becomes an empty body instead of reaching GetBytes.
            return Set(pathAndQuery, status, Encoding.UTF8.GetBytes(body ?? ""));
        }

        public LocalServer Set(string pathAndQuery, int status, byte[] body)
        {
            // Replaces any earlier handler for the same key; every matching request gets the same
            // status and the same byte array.
            lock (handlers) { handlers[pathAndQuery] = _ => (status, body); }
            return this;
        }

        public LocalServer Set(string pathAndQuery, Func<HttpListenerRequest, (int Status, string Body)> handler)
        {
            lock (handlers)
            {
                // The callback runs on the server thread once per matching request, so its answer
                // can depend on the request.
                handlers[pathAndQuery] = r => { var (s, b) = handler(r); return (s, Encoding.UTF8.GetBytes(b ?? "")); };
            }
            return this;
        }

        public int CountRequests(string pathStart)
        {
            // Ordinal prefix match: "/v3.0/" counts every recorded request whose path and query
            // begins with it.
            lock (Requests) { return Requests.Count(k => k.PathAndQuery.StartsWith(pathStart, StringComparison.Ordinal)); }
        }

        WebRequest IWebRequestCreate.Create(Uri uri)
        {
            // Only path and query are kept and the original host is dropped, so two mapped hosts
            // with the same path share one handler.
            return WebRequest.CreateHttp(BaseUrl + uri.PathAndQuery);
        }

        async Task Serve()
        {
            while (listener.IsListening)
            {
                // One request at a time: the next context is awaited only after this response is
                // closed.
                var context = await listener.GetContextAsync();
                var request = context.Request;
                string pathAndQuery = request.Url.PathAndQuery;
                lock (Requests) { Requests.Add((pathAndQuery, request.Headers)); }
                Func<HttpListenerRequest, (int, byte[])> handler;
                lock (handlers)
                {
                    // AbsolutePath lacks the query, so "/tracks?q=a" falls back to a handler set
                    // for "/tracks" when no exact entry exists.
                    if (!handlers.TryGetValue(pathAndQuery, out handler)) { handlers.TryGetValue(request.Url.AbsolutePath, out handler); }
                }

                var response = context.Response;
                // No keep-alive: HttpListener drops an idle connection after 15 s, and a request the
                // client sends on it just then fails ("An error occurred while sending the request").
                response.KeepAlive = false;
                try
                {
                    // With no handler found, handler is null, and ?? turns that into a 404 with an
                    // empty body.
                    var (status, body) = handler?.Invoke(request) ?? (404, Array.Empty<byte>());
                    response.StatusCode = status;
                    response.ContentLength64 = body.Length;
                    await response.OutputStream.WriteAsync(body);
                }
                catch (Exception)
                {
                    response.StatusCode = 500;
                }

                response.Close();
            }
        }
    }
}
