// Stand-in for Xamarin.Essentials FileSystem and SecureStorage: files under the host's app-data folder and the app package folder.
using System;
using System.IO;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class FileSystem
    {
        private static string appData;

        /// <summary>The host sets this folder; by default a temporary folder of this process.</summary>
        public static string AppDataDirectory
        {
            get
            {
                if (appData == null)
                    AppDataDirectory = Path.Combine(Path.GetTempPath(), "dralavan-" + Environment.ProcessId);
                return appData;
            }
            set
            {
                Directory.CreateDirectory(value);
                appData = value;
            }
        }

        /// <summary>The folder holding the files shipped with the app (Android assets); the host may set it,
        /// by default the program's own folder.</summary>
        public static string AppPackageDirectory { get; set; } = AppContext.BaseDirectory;

        /// <summary>Opens a shipped file by its relative name; a missing file throws FileNotFoundException.</summary>
        public static Task<Stream> OpenAppPackageFileAsync(string filename)
        {
            string path = Path.Combine(AppPackageDirectory, filename.Replace('/', Path.DirectorySeparatorChar));
            return Task.FromResult<Stream>(File.OpenRead(path));
        }
    }

    /// <summary>Keeps each key in a file of the app-data folder (no encryption in the stand-in).</summary>
    public static class SecureStorage
    {
        private static string KeyFile(string key) => Path.Combine(FileSystem.AppDataDirectory, "secure." + key);

        public static Task<string> GetAsync(string key)
        {
            string f = KeyFile(key);
            return Task.FromResult(File.Exists(f) ? File.ReadAllText(f) : null);
        }

        public static Task SetAsync(string key, string value)
        {
            File.WriteAllText(KeyFile(key), value);
            return Task.CompletedTask;
        }

        public static bool Remove(string key)
        {
            string f = KeyFile(key);
            if (!File.Exists(f))
                return false;
            File.Delete(f);
            return true;
        }
    }
}
