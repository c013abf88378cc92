// Stand-in for the personnel web app (frontendURL): one page whose script keeps the session, push subscription and shown path the app hands it.
using System;
using System.Net;
using System.Threading.Tasks;

namespace Dralavan.Servers
{
    public sealed partial class LocalServers
    {
        public const string WEB_PATH = "/web";
        public const string WEB_TITLE = "DralavanCare Personnel";
        /// <summary>The duty phone the page links to ("Call duty phone")</summary>
        public const string DUTY_PHONE = "+4712345678";
        public const string MANUAL_URL = "https://manuals.example/responder";
        public const string SETTINGS_URL = "com.example.care://settings";

        // The app calls setExternalSession(<its token JSON as a JS expression>), setPushSubscription(<JSON>),
        // navigateTo('/alarm/ID'), goBack() and polls hasExternalSession(); state() is for the host and the tests.
        private const string WebScript = @"
var session = null, push = null, path = '/', previousPaths = [];
(function () {
  var p = location.pathname, base = '" + WEB_PATH + @"';
  if (p.indexOf(base) === 0) p = p.substring(base.length);
  path = p && p !== '/' ? p : '/';
})();
console.log('Personnel web app started at ' + location.href + ', path ' + path);

function toObject(value) {
  if (typeof value === 'string') {
    try { value = JSON.parse(value); } catch (e) { return null; }
  }
  return value !== null && typeof value === 'object' ? value : null;
}

function setExternalSession(token) {
  var t = toObject(token);
  session = t && t.accessToken ? t : null;
  console.log(session ? 'External session set' : 'External session cleared');
  return session !== null;
}

function hasExternalSession() {
  return session !== null;
}

function setPushSubscription(subscription) {
  var s = toObject(subscription);
  push = s ? { deviceName: s.deviceName || null, os: s.os || null, pushId: s.pushId || null } : null;
  console.log('Push subscription ' + (push ? 'set for ' + push.deviceName : 'cleared'));
  return push !== null;
}

function showPath(p) {
  path = p;
  document.title = '" + WEB_TITLE + @"' + (path === '/' ? '' : ' - ' + path);
}

function navigateTo(p) {
  p = String(p);
  if (p.charAt(0) !== '/') p = '/' + p;
  if (p !== path) {
    previousPaths.push(path);
    showPath(p);
  }
  return path;
}

function goBack() {
  if (previousPaths.length > 0) showPath(previousPaths.pop());
  return path;
}

function logTimestamp() {
  var now = new Date().toISOString();
  console.log('Timestamp ' + now);
  return now;
}

function state() {
  return { path: path, hasSession: hasExternalSession(), accessToken: session ? session.accessToken : null, push: push };
}

showPath(path);
";

        private void MapWeb()
        {
            Map(WEB_PATH, ServeWebApp);
        }

        private Task ServeWebApp(HttpListenerContext ctx)
        {
            string path = ctx.Request.Url.AbsolutePath;
            if (path == WEB_PATH)
            {
                Redirect(ctx, FrontendUrl);
                return Task.CompletedTask;
            }
            if (path.StartsWith(WEB_PATH + "/personnelapi", StringComparison.Ordinal))
                return Write(ctx, 404, "text/plain", "Not found: " + path);
            string logout = AuthUrl + OIDC_PATH + "/logout?post_logout_redirect_uri=" + Uri.EscapeDataString(FrontendUrl);
            string html = "<!DOCTYPE html>\n<html>\n<head>\n<meta charset=\"utf-8\">\n<title>" + WEB_TITLE + "</title>\n</head>\n<body>\n" +
                "<h1>" + WEB_TITLE + "</h1>\n<nav>\n" +
                "<a href=\"tel:" + DUTY_PHONE + "\">Call duty phone</a>\n" +
                "<a href=\"" + WebUtility.HtmlEncode(MANUAL_URL) + "\">Manual</a>\n" +
                "<a href=\"" + WebUtility.HtmlEncode(SETTINGS_URL) + "\">Settings</a>\n" +
                "<a href=\"" + WebUtility.HtmlEncode(logout) + "\">Log out</a>\n" +
                "</nav>\n<div id=\"app\"></div>\n<script>" + WebScript + "</script>\n</body>\n</html>\n";
            return Write(ctx, 200, "text/html", html);
        }
    }
}
