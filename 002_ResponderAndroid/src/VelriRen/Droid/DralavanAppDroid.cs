/*
 * Adapts the shared DralavanApp to Android. It tracks the visible Activity through the lifecycle
 * calls MainActivity forwards: CurrentActivity is set on start and cleared on stop. Operations
 * that need it, such as starting services, finishing with a result, opening settings or toasts,
 * only log or do nothing while it is null. A GUI set while the activity is not resumed is held
 * until the next resume, and a keyboard layout listener lives from resume to pause. Background
 * mode drives an Android Service: SetBackgroundMode starts or stops it, while ServiceCreated and
 * ServiceDestroyed record it and make it persistent through the notification manager. Incoming
 * intents become notification acks or DataMessages built from their extras.
 */
using System;

using Android.Content;
using Android.OS;
using Android.Widget;

using VelriRen.App;
using VelriRen.Data;
using VelriRen.Data.Node;
using VelriRen.Log;
using VelriRen.Mes;

using Xamarin.Forms;
using Xamarin.Essentials;
using AndroidX.Core.Content;
using Android.Gms.Common;

namespace VelriRen.Droid
{
    /// <summary>
    /// DralavanApp implementation for Android.
    /// Uses an external handler for NotifManager.
    /// </summary>
    public class DralavanAppDroid: DralavanApp
    {
        // DataState keys
        public const string STATE_DEVICE_GOOGLEAPI = "googleApi";

        /// <summary>
        /// Current Android Activity, or null if no GUI is running.
        /// </summary>
        public Android.App.Activity CurrentActivity { get; private set; }

        /// <summary>
        /// True from OnActivityResume to OnActivityPause; SetGui applies a GUI immediately only
        /// while it is true.
        /// </summary>
        private bool guiActive = false;
        /// <summary>
        /// A Forms application received while the GUI was inactive. The next OnActivityResume
        /// applies and clears it, and OnActivityPause also clears it.
        /// </summary>
        private Xamarin.Forms.Application tempApp = null;
        /// <summary>
        /// The layout listener registered on the content view while the activity is resumed; null
        /// otherwise.
        /// </summary>
        private KeyboardListener keyboardListener = null;

        /// <summary>
        /// Android Service class.
        /// </summary>
        public Type ServiceClass;

        /// <summary>
        /// Android Service instance.
        /// Set using ServiceCreated method, null if no Service is started.
        /// </summary>
        protected Android.App.Service service;

        /// <summary>
        /// Notification manager handler (optional).
        /// </summary>
        protected DroidNotifManager notifManager;

        public DralavanAppDroid(string dralavanAppId) : base(dralavanAppId)
        {
            // Construction has the static side effect of marking the platform as DroidArm.
            DralavanApp.Platform = AppPlatform.DroidArm;
        }

        /// <summary>
        /// Set the (optional) NotifManager handler.
        /// The manager is given start/stop commands for the Service.
        /// </summary>
        public void SetNotifManager(DroidNotifManager dnm)
        {
            // When this is null, SetBackgroundMode falls back to starting the service, and
            // ServiceCreated skips the persistent promotion.
            notifManager = dnm;
        }

        /// <summary>
        /// Check that Google Play Services are installed and supported.
        /// </summary>
        /// <param name="c">Android Context</param>
        /// <returns>true if compatible Google Play Services are installed</returns>
        public bool CheckGoogleApi(Android.Content.Context c)
        {
            // The raw status code is written to Device state before it is checked, so it is
            // recorded even when this returns false.
            int result = GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(c);

            // store in Device state
            IDataHandle devState = GetStateManager().GetHandle("Device");
            devState.StartTransaction();
            devState.SetValue(STATE_DEVICE_GOOGLEAPI, result);
            devState.CommitTransaction();

            if (result != ConnectionResult.Success)
            {
                // User-resolvable errors are logged with the library's error text and other
                // failures with a generic message. No resolution dialog is shown in either case.
                if (GoogleApiAvailability.Instance.IsUserResolvableError(result))
                {
                    log.Error("Google Play Services error: $", GoogleApiAvailability.Instance.GetErrorString(result));
                }
                else
                {
                    log.Error("Google Play Services not found");
                }
                return false;
            }
            else
            {
                log.Info("Google Play Services is available.");
                return true;
            }
        }

        public override void DebugStatus()
        {
            if (CurrentActivity == null)
            {
                log.Debug("No CurrentActivity");
            }
            else
            {
                log.Debug("Has CurrentActivity");
            }
        }

        public override void ExitApp()
        {
            // In active background mode the application is not exited; only the activity is
            // finished.
            if (backgroundMode != BackgroundMode.Active)
            {
                ApplicationExit();
            }
            if (CurrentActivity != null)
            {
                CurrentActivity.Finish();
            }
        }

