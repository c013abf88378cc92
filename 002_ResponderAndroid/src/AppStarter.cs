/*
 * Wires the Android side of the Responder app together. MainActivity.OnCreate first calls
 * PreAppInit to set up logging. After Xamarin initialisation it calls CreateDralavanApp, which
 * builds or reuses one DralavanAppDroid, attaches log outputs, notification channels, message
 * boxes and OS services, runs its init and publishes it with DralavanApp.SetDralavanApp. Each
 * later lifecycle callback of the activity fetches that shared instance and forwards the event to
 * it. DroidWebRenderer links a CustomWebView to the native Android WebView, so scripts passed
 * through CustomJavaScript run there and their results come back as log events.
 */
using System.Collections.Generic;

using Android.Content;
using Android.Graphics;
using Android.Widget;

using Xamarin.Forms;
using Xamarin.Essentials;

using VelriRen.App;
using VelriRen.Data;
using VelriRen.Log;
using VelriRen.Mes;
using VelriRen.Droid;

using AndroidX.Core.Content;
using App = Responder.App;
using Android.Media;

[assembly: Xamarin.Forms.Platform.Android.ExportRenderer(typeof(Responder.Main.CustomWebView), typeof(Responder.Droid.DroidWebRenderer))]

namespace Responder.Droid
{
    public class AppStarter
    {
        /// <summary>
        /// Notification channel ids. Each NotifHandler below names one of them, and the same id is
        /// registered on the DroidNotifManager, so every handler posts into a channel that exists.
        /// </summary>
        internal static readonly string CHANNEL_ALARM_LOW = "no.dralavan.app.responder.alarm1";
        internal static readonly string CHANNEL_ALARM_MED = "no.dralavan.app.responder.alarm2";
        internal static readonly string CHANNEL_ALARM_HI = "no.dralavan.app.responder.alarm3";

        /// <summary>
        /// Logging is set up only while no DralavanApp has been published, so a second OnCreate in
        /// the same process does not add duplicate log outputs. The StateReg logger is then lowered
        /// to WARN only, while the rest stay at App.LOG_BASE_LEVEL.
        /// </summary>
        public static void PreAppInit()
        {
            if (DralavanApp.GetDralavanApp() == null)
            {
                FLog.InitDefaultLogger("TCResp.App")
                    .SetLogLevel(App.LOG_BASE_LEVEL);

                Alog alog = new Alog();
                alog.SetLogLevel(App.LOG_BASE_LEVEL);
                FLog.AddLogOutput(alog);

                FLog.GetLogger("TCResp.App.StateReg").SetLogLevel(Logger.WARN);
            }
        }

