// Stand-in for Xamarin.Forms.Platform.Android's WebViewRenderer and FormsWebViewClient: the Forms WebView joined to Android.Webkit.WebView.
using System.ComponentModel;
using System.Threading.Tasks;
using AContext = global::Android.Content.Context;
using AWebView = global::Android.Webkit.WebView;
using AWebViewClient = global::Android.Webkit.WebViewClient;
using global::Android.Webkit;

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// Makes the Android WebView (Control) for a Forms WebView: JavaScript on, a FormsWebViewClient, the element's
    /// Source loaded when attached and whenever it changes, EvaluateJavaScriptRequested answered by
    /// Control.EvaluateJavascript, ReloadRequested by Control.Reload. After each load the element's Source is the
    /// page's URL (as Xamarin.Forms does), without loading it again.
    /// </summary>
    public class WebViewRenderer : ViewRenderer<WebView, AWebView>
    {
        public const string AssetBaseUrl = "file:///android_asset/";

        private bool ignoreSourceChanges;

        public WebViewRenderer(AContext context) : base(context)
        {
        }

        /// <summary>The kind of the navigation under way, for the Navigating/Navigated arguments.</summary>
        internal WebNavigationEvent EventState { get; set; } = WebNavigationEvent.NewPage;

        protected override AWebView CreateNativeControl() => new AWebView(Context);

        protected virtual AWebViewClient GetWebViewClient() => new FormsWebViewClient(this);

        protected override void OnElementChanged(ElementChangedEventArgs<WebView> e)
        {
            base.OnElementChanged(e);
            if (e.OldElement != null)
            {
                e.OldElement.EvaluateJavaScriptRequested = null;
                e.OldElement.ReloadRequested -= OnReloadRequested;
            }
            if (e.NewElement != null)
            {
                // Xamarin.Forms also subscribes the element's EvalRequested, GoBackRequested and
                // GoForwardRequested here. This stub wires only script evaluation and reload, so
                // back and forward requests from the element do nothing.
                Control.Settings.JavaScriptEnabled = true;
                Control.SetWebViewClient(GetWebViewClient());
                e.NewElement.EvaluateJavaScriptRequested = OnEvaluateJavaScriptRequested;
                e.NewElement.ReloadRequested += OnReloadRequested;
                Load();
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == nameof(WebView.Source) && !ignoreSourceChanges)
                Load();
        }

        internal void SetSourceFromPage(string url)
        {
            ignoreSourceChanges = true;
            try
            {
                Element.Source = new UrlWebViewSource { Url = url };
            }
            finally
            {
                ignoreSourceChanges = false;
            }
        }

        private void Load()
        {
            if (Control == null)
                return;
            // Only URL and HTML sources load here, and an empty URL loads nothing. Xamarin.Forms
            // instead calls the source's own Load with the renderer, so any WebViewSource kind can
            // load itself, and then it updates CanGoBack and CanGoForward, which this stub never
            // does.
            switch (Element?.Source)
            {
                case UrlWebViewSource u when !string.IsNullOrEmpty(u.Url):
                    EventState = WebNavigationEvent.NewPage;
                    Control.LoadUrl(u.Url);
                    break;
                case HtmlWebViewSource h:
                    EventState = WebNavigationEvent.NewPage;
                    Control.LoadDataWithBaseURL(h.BaseUrl ?? AssetBaseUrl, h.Html, "text/html", "UTF-8", null);
                    break;
            }
        }

        private Task<string> OnEvaluateJavaScriptRequested(string script)
        {
            var result = new JavascriptResult();
            Control.EvaluateJavascript(script, result);
            return result.JsResult;
        }

        private void OnReloadRequested(object sender, System.EventArgs e)
        {
            EventState = WebNavigationEvent.Refresh;
            Control.Reload();
        }

        private sealed class JavascriptResult : Java.Lang.Object, IValueCallback
        {
            private readonly TaskCompletionSource<string> source = new TaskCompletionSource<string>();

            public Task<string> JsResult => source.Task;

            public void OnReceiveValue(Java.Lang.Object value)
            {
                source.TrySetResult(value?.ToString());
            }
        }
    }

    /// <summary>Raises the Forms WebView's Navigating for each navigation (cancelled = the URL is not loaded) and its
    /// Navigated after each page load (Failure on a network or HTTP error).</summary>
    public class FormsWebViewClient : AWebViewClient
    {
        private readonly WebViewRenderer renderer;
        private WebNavigationResult result = WebNavigationResult.Success;

        public FormsWebViewClient(WebViewRenderer renderer)
        {
            this.renderer = renderer;
        }

        public override bool ShouldOverrideUrlLoading(AWebView view, IWebResourceRequest request)
        {
            WebView element = renderer?.Element;
            string url = request?.Url?.ToString();
            if (element == null || string.IsNullOrWhiteSpace(url))
                return true;
            if (url == WebViewRenderer.AssetBaseUrl)
                return false;
            var args = new WebNavigatingEventArgs(renderer.EventState, new UrlWebViewSource { Url = url }, url);
            renderer.EventState = WebNavigationEvent.NewPage;
            return !element.SendNavigating(args);
        }

        public override void OnPageStarted(AWebView view, string url, global::Android.Graphics.Bitmap favicon)
        {
            result = WebNavigationResult.Success;
        }

        public override void OnReceivedError(AWebView view, IWebResourceRequest request, WebResourceError error)
        {
            if (request.IsForMainFrame)
                result = error.ErrorCode == ClientError.Timeout ? WebNavigationResult.Timeout : WebNavigationResult.Failure;
        }

        public override void OnReceivedHttpError(AWebView view, IWebResourceRequest request, WebResourceResponse errorResponse)
        {
            if (request.IsForMainFrame)
                result = WebNavigationResult.Failure;
        }

        public override void OnPageFinished(AWebView view, string url)
        {
            WebView element = renderer?.Element;
            if (element == null || url == WebViewRenderer.AssetBaseUrl)
                return;
            WebNavigationEvent kind = renderer.EventState;
            renderer.EventState = WebNavigationEvent.NewPage;
            var source = new UrlWebViewSource { Url = url };
            if (url != "about:blank")
                renderer.SetSourceFromPage(url);
            element.SendNavigated(new WebNavigatedEventArgs(kind, source, url, result));
        }
    }
}
