// Stand-in for Android.Webkit (WebView, WebViewClient, WebSettings, IValueCallback): pages fetched over HTTP, their inline scripts and EvaluateJavascript run with Jint.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Android.Util;
using Jint;
using Jint.Native;
using Jint.Native.Json;
using Xamarin.Forms;

namespace Android.Webkit
{
    public sealed class WebSettings : Java.Lang.Object
    {
        internal WebSettings()
        {
        }

        /// <summary>Off by default as on Android: without it the page's own scripts do not run.</summary>
        public bool JavaScriptEnabled { get; set; }
    }

    /// <summary>Receives the JSON-encoded result of EvaluateJavascript (a Java.Lang.String) on the main loop.</summary>
    public interface IValueCallback
    {
        void OnReceiveValue(Java.Lang.Object value);
    }

    public interface IWebResourceRequest
    {
        Net.Uri Url { get; }

        bool IsForMainFrame { get; }

        bool IsRedirect { get; }

        bool HasGesture { get; }

        string Method { get; }
    }

    public enum ClientError
    {
        Unknown = -1,
        HostLookup = -2,
        Connect = -6,
        Timeout = -8,
        UnsupportedScheme = -10
    }

    public sealed class WebResourceError : Java.Lang.Object
    {
        internal WebResourceError(ClientError code, string description)
        {
            ErrorCode = code;
            Description = description;
        }

        public ClientError ErrorCode { get; }

        public string Description { get; }
    }

    public sealed class WebResourceResponse : Java.Lang.Object
    {
        internal WebResourceResponse(int statusCode, string reasonPhrase, string mimeType)
        {
            StatusCode = statusCode;
            ReasonPhrase = reasonPhrase;
            MimeType = mimeType;
        }

        public int StatusCode { get; }

        public string ReasonPhrase { get; }

        public string MimeType { get; }
    }

    /// <summary>The app's say in the web view's navigation: ShouldOverrideUrlLoading (true = the app handles the URL,
    /// the view does not load it) and the page load events.</summary>
    public class WebViewClient : Java.Lang.Object
    {
        public virtual bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request)
        {
            return ShouldOverrideUrlLoading(view, request.Url.ToString());
        }

        [Obsolete("deprecated")]
        public virtual bool ShouldOverrideUrlLoading(WebView view, string url)
        {
            return false;
        }

        public virtual void OnPageStarted(WebView view, string url, Graphics.Bitmap favicon)
        {
        }

        public virtual void OnPageFinished(WebView view, string url)
        {
        }

        public virtual void OnReceivedError(WebView view, IWebResourceRequest request, WebResourceError error)
        {
        }

