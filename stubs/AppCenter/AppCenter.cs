// Stand-in for the Microsoft App Center SDK (AppCenter, Analytics, Crashes): writes what it is given to the log instead of sending it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Microsoft.AppCenter
{
    /// <summary>
    /// The diagnostics service. Start enables it; events, errors and their attachments are written as
    /// "[AppCenter] ..." lines to <see cref="LogWriter"/> (the console unless the host changes it; null silences it).
    /// </summary>
    public static class AppCenter
    {
        private static readonly object Sync = new object();
        private static bool started;
        private static Guid installId;

        /// <summary>
        /// A fixed string here, whereas the real SDK reports the version of the library itself.
        /// </summary>
        public static string SdkVersion => "1.0.0-standin";

        public static TextWriter LogWriter { get; set; } = Console.Out;

        public static void Start(string appSecret, params Type[] services)
        {
            lock (Sync)
            {
                if (started)
                {
                    Write("Start ignored: already started");
                    return;
                }
                started = true;
                // A new id on every Start in each process, whereas the real SDK keeps one install
                // id across app launches.
                installId = Guid.NewGuid();
            }
            Write("Start secret=" + appSecret + " services=" + string.Join(", ", (services ?? new Type[0]).Select(t => t.Name)));
        }

        public static Task<bool> IsEnabledAsync()
        {
            lock (Sync)
                return Task.FromResult(started);
        }

        /// <summary>The id of this installation once started, null before.</summary>
        public static Task<Guid?> GetInstallIdAsync()
        {
            lock (Sync)
                return Task.FromResult(started ? installId : (Guid?)null);
        }

        internal static bool IsStarted
        {
            get
            {
                lock (Sync)
                    return started;
            }
        }

        internal static void Write(string text)
        {
            TextWriter w = LogWriter;
            if (w == null)
                return;
            lock (w)
                w.WriteLine("[AppCenter] " + text);
        }

        internal static string Format(IDictionary<string, string> properties)
        {
            if (properties == null || properties.Count == 0)
                return "";
            return " {" + string.Join(", ", properties.Select(kv => kv.Key + "=" + kv.Value)) + "}";
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        private static bool enabled = true;

        public static Task SetEnabledAsync(bool enabled)
        {
            // Kept only in memory, whereas the real SDK stores the enabled state so it survives a
            // restart.
            Analytics.enabled = enabled;
            AppCenter.Write("Analytics " + (enabled ? "enabled" : "disabled"));
            return Task.CompletedTask;
        }

        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            if (!enabled || !AppCenter.IsStarted)
                return;
            // Names and properties are logged as given, whereas the real SDK applies limits to
            // event names and properties.
            AppCenter.Write("Event: " + name + AppCenter.Format(properties));
        }
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public sealed class ErrorAttachmentLog
    {
        private ErrorAttachmentLog(string fileName, string text)
        {
            FileName = fileName;
            Text = text;
        }

        public string FileName { get; }

        public string Text { get; }

        public static ErrorAttachmentLog AttachmentWithText(string text, string fileName)
        {
            return new ErrorAttachmentLog(fileName, text);
        }
    }

    public static class Crashes
    {
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null,
            params ErrorAttachmentLog[] attachments)
        {
            if (!AppCenter.IsStarted)
                return;
            AppCenter.Write("Error: " + exception?.GetType().FullName + ": " + exception?.Message + AppCenter.Format(properties));
            foreach (ErrorAttachmentLog a in attachments ?? new ErrorAttachmentLog[0])
            {
                if (a == null)
                    continue;
                AppCenter.Write("  attachment " + a.FileName + ":");
                foreach (string line in (a.Text ?? "").Split('\n'))
                    AppCenter.Write("    " + line.TrimEnd('\r'));
            }
        }
    }
}
