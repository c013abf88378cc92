// Stand-in for Android.OS, Android.Util and Android.Runtime: Bundle, Build, Process, Log (to the host's log writer), DisplayMetrics, resource-id hooks.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Android.App;

namespace Android.OS
{
    /// <summary>Typed key/value pairs; a get of a missing key or of another type gives the default.</summary>
    public class Bundle : Java.Lang.Object
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public Bundle()
        {
        }

        public Bundle(Bundle other)
        {
            if (other != null)
                PutAll(other);
        }

        public bool IsEmpty => values.Count == 0;

        /// <summary>
        /// Returns a snapshot list of the keys, so later puts and removals do not show in it;
        /// Android's keySet is a set backed by the bundle's own map.
        /// </summary>
        public ICollection<string> KeySet() => values.Keys.ToList();

        public bool ContainsKey(string key) => key != null && values.ContainsKey(key);

        /// <summary>
        /// A null key makes these puts throw ArgumentNullException from the dictionary, whereas
        /// Android's Bundle stores a value under a null key.
        /// </summary>
        public void PutInt(string key, int value) => values[key] = value;

        public void PutLong(string key, long value) => values[key] = value;

        public void PutFloat(string key, float value) => values[key] = value;

        public void PutDouble(string key, double value) => values[key] = value;

        public void PutBoolean(string key, bool value) => values[key] = value;

        public void PutString(string key, string value) => values[key] = value;

        public int GetInt(string key) => GetInt(key, 0);

        public int GetInt(string key, int defaultValue) => Get(key, defaultValue);

        public long GetLong(string key) => Get(key, 0L);

        public float GetFloat(string key) => Get(key, 0f);

        public double GetDouble(string key) => Get(key, 0.0);

        public bool GetBoolean(string key) => Get(key, false);

        public string GetString(string key) => Get<string>(key, null);

        public void PutAll(Bundle other)
        {
            foreach (KeyValuePair<string, object> kv in other.values)
                values[kv.Key] = kv.Value;
        }

        public override string ToString()
        {
            var sb = new StringBuilder("Bundle[{");
            sb.Append(string.Join(", ", values.Select(kv => kv.Key + "=" + Convert.ToString(kv.Value, CultureInfo.InvariantCulture))));
            return sb.Append("}]").ToString();
        }

        private T Get<T>(string key, T defaultValue)
        {
            if (key != null && values.TryGetValue(key, out object v) && v is T t)
                return t;
            return defaultValue;
        }
    }

    public sealed class PersistableBundle : Java.Lang.Object
    {
    }

    public enum BuildVersionCodes
    {
        O = 26
    }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>The host's API level (AndroidHost.SdkVersion).</summary>
            public static BuildVersionCodes SdkInt => (BuildVersionCodes)AndroidHost.SdkVersion;
        }
    }

    public static class Process
    {
        public static int MyPid() => Environment.ProcessId;
    }
}

namespace Android.Util
{
    public enum LogPriority
    {
        Verbose = 2,
        Debug = 3,
        Info = 4,
        Warn = 5,
        Error = 6,
        Assert = 7
    }

    /// <summary>Writes "P/tag: message" lines to AndroidHost.LogWriter (the console unless the host changes it).</summary>
    public static class Log
    {
        private const string LETTERS = "??VDIWEA";

        public static int Debug(string tag, string msg) => WriteLine(LogPriority.Debug, tag, msg);

        public static int Info(string tag, string msg) => WriteLine(LogPriority.Info, tag, msg);

        public static int Warn(string tag, string msg) => WriteLine(LogPriority.Warn, tag, msg);

        public static int WriteLine(LogPriority priority, string tag, string msg)
        {
            // Messages below AndroidHost.LogLevel are dropped here and 0 is returned; Android's
            // Log methods write every priority to the log buffer and leave filtering to the
            // reader.
            if (priority < AndroidHost.LogLevel || AndroidHost.LogWriter == null)
                return 0;
            int p = (int)priority;
            char letter = p >= 0 && p < LETTERS.Length ? LETTERS[p] : '?';
            string line = letter + "/" + tag + ": " + msg;
            lock (AndroidHost.LogWriter)
                AndroidHost.LogWriter.WriteLine(line);
            return line.Length;
        }
    }

    /// <summary>The screen of Xamarin.Essentials DeviceDisplay.MainDisplayInfo.</summary>
    public sealed class DisplayMetrics : Java.Lang.Object
    {
        public float Density => (float)Xamarin.Essentials.DeviceDisplay.MainDisplayInfo.Density;

        public int WidthPixels => (int)Xamarin.Essentials.DeviceDisplay.MainDisplayInfo.Width;

        public int HeightPixels => (int)Xamarin.Essentials.DeviceDisplay.MainDisplayInfo.Height;
    }
}

namespace Android.Runtime
{
    /// <summary>Generated resource ids are final already: nothing to update.</summary>
    public static class ResourceIdManager
    {
        public static void UpdateIdValues()
        {
        }
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }
}