        /// <summary>
        /// Copies only the direct value children of resultData into the result intent as string
        /// extras keyed by node name. Group children are skipped, not descended into. For example,
        /// an integer child count=3 and a group child x give one extra, count="3". With no activity
        /// nothing is returned.
        /// </summary>
        public override void FinishResult(IDataHandle resultData)
        {
            if (CurrentActivity != null)
            {
                Intent intent = new Intent();
                if (resultData != null)
                {
                    IDataHandle node = resultData.GetChildHandle();
                    while (node.HasNode)
                    {
                        if (node.IsValueNode)
                        {
                            intent.PutExtra(node.Name, node.GetValue().ToString());
                        }
                        node.NextNode();
                    }
                }
                CurrentActivity.SetResult(Android.App.Result.Ok, intent);
                CurrentActivity.Finish();
            }
            else
            {
                log.Warn("Can't FinishResult - no Activity");
            }
        }

        /// <summary>
        /// Does nothing when the mode is unchanged. For Active, an existing service is made
        /// persistent at once if a notification manager is set; otherwise the service is started as
        /// foreground and ServiceCreated promotes it once it runs. For Off, the persistent state is
        /// dropped only when leaving Active, and the service is then stopped. Any other mode only
        /// updates the field.
        /// </summary>
        public override void SetBackgroundMode(BackgroundMode mode)
        {
            if (mode != backgroundMode)
            {
                if (mode == BackgroundMode.Active)
                {
                    if (log.IsLevel(3))
                    {
                        log.Log(3, "lc_up", "Turning on active background mode", "DralavanApp", Android.OS.Process.MyPid());
                    }
                    if (service != null && notifManager != null)
                    {
                        notifManager.StartPersistent(service);
                        log.Log(3, "lc_up", "Service FOREGROUND", "DralavanService", Android.OS.Process.MyPid());
                    }
                    else
                    {
                        StartService(true);
                    }
                }
                else if (mode == BackgroundMode.Off)
                {
                    if (log.IsLevel(3))
                    {
                        log.Log(3, "lc_dn", "Turning off background mode", "DralavanApp", Android.OS.Process.MyPid());
                    }
                    if (backgroundMode == BackgroundMode.Active && service != null)
                    {
                        log.Log(3, "lc_dn", "Turning off background mode", "DralavanService", Android.OS.Process.MyPid());
                        notifManager?.StopPersistent(service);
                    }
                    RemoveService();
                }

                backgroundMode = mode;
            }
        }

        /// <summary>
        /// Needs a current activity and a ServiceClass and only logs if either is missing. From API
        /// 26 a foreground request uses StartForegroundService, and Android then expects the
        /// service to go foreground, which ServiceCreated does through StartPersistent.
        /// </summary>
        protected void StartService(bool foreground)
        {
            if (CurrentActivity == null)
            {
                log.Error("Can't start Service - no Activity");
                return;
            }
            else if (ServiceClass == null)
            {
                log.Error("Can't start Service - class not defined");
                return;
            }

            Intent serviceIntent = new Intent(CurrentActivity.ApplicationContext, ServiceClass);
            if (foreground && Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.O)
            {
                CurrentActivity.StartForegroundService(serviceIntent);
            }
            else
            {
                CurrentActivity.StartService(serviceIntent);
            }
        }

        protected void RemoveService()
        {
            // Silently does nothing when either the activity or the service class is missing.
            if (CurrentActivity != null && ServiceClass != null)
            {
                Intent serviceIntent = new Intent(CurrentActivity.ApplicationContext, ServiceClass);
                CurrentActivity.StopService(serviceIntent);
            }
        }

        /// <summary>
        /// Called by the service once it exists. If Active was requested before the service was
        /// running, it is promoted here.
        /// </summary>
        public void ServiceCreated(Android.App.Service ts)
        {
            if (log.IsLevel(3))
            {
                log.Log(3, "lc_up", "Service CREATED", "DralavanService", Android.OS.Process.MyPid());
            }
            service = ts;

            if (backgroundMode == BackgroundMode.Active && notifManager != null)
            {
                notifManager.StartPersistent(service);
                log.Log(3, "lc_up", "Service FOREGROUND", "DralavanService", Android.OS.Process.MyPid());
            }
        }

        public void ServiceDestroyed()
        {
            if (log.IsLevel(3))
            {
                log.Log(3, "lc_dn", "Service DESTROYED", "DralavanService", Android.OS.Process.MyPid());
            }
            // StopPersistent is called before the field is cleared, so it still receives the
            // service instance.
            if (notifManager != null)
            {
                notifManager.StopPersistent(service);
            }
            service = null;
        }

