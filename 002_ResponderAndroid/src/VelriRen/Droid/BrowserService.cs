/*
 * Opens a URL in a Chrome Custom Tab and returns a task that is completed by whatever later
 * invokes the static Callbacks with the redirect data, as OidcCallbackActivity does with the
 * incoming intent's data string. Only one launch waits at a time: a new launch first cancels the
 * previous task, and each callback unsubscribes itself after it fires. The lifecycle and
 * permission hooks do nothing beyond storing the logger.
 */
using System;
using System.Threading.Tasks;
using AndroidX.Core.Content;
using AndroidX.Browser.CustomTabs;
using Java.Util.Concurrent.Atomic;
using VelriRen.Log;
using VelriRen.App;

using Android.Content;
using Android.App;
using Android.OS;
using Android.Database;
using VelriRen.Data;
using Android.Net;

namespace VelriRen.Droid
{
    public class BrowserService : IBrowserService
    {
        private int color;
        private Logger log;

        /// <summary>
        /// Shared across instances; a null argument cancels the waiting task, and any other string
        /// completes it as the response.
        /// </summary>
        public static Action<string> Callbacks;

        public string Name { get { return "Browser"; } }
        public MetaGroupNode ConfigDef => null;

        public BrowserService(int toolbarColor = 0)
        {
            color = toolbarColor;
        }

        public void OnStart(Logger l, IModelHandle stateHandle, IModelHandle config)
        {
            log = l;
        }

        public void OnExit()
        {
        }

        public void OnGuiShown()
        { }
        public void OnGuiHidden()
        { }
        public bool RequestPermissions()
        {
            return false;
        }

        public void OnPermissionResult(string[] permissions, bool[] granted)
        {
        }

        public void OnNavigationEvent(int navigationEvent, Bundle extras)
        {
            log.Debug("Browser OnNavigationEvent #", null, navigationEvent);
        }

        public Task<BrowserResult> LaunchBrowserAsync(string url, string redirectUri)
        {
            if (string.IsNullOrWhiteSpace(url))
                throw new ArgumentException("Missing url", nameof(url));

            var activity = ((DralavanAppDroid)DralavanApp.GetDralavanApp()).CurrentActivity;
            if (activity == null)
                throw new InvalidOperationException("No Android Activity found");

            var customTabsActivityManager = new CustomTabsActivityManager(activity);
            var task = new TaskCompletionSource<BrowserResult>();

            var builder = new CustomTabsIntent.Builder(customTabsActivityManager.Session);

            // Zero means no color was given, so the tab keeps its default toolbar.
            if (color != 0)
            {
                var paramsBuilder = new CustomTabColorSchemeParams.Builder();
                paramsBuilder.SetToolbarColor(color);
                builder.SetDefaultColorSchemeParams(paramsBuilder.Build());
            }
            builder.SetShowTitle(true);
            builder.SetUrlBarHidingEnabled(true);
            var customTabsIntent = builder.Build();
            customTabsIntent.Intent.AddFlags(ActivityFlags.SingleTop | ActivityFlags.ClearTop);

            // Declared before assignment so the lambda can refer to itself when unsubscribing.
            Action<string> callback = null;
            callback = response =>
            {
                Callbacks -= callback;
                if (response == null)
                    task.TrySetCanceled();
                else
                    task.SetResult(new BrowserResult { Response = response });
            };

            // Cancels any earlier launch still waiting, then clears the delegate so only the new
            // callback remains.
            Callbacks?.Invoke(null);
            Callbacks = null;
            Callbacks += callback;

            customTabsIntent.LaunchUrl(activity, Android.Net.Uri.Parse(url));

            return task.Task;
        }
    }
}
