// Stand-in for Android.App activities, services and the application context: the lifecycle is driven by AndroidHost.
using System;
using Android.Content;
using Android.Content.PM;
using Android.OS;

namespace Android.App
{
    public enum Result
    {
        Canceled = 0,
        Ok = -1
    }

    /// <summary>The process-wide context (Application.Context).</summary>
    public class Application : ContextWrapper
    {
        public static Context Context => AndroidHost.ApplicationContext;
    }

    /// <summary>A screen of the app. AndroidHost calls the lifecycle methods in Android's order; Finish and
    /// StartActivity take effect on the host's main loop.</summary>
    public class Activity : ContextWrapper
    {
        private Views.Window window;

        public Intent Intent { get; set; }

        public bool IsFinishing { get; internal set; }

        public Application Application => AndroidHost.ApplicationContext;

        public Views.Window Window => window ?? (window = new Views.Window(this));

        /// <summary>The result set with SetResult (Canceled unless set).</summary>
        public Result ResultCode { get; private set; } = Result.Canceled;

        public Intent ResultData { get; private set; }

        internal ActivityState State { get; set; } = ActivityState.New;

        public virtual void Finish()
        {
            if (IsFinishing)
                return;
            IsFinishing = true;
            AndroidHost.OnFinish(this);
        }

        public void SetResult(Result resultCode, Intent data)
        {
            ResultCode = resultCode;
            ResultData = data;
        }

        /// <summary>The back key; by default the activity finishes.</summary>
        public virtual void OnBackPressed()
        {
            Finish();
        }

        public virtual void OnCreate(Bundle savedInstanceState, PersistableBundle persistentState)
        {
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions,
            [Runtime.GeneratedEnum] Permission[] grantResults)
        {
        }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnRestart()
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnStop()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        protected virtual void OnNewIntent(Intent intent)
        {
        }

        protected virtual void OnUserLeaveHint()
        {
        }

        internal void PerformCreate(Bundle state) => OnCreate(state);

        internal void PerformStart() => OnStart();

        internal void PerformRestart() => OnRestart();

        internal void PerformResume() => OnResume();

        internal void PerformPause() => OnPause();

        internal void PerformStop() => OnStop();

        internal void PerformDestroy() => OnDestroy();

        internal void PerformNewIntent(Intent intent) => OnNewIntent(intent);

        internal void PerformUserLeaveHint() => OnUserLeaveHint();
    }

    /// <summary>A background component; AndroidHost creates it (OnCreate) and destroys it (OnDestroy).</summary>
    public class Service : ContextWrapper
    {
        public Application Application => AndroidHost.ApplicationContext;

        public virtual void OnCreate()
        {
        }

        public virtual void OnDestroy()
        {
        }

        /// <summary>Posts the notification as the service's ongoing notification.</summary>
        public void StartForeground(int id, Notification notification)
        {
            foregroundId = id;
            AndroidHost.NotificationManager.Notify(id, notification);
        }

        public void StopForeground(bool removeNotification)
        {
            if (removeNotification && foregroundId != 0)
                AndroidHost.NotificationManager.Cancel(foregroundId);
            foregroundId = 0;
        }

        private int foregroundId;
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }

        public string Icon { get; set; }

        public string Theme { get; set; }

        public bool MainLauncher { get; set; }

        public bool NoHistory { get; set; }

        public bool Exported { get; set; }

        public ConfigChanges ConfigurationChanges { get; set; }

        public LaunchMode LaunchMode { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class ServiceAttribute : Attribute
    {
        public bool Exported { get; set; }
    }

    /// <summary>The intents an activity or service answers: an action from Actions, every category of the intent
    /// among Categories, and the data's scheme equal to DataScheme when one is given.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions ?? new string[0];
        }

        public string[] Actions { get; }

        public string[] Categories { get; set; }

        public string DataScheme { get; set; }
    }
}