        /// <summary>
        /// Returns the process-wide DralavanAppDroid and builds it on the first call.
        /// DralavanAppSetup runs before any module or service is attached. ApplicationInit runs
        /// only after the message service, notification manager and app services are set.
        /// SetDralavanApp comes last, so GetDralavanApp returns null until the instance is fully
        /// set up, and PreAppInit tests exactly that null.
        /// </summary>
        public static DralavanAppDroid CreateDralavanApp(Android.Content.Context c)
        {
            // reuse existing instance
            DralavanAppDroid prevApp = (DralavanAppDroid)DralavanApp.GetDralavanApp();
            if (prevApp != null)
            {
                return prevApp;
            }

            // create new DralavanApp + modules
            var dralavanApp = new DralavanAppDroid("TCResp");
            App.DralavanAppSetup(dralavanApp);

            // add memory log for debugging
            MemoryLog memLog = new MemoryLog(50);
            // An in-memory log output at DEBUG level; the same instance is handed to the
            // diagnostics service below.
            memLog.SetLogLevel(Logger.DEBUG);
            FLog.AddLogOutput(memLog);

            // start diagnostics
            AppCenterService diag = new AppCenterService("APPCENTER_APP_SECRET", memLog);
            LogOutput diagLog = new DiagnosticsErrorLog(diag);
            // Only ERROR entries are forwarded to the diagnostics service, while the memory log
            // keeps the DEBUG context.
            diagLog.SetLogLevel(Logger.ERROR);
            FLog.AddLogOutput(diagLog);
            dralavanApp.SetDiagnosticsHandler(diag);

            // create MessageService
            MessageService msgService = new MessageService();
            // One notification manager serves both the message service and the app, and its
            // channels are registered before it is handed on.
            DroidNotifManager nm = new DroidNotifManager(c, typeof(MainActivity), Resource.Mipmap.icon);
            // Low alarms use default importance with no sound or vibration set here. Medium and
            // high alarms raise importance to High and enable vibration. They differ only in
            // sound: medium uses the default notification tone and high uses the default alarm
            // tone.
            nm.AddChannel(new ChannelConfig(CHANNEL_ALARM_LOW)
            { 
                Name = Strings.notif_channel_alarmlow,
                Importance = Android.App.NotificationImportance.Default
            });
            nm.AddChannel(new ChannelConfig(CHANNEL_ALARM_MED)
            {
                Name = Strings.notif_channel_alarmmed,
                Importance = Android.App.NotificationImportance.High,
                EnableVibration = true,
                SoundUri = RingtoneManager.GetDefaultUri(RingtoneType.Notification)
            });
            nm.AddChannel(new ChannelConfig(CHANNEL_ALARM_HI)
            {
                Name = Strings.notif_channel_alarmhi,
                Importance = Android.App.NotificationImportance.High,
                EnableVibration = true,
                SoundUri = RingtoneManager.GetDefaultUri(RingtoneType.Alarm)
            });
            // The app uses the same manager to start and stop the persistent service notification
            // in DralavanAppDroid.SetBackgroundMode and ServiceCreated.
            msgService.SetNotifManager(nm);
            dralavanApp.SetNotifManager(nm);

            // in-app debug log
            msgService.AddBox(new MessageBox() { Filter = new MesModuleFilter("Web"), Store = new DatabaseTable("debugLog", UserMessage.MesStatus.Pristine) });
            // events in main box
            msgService.AddBox(new MessageBox() { Name = "notif", Filter = new MesModuleFilter("Firebase"),
                Handlers = new List<MessageHandler>() 
                { 
                    new NotifHandler() 
                    {
                        // The notif box accepts messages from the Firebase module. Each handler
                        // matches one alarm category of the notification protocol and posts to the
                        // channel of the same level. For example, a TYPE_ALARM_MED message goes to
                        // CHANNEL_ALARM_MED, which vibrates and plays the notification tone.
                        Filter = new MesCategoryFilter(PeldeVan.Fhir.NotificationProtocol.TYPE_ALARM_LOW),
                        Icon = Resource.Drawable.ic_notif_main,
                        Channel = CHANNEL_ALARM_LOW,
                        MultiText = Strings.notif_multi_alarmlow,
                    },
                    new NotifHandler()
                    {
                        Filter = new MesCategoryFilter(PeldeVan.Fhir.NotificationProtocol.TYPE_ALARM_MED),
                        Icon = Resource.Drawable.ic_notif_main,
                        Channel = CHANNEL_ALARM_MED,
                        MultiText = Strings.notif_multi_alarmmed,
                    },
                    new NotifHandler()
                    {
                        Filter = new MesCategoryFilter(PeldeVan.Fhir.NotificationProtocol.TYPE_ALARM_HI),
                        Icon = Resource.Drawable.ic_notif_main,
                        Channel = CHANNEL_ALARM_HI,
                        MultiText = Strings.notif_multi_alarmhi,
                    },
                }, 
                ReplyAddress = "Main", ReplyId = ZaldaTia.Session.DralavanSessionController.MES_NOTIFICATION
            });
            // Set after both boxes are added. The first box takes messages from module Web and
            // stores them in the debugLog table. The notif box names Main as its reply address,
            // and that is a module StartDralavanApp creates.
            dralavanApp.SetMessageService(msgService);

            // add OS services
            dralavanApp.SetAppService(new NetworkManager(c));
            dralavanApp.SetSoundManager(new SoundManager(c));

            // Opaque colour ARGB(255, 2, 54, 32), packed into an int for the browser toolbar.
            int toolbarColor = Android.Graphics.Color.Argb(255, 2, 54, 32).ToArgb();
            BrowserService bServ = new BrowserService(toolbarColor);
            dralavanApp.SetAppService(bServ);

            // start up
            dralavanApp.ApplicationInit();
            // Writes the Play Services status into the Device state and logs it; the boolean
            // result is not used here.
            dralavanApp.CheckGoogleApi(c);

            DralavanApp.SetDralavanApp(dralavanApp);
            return dralavanApp;
        }
    }

    /// <summary>
    /// Registered for CustomWebView by the assembly-level ExportRenderer attribute.
    /// </summary>
    public class DroidWebRenderer: Xamarin.Forms.Platform.Android.WebViewRenderer
    {
        private Main.CustomWebView owner;
        private Android.App.Activity mContext;

        public DroidWebRenderer(Android.Content.Context context) : base(context)
        {
            mContext = context as Android.App.Activity;
        }

