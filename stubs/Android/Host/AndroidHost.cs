// Stand-in for the Android device itself: the hooks through which the host program plays it (activities, intents, permissions, notifications, Firebase, renderers, network, keyboard).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Gms.Common;
using Android.Graphics;
using Android.Media;
using Android.Net;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Firebase.Messaging;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using GmsTask = Android.Gms.Tasks.Task;

namespace Android.App
{
    public enum ActivityState
    {
        New,
        Created,
        Started,
        Resumed,
        Paused,
        Stopped,
        Destroyed
    }

    /// <summary>
    /// The hooks of the Android stand-in that the host program (stubs/AndroidHost) and tests use to play the device.
    /// Call them on the host's main thread (the one that runs FormsHost.RunPending); what the device does later
    /// (starting an intent, finishing an activity, calling listeners) is posted to that main loop with FormsHost.Post.
    /// <list type="bullet">
    /// <item>Activities: <see cref="Launch"/> creates an activity of a type and runs OnCreate(null), OnStart, OnResume
    /// (the one shown before gets OnPause, then OnStop, and is finished when it is NoHistory); <see cref="LaunchMain"/>
    /// launches the [Activity(MainLauncher = true)] class. <see cref="Sleep"/> (home key: OnUserLeaveHint, OnPause,
    /// OnStop) and <see cref="Wake"/> (OnRestart, OnStart, OnResume) move the app to the background and back;
    /// <see cref="Back"/> is the back key (Activity.OnBackPressed; FormsAppCompatActivity asks the shown page first,
    /// otherwise the activity finishes). Finish takes effect on the main loop: OnPause, the activity below resumes,
    /// OnStop, OnDestroy. <see cref="Activities"/>, <see cref="CurrentActivity"/> and <see cref="StateOf"/> show the stack.</item>
    /// <item>Intents: Context.StartActivity and PendingIntent.Send record the intent in <see cref="StartedIntents"/> and
    /// call <see cref="IntentStarted"/>. An intent for an activity (explicit TargetType, or an implicit one matched by an
    /// [IntentFilter] of the app: action, categories, DataScheme) is then delivered on the main loop when
    /// <see cref="AutoLaunch"/> is true. An unmatched intent opens a foreign screen over the app
    /// (<see cref="ExternalIntent"/>; the shown activity gets OnPause and OnStop on the main loop; <see cref="Back"/> or
    /// <see cref="Wake"/> closes it), and a VIEW intent with data also goes to FormsHost.OpenUri (the host is the
    /// browser). <see cref="Deliver"/> delivers an intent now, e.g. the sign-in callback URL as a VIEW intent: to a new
    /// activity, or for LaunchMode SingleTask (or SingleTop on top) to the existing one with OnNewIntent (activities
    /// above it finish; a stopped one gets OnRestart/OnStart first, then OnResume).</item>
    /// <item>Permissions: ContextCompat.CheckSelfPermission grants everything but <see cref="DeniedPermissions"/>;
    /// ActivityCompat.RequestPermissions is recorded in <see cref="RequestedPermissions"/> and answered the same way
    /// through Activity.OnRequestPermissionsResult on the main loop.</item>
    /// <item>Notifications: <see cref="Channels"/> and <see cref="Notifications"/> list what the app created and posted
    /// (<see cref="NotificationPosted"/> is called for each post); <see cref="TapNotification(int)"/> sends the
    /// notification's content PendingIntent (nothing when it has none) and removes it when it is AutoCancel.
    /// <see cref="NotificationsEnabled"/> and <see cref="SetChannelImportance"/> are the user's settings.</item>
    /// <item>Firebase: <see cref="SetFirebaseToken"/> completes FirebaseMessaging.GetToken and calls OnNewToken of the
    /// app's FirebaseMessagingService subclass; <see cref="DeliverFirebaseMessage(IDictionary{string, string}, string, string)"/>
    /// hands it a RemoteMessage. The service is created (OnCreate) on first use, as the device starts it.</item>
    /// <item>Renderers: <see cref="RenderShownPage"/> walks FormsHost.ShownPage with FormsHost.ChildrenOf and, for each
    /// element whose type (or nearest base type) is registered with [assembly: ExportRenderer], creates the renderer once
    /// (constructor taking the current activity as Context) and calls SetElement, i.e. OnElementChanged(null, element);
    /// afterwards the element's PropertyChanged reaches OnElementPropertyChanged. <see cref="Touch"/> and
    /// <see cref="Tap"/> send touches to the renderer's view (its OnTouchListener).</item>
    /// <item>Device state: <see cref="NetworkAvailable"/> (ConnectivityManager callbacks), <see cref="KeyboardShown"/>
    /// (InputMethodManager.IsAcceptingText; setting it runs the global-layout listeners of the shown activity),
    /// <see cref="GooglePlayServicesStatus"/>, <see cref="SdkVersion"/>, <see cref="Toasts"/>/<see cref="ToastShown"/>,
    /// Android.Util.Log output to <see cref="LogWriter"/> from <see cref="LogLevel"/> up. Display density comes from
    /// Xamarin.Essentials DeviceDisplay, the package name from AppInfo, assets from FileSystem.AppPackageDirectory.</item>
    /// </list>
    /// </summary>
    public static class AndroidHost
    {
        private const string TAG = "AndroidHost";
        private static readonly object Sync = new object();
        private static readonly List<Activity> stack = new List<Activity>();
        private static readonly List<Intent> startedIntents = new List<Intent>();
        private static readonly List<string> requestedPermissions = new List<string>();
        private static readonly HashSet<string> deniedPermissions = new HashSet<string>();
        private static readonly List<Service> services = new List<Service>();
        private static readonly List<string> toasts = new List<string>();
        private static readonly List<GmsTask> tokenWaiters = new List<GmsTask>();
        private static readonly List<Assembly> extraAssemblies = new List<Assembly>();
        private static readonly Dictionary<Assembly, bool> appAssembly = new Dictionary<Assembly, bool>();
        private static readonly AudioManager audio = new AudioManager();
        private static readonly InputMethodManager inputMethods = new InputMethodManager();
        private static ConditionalWeakTable<VisualElement, IVisualElementRenderer> renderers =
            new ConditionalWeakTable<VisualElement, IVisualElementRenderer>();
        private static Dictionary<Type, Type> rendererTypes;
        private static int rendererAssemblyCount = -1;
        private static NotificationManager notificationManager = new NotificationManager();
        private static ConnectivityManager connectivity = new ConnectivityManager();
        private static bool inForeground = true;
        private static Intent externalIntent;
        private static bool networkAvailable = true;
        private static bool keyboardShown;
        private static string firebaseToken;
        private static int messageCount;