        /// <summary>
        /// A notification tap, recognised by the NOTIF_PROTOCOL action, is acknowledged to the
        /// message service with its handler and message ids, each -1 when the extra is missing, and
        /// handling stops there. Other actions are looked up in messageDefs. A match becomes a
        /// DataMessage to the definition's address and id, with the extras converted by its
        /// metadata. Unmatched actions are only logged.
        /// </summary>
        public void OnIntent(Intent intent)
        {
            if (log.IsLevel(4))
            {
                log.Log(4, "lc_up", "Android INTENT received", "DralavanApp", Android.OS.Process.MyPid());
            }
            log.Info("Intent Action $", intent.Action);

            if (intent.Extras != null && !intent.Extras.IsEmpty)
            {
                foreach (string s in intent.Extras.KeySet())
                {
                    log.Debug(s);
                }
            }

            if (intent.Action == NotifHandler.NOTIF_PROTOCOL)
            {
                int hId = intent.GetIntExtra(NotifHandler.NOTIF_HANDLER, -1);
                int mesId = intent.GetIntExtra(NotifHandler.NOTIF_MESID, -1);
                mesService?.MessageAcked(hId, mesId, -1);
                return;
            }

            // Check defined messages
            if (messageDefs != null && intent.Action != null && messageDefs.ContainsKey(intent.Action))
            {
                DataMessageDef def = messageDefs[intent.Action];
                DataGroupNode root = BundleToDataNodes(intent.Extras, def.MetaData);
                var mes = new DataMessage(def.Address, def.Id, root);
                SendMessage(mes);
            }
        }

        /// <summary>
        /// Turns each result into a bool and passes the arrays to every registered app service. A
        /// null or empty permissions array counts as cancelled and is not forwarded.
        /// </summary>
        public void OnPermissionResult(string[] permissions, Android.Content.PM.Permission[] grantResults)
        {
            if (permissions == null || permissions.Length == 0)
            {
                log.Info("PermissionResult empty/cancelled");
                return;
            }

            bool[] granted = new bool[grantResults.Length];
            for (int i = 0; i < permissions.Length; i++)
            {
                if (grantResults[i] == Android.Content.PM.Permission.Granted)
                {
                    granted[i] = true;
                    log.Info("Permission $ granted", permissions[i]);
                }
                else
                {
                    granted[i] = false;
                    log.Info("Permission $ denied", permissions[i]);
                }
            }

            foreach (IAppService s in appServices)
            {
                s.OnPermissionResult(permissions, granted);
            }
        }

        public void OnActivityCreate(Android.App.Activity act)
        {
            if (log.IsLevel(4))
            {
                log.Log(4, "lc_up", "Activity CREATED", "#" + act.GetHashCode(), Android.OS.Process.MyPid());
            }
        }

        public void OnActivityStart(Android.App.Activity act)
        {
            if (log.IsLevel(2))
            {
                log.Log(2, "lc_up", "Activity STARTED", "#" + act.GetHashCode(), Android.OS.Process.MyPid());
            }

            // CurrentActivity is set on start, not on create, and cleared only in OnActivityStop.
            CurrentActivity = act;
        }

        public void OnActivityResume(Android.App.Activity act)
        {
            if (log.IsLevel(2))
            {
                log.Log(2, "lc_up", "Activity RESUMED", "#" + act.GetHashCode(), Android.OS.Process.MyPid());
            }
            StartKeyboardListener(act);
            guiActive = true;

            // Applies a GUI that SetGui deferred while the activity was not resumed.
            if (tempApp != null)
            {
                SetGui(tempApp);
                tempApp = null;
            }
        }

        protected override void SetGui(Xamarin.Forms.Application formsApp)
        {
            if (guiActive)
            {
                base.SetGui(formsApp);
            }
            else
            {
                // delay until onActivityResume
                tempApp = formsApp;
            }
        }

        public void OnUserLeaveHint()
        {
            if (log.IsLevel(2))
            {
                log.Log(2, "lc_dn", "Activity onUserLeaveHint", "DralavanApp", Android.OS.Process.MyPid());
            }
        }

        public void OnActivityPause(Android.App.Activity act)
        {
            if (log.IsLevel(2))
            {
                log.Log(2, "lc_dn", "Activity PAUSED", "#" + act.GetHashCode(), Android.OS.Process.MyPid());
            }
            StopKeyboardListener(act);
            guiActive = false;
            tempApp = null;
        }

        public void OnActivityStop(Android.App.Activity act)
        {
            if (log.IsLevel(2))
            {
                log.Log(2, "lc_dn", "Activity STOPPED", "#" + act.GetHashCode(), Android.OS.Process.MyPid());
            }
            // Only the recorded activity clears the reference. A late stop from an older instance
            // therefore does not wipe a newer activity that has already started.
            if (CurrentActivity == act)
            {
                CurrentActivity = null;
            }
            else
            {
                log.Warn("Unknown Activity stopped");
            }
        }

