// The Android device as the host program plays it: starts the app's launcher activity, runs the main loop,
// prints the shown screen as an indented text tree and carries out the typed commands.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using Android.App;
using Android.Content;
using Dralavan.Servers;
using VelriRen.XF.Views;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Dralavan.Host
{
    public class Device
    {
        public const string HELP = "commands: screen | tap TEXT | type FIELD TEXT | pick FIELD ITEM | back | push KEY=VALUE... | "
            + "notifications | open N | browser [USER] | sleep | resume | wait MS | position LAT LON | restart | quit";

        /// <summary>The Firebase token of this device.</summary>
        public const string FIREBASE_TOKEN = "fcm-host-device-token";

        private readonly List<string> said = new List<string>();
        private int browsed;

        /// <summary>The stand-in servers the app's settings point at.</summary>
        public LocalServers Servers { get; private set; }

        /// <summary>Starts the app in a data folder (a new temporary one when null): the launcher activity, then what it
        /// starts. A new data folder gets the settings that point the app at the stand-in servers.</summary>
        public void Start(string dataDir = null, LocalServers servers = null)
        {
            Servers = servers ?? LocalServers.Start();
            // a fresh device process: no app, activities, notifications or log outputs left from before
            VelriRen.App.DralavanApp.SetDralavanApp(null);
            VelriRen.Log.FLog.Reset();
            AndroidHost.Reset();
            foreach (Alert alert in FormsHost.PendingAlerts)
                alert.Answer(null);
            FileSystem.AppDataDirectory = dataDir ?? Path.Combine(Path.GetTempPath(), "dralavan-host-" + Guid.NewGuid().ToString("N"));
            string props = Path.Combine(FileSystem.AppDataDirectory, "AppProp.json");
            if (!File.Exists(props))
                File.WriteAllText(props, "{\"Main\": {\"deplListUrl\": \"" + Servers.DeploymentsUrl + "\", \"deplUrl\": \"\"}}");
            FormsHost.SetMainThread();
            FormsHost.AlertShown = a => { };
            FormsHost.UriOpened = uri => said.Add("opened " + uri);
            AndroidHost.AddAppAssembly(typeof(Responder.Droid.MainActivity).Assembly);
            AndroidHost.SetFirebaseToken(FIREBASE_TOKEN);
            AndroidHost.LaunchMain(typeof(Responder.Droid.MainActivity).Assembly);
            Pump(600);
        }

        public void Stop()
        {
            AndroidHost.Sleep();
            Pump(100);
        }

        /// <summary>Runs the main loop for at least ms milliseconds and until it has been quiet for a while.</summary>
        public void Pump(int ms = 300)
        {
            DateTime end = DateTime.UtcNow.AddMilliseconds(ms);
            DateTime quiet = DateTime.UtcNow.AddMilliseconds(150);
            while (DateTime.UtcNow < end || DateTime.UtcNow < quiet)
            {
                if (FormsHost.RunPending() > 0)
                    quiet = DateTime.UtcNow.AddMilliseconds(150);
                else
                    FormsHost.WaitForPending(TimeSpan.FromMilliseconds(10));
            }
            AndroidHost.RenderShownPage();
        }

        /// <summary>Carries out one command and returns what the device shows afterwards.</summary>
        public string Run(string line)
        {
            string[] words = line.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            string rest = words.Length > 1 ? words[1].Trim() : "";
            string result;
            switch (words[0])
            {
                case "screen": result = null; break;
                case "tap": result = Tap(rest); break;
                case "type": result = Type(rest); break;
                case "pick": result = Pick(rest); break;
                case "back": AndroidHost.Back(); result = null; break;
                case "push": result = Push(rest); break;
                case "notifications": Pump(100); return Notifications();
                case "open": result = AndroidHost.TapNotification(int.TryParse(rest, out int n) ? n - 1 : -1) ? null : "no notification " + rest; break;
                case "browser": result = Browser(rest); break;
                case "sleep": AndroidHost.Sleep(); result = null; break;
                case "resume": AndroidHost.Wake(); result = null; break;
                case "wait": Pump(int.TryParse(rest, out int ms) ? ms : 1000); return Screen();
                case "position": result = Position(rest); break;
                case "restart": Stop(); Start(FileSystem.AppDataDirectory, Servers); result = null; break;
                default: return HELP;
            }
            Pump();
            return (result != null ? result + "\n" : "") + Screen();
        }

        // ---- the screen

        public string Screen()
        {
            var sb = new StringBuilder();
            foreach (string s in said)
                sb.Append("(").Append(s).Append(")\n");
            said.Clear();
            Page page = FormsHost.ShownPage;
            if (page == null)
                sb.Append("[no page]\n");
            else
                Print(page, 0, sb);
            foreach (Alert a in FormsHost.PendingAlerts)
            {
                sb.Append("ALERT ").Append(a.Title).Append(": ").Append(a.Message).Append('\n');
                sb.Append("  [").Append(string.Join("] [", a.Choices)).Append("]\n");
            }
            return sb.ToString().TrimEnd();
        }

        private static void Print(Element e, int depth, StringBuilder sb)
        {
            if (e is VisualElement ve && !ve.IsVisible)
                return;
            string line = Describe(e);
            if (line != null)
            {
                sb.Append(' ', depth * 2).Append(line).Append('\n');
                depth++;
            }
            if (e is WebView wv && Page(wv) is Android.Webkit.WebView page)
            {
                string state = page.Evaluate("typeof state == 'function' ? state() : null");
                state = System.Text.RegularExpressions.Regex.Replace(state, "\"([^\"]{24})[^\"]{8,}\"", "\"$1...\"");
                sb.Append(' ', depth * 2).Append("page ").Append(state).Append('\n');
                foreach (var (text, href) in page.Links)
                    sb.Append(' ', depth * 2).Append("{").Append(text).Append("} ").Append(href).Append('\n');
            }
            foreach (Element c in FormsHost.ChildrenOf(e))
                Print(c, depth, sb);
        }

        /// <summary>The Android web view that shows a Forms WebView (once its renderer exists).</summary>
        public static Android.Webkit.WebView Page(WebView wv) =>
            (AndroidHost.GetRenderer(wv) as Xamarin.Forms.Platform.Android.WebViewRenderer)?.Control;

        private static string Describe(Element e)
        {
            switch (e)
            {
                case Page p: return "== " + (p.Title ?? p.GetType().Name) + " ==";
                case Label l when l.FormattedText != null:
                    return string.Concat(l.FormattedText.Spans.Select(s => s.GestureRecognizers.Count > 0 ? "{" + s.Text + "}" : s.Text));
                case Label l: return string.IsNullOrEmpty(l.Text) ? null : l.Text;
                case Entry en: return "[" + (en.Placeholder ?? "entry") + ": " + (en.IsPassword && !string.IsNullOrEmpty(en.Text) ? "***" : en.Text) + "]";
                case Editor ed: return "[" + (ed.Placeholder ?? "text") + ": " + ed.Text + "]";
                case Picker pk: return "[pick: " + pk.SelectedItem + "] (" + string.Join(" | ", pk.ItemsSource?.Cast<object>() ?? new object[0]) + ")";
                case DatePicker dp: return "[date: " + dp.Date.ToString("yyyy-MM-dd") + "]";
                case TimePicker tp: return "[time: " + tp.Time + "]";
                case Button b: return "<" + b.Text + ">" + (b.IsEnabled ? "" : " (disabled)");
                case ImageButton ib: return "<image " + ib.Source + ">";
                case Switch sw: return "switch " + (sw.IsToggled ? "on" : "off");
                case CheckBox cb: return "checkbox " + (cb.IsChecked ? "on" : "off");
                case ActivityIndicator ai: return ai.IsRunning ? "(busy...)" : null;
                case Image im: return im.Source == null ? null : "image " + im.Source;
                case WebView wv: return "web " + (wv.Source as UrlWebViewSource)?.Url;
                case ClickableFrame _: return "*";
                case Microcharts.Forms.ChartView cv: return "chart: " + string.Join(" | ", cv.Chart.Entries.Select(x => x.Label + " " + x.ValueLabel));
                case ListView _: return "list:";
                case Cell _: return "-";
                default: return null;
            }
        }

        // ---- input

        private static IEnumerable<Element> Visible(Element e)
        {
            if (e == null || (e is VisualElement ve && !ve.IsVisible))
                yield break;
            yield return e;
            foreach (Element c in FormsHost.ChildrenOf(e))
                foreach (Element d in Visible(c))
                    yield return d;
        }

        private static bool Matches(string text, string wanted) =>
            text != null && text.Trim().Equals(wanted, StringComparison.OrdinalIgnoreCase);

        private string Tap(string text)
        {
            Alert alert = FormsHost.PendingAlerts.FirstOrDefault();
            if (alert != null)
            {
                string choice = alert.Choices.FirstOrDefault(c => Matches(c, text));
                if (choice == null)
                    return "the alert offers [" + string.Join("] [", alert.Choices) + "]";
                alert.Answer(choice);
                return null;
            }
            List<Element> shown = Visible(FormsHost.ShownPage).ToList();
            foreach (Element e in shown)
            {
                if (e is Button b && Matches(b.Text, text))
                {
                    b.SendClicked();
                    return null;
                }
                if (e is ImageButton ib && Matches(ib.Source?.ToString(), text))
                {
                    ib.SendClicked();
                    return null;
                }
            }
            // A tappable span of a formatted text (a link in a message)
            Span span = shown.OfType<Label>().Where(l => l.FormattedText != null).SelectMany(l => l.FormattedText.Spans)
                .FirstOrDefault(s => s.GestureRecognizers.Count > 0 && Matches(s.Text, text));
            if (span != null)
            {
                foreach (TapGestureRecognizer g in span.GestureRecognizers.OfType<TapGestureRecognizer>())
                    g.SendTapped();
                return null;
            }
            Label label = shown.OfType<Label>().FirstOrDefault(l => Matches(l.Text, text))
                ?? shown.OfType<Label>().FirstOrDefault(l => l.Text != null && l.Text.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0);
            if (label == null)
            {
                foreach (WebView wv in shown.OfType<WebView>())
                {
                    if (Page(wv)?.Click(text) == true)
                        return null;
                }
                return "nothing to tap: " + text;
            }
            for (Element e = label; e != null; e = e.Parent)
            {
                if (e is ClickableFrame cf)
                {
                    // held down as long as the frame asks (its ClickTime) before it is let go
                    if (!AndroidHost.Tap(cf, () => Pump(cf.ClickTime)))
                    {
                        cf.OnPressed();
                        Pump(cf.ClickTime);
                        cf.OnReleased(false);
                    }
                    return null;
                }
                if (e is Cell cell && cell.Parent is ListView list)
                {
                    list.SendItemTapped(list.Cells.ToList().IndexOf(cell));
                    return null;
                }
            }
            // A label tapped beside a check box or switch toggles it, as a tap on its row does on the device.
            foreach (Element e in shown.Skip(shown.IndexOf(label) + 1).TakeWhile(e => !(e is Label)))
            {
                if (e is CheckBox box) { box.IsChecked = !box.IsChecked; return null; }
                if (e is Switch sw) { sw.IsToggled = !sw.IsToggled; return null; }
            }
            return "not tappable: " + text;
        }

        private static List<(string name, View field)> Fields()
        {
            var fields = new List<(string, View)>();
            string lastLabel = null;
            foreach (Element e in Visible(FormsHost.ShownPage))
            {
                if (e is Label l && !string.IsNullOrEmpty(l.Text))
                    lastLabel = l.Text;
                else if (e is Entry en)
                    fields.Add((en.Placeholder ?? lastLabel, en));
                else if (e is Editor ed)
                    fields.Add((ed.Placeholder ?? lastLabel, ed));
                else if (e is Picker || e is DatePicker || e is TimePicker)
                    fields.Add((lastLabel, (View)e));
            }
            return fields;
        }

        /// <summary>The field named by its placeholder or the label before it, or by #N (its place on the screen).</summary>
        private static View Field(string rest, out string value)
        {
            value = null;
            List<(string name, View field)> fields = Fields();
            if (rest.StartsWith("#"))
            {
                string[] p = rest.Split(' ', 2);
                value = p.Length > 1 ? p[1] : "";
                return int.TryParse(p[0].Substring(1), out int i) && i >= 1 && i <= fields.Count ? fields[i - 1].field : null;
            }
            foreach (var (name, field) in fields.OrderByDescending(f => f.name?.Length ?? 0))
            {
                if (name != null && rest.StartsWith(name + " ", StringComparison.OrdinalIgnoreCase))
                {
                    value = rest.Substring(name.Length + 1);
                    return field;
                }
            }
            return null;
        }

        private string Type(string rest)
        {
            View field = Field(rest, out string value);
            switch (field)
            {
                case Entry en:
                    // Completed is raised after every typed text here, whereas on a device an
                    // Entry raises it only when the user presses the return key.
                    en.Focus();
                    en.Text = value;
                    en.SendCompleted();
                    en.Unfocus();
                    return null;
                case Editor ed:
                    ed.Text = value;
                    return null;
                case DatePicker dp when DateTime.TryParse(value, out DateTime d):
                    dp.Date = d;
                    return null;
                case TimePicker tp when TimeSpan.TryParse(value, out TimeSpan t):
                    tp.Time = t;
                    return null;
            }
            return "no field to type into: " + rest + " (fields: " + string.Join(", ", Fields().Select(f => f.name)) + ")";
        }

        private string Pick(string rest)
        {
            // Only a Picker's ItemsSource is searched. A Picker filled through its Items list
            // alone, which a device user could still pick from, gives the "no field to pick in"
            // answer.
            if (Field(rest, out string value) is Picker picker && picker.ItemsSource != null)
            {
                int i = 0;
                foreach (object item in picker.ItemsSource)
                {
                    if (Matches(item?.ToString(), value))
                    {
                        picker.SelectedIndex = i;
                        return null;
                    }
                    i++;
                }
                return "no item " + value;
            }
            return "no field to pick in: " + rest;
        }

        /// <summary>Sets the position the device's location service reports (Xamarin.Essentials Geolocation).</summary>
        private static string Position(string rest)
        {
            string[] v = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (v.Length != 2 || !double.TryParse(v[0], NumberStyles.Float, CultureInfo.InvariantCulture, out double lat)
                || !double.TryParse(v[1], NumberStyles.Float, CultureInfo.InvariantCulture, out double lon))
                return "position LAT LON";
            Geolocation.Position = new Location(lat, lon);
            return null;
        }

        private string Push(string rest)
        {
            var data = new Dictionary<string, string>();
            foreach (string pair in rest.Split(' ', StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = pair.IndexOf('=');
                if (eq > 0)
                    data[pair.Substring(0, eq)] = pair.Substring(eq + 1).Replace('_', ' ');
            }
            return AndroidHost.DeliverFirebaseMessage(data) ? null : "no messaging service";
        }

        /// <summary>Plays the browser for the URL the app last opened: follows its redirects as the user (login_hint)
        /// and hands a redirect to the app's own scheme back to the app as a VIEW intent.</summary>
        private string Browser(string user)
        {
            string url = null;
            for (int i = 0; i < 50 && url == null; i++)
            {
                url = FormsHost.OpenedUris.Skip(browsed).LastOrDefault(u => u.StartsWith("http"));
                if (url == null)
                    Pump(100);
            }
            if (url == null)
                return "the app opened no web address";
            browsed = FormsHost.OpenedUris.Count;
            if (user.Length > 0)
                url += (url.Contains('?') ? "&" : "?") + "login_hint=" + Uri.EscapeDataString(user);
            using (var http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }))
            {
                for (int i = 0; i < 10; i++)
                {
                    HttpResponseMessage response = http.GetAsync(url).Result;
                    Uri location = response.Headers.Location;
                    if (location == null)
                        return "browser shows " + (int)response.StatusCode + ": " + response.Content.ReadAsStringAsync().Result;
                    if (!location.IsAbsoluteUri)
                        location = new Uri(new Uri(url), location);
                    url = location.AbsoluteUri;
                    if (location.Scheme != Uri.UriSchemeHttp && location.Scheme != Uri.UriSchemeHttps)
                    {
                        AndroidHost.Deliver(new Intent(Intent.ActionView, Android.Net.Uri.Parse(url)));
                        return "browser returned " + url;
                    }
                }
            }
            return "too many redirects";
        }

        public string Notifications()
        {
            var sb = new StringBuilder("channels:\n");
            foreach (NotificationChannel c in AndroidHost.Channels)
                sb.Append("  ").Append(c.Id).Append(" \"").Append(c.Name).Append("\" importance ").Append(c.Importance)
                    .Append(c.ShouldVibrate() ? ", vibrates" : "").Append(c.Sound != null ? ", sound " + c.Sound : "").Append('\n');
            sb.Append("notifications:\n");
            int n = 1;
            foreach (var p in AndroidHost.Notifications)
                sb.Append("  ").Append(n++).Append(". ").Append(p).Append('\n');
            return sb.ToString().TrimEnd();
        }
    }
}