        // ---- device values ----

        /// <summary>The API level Build.VERSION.SdkInt reports (default 33).</summary>
        public static int SdkVersion { get; set; } = 33;

        public static string PackageName => Xamarin.Essentials.AppInfo.PackageName;

        /// <summary>Where Android.Util.Log writes (default the console); null silences it.</summary>
        public static TextWriter LogWriter { get; set; } = Console.Out;

        /// <summary>Lowest priority Android.Util.Log writes.</summary>
        public static LogPriority LogLevel { get; set; } = LogPriority.Verbose;

        /// <summary>What GoogleApiAvailability answers (ConnectionResult.Success by default).</summary>
        public static int GooglePlayServicesStatus { get; set; } = ConnectionResult.Success;

        /// <summary>The application context (Application.Context, Activity.Application, ApplicationContext).</summary>
        public static Application ApplicationContext { get; } = new Application();

        public static Resources Resources { get; } = new Resources();

        public static AssetManager Assets { get; } = new AssetManager();

        // ---- activities and intents ----

        /// <summary>The activity stack, bottom first.</summary>
        public static IReadOnlyList<Activity> Activities
        {
            get
            {
                lock (Sync)
                    return stack.ToArray();
            }
        }

        /// <summary>The top activity (shown unless the app sleeps), or null.</summary>
        public static Activity CurrentActivity
        {
            get
            {
                lock (Sync)
                    return stack.Count == 0 ? null : stack[stack.Count - 1];
            }
        }

