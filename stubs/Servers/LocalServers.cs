// Stand-in for the remote services the app calls: one HTTP server on 127.0.0.1 that routes requests by path prefix.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Threading.Tasks;
using System.Web;

namespace Dralavan.Servers
{
    /// <summary>
    /// An HttpListener on 127.0.0.1 that hands each request to the handler mapped to the longest matching path
    /// prefix. Mapped from the start: the deployment list and description (LocalServers.Deployments.cs) and the
    /// sign-in service under /auth (LocalServers.Auth.cs); more services are added with <see cref="Map"/>.
    /// </summary>
    public sealed partial class LocalServers : IDisposable
    {
        private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions
        {
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
        };

        private readonly HttpListener listener;
        private readonly Dictionary<string, Func<HttpListenerContext, Task>> routes =
            new Dictionary<string, Func<HttpListenerContext, Task>>(StringComparer.Ordinal);
        private readonly List<string> requests = new List<string>();

        /// <summary>http://127.0.0.1:PORT, without a trailing slash</summary>
        public string BaseUrl { get; }

        public int Port { get; }

        /// <summary>Every request so far as "METHOD /path?query", oldest first</summary>
        public IReadOnlyList<string> Requests
        {
            get
            {
                lock (requests)
                {
                    return requests.ToArray();
                }
            }
        }

        private LocalServers(HttpListener httpListener, int port)
        {
            listener = httpListener;
            Port = port;
            BaseUrl = "http://127.0.0.1:" + port;
            MapDeployments();
            MapAuth();
            MapWeb();
            MapGraphQL();
            Task.Run(AcceptLoop);
        }

        /// <summary>Starts the server on the port, or on a free port when port is 0</summary>
        public static LocalServers Start(int port = 0)
        {
            for (int attempt = 1; ; attempt++)
            {
                int p = port != 0 ? port : FreePort();
                HttpListener l = new HttpListener();
                l.Prefixes.Add("http://127.0.0.1:" + p + "/");
                try
                {
                    l.Start();
                    return new LocalServers(l, p);
                }
                catch (HttpListenerException) when (port == 0 && attempt < 5)
                {
                    l.Close();
                }
            }
        }

        /// <summary>
        /// Hands the requests under prefix ("/web/" or "/auth": the path itself or below it) to handler; the
        /// longest matching prefix wins, the response is closed after the handler.
        /// </summary>
        public void Map(string prefix, Func<HttpListenerContext, Task> handler)
        {
            if (!prefix.StartsWith("/"))
                throw new ArgumentException("Prefix must start with /", nameof(prefix));
            lock (routes)
            {
                routes[prefix] = handler;
            }
        }

        public void Dispose()
        {
            try
            {
                listener.Close();
            }
            catch (ObjectDisposedException)
            {
            }
            signingKey.Dispose();
        }

        public static async Task WriteJson(HttpListenerContext ctx, int status, object body)
        {
            await Write(ctx, status, "application/json", JsonSerializer.Serialize(body, JsonOptions));
        }

        public static async Task Write(HttpListenerContext ctx, int status, string contentType, string body)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(body);
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = contentType + "; charset=utf-8";
            ctx.Response.ContentLength64 = bytes.Length;
            await ctx.Response.OutputStream.WriteAsync(bytes, 0, bytes.Length);
        }

        public static void Redirect(HttpListenerContext ctx, string location)
        {
            ctx.Response.StatusCode = 302;
            ctx.Response.RedirectLocation = location;
            ctx.Response.ContentLength64 = 0;
        }

        /// <summary>The query parameters, and for a POST also the form body</summary>
        public static NameValueCollection ReadParams(HttpListenerContext ctx)
        {
            NameValueCollection p = HttpUtility.ParseQueryString(ctx.Request.Url.Query);
            if (ctx.Request.HttpMethod == "POST" && ctx.Request.HasEntityBody)
            {
                using (StreamReader reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8))
                {
                    p.Add(HttpUtility.ParseQueryString(reader.ReadToEnd()));
                }
            }
            return p;
        }

        private static int FreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private async Task AcceptLoop()
        {
            while (true)
            {
                HttpListenerContext ctx;
                try
                {
                    ctx = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                _ = Task.Run(() => Handle(ctx));
            }
        }

        private async Task Handle(HttpListenerContext ctx)
        {
            string path = ctx.Request.Url.AbsolutePath;
            lock (requests)
            {
                requests.Add(ctx.Request.HttpMethod + " " + ctx.Request.Url.PathAndQuery);
            }
            try
            {
                Func<HttpListenerContext, Task> handler = FindRoute(path);
                if (handler == null)
                    await Write(ctx, 404, "text/plain", "Not found: " + path);
                else
                    await handler(ctx);
            }
            catch (Exception e)
            {
                try
                {
                    await Write(ctx, 500, "text/plain", e.ToString());
                }
                catch (Exception)
                {
                }
            }
            finally
            {
                try
                {
                    ctx.Response.Close();
                }
                catch (Exception)
                {
                }
            }
        }

        private Func<HttpListenerContext, Task> FindRoute(string path)
        {
            string best = null;
            lock (routes)
            {
                foreach (string prefix in routes.Keys)
                {
                    bool match = path == prefix || path.StartsWith(prefix.EndsWith("/") ? prefix : prefix + "/");
                    if (match && (best == null || prefix.Length > best.Length))
                        best = prefix;
                }
                return best == null ? null : routes[best];
            }
        }
    }
}
