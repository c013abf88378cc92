// Stand-in for Xamarin.Essentials AppInfo and DeviceInfo: the values the host device reports.
namespace Xamarin.Essentials
{
    public static class AppInfo
    {
        public static string Name { get; set; } = "DralavanCare Responder";
        public static string PackageName { get; set; } = "com.dralavan.responder";
        public static string VersionString { get; set; } = "1.0";
        public static string BuildString { get; set; } = "1";
    }

    public readonly struct DevicePlatform
    {
        private readonly string name;

        public DevicePlatform(string name)
        {
            this.name = name;
        }

        public static DevicePlatform Android { get; } = new DevicePlatform("Android");

        public override string ToString() => name;
    }

    public static class DeviceInfo
    {
        public static DevicePlatform Platform { get; set; } = DevicePlatform.Android;
        public static string VersionString { get; set; } = "10";
        public static string Manufacturer { get; set; } = "Host";
        public static string Model { get; set; } = "AndroidHost";
        public static string Name { get; set; } = System.Environment.MachineName;
    }
}