        /// <summary>When true (default) intents the app starts for its own activities are delivered on the main loop.</summary>
        public static bool AutoLaunch { get; set; } = true;

        /// <summary>Called (on the starting thread) for each intent the app starts, after it is recorded.</summary>
        public static Action<Intent> IntentStarted { get; set; }

        /// <summary>The intent of the foreign screen (browser, settings, store) shown over the app since the app started an
        /// intent that none of its activities takes; null while the app is in front.</summary>
        public static Intent ExternalIntent => externalIntent;

        /// <summary>Copies of every intent started (activities, services, notification taps), oldest first.</summary>
        public static IReadOnlyList<Intent> StartedIntents
        {
            get
            {
                lock (startedIntents)
                    return startedIntents.ToArray();
            }
        }

        // ---- permissions ----

        /// <summary>Permissions the user refuses (everything else is granted). Change it on the main thread.</summary>
        public static ISet<string> DeniedPermissions => deniedPermissions;

        /// <summary>Every permission the app asked for with ActivityCompat.RequestPermissions, oldest first.</summary>
        public static IReadOnlyList<string> RequestedPermissions
        {
            get
            {
                lock (requestedPermissions)
                    return requestedPermissions.ToArray();
            }
        }

        // ---- notifications ----

        public static NotificationManager NotificationManager => notificationManager;

        /// <summary>The user's switch for the app's notifications (NotificationManager.AreNotificationsEnabled).</summary>
        public static bool NotificationsEnabled { get; set; } = true;

        /// <summary>Called after each notification is posted (id, notification).</summary>
        public static Action<int, Notification> NotificationPosted { get; set; }

        /// <summary>Copies of the app's channels in creation order.</summary>
        public static IReadOnlyList<NotificationChannel> Channels => notificationManager.NotificationChannels.ToArray();

        /// <summary>The notifications in the shade, oldest first.</summary>
        public static IReadOnlyList<PostedNotification> Notifications => notificationManager.Posted;

        // ---- Firebase ----

        /// <summary>The token set by the host (null until then; GetToken waits for it).</summary>
        public static string FirebaseToken
        {
            get
            {
                lock (tokenWaiters)
                    return firebaseToken;
            }
        }

        /// <summary>The app's running FirebaseMessagingService, or null before the first token or message.</summary>
        public static FirebaseMessagingService FirebaseService
        {
            get
            {
                lock (services)
                    return services.OfType<FirebaseMessagingService>().FirstOrDefault();
            }
        }

        // ---- device state ----

        /// <summary>The network; a change is reported to the registered ConnectivityManager callbacks.</summary>
        public static bool NetworkAvailable
        {
            get => networkAvailable;
            set
            {
                if (networkAvailable == value)
                    return;
                networkAvailable = value;
                connectivity.SetAvailable(value);
            }
        }

        /// <summary>The soft keyboard; setting it runs the global-layout listeners of the shown activity's views.</summary>
        public static bool KeyboardShown
        {
            get => keyboardShown;
            set
            {
                keyboardShown = value;
                DispatchLayout();
            }
        }

        /// <summary>Called for each toast shown.</summary>
        public static Action<string> ToastShown { get; set; }

        public static IReadOnlyList<string> Toasts
        {
            get
            {
                lock (toasts)
                    return toasts.ToArray();
            }
        }

        // ---- activity lifecycle ----

        public static ActivityState StateOf(Activity activity) => activity.State;

        /// <summary>Launches the app's [Activity(MainLauncher = true)] class (searched in the loaded app assemblies
        /// and in appAssembly when given) with a MAIN/LAUNCHER intent.</summary>
        public static Activity LaunchMain(Assembly appAssembly = null)
        {
            if (appAssembly != null)
                AddAppAssembly(appAssembly);
            foreach (Assembly a in AppAssemblies())
            {
                foreach (Type t in TypesOf(a))
                {
                    if (typeof(Activity).IsAssignableFrom(t) && t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true)
                        return Launch(t);
                }
            }
            throw new InvalidOperationException("No activity with MainLauncher = true is loaded");
        }