        public void OnActivityDestroy(Android.App.Activity act)
        {
            if (log.IsLevel(4))
            {
                log.Log(4, "lc_dn", "Activity DESTROYED", "#" + act.GetHashCode(), Android.OS.Process.MyPid());
            }
            // Outside active background mode, destroying the activity ends the application. In
            // active mode it is left running.
            if (IsRunning() && backgroundMode != BackgroundMode.Active)
            {
                ApplicationExit();
            }
        }

        /// <summary>
        /// Builds a group under metaData with one value node per metadata item whose name is a key
        /// in the bundle, read with the getter for the item's type. Missing keys, non-item metadata
        /// nodes and types other than the six listed are skipped, bundle keys absent from the
        /// metadata are ignored, and a null bundle yields an empty group. For example, metadata
        /// {count: INTEGER, note: STRING} and a bundle holding only count=5 give one node, count=5.
        /// </summary>
        private DataGroupNode BundleToDataNodes(Bundle bundle, MetaGroupNode metaData)
        {
            DataGroupNode dataNodes = new DataGroupNode(metaData);
            foreach (MetaNode m in metaData)
            {
                if (bundle != null && bundle.ContainsKey(m.Name))
                {
                    if (m is MetaItemNode item)
                    {
                        if (item.DataType == MetaType.BOOLEAN)
                        {
                            dataNodes.AddNode(new DataValueNode(item.Name, bundle.GetBoolean(item.Name)));
                        }
                        else if (item.DataType == MetaType.INTEGER)
                        {
                            dataNodes.AddNode(new DataValueNode(item.Name, bundle.GetInt(item.Name)));
                        }
                        else if (item.DataType == MetaType.LONG)
                        {
                            dataNodes.AddNode(new DataValueNode(item.Name, bundle.GetLong(item.Name)));
                        }
                        else if (item.DataType == MetaType.FLOAT)
                        {
                            dataNodes.AddNode(new DataValueNode(item.Name, bundle.GetFloat(item.Name)));
                        }
                        else if (item.DataType == MetaType.DOUBLE)
                        {
                            dataNodes.AddNode(new DataValueNode(item.Name, bundle.GetDouble(item.Name)));
                        }
                        else if (item.DataType == MetaType.STRING)
                        {
                            dataNodes.AddNode(new DataValueNode(item.Name, bundle.GetString(item.Name)));
                        }
                    }
                }
            }
            return dataNodes;
        }

        private void StartKeyboardListener(Android.App.Activity act)
        {
            // A new listener is attached to the content view's layout events on every resume;
            // StopKeyboardListener removes it on pause.
            var activityRootView = act.Window.DecorView.FindViewById(Android.Resource.Id.Content);
            keyboardListener = new KeyboardListener(act, pageManager);
            activityRootView.ViewTreeObserver.AddOnGlobalLayoutListener(keyboardListener);
        }

        private void StopKeyboardListener(Android.App.Activity act)
        {
            if (keyboardListener != null)
            {
                var activityRootView = act.Window.DecorView.FindViewById(Android.Resource.Id.Content);
                activityRootView.ViewTreeObserver.RemoveOnGlobalLayoutListener(keyboardListener);
                keyboardListener = null;
            }
        }

        /// <summary>
        /// Opens the system details screen for this app's package, for example so the user can
        /// change denied permissions.
        /// </summary>
        public override void OpenAppSettings()
        {
            if (CurrentActivity != null)
            {
                Intent intent = new Intent("android.settings.APPLICATION_DETAILS_SETTINGS");
                intent.SetData(Android.Net.Uri.Parse("package:" + CurrentActivity.PackageName));
                CurrentActivity.StartActivity(intent);
            }
            else
            {
                log.Warn("Can't OpenAppSettings - no Activity");
            }
        }

        public override void OpenStorePage()
        {
            if (CurrentActivity != null)
            {
                // Opens this app's listing, with the intent restricted to the Play Store app's
                // package.
                string url = "https://play.google.com/store/apps/details?id=" + AppInfo.PackageName;
                Intent intent = new Intent(Intent.ActionView);
                intent.SetData(Android.Net.Uri.Parse(url));
                intent.SetPackage("com.android.vending");
                CurrentActivity.StartActivity(intent);
            }
            else
            {
                log.Warn("Can't OpenStorePage - no Activity");
            }
        }

        public override void ShowToast(string message)
        {
            // The message is dropped silently when no activity is current.
            if (CurrentActivity != null)
            {
                Toast.MakeText(CurrentActivity, message, ToastLength.Short).Show();
            }
        }

    }
}
