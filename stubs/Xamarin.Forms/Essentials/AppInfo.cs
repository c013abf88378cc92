// Stand-in for Xamarin.Essentials AppInfo, DeviceInfo and DeviceDisplay: the values the host device reports (settable by the host).
using System;

namespace Xamarin.Essentials
{
    public static class AppInfo
    {
        /// <summary>
        /// Fixed values that the host can overwrite; in Xamarin.Essentials these are read-only and
        /// come from the installed app package.
        /// </summary>
        public static string Name { get; set; } = "DralavanCare Responder";
        public static string PackageName { get; set; } = "com.dralavan.responder";
        public static string VersionString { get; set; } = "1.0";
        public static string BuildString { get; set; } = "1";
    }

    public readonly struct DevicePlatform : IEquatable<DevicePlatform>
    {
        private readonly string name;

        private DevicePlatform(string name)
        {
            this.name = name;
        }

        public static DevicePlatform Android { get; } = new DevicePlatform("Android");

        public static DevicePlatform iOS { get; } = new DevicePlatform("iOS");

        public bool Equals(DevicePlatform other) => name == other.name;

        public override bool Equals(object obj) => obj is DevicePlatform p && Equals(p);

        public override int GetHashCode() => name?.GetHashCode() ?? 0;

        public override string ToString() => name;

        public static bool operator ==(DevicePlatform a, DevicePlatform b) => a.Equals(b);

        public static bool operator !=(DevicePlatform a, DevicePlatform b) => !a.Equals(b);
    }

    public static class DeviceInfo
    {
        /// <summary>
        /// Settable, with fixed defaults; Xamarin.Essentials exposes these read-only, as the
        /// running device reports them.
        /// </summary>
        public static DevicePlatform Platform { get; set; } = DevicePlatform.Android;
        public static string VersionString { get; set; } = "10";
        public static Version Version => Version.TryParse(VersionString.Contains('.') ? VersionString : VersionString + ".0",
            out Version v) ? v : new Version(0, 0);
        public static string Manufacturer { get; set; } = "Host";
        public static string Model { get; set; } = "AndroidHost";
        public static string Name { get; set; } = Environment.MachineName;
    }

    /// <summary>Screen size in pixels and pixels per density-independent unit.</summary>
    public readonly struct DisplayInfo
    {
        public DisplayInfo(double width, double height, double density)
        {
            Width = width;
            Height = height;
            Density = density;
        }

        public double Width { get; }

        public double Height { get; }

        public double Density { get; }
    }

    public static class DeviceDisplay
    {
        /// <summary>The host's screen; by default a 1080 x 1920 phone at density 2.5.</summary>
        public static DisplayInfo MainDisplayInfo { get; set; } = new DisplayInfo(1080, 1920, 2.5);
    }
}