        /// <summary>Creates a new activity of the type and brings it up: OnCreate(null), OnStart, OnResume. The activity
        /// shown before is paused first and stopped (finished when NoHistory) after. Without an intent the activity gets
        /// an explicit one (MAIN/LAUNCHER for the main launcher).</summary>
        public static Activity Launch(Type activityType, Intent intent = null)
        {
            if (!typeof(Activity).IsAssignableFrom(activityType))
                throw new ArgumentException(activityType + " is not an Activity", nameof(activityType));
            AddAppAssembly(activityType.Assembly);
            if (intent == null)
            {
                intent = new Intent(ApplicationContext, activityType);
                if (activityType.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true)
                    intent.SetAction(Intent.ActionMain).AddCategory(Intent.CategoryLauncher);
            }
            inForeground = true;
            externalIntent = null;
            Activity previous = CurrentActivity;
            if (previous != null)
                Pause(previous);
            var act = (Activity)Activator.CreateInstance(activityType, true);
            act.Intent = intent;
            lock (Sync)
                stack.Add(act);
            Log.Info(TAG, "Launch " + activityType.FullName + " with " + intent);
            try
            {
                act.PerformCreate(null);
                act.State = ActivityState.Created;
            }
            catch
            {
                lock (Sync)
                    stack.Remove(act);
                throw;
            }
            if (act.IsFinishing)
            {
                Destroy(act);
                if (previous != null && previous.State != ActivityState.Destroyed)
                    BringUp(previous);
                return act;
            }
            act.PerformStart();
            act.State = ActivityState.Started;
            act.PerformResume();
            act.State = ActivityState.Resumed;
            if (previous != null && previous.State != ActivityState.Destroyed)
            {
                if (previous.GetType().GetCustomAttribute<ActivityAttribute>()?.NoHistory == true)
                    previous.IsFinishing = true;
                Stop(previous);
                if (previous.IsFinishing)
                    Destroy(previous);
            }
            return act;
        }

        /// <summary>Delivers an intent now as the device would: to a new activity, or with OnNewIntent to the existing
        /// SingleTask one (SingleTop when on top); a service intent starts the service. False when no activity or service
        /// of the app takes it.</summary>
        public static bool Deliver(Intent intent)
        {
            Type type = Resolve(intent);
            if (type == null)
                return false;
            if (typeof(Service).IsAssignableFrom(type))
            {
                EnsureService(type);
                return true;
            }
            if (!typeof(Activity).IsAssignableFrom(type))
                return false;
            LaunchMode mode = type.GetCustomAttribute<ActivityAttribute>()?.LaunchMode ?? LaunchMode.Multiple;
            Activity top = CurrentActivity;
            Activity existing = null;
            lock (Sync)
            {
                if (mode == LaunchMode.SingleTask || mode == LaunchMode.SingleInstance || intent.Flags.HasFlag(ActivityFlags.ClearTop))
                    existing = stack.LastOrDefault(a => a.GetType() == type && !a.IsFinishing);
                else if ((mode == LaunchMode.SingleTop || intent.Flags.HasFlag(ActivityFlags.SingleTop)) && top?.GetType() == type)
                    existing = top;
            }
            if (existing == null)
            {
                Launch(type, intent);
                return true;
            }
            inForeground = true;
            externalIntent = null;
            Log.Info(TAG, "New intent for " + type.FullName + ": " + intent);
            var above = new List<Activity>();
            lock (Sync)
            {
                int i = stack.IndexOf(existing);
                for (int k = stack.Count - 1; k > i; k--)
                {
                    above.Add(stack[k]);
                    stack[k].IsFinishing = true;
                }
            }
            if (top != null)
                Pause(top);
            if (existing.State == ActivityState.Stopped)
            {
                existing.PerformRestart();
                existing.PerformStart();
                existing.State = ActivityState.Started;
            }
            existing.PerformNewIntent(intent);
            existing.PerformResume();
            existing.State = ActivityState.Resumed;
            foreach (Activity a in above)
            {
                Stop(a);
                Destroy(a);
            }
            return true;
        }