        public virtual void OnReceivedHttpError(WebView view, IWebResourceRequest request, WebResourceResponse errorResponse)
        {
        }
    }

    /// <summary>
    /// A browser view without drawing. LoadUrl and navigations started by the page (location.href = ..., a link's
    /// <see cref="Click"/>, server redirects) first ask the WebViewClient's ShouldOverrideUrlLoading; http(s) URLs are
    /// then fetched (HttpClient, cookies kept, completion on the main loop), other schemes are handed to the device
    /// (FormsHost.OpenUri). A loaded page gets a fresh Jint engine with window, document.title, console and location,
    /// and its inline &lt;script&gt; blocks run when Settings.JavaScriptEnabled. Url, Title, Html, Links and the
    /// back/forward history are what the page shows; <see cref="Evaluate"/> reads page state synchronously for the host.
    /// </summary>
    public class WebView : Views.ViewGroup
    {
        private const string TAG = "chromium";

        /// <summary>
        /// Only these globals exist besides Jint's built-ins: no DOM methods, timers, fetch or
        /// events, so page scripts that call document.getElementById, setTimeout and the like
        /// throw, where Android's WebView provides them.
        /// </summary>
        private const string Prelude = @"
var window = globalThis, self = globalThis;
var console = (function () {
  function f(level) {
    return function () {
      __wv_log(level, Array.prototype.map.call(arguments, function (a) {
        return a !== null && typeof a === 'object' ? JSON.stringify(a) : String(a);
      }).join(' '));
    };
  }
  return { log: f('INFO'), info: f('INFO'), debug: f('VERBOSE'), warn: f('WARNING'), error: f('ERROR') };
})();
(function () {
  var loc = {
    get href() { return __wv_href(); },
    set href(v) { __wv_navigate(String(v)); },
    get pathname() { var m = /^[a-z][a-z0-9+.-]*:\/\/[^\/?#]*([^?#]*)/i.exec(__wv_href()); return (m && m[1]) || '/'; },
    assign: function (u) { __wv_navigate(String(u)); },
    replace: function (u) { __wv_navigate(String(u)); },
    reload: function () { __wv_navigate(__wv_href()); },
    toString: function () { return __wv_href(); }
  };
  Object.defineProperty(globalThis, 'location', { get: function () { return loc; }, set: function (v) { loc.href = v; } });
})();
var document = { title: '', get URL() { return location.href; },
  get location() { return location; }, set location(v) { location.href = v; } };
";

        private static readonly HttpClient Http = new HttpClient(new HttpClientHandler
        {
            AllowAutoRedirect = false,
            UseCookies = true,
            CookieContainer = new CookieContainer()
        })
        { Timeout = TimeSpan.FromSeconds(30) };

        private static readonly Regex TitleRx = new Regex(@"<title[^>]*>(.*?)</title\s*>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private static readonly Regex ScriptRx = new Regex(@"<script\b([^>]*)>(.*?)</script\s*>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private static readonly Regex LinkRx = new Regex(@"<a\b[^>]*?\bhref\s*=\s*(?:""([^""]*)""|'([^']*)'|([^\s>]+))[^>]*>(.*?)</a\s*>",
            RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private static readonly Regex SchemeRx = new Regex(@"^[a-zA-Z][a-zA-Z0-9+.\-]*:");

        private readonly List<string> history = new List<string>();
        private int historyIndex = -1;
        private int loadId;
        private Engine engine;
        private IReadOnlyList<(string text, string href)> links = Array.Empty<(string, string)>();

        private enum Entry
        {
            New,
            Same
        }

        public WebView(Content.Context context) : base(context)
        {
            Url = null;
            Html = "";
            Title = "";
        }

        public static bool WebContentsDebuggingEnabled { get; private set; }

        public WebSettings Settings { get; } = new WebSettings();

        public WebViewClient WebViewClient { get; private set; }

        /// <summary>The URL of the shown page (null before the first load).</summary>
        public string Url { get; private set; }

        /// <summary>The shown page's &lt;title&gt; (document.title as the page's script left it).</summary>
        public string Title
        {
            get
            {
                try
                {
                    return engine == null ? title : engine.Evaluate("String(document.title)").AsString();
                }
                catch (Exception)
                {
                    return title;
                }
            }
            private set => title = value;
        }

        private string title;

        /// <summary>Host: the HTML text of the shown page.</summary>
        public string Html { get; private set; }

        /// <summary>Host: the shown page's links (&lt;a href&gt;), text and href as written in the HTML.</summary>
        public IReadOnlyList<(string text, string href)> Links => links;

        /// <summary>Host: true while a page is being fetched.</summary>
        public bool IsLoading { get; private set; }

        public static void SetWebContentsDebuggingEnabled(bool enabled)
        {
            // Only records the flag here; on Android it lets desktop DevTools attach to the app's
            // web views.
            WebContentsDebuggingEnabled = enabled;
        }

        public virtual void SetWebViewClient(WebViewClient client)
        {
            WebViewClient = client;
        }

        public void LoadUrl(string url)
        {
            Navigate(url, false, false, Entry.New);
        }

        public void LoadDataWithBaseURL(string baseUrl, string data, string mimeType, string encoding, string historyUrl)
        {
            // mimeType, encoding and historyUrl are ignored: the base URL, or about:blank when
            // null, becomes Url and the history entry, whereas Android records historyUrl in the
            // history; both page events also fire before this returns.
            loadId++;
            string url = baseUrl ?? "about:blank";
            WebViewClient?.OnPageStarted(this, url, null);
            Show(url, data ?? "", Entry.New);
            WebViewClient?.OnPageFinished(this, url);
        }

        public bool CanGoBack() => historyIndex > 0;

        public bool CanGoForward() => historyIndex >= 0 && historyIndex < history.Count - 1;

        public void GoBack()
        {
            if (CanGoBack())
                Load(history[--historyIndex], Entry.Same);
        }

        public void GoForward()
        {
            if (CanGoForward())
                Load(history[++historyIndex], Entry.Same);
        }

        public void Reload()
        {
            if (Url != null)
                Load(Url, Entry.Same);
        }

        public void StopLoading()
        {
            loadId++;
            IsLoading = false;
        }

        /// <summary>Evaluates in the shown page; the callback gets the JSON-encoded result on the main loop.</summary>
        public void EvaluateJavascript(string script, IValueCallback resultCallback)
        {
            FormsHost.Post(() =>
            {
                string result = Evaluate(script);
                resultCallback?.OnReceiveValue(new Java.Lang.String(result));
            });
        }

        /// <summary>Host: evaluates in the shown page now (main thread) and returns the result JSON-encoded as
        /// EvaluateJavascript does ("null" for undefined/null or an error, strings quoted).</summary>
        public string Evaluate(string script)
        {
            Engine e = engine ?? (engine = NewEngine("about:blank"));
            try
            {
                JsValue value = e.Evaluate(script ?? "");
                JsValue json = new JsonSerializer(e).Serialize(value, JsValue.Undefined, JsValue.Undefined);
                return json.IsString() ? json.AsString() : "null";
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogPriority.Error, TAG, "[ERROR:CONSOLE] \"Uncaught " + ex.Message + "\", source: " + Url);
                return "null";
            }
        }

        /// <summary>Host: follows the first link whose text is text (else the first that contains it, ignoring case)
        /// as a tap on it would; false when the page has no such link.</summary>
        public bool Click(string text)
        {
            (string text, string href) link = default;
            foreach (var l in links)
                if (l.text == text) { link = l; break; }
            if (link.href == null)
                foreach (var l in links)
                    if (l.text.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0) { link = l; break; }
            if (link.href == null)
                return false;
            Navigate(Resolve(Url, link.href), true, false, Entry.New);
            return true;
        }

        private void Navigate(string url, bool byPage, bool redirect, Entry entry)
        {
            if (string.IsNullOrEmpty(url))
                return;
            if (url.StartsWith("javascript:", StringComparison.OrdinalIgnoreCase))
            {
                Evaluate(Uri.UnescapeDataString(url.Substring(11)));
                return;
            }
            if (WebViewClient != null && WebViewClient.ShouldOverrideUrlLoading(this, new Request(url, redirect, byPage)))
                return;
            if (IsHttp(url) || url == "about:blank")
                Load(url, entry);
            else
                FormsHost.OpenUri(url);
        }

        private static bool IsHttp(string url)
        {
            return url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || url.StartsWith("https://", StringComparison.OrdinalIgnoreCase);
        }

        private void Load(string url, Entry entry)
        {
            int id = ++loadId;
            // OnPageStarted runs inside the calling LoadUrl, GoBack or Reload here, and for
            // non-http pages OnPageFinished does too, while Android's WebView reports both later
            // from its message loop.
            WebViewClient?.OnPageStarted(this, url, null);
            if (!IsHttp(url))
            {
                Show(url, url == Url ? Html : "", entry);
                WebViewClient?.OnPageFinished(this, url);
                return;
            }
            IsLoading = true;
            Task.Run(async () =>
            {
                try
                {
                    using (HttpResponseMessage resp = await Http.GetAsync(url).ConfigureAwait(false))
                    {
                        string body = await resp.Content.ReadAsStringAsync().ConfigureAwait(false);
                        int status = (int)resp.StatusCode;
                        string location = resp.Headers.Location?.OriginalString;
                        string reason = resp.ReasonPhrase;
                        string mime = resp.Content.Headers.ContentType?.MediaType ?? "text/html";
                        FormsHost.Post(() => Loaded(id, url, entry, status, reason, mime, location, body));
                    }
                }
                catch (Exception ex)
                {
                    FormsHost.Post(() => Failed(id, url, entry, ex));
                }
            });
        }

        private void Loaded(int id, string url, Entry entry, int status, string reason, string mime, string location, string body)
        {
            if (id != loadId)
                return;
            if (status >= 300 && status < 400 && location != null)
            {
                Navigate(Resolve(url, location), false, true, entry);
                return;
            }
            IsLoading = false;
            Show(url, body, entry);
            if (status >= 400)
                WebViewClient?.OnReceivedHttpError(this, new Request(url, false, false), new WebResourceResponse(status, reason, mime));
            WebViewClient?.OnPageFinished(this, url);
        }

        private void Failed(int id, string url, Entry entry, Exception ex)
        {
            if (id != loadId)
                return;
            IsLoading = false;
            ClientError code = ex is TaskCanceledException ? ClientError.Timeout
                : ex is HttpRequestException hre && hre.HttpRequestError == HttpRequestError.NameResolutionError ? ClientError.HostLookup
                : ClientError.Connect;
            Log.WriteLine(LogPriority.Warn, TAG, "Failed to load " + url + ": " + ex.Message);
            Show(url, "<html><head><title>Webpage not available</title></head><body>" + WebUtility.HtmlEncode(ex.Message) + "</body></html>", entry);
            WebViewClient?.OnReceivedError(this, new Request(url, false, false), new WebResourceError(code, ex.Message));
            WebViewClient?.OnPageFinished(this, url);
        }

        /// <summary>Makes the fetched page the shown one: history, a fresh engine, then its inline scripts.</summary>
        private void Show(string url, string html, Entry entry)
        {
            if (entry == Entry.New || historyIndex < 0)
            {
                if (historyIndex < history.Count - 1)
                    history.RemoveRange(historyIndex + 1, history.Count - historyIndex - 1);
                history.Add(url);
                historyIndex = history.Count - 1;
            }
            else
            {
                history[historyIndex] = url;
            }
            Url = url;
            Html = html;
            Match t = TitleRx.Match(html);
            title = t.Success ? WebUtility.HtmlDecode(t.Groups[1].Value).Trim() : "";
            var found = new List<(string, string)>();
            foreach (Match m in LinkRx.Matches(html))
            {
                string href = m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Success ? m.Groups[2].Value : m.Groups[3].Value;
                string text = Regex.Replace(Regex.Replace(m.Groups[4].Value, "<[^>]*>", ""), @"\s+", " ");
                found.Add((WebUtility.HtmlDecode(text).Trim(), WebUtility.HtmlDecode(href)));
            }
            links = found;
            Engine e = engine = NewEngine(url);
            e.Execute("document.title = " + System.Text.Json.JsonSerializer.Serialize(title));
            if (!Settings.JavaScriptEnabled)
                return;
            foreach (Match m in ScriptRx.Matches(html))
            {
                string attrs = m.Groups[1].Value;
                // Scripts with a src attribute are skipped with a warning, while Android's WebView
                // fetches and runs them.
                if (Regex.IsMatch(attrs, @"\bsrc\s*=", RegexOptions.IgnoreCase))
                {
                    Log.WriteLine(LogPriority.Warn, TAG, "External script not loaded (inline scripts only): " + attrs.Trim());
                    continue;
                }
                Match type = Regex.Match(attrs, @"\btype\s*=\s*[""']?([^""'\s>]+)", RegexOptions.IgnoreCase);
                // Any declared type without "javascript" in it is skipped, so a type="module"
                // script does not run here, although a browser runs it.
                if (type.Success && type.Groups[1].Value.IndexOf("javascript", StringComparison.OrdinalIgnoreCase) < 0)
                    continue;
                try
                {
                    e.Execute(m.Groups[2].Value);
                }
                catch (Exception ex)
                {
                    Log.WriteLine(LogPriority.Error, TAG, "[ERROR:CONSOLE] \"Uncaught " + ex.Message + "\", source: " + url);
                }
            }
        }

        private Engine NewEngine(string url)
        {
            // A script running over 10 seconds or nesting calls deeper than 500 is aborted with an
            // error that the callers log as uncaught, where Android's WebView lets a long script
            // keep running.
            var e = new Engine(o => o.TimeoutInterval(TimeSpan.FromSeconds(10)).LimitRecursion(500));
            e.SetValue("__wv_href", new Func<string>(() => url));
            e.SetValue("__wv_log", new Action<string, string>((level, msg) =>
                Log.WriteLine(level == "ERROR" ? LogPriority.Error : level == "WARNING" ? LogPriority.Warn : LogPriority.Info, TAG,
                    "[" + level + ":CONSOLE] \"" + msg + "\", source: " + url)));
            // a page's navigation runs after its script, on the main loop, and only while the page is still shown
            e.SetValue("__wv_navigate", new Action<string>(target => FormsHost.Post(() =>
            {
                // Every navigation started by the page, including location.replace and
                // location.reload from the prelude, adds a new history entry here, whereas a
                // browser's replace swaps the current entry and reload keeps it.
                if (engine == e)
                    Navigate(Resolve(url, target), true, false, Entry.New);
            })));
            e.Execute(Prelude);
            return e;
        }

        private static string Resolve(string baseUrl, string href)
        {
            href = href.Trim();
            if (SchemeRx.IsMatch(href))
                return href;
            if (baseUrl != null && Uri.TryCreate(baseUrl, UriKind.Absolute, out Uri b) && Uri.TryCreate(b, href, out Uri r))
                return r.AbsoluteUri;
            return href;
        }

        private sealed class Request : IWebResourceRequest
        {
            public Request(string url, bool redirect, bool gesture)
            {
                Url = Net.Uri.Parse(url);
                IsRedirect = redirect;
                HasGesture = gesture;
            }

            public Net.Uri Url { get; }

            public bool IsForMainFrame => true;

            public bool IsRedirect { get; }

            public bool HasGesture { get; }

            public string Method => "GET";
        }
    }
}
