/*
 * Posts and cancels Android notifications for the app's message handlers and publishes
 * notification health into a state model. Channels are registered with AddChannel, and with
 * SetAppNotif for the background channel, before Init. Init creates them on Android 8+ (API 26),
 * builds a "notifManager" node, fills it through CheckStatus and keeps a model handle for later
 * rechecks. SendNotification maps a handler's message priority, count and icons onto a
 * NotificationCompat builder. StartPersistent and StopPersistent run a service in the foreground
 * with the notification prepared by SetAppNotif.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using VelriRen.Log;
using VelriRen.Data;
using VelriRen.Data.Node;
using VelriRen.Data.Model;
using VelriRen.Mes;
using AndroidX.Core.App;
using Android.Graphics;
using Android.OS;
using System.Reflection;

namespace VelriRen.Droid
{
    public class DroidNotifManager : INotifManager
    {
        /// <summary>
        /// Notification id used for the foreground-service notification in StartPersistent.
        /// </summary>
        public static readonly int NOTIFICATION_STATUS_ID = 9999;

        private Context context;
        private System.Type activityClass;
        private Logger log;
        private IModelHandle stateReg;
        /// <summary>
        /// Configured channels, looked up by id in CheckStatus; only Init turns them into system
        /// channels, so entries added after Init are not created here.
        /// </summary>
        private List<ChannelConfig> channels;
        private UserMessage appNotif;

        /// <summary>
        /// Small-icon resource used when a handler has none; -1 means no fallback.
        /// </summary>
        private int defaultIcon;

        public DroidNotifManager(Context c, System.Type activityClass, int defaultIconRes = -1)
        {
            this.context = c;
            this.activityClass = activityClass;
            defaultIcon = defaultIconRes;

            channels = new List<ChannelConfig>();
        }

        public void AddChannel(ChannelConfig channel)
        {
            channels.Add(channel);
        }

        private ChannelConfig GetChannel(string id)
        {
            foreach (var c in channels)
            {
                if (c.Id == id)
                    return c;
            }
            return null;
        }

        public void SetAppNotif(string title, string body, int icon)
        {
            var id = context.ApplicationInfo.PackageName + ".bg";
            // The background channel is added only on the first call, so repeated calls change the
            // text and icon without duplicating the channel.
            if (appNotif == null && Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.O)
            {
                channels.Add(new ChannelConfig(id)
                {
                    Name = LibStrings.app_notif_channel,
                    Importance = NotificationImportance.Low
                });
            }
            // UserMessage fields serve as storage: Module holds the channel id, Event the title,
            // Content the body and Code the small-icon resource.
            appNotif = new UserMessage
            {
                Module = id,
                Event = title,
                Content = body,
                Code = icon
            };
        }
        #region INotifManager interface

        public void Init(Logger l, IModelHandle stateHandle)
        {
            log = l;

            var notMan = (NotificationManager)context.GetSystemService("notification");

            // Create all notification channels for API 26+
            if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.O)
            {
                foreach (var c in channels)
                {
                    notMan.CreateNotificationChannel(c.CreateChannel());
                }
            }

            // The node is filled through a plain handle before it is attached, so the first status
            // check writes outside any state transaction.
            IGroupNode node = new DataGroupNode("notifManager");
            IDataHandle readHandle = new BasicHandle(node);
            CheckStatus(notMan, readHandle);
            stateHandle.StartTransaction();
            stateHandle.AddNode(node);
            stateHandle.CommitTransaction();
            // Get handle for updating node only
            stateReg = stateHandle.GetModelHandle("notifManager");
        }

        public void OnExit()
        {
            log = null;
            stateReg = null;
        }


        /// <summary>
        /// Rechecks against the attached node inside one transaction; stateReg is set only by Init,
        /// so this needs Init to have run.
        /// </summary>
        public void CheckStatus()
        {
            var notMan = (NotificationManager)context.GetSystemService("notification");
            stateReg.StartTransaction();
            CheckStatus(notMan, stateReg);
            stateReg.CommitTransaction();
        }

        /// <summary>
        /// The overall status starts at GOOD, drops to DISABLED_APP when the app's notifications
        /// are off, then takes the minimum with each configured channel's CheckChannel result;
        /// "enabled" and "status" are written to handle.
        /// </summary>
        private void CheckStatus(NotificationManager notMan, IDataHandle handle)
        {
            int status = NotifStatus.GOOD;
            bool en = notMan.AreNotificationsEnabled();
            if (!en)
                status = NotifStatus.DISABLED_APP;
            handle.SetValue("enabled", en);
            if (en)
                log.Info("Checking notifications - enabled for app");
            else
                log.Warn("Notifications are disabled");

            // Check channels
            if (Android.OS.Build.VERSION.SdkInt < Android.OS.BuildVersionCodes.O)
                return;
            // Below API 26, or with no channels, the method returns before writing "status"; only
            // "enabled" is set.
            var channels = notMan.NotificationChannels;
            if (channels == null)
                return;
            foreach (var c in channels)
            {
                // Each system channel maps to a "channel" child selected by id; a missing child is
                // built as a detached node and attached only after its check.
                IDataHandle ch = handle.GetChildHandle("channel", "id='" + c.Id + "'");
                DataGroupNode node = null;
                if (ch == null || !ch.HasNode)
                {
                    node = new DataGroupNode("channel");
                    ch = new BasicHandle(node);
                    ch.SetValue("id", c.Id);
                }

                var conf = GetChannel(c.Id);
                // System channels with no matching ChannelConfig are skipped, and any node just
                // built for them is never attached.
                if (conf == null)
                {
                    log.Warn("Unspecified notification channel $", c.Name);
                    continue;
                }

                ch.StartTransaction();
                int chStatus = conf.CheckChannel(c, ch);
                ch.CommitTransaction();

                log.Info("Notification channel $ has status #", c.Name, chStatus);

                // Keeping the minimum means one channel with a lower status lowers the overall
                // result.
                if (chStatus < status)
                    status = chStatus;

                if (node != null)
                    handle.AddNode(node);
            }
            handle.SetValue("status", status);
        }

        public bool OpenSettings(string channel = null)
        {
            return false;
        }

        /// <summary>
        /// Errors while building or posting are logged, not thrown.
        /// </summary>
        public void SendNotification(NotifHandler notif)
        {
            try
            {
                log?.Info("Post notification $ with id #", notif.Message.Event, notif.ID);

                var notMan = (NotificationManager)context.GetSystemService("notification");

                var intent = new Intent(context, activityClass);
                intent.SetAction(NotifHandler.NOTIF_PROTOCOL);
                var extras = new Bundle();
                // The handler id is always sent; the message id is added only when the handler
                // holds exactly one message.
                extras.PutInt(NotifHandler.NOTIF_HANDLER, notif.ID);
                if (notif.Count == 1)
                    extras.PutInt(NotifHandler.NOTIF_MESID, notif.Message.ID);
                intent.PutExtras(extras);
                // Using notif.ID as the request code gives each handler its own PendingIntent, and
                // UpdateCurrent refreshes the extras when the same handler posts again.
                var pinIntent = PendingIntent.GetActivity(context, notif.ID, intent, PendingIntentFlags.Immutable | PendingIntentFlags.UpdateCurrent);

                var title = notif.Message.Event;
                var body = notif.Message.Content;
                // For grouped handlers MultiText is a format string taking the count, e.g. "{0}
                // new alerts" with Count 3 gives "3 new alerts"; the body stays that of
                // notif.Message.
                if (notif.Count > 1 && notif.MultiText != null)
                    title = string.Format(notif.MultiText, notif.Count);

                NotificationCompat.Builder nb = new NotificationCompat.Builder(context, notif.Channel)
                    .SetDefaults((int)NotificationDefaults.All) // All with channels
                    .SetAutoCancel(true)
                    .SetSound(Android.Media.RingtoneManager.GetDefaultUri(Android.Media.RingtoneType.Notification))
                    .SetContentTitle(title)
                    .SetContentText(body);

                // Only PRI_MAX adds a full-screen intent and the call category; the lower bands
                // differ only in priority, and every band sets the same tap intent.
                if (notif.Message.Priority == UserMessage.PRI_MAX)
                {
                    nb.SetPriority(NotificationCompat.PriorityMax);
                    nb.SetFullScreenIntent(pinIntent, true);
                    nb.SetContentIntent(pinIntent);
                    nb.SetCategory(NotificationCompat.CategoryCall);
                }
                else if (notif.Message.Priority >= UserMessage.PRI_HIGH)
                {
                    nb.SetPriority(NotificationCompat.PriorityHigh);
                    nb.SetContentIntent(pinIntent);
                }
                else if (notif.Message.Priority >= UserMessage.PRI_MED)
                {
                    nb.SetPriority(NotificationCompat.PriorityDefault);
                    nb.SetContentIntent(pinIntent);
                }
                else
                {
                    nb.SetPriority(NotificationCompat.PriorityLow);
                    nb.SetContentIntent(pinIntent);
                }

                if (notif.Count > 1)
                    nb.SetNumber(notif.Count);

                // The handler's own icon is used if positive, else the constructor default, else
                // none.
                if (notif.Icon > 0)
                    nb.SetSmallIcon(notif.Icon);
                else if (defaultIcon != -1)
                    nb.SetSmallIcon(defaultIcon);
                // IconFile names an asset; a missing or unreadable file only logs a warning, and
                // the notification is posted without a large icon.
                if (notif.IconFile != null)
                {
                    try
                    {
                        using (var iconStream = context.Assets.Open(notif.IconFile))
                        {
                            var largeIcon = BitmapFactory.DecodeStream(iconStream);
                            nb.SetLargeIcon(largeIcon);
                        }
                    }
                    catch (Exception)
                    {
                        log.Warn("Could not load icon $", notif.IconFile);
                    }
                }
                if ((int) Android.OS.Build.VERSION.SdkInt >= 21)
                    nb.SetVisibility(NotificationCompat.VisibilityPublic);

                // Posting again with the same ID replaces the earlier notification, and
                // RevokeNotification cancels by that ID.
                notMan.Notify(notif.ID, nb.Build());
            }
            catch (Exception e)
            {
                log?.Error("Error sending notification", e);
            }
        }

        public void RevokeNotification(NotifHandler notif)
        {
            var notMan = (NotificationManager)context.GetSystemService("notification");
            notMan.Cancel(notif.ID);
        }

        /// <summary>
        /// appNotif must already be set by SetAppNotif, and for its channel to be created that call
        /// has to come before Init.
        /// </summary>
        public void StartPersistent(Service service)
        {
            var intent = new Intent(context, activityClass);
            intent.AddFlags(ActivityFlags.NewTask);
            // Request code 0 with CancelCurrent replaces any earlier pending intent for this
            // launch.
            var pinIntent = PendingIntent.GetActivity(context, 0, intent, PendingIntentFlags.Immutable | PendingIntentFlags.CancelCurrent);
            var notification = new NotificationCompat.Builder(service, appNotif.Module)
                .SetContentTitle(appNotif.Event)
                .SetContentText(appNotif.Content)
                .SetSmallIcon(appNotif.Code)
                .SetContentIntent(pinIntent)
                .SetOngoing(true)
                .Build();
            service.StartForeground(NOTIFICATION_STATUS_ID, notification);
        }
        public void StopPersistent(Service service)
        {
            // Passing true also removes the foreground notification.
            service.StopForeground(true);
        }

        #endregion

    }
}