        /// <summary>The home key: the shown activity gets OnUserLeaveHint, OnPause and OnStop.</summary>
        public static void Sleep()
        {
            Activity top = CurrentActivity;
            inForeground = false;
            if (top == null || top.State == ActivityState.Stopped)
                return;
            top.PerformUserLeaveHint();
            Pause(top);
            Stop(top);
        }

        /// <summary>Back to the app (closing a foreign screen): the top activity gets OnRestart, OnStart and OnResume.</summary>
        public static void Wake()
        {
            inForeground = true;
            externalIntent = null;
            Activity top = CurrentActivity;
            if (top != null)
                BringUp(top);
        }

        /// <summary>The back key: closes the foreign screen over the app (the top activity comes back), else goes to
        /// the shown activity; false when there is none.</summary>
        public static bool Back()
        {
            Activity top = CurrentActivity;
            if (externalIntent != null)
            {
                externalIntent = null;
                if (top != null && inForeground)
                    BringUp(top);
                return true;
            }
            if (top == null)
                return false;
            top.OnBackPressed();
            return true;
        }

        // ---- notifications, Firebase, renderers ----

        /// <summary>The user changes a channel's importance in the system settings.</summary>
        public static void SetChannelImportance(string channelId, NotificationImportance importance)
        {
            notificationManager.SetImportance(channelId, importance);
        }

        /// <summary>Taps notification number index of <see cref="Notifications"/> (0 = oldest).</summary>
        public static bool TapNotification(int index)
        {
            IReadOnlyList<PostedNotification> all = Notifications;
            return index >= 0 && index < all.Count && TapNotification(all[index]);
        }

        /// <summary>Sends the notification's content intent (false when it has none or it was cancelled) and removes an
        /// AutoCancel notification.</summary>
        public static bool TapNotification(PostedNotification posted)
        {
            PendingIntent pi = posted.Notification.ContentIntent;
            if (pi == null || pi.IsCancelled)
                return false;
            if (posted.Notification.AutoCancel)
                notificationManager.Remove(posted);
            pi.Send();
            return true;
        }

        /// <summary>Sets the device's FCM token: pending GetToken tasks complete, and the app's messaging service gets
        /// OnNewToken when the token changed.</summary>
        public static void SetFirebaseToken(string token)
        {
            GmsTask[] waiting;
            bool changed;
            lock (tokenWaiters)
            {
                changed = token != firebaseToken;
                firebaseToken = token;
                waiting = token == null ? new GmsTask[0] : tokenWaiters.ToArray();
                if (token != null)
                    tokenWaiters.Clear();
            }
            foreach (GmsTask t in waiting)
                t.Complete(new Java.Lang.String(token), true);
            if (changed && token != null)
                EnsureFirebaseService()?.OnNewToken(token);
        }

        /// <summary>A data message (and a notification part when title or body is given) for the app's messaging
        /// service; false when the app has none.</summary>
        public static bool DeliverFirebaseMessage(IDictionary<string, string> data, string title = null, string body = null)
        {
            string id = "0:host" + System.Threading.Interlocked.Increment(ref messageCount);
            return DeliverFirebaseMessage(new RemoteMessage(id, data, title, body));
        }

        public static bool DeliverFirebaseMessage(RemoteMessage message)
        {
            FirebaseMessagingService service = EnsureFirebaseService();
            if (service == null)
                return false;
            Log.Info(TAG, "FCM message " + message.MessageId);
            service.OnMessageReceived(message);
            return true;
        }

        /// <summary>Creates and attaches the registered renderers of the shown page's elements (once per element);
        /// returns the renderers of all shown elements that have one, in tree order.</summary>
        public static IReadOnlyList<IVisualElementRenderer> RenderShownPage()
        {
            var result = new List<IVisualElementRenderer>();
            Page page = FormsHost.ShownPage;
            if (page != null)
                Walk(page, result);
            return result;
        }