        /// <summary>
        /// Enables JavaScript and sets WebView content debugging from the element's DebugEnabled.
        /// That setting is static, so it applies to every WebView in the process. CustomJavaScript
        /// is then replaced with a delegate that evaluates the script on this native view, creating
        /// a new callback bound to the owner on each call.
        /// </summary>
        protected override void OnElementChanged(Xamarin.Forms.Platform.Android.ElementChangedEventArgs<WebView> e)
        {
            base.OnElementChanged(e);
            owner = (Main.CustomWebView)e.NewElement;
            Android.Webkit.WebView nativeWebView = this.Control;
            nativeWebView.Settings.JavaScriptEnabled = true;
            Android.Webkit.WebView.SetWebContentsDebuggingEnabled(owner.DebugEnabled);
            owner.CustomJavaScript = script => nativeWebView.EvaluateJavascript(script, new JavaScriptCallback(owner));
        }

        /// <summary>Hands the result of an evaluated script back to the CustomWebView.</summary>
        private class JavaScriptCallback : Java.Lang.Object, Android.Webkit.IValueCallback
        {
            private readonly Main.CustomWebView owner;

            public JavaScriptCallback(Main.CustomWebView owner)
            {
                this.owner = owner;
            }

            /// <summary>
            /// Wraps the result text, or null when no value came back, in a LogEvent tagged Web and
            /// assigns it to JavaScriptResult.
            /// </summary>
            public void OnReceiveValue(Java.Lang.Object value)
            {
                owner.JavaScriptResult = new VelriRen.Log.LogEvent("Web", null, value?.ToString(), 0);
            }
        }
    }


    /// <summary>
    /// Not the launcher and not exported, so only the app itself starts it. SingleTask keeps one
    /// instance, so later intents arrive through OnNewIntent. Screen size and orientation changes
    /// do not recreate it.
    /// </summary>
    [Android.App.ActivityAttribute(
        Label = "DralavanCare Responder",
        Icon = "@mipmap/icon",
        Theme = "@style/MainTheme",
        MainLauncher = false,
        ConfigurationChanges =
            Android.Content.PM.ConfigChanges.ScreenSize |
            Android.Content.PM.ConfigChanges.Orientation,
            LaunchMode = Android.Content.PM.LaunchMode.SingleTask,
            Exported = false
    )]
    public class MainActivity: Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        /// <summary>
        /// Logging comes first, and the layout resources must be set before base.OnCreate. The app
        /// instance must exist before the activity is reported, modules are created and the
        /// launching intent is handled, and LoadApplication comes last.
        /// </summary>
        protected override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            AppStarter.PreAppInit();

            Xamarin.Forms.Platform.Android.FormsAppCompatActivity.TabLayoutResource = Resource.Layout.Tabbar;
            Xamarin.Forms.Platform.Android.FormsAppCompatActivity.ToolbarResource = Resource.Layout.Toolbar;
            base.OnCreate(savedInstanceState);

            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            global::Xamarin.Forms.Forms.Init(this, savedInstanceState);

            var dralavanApp = AppStarter.CreateDralavanApp(ApplicationContext);
            dralavanApp.OnActivityCreate(this);
            StartDralavanApp(dralavanApp);

            dralavanApp.OnIntent(Intent);

            DralavanFirebaseService.RefreshToken();

            LoadApplication(new App());
        }

        private void StartDralavanApp(DralavanAppDroid dralavanApp)
        {
            // The Main module is the reply address of the notif box configured in
            // CreateDralavanApp.
            dralavanApp.CreateModule("debugLog");
            dralavanApp.CreateModule("Main");
        }

        protected override void OnStart()
        {
            // Each lifecycle override calls the base first and then forwards to the shared
            // DralavanAppDroid. The cast relies on the instance published during OnCreate.
            base.OnStart();
            ((DralavanAppDroid)DralavanApp.GetDralavanApp()).OnActivityStart(this);
        }

        protected override void OnResume()
        {
            base.OnResume();
            ((DralavanAppDroid)DralavanApp.GetDralavanApp()).OnActivityResume(this);
        }

        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            ((DralavanAppDroid)DralavanApp.GetDralavanApp()).OnIntent(intent);
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [Android.Runtime.GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            // Xamarin.Essentials gets the result first so its own permission requests complete,
            // then the app passes it to its services.
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            ((DralavanAppDroid)DralavanApp.GetDralavanApp()).OnPermissionResult(permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        protected override void OnUserLeaveHint()
        {
            base.OnUserLeaveHint();
            ((DralavanAppDroid)DralavanApp.GetDralavanApp()).OnUserLeaveHint();
        }

        protected override void OnPause()
        {
            base.OnPause();
            ((DralavanAppDroid)DralavanApp.GetDralavanApp()).OnActivityPause(this);
        }

        protected override void OnStop()
        {
            base.OnStop();
            ((DralavanAppDroid)DralavanApp.GetDralavanApp()).OnActivityStop(this);
        }

        protected override void OnDestroy()
        {
            // The app may exit here unless background mode is active; see OnActivityDestroy.
            base.OnDestroy();
            ((DralavanAppDroid)DralavanApp.GetDralavanApp()).OnActivityDestroy(this);
        }
    }
}
