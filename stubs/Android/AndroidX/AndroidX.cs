// Stand-in for AndroidX AppCompat, Core.Content (ContextCompat) and Browser.CustomTabs: a custom tab is a VIEW intent handed to the host.
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;

namespace AndroidX.AppCompat.App
{
    public class AppCompatActivity : Activity
    {
    }
}

namespace AndroidX.Core.Content
{
    public static class ContextCompat
    {
        /// <summary>Granted unless the host lists the permission in AndroidHost.DeniedPermissions.</summary>
        public static Permission CheckSelfPermission(Context context, string permission)
        {
            return AndroidHost.IsPermissionDenied(permission) ? Permission.Denied : Permission.Granted;
        }

        /// <summary>A blank bitmap drawable for an id of the app's resources; id 0 throws as on Android.</summary>
        public static Drawable GetDrawable(Context context, int id)
        {
            if (id == 0)
                throw new Android.Content.Res.Resources.NotFoundException("Resource ID #0x0");
            return new BitmapDrawable(context.Resources, AndroidHost.PlaceholderBitmap());
        }
    }
}

namespace AndroidX.Browser.CustomTabs
{
    public sealed class CustomTabsSession : Java.Lang.Object
    {
        internal CustomTabsSession()
        {
        }
    }

    public class CustomTabsActivityManager : Java.Lang.Object
    {
        public CustomTabsActivityManager(Activity activity)
        {
            Session = new CustomTabsSession();
        }

        public CustomTabsSession Session { get; }
    }

    public sealed class CustomTabColorSchemeParams : Java.Lang.Object
    {
        private CustomTabColorSchemeParams(int toolbarColor)
        {
            ToolbarColor = toolbarColor;
        }

        public int ToolbarColor { get; }

        public sealed class Builder : Java.Lang.Object
        {
            private int toolbarColor;

            public Builder SetToolbarColor(int color)
            {
                toolbarColor = color;
                return this;
            }

            public CustomTabColorSchemeParams Build() => new CustomTabColorSchemeParams(toolbarColor);
        }
    }

    /// <summary>A VIEW intent; LaunchUrl sets the URL and starts it (the host sees it as an opened URI).</summary>
    public sealed class CustomTabsIntent : Java.Lang.Object
    {
        public const string ExtraToolbarColor = "android.support.customtabs.extra.TOOLBAR_COLOR";
        public const string ExtraTitleVisibility = "android.support.customtabs.extra.TITLE_VISIBILITY";

        private CustomTabsIntent(Intent intent)
        {
            Intent = intent;
        }

        public Intent Intent { get; }

        public void LaunchUrl(Context context, Android.Net.Uri url)
        {
            Intent.SetData(url);
            context.StartActivity(Intent);
        }

        public sealed class Builder : Java.Lang.Object
        {
            private CustomTabColorSchemeParams colors;
            private bool showTitle;

            /// <summary>
            /// The session is ignored here, whereas AndroidX ties the built intent to the session.
            /// </summary>
            public Builder(CustomTabsSession session)
            {
            }

            public Builder SetDefaultColorSchemeParams(CustomTabColorSchemeParams parameters)
            {
                colors = parameters;
                return this;
            }

            public Builder SetShowTitle(bool show)
            {
                showTitle = show;
                return this;
            }

            /// <summary>
            /// The flag is ignored and nothing is added to the intent. AndroidX records it as an
            /// intent extra.
            /// </summary>
            public Builder SetUrlBarHidingEnabled(bool enabled)
            {
                return this;
            }

            public CustomTabsIntent Build()
            {
                var intent = new Intent(Intent.ActionView);
                if (colors != null)
                    intent.PutExtra(ExtraToolbarColor, colors.ToolbarColor);
                intent.PutExtra(ExtraTitleVisibility, showTitle ? 1 : 0);
                return new CustomTabsIntent(intent);
            }
        }
    }
}