        /// <summary>The renderer attached to an element, or null.</summary>
        public static IVisualElementRenderer GetRenderer(VisualElement element)
        {
            return element != null && renderers.TryGetValue(element, out IVisualElementRenderer r) ? r : null;
        }

        /// <summary>A touch on the element's renderer view (created if registered); true when a touch listener took it.</summary>
        public static bool Touch(VisualElement element, MotionEventActions action, float x = 0, float y = 0)
        {
            IVisualElementRenderer r = RendererFor(element);
            return r != null && r.View.DispatchTouchEvent(new MotionEvent(action, x, y));
        }

        /// <summary>Down, then Up at the same point after hold (e.g. the main loop run while a finger stays down);
        /// true when either was taken.</summary>
        public static bool Tap(VisualElement element, Action hold)
        {
            bool down = Touch(element, MotionEventActions.Down);
            hold();
            bool up = Touch(element, MotionEventActions.Up);
            return down || up;
        }

        /// <summary>Runs the global-layout listeners of the shown activity's window.</summary>
        public static void DispatchLayout()
        {
            CurrentActivity?.Window.DecorView.DispatchLayoutTree();
        }

        /// <summary>Adds an assembly whose activities, services, renderers and Resource class the device knows (those
        /// loaded and referencing this stand-in are found anyway).</summary>
        public static void AddAppAssembly(Assembly assembly)
        {
            lock (extraAssemblies)
            {
                if (!extraAssemblies.Contains(assembly))
                    extraAssemblies.Add(assembly);
            }
        }

        /// <summary>Forgets activities, services, intents, notifications, channels, token, toasts and renderers (for tests).</summary>
        public static void Reset()
        {
            lock (Sync)
                stack.Clear();
            lock (startedIntents)
                startedIntents.Clear();
            lock (requestedPermissions)
                requestedPermissions.Clear();
            lock (services)
                services.Clear();
            lock (toasts)
                toasts.Clear();
            lock (tokenWaiters)
            {
                tokenWaiters.Clear();
                firebaseToken = null;
            }
            deniedPermissions.Clear();
            notificationManager = new NotificationManager();
            connectivity = new ConnectivityManager();
            renderers = new ConditionalWeakTable<VisualElement, IVisualElementRenderer>();
            inForeground = true;
            externalIntent = null;
            networkAvailable = true;
            keyboardShown = false;
            NotificationsEnabled = true;
        }

        // ---- used by the stand-in's classes ----

        internal static Java.Lang.Object GetSystemService(string name)
        {
            switch (name)
            {
                case "notification":
                    return notificationManager;
                case "connectivity":
                    return connectivity;
                case "audio":
                    return audio;
                case Context.InputMethodService:
                    return inputMethods;
                default:
                    return null;
            }
        }

        internal static void StartActivity(Context from, Intent intent)
        {
            var copy = new Intent(intent);
            Record(copy);
            Type target = Resolve(copy);
            if (target == null)
            {
                if (copy.Action == Intent.ActionView && copy.Data != null)
                    FormsHost.OpenUri(copy.DataString);
                FormsHost.Post(() => ShowExternal(copy));
                return;
            }
            if (AutoLaunch)
                FormsHost.Post(() => Deliver(copy));
        }

        internal static void StartService(Intent intent, bool foreground)
        {
            var copy = new Intent(intent);
            Record(copy);
            Type target = Resolve(copy);
            if (target != null && typeof(Service).IsAssignableFrom(target))
                FormsHost.Post(() => EnsureService(target));
        }

        internal static bool StopService(Intent intent)
        {
            Type target = Resolve(intent);
            Service running;
            lock (services)
                running = services.FirstOrDefault(s => s.GetType() == target);
            if (running == null)
                return false;
            FormsHost.Post(() =>
            {
                bool removed;
                lock (services)
                    removed = services.Remove(running);
                if (removed)
                    running.OnDestroy();
            });
            return true;
        }

