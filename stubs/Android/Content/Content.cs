// Stand-in for Android.Content (+ .PM, .Res): Context, Intent and its extras, permissions and launch modes, resources and assets.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Android.App;
using Android.OS;

namespace Android.Content
{
    /// <summary>The app's access to the device: system services, resources, starting activities and services.
    /// Everything is answered by AndroidHost.</summary>
    public abstract class Context : Java.Lang.Object
    {
        public const string InputMethodService = "input_method";

        public virtual Context ApplicationContext => AndroidHost.ApplicationContext;

        public virtual ApplicationInfo ApplicationInfo => new ApplicationInfo(PackageName);

        public virtual string PackageName => AndroidHost.PackageName;

        public virtual Res.Resources Resources => AndroidHost.Resources;

        public virtual Res.AssetManager Assets => AndroidHost.Assets;

        /// <summary>"notification", "connectivity", "audio", "input_method"; other names give null.</summary>
        public virtual Java.Lang.Object GetSystemService(string name) => AndroidHost.GetSystemService(name);

        /// <summary>Hands the intent to the device (AndroidHost): recorded, then resolved on the main loop.</summary>
        public virtual void StartActivity(Intent intent) => AndroidHost.StartActivity(this, intent);

        public void StartActivity(Type type) => StartActivity(new Intent(this, type));

        public virtual void StartService(Intent service) => AndroidHost.StartService(service, false);

        public virtual void StartForegroundService(Intent service) => AndroidHost.StartService(service, true);

        public virtual bool StopService(Intent service) => AndroidHost.StopService(service);
    }

    public class ContextWrapper : Context
    {
    }

    public sealed class ApplicationInfo : Java.Lang.Object
    {
        internal ApplicationInfo(string packageName)
        {
            PackageName = packageName;
        }

        public string PackageName { get; }
    }

    [Flags]
    public enum ActivityFlags
    {
        ClearTop = 0x04000000,
        NewTask = 0x10000000,
        SingleTop = 0x20000000
    }

    /// <summary>A request to start something: an explicit target class (TargetType) or an action, data and categories
    /// that the device resolves through the [IntentFilter]s of the app's activities; extras carry data.</summary>
    public class Intent : Java.Lang.Object
    {
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionView = "android.intent.action.VIEW";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";
        public const string CategoryLauncher = "android.intent.category.LAUNCHER";

        private readonly List<string> categories = new List<string>();
        private Bundle extras;

        public Intent()
        {
        }

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(string action, Net.Uri uri)
        {
            Action = action;
            Data = uri;
        }

        public Intent(Context packageContext, Type type)
        {
            TargetType = type;
        }

        /// <summary>A copy (extras included).</summary>
        public Intent(Intent o)
        {
            Action = o.Action;
            Data = o.Data;
            Package = o.Package;
            Flags = o.Flags;
            TargetType = o.TargetType;
            categories.AddRange(o.categories);
            if (o.extras != null)
                extras = new Bundle(o.extras);
        }

        public string Action { get; set; }

        public Net.Uri Data { get; private set; }

        public string DataString => Data?.ToString();

        public string Package { get; private set; }

        public ActivityFlags Flags { get; set; }

        /// <summary>The class the intent is addressed to (an Activity or Service type); null for an implicit intent.</summary>
        public Type TargetType { get; private set; }

        public ICollection<string> Categories => categories.ToList();

        /// <summary>A copy of the extras, or null when there are none.</summary>
        public Bundle Extras => extras == null ? null : new Bundle(extras);

        public Intent SetAction(string action)
        {
            Action = action;
            return this;
        }

        public Intent SetData(Net.Uri data)
        {
            Data = data;
            return this;
        }

        public Intent SetPackage(string packageName)
        {
            Package = packageName;
            return this;
        }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public Intent AddCategory(string category)
        {
            if (!categories.Contains(category))
                categories.Add(category);
            return this;
        }

        public Intent PutExtra(string name, string value)
        {
            Ensure().PutString(name, value);
            return this;
        }

        public Intent PutExtra(string name, int value)
        {
            Ensure().PutInt(name, value);
            return this;
        }

        public Intent PutExtra(string name, bool value)
        {
            Ensure().PutBoolean(name, value);
            return this;
        }

        public Intent PutExtras(Bundle bundle)
        {
            if (bundle != null)
                Ensure().PutAll(bundle);
            return this;
        }

        public int GetIntExtra(string name, int defaultValue) => extras == null ? defaultValue : extras.GetInt(name, defaultValue);

        public string GetStringExtra(string name) => extras?.GetString(name);

        public override string ToString()
        {
            var sb = new StringBuilder("Intent {");
            if (Action != null)
                sb.Append(" act=").Append(Action);
            if (categories.Count > 0)
                sb.Append(" cat=[").Append(string.Join(",", categories)).Append(']');
            if (Data != null)
                sb.Append(" dat=").Append(Data);
            if (Package != null)
                sb.Append(" pkg=").Append(Package);
            if (TargetType != null)
                sb.Append(" cmp=").Append(TargetType.FullName);
            if (extras != null)
                sb.Append(" extras=").Append(extras);
            return sb.Append(" }").ToString();
        }

        private Bundle Ensure() => extras ?? (extras = new Bundle());
    }
}

namespace Android.Content.PM
{
    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }

    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x0080,
        ScreenSize = 0x0400
    }

    public enum LaunchMode
    {
        Multiple = 0,
        SingleTop = 1,
        SingleTask = 2,
        SingleInstance = 3
    }
}

namespace Android.Content.Res
{
    /// <summary>Display metrics and resource ids: GetIdentifier looks the name up in the app's generated
    /// Resource class (nested class named after the type, e.g. Resource.Drawable.ic_notif_main).</summary>
    public sealed class Resources : Java.Lang.Object
    {
        public Util.DisplayMetrics DisplayMetrics { get; } = new Util.DisplayMetrics();

        /// <summary>The id of a named resource, 0 when the app has none of that name.</summary>
        public int GetIdentifier(string name, string defType, string defPackage)
        {
            if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(defType))
                return 0;
            string nested = char.ToUpperInvariant(defType[0]) + defType.Substring(1);
            foreach (Assembly a in AndroidHost.AppAssemblies())
            {
                foreach (Type t in AndroidHost.TypesOf(a))
                {
                    if (t.Name != "Resource" || t.IsNested)
                        continue;
                    Type kind = t.GetNestedType(nested, BindingFlags.Public | BindingFlags.NonPublic);
                    FieldInfo f = kind?.GetField(name, BindingFlags.Public | BindingFlags.Static);
                    if (f != null && f.FieldType == typeof(int))
                        return (int)f.GetValue(null);
                }
            }
            return 0;
        }

        public class NotFoundException : Exception
        {
            public NotFoundException(string message) : base(message)
            {
            }
        }
    }

    /// <summary>The files shipped with the app: Xamarin.Essentials FileSystem.AppPackageDirectory.</summary>
    public sealed class AssetManager : Java.Lang.Object
    {
        public Stream Open(string fileName)
        {
            string path = Path.Combine(Xamarin.Essentials.FileSystem.AppPackageDirectory,
                fileName.Replace('/', Path.DirectorySeparatorChar));
            return File.OpenRead(path);
        }
    }
}

namespace Android.Database
{
    /// <summary>Only the namespace is imported by the app; this marks it.</summary>
    internal static class DatabaseNamespace
    {
    }
}

namespace Android.Provider
{
    /// <summary>Only the namespace is imported by the app; this marks it.</summary>
    internal static class ProviderNamespace
    {
    }
}