        internal static void OnFinish(Activity act)
        {
            if (act.State == ActivityState.New)
                return;
            FormsHost.Post(() => CompleteFinish(act));
        }

        internal static void RequestPermissions(Activity activity, string[] permissions, int requestCode)
        {
            lock (requestedPermissions)
                requestedPermissions.AddRange(permissions);
            Permission[] results = permissions.Select(p => IsPermissionDenied(p) ? Permission.Denied : Permission.Granted).ToArray();
            FormsHost.Post(() => activity.OnRequestPermissionsResult(requestCode, permissions, results));
        }

        internal static bool IsPermissionDenied(string permission) => deniedPermissions.Contains(permission);

        internal static GmsTask GetFirebaseToken()
        {
            var task = new GmsTask();
            string token;
            lock (tokenWaiters)
            {
                token = firebaseToken;
                if (token == null)
                    tokenWaiters.Add(task);
            }
            if (token != null)
                task.Complete(new Java.Lang.String(token), true);
            return task;
        }

        internal static void ShowToast(string text)
        {
            lock (toasts)
                toasts.Add(text);
            Log.Info("Toast", text);
            ToastShown?.Invoke(text);
        }

        internal static Bitmap PlaceholderBitmap() => new Bitmap(48, 48);

        internal static IEnumerable<Assembly> AppAssemblies()
        {
            var result = new List<Assembly>();
            string self = typeof(AndroidHost).Assembly.GetName().Name;
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                bool isApp;
                lock (appAssembly)
                {
                    if (!appAssembly.TryGetValue(a, out isApp))
                    {
                        isApp = !a.IsDynamic && a.GetReferencedAssemblies().Any(n => n.Name == self);
                        appAssembly[a] = isApp;
                    }
                }
                if (isApp)
                    result.Add(a);
            }
            lock (extraAssemblies)
            {
                foreach (Assembly a in extraAssemblies)
                    if (!result.Contains(a))
                        result.Add(a);
            }
            return result;
        }

        internal static IEnumerable<Type> TypesOf(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null);
            }
        }

        // ---- internals ----

        private static void Record(Intent intent)
        {
            lock (startedIntents)
                startedIntents.Add(intent);
            Log.Info(TAG, "START " + intent);
            IntentStarted?.Invoke(intent);
        }

        /// <summary>The app class an intent goes to: its TargetType, else the first activity or service whose
        /// [IntentFilter] takes its action, categories and data scheme.</summary>
        private static Type Resolve(Intent intent)
        {
            if (intent.TargetType != null)
                return intent.TargetType;
            if (intent.Action == null || (intent.Package != null && intent.Package != PackageName))
                return null;
            foreach (Assembly a in AppAssemblies())
            {
                foreach (Type t in TypesOf(a))
                {
                    if (t.IsAbstract || !(typeof(Activity).IsAssignableFrom(t) || typeof(Service).IsAssignableFrom(t)))
                        continue;
                    foreach (IntentFilterAttribute f in t.GetCustomAttributes<IntentFilterAttribute>())
                    {
                        if (Matches(f, intent, typeof(Activity).IsAssignableFrom(t)))
                            return t;
                    }
                }
            }
            return null;
        }

        private static bool Matches(IntentFilterAttribute filter, Intent intent, bool activity)
        {
            if (!filter.Actions.Contains(intent.Action))
                return false;
            string[] categories = filter.Categories ?? new string[0];
            if (intent.Categories.Any(c => !categories.Contains(c)))
                return false;
            if (activity && !categories.Contains(Intent.CategoryDefault))
                return false;
            if (filter.DataScheme == null)
                return intent.Data == null;
            return intent.Data != null && intent.Data.Scheme == filter.DataScheme;
        }

        private static void ShowExternal(Intent intent)
        {
            externalIntent = intent;
            Activity top = CurrentActivity;
            if (top != null)
                Stop(top);
        }

        private static void Pause(Activity a)
        {
            if (a.State != ActivityState.Resumed)
                return;
            a.PerformPause();
            a.State = ActivityState.Paused;
        }

        private static void Stop(Activity a)
        {
            Pause(a);
            if (a.State != ActivityState.Created && a.State != ActivityState.Started && a.State != ActivityState.Paused)
                return;
            a.PerformStop();
            a.State = ActivityState.Stopped;
        }

        private static void BringUp(Activity a)
        {
            if (a.State == ActivityState.Stopped)
            {
                a.PerformRestart();
                a.PerformStart();
                a.State = ActivityState.Started;
            }
            if (a.State == ActivityState.Started || a.State == ActivityState.Paused)
            {
                a.PerformResume();
                a.State = ActivityState.Resumed;
            }
        }

        private static void Destroy(Activity a)
        {
            lock (Sync)
                stack.Remove(a);
            if (a.State == ActivityState.Destroyed)
                return;
            a.PerformDestroy();
            a.State = ActivityState.Destroyed;
        }

        private static void CompleteFinish(Activity act)
        {
            bool wasTop;
            lock (Sync)
            {
                if (!stack.Contains(act))
                    return;
                wasTop = stack[stack.Count - 1] == act;
            }
            Pause(act);
            lock (Sync)
                stack.Remove(act);
            Activity below = CurrentActivity;
            if (wasTop && below != null && inForeground)
                BringUp(below);
            Stop(act);
            Destroy(act);
        }

        private static Service EnsureService(Type type)
        {
            Service service;
            lock (services)
            {
                service = services.FirstOrDefault(s => s.GetType() == type);
                if (service != null)
                    return service;
                service = (Service)Activator.CreateInstance(type, true);
                services.Add(service);
            }
            Log.Info(TAG, "Create service " + type.FullName);
            service.OnCreate();
            return service;
        }

        private static FirebaseMessagingService EnsureFirebaseService()
        {
            FirebaseMessagingService running = FirebaseService;
            if (running != null)
                return running;
            foreach (Assembly a in AppAssemblies())
            {
                foreach (Type t in TypesOf(a))
                {
                    if (!t.IsAbstract && typeof(FirebaseMessagingService).IsAssignableFrom(t))
                        return (FirebaseMessagingService)EnsureService(t);
                }
            }
            Log.Warn(TAG, "The app has no FirebaseMessagingService");
            return null;
        }

        private static void Walk(Element element, List<IVisualElementRenderer> result)
        {
            if (element is VisualElement ve)
            {
                IVisualElementRenderer r = RendererFor(ve);
                if (r != null)
                    result.Add(r);
            }
            foreach (Element child in FormsHost.ChildrenOf(element))
                Walk(child, result);
        }

        private static IVisualElementRenderer RendererFor(VisualElement element)
        {
            if (element == null)
                return null;
            if (renderers.TryGetValue(element, out IVisualElementRenderer existing))
                return existing;
            Type rendererType = RendererTypeFor(element.GetType());
            if (rendererType == null)
                return null;
            Context context = (Context)CurrentActivity ?? ApplicationContext;
            var renderer = (IVisualElementRenderer)Activator.CreateInstance(rendererType,
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { context }, null);
            renderers.Add(element, renderer);
            renderer.SetElement(element);
            return renderer;
        }

        private static Type RendererTypeFor(Type elementType)
        {
            List<Assembly> assemblies = AppAssemblies().ToList();
            if (rendererTypes == null || rendererAssemblyCount != assemblies.Count)
            {
                var found = new Dictionary<Type, Type>();
                foreach (Assembly a in assemblies)
                {
                    foreach (ExportRendererAttribute attr in a.GetCustomAttributes<ExportRendererAttribute>())
                        found[attr.Handler] = attr.Target;
                }
                rendererTypes = found;
                rendererAssemblyCount = assemblies.Count;
            }
            for (Type t = elementType; t != null; t = t.BaseType)
            {
                if (rendererTypes.TryGetValue(t, out Type r))
                    return r;
            }
            return null;
        }
    }
}
