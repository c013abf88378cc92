// Stand-in for Android.App notifications (NotificationManager, channels, PendingIntent) and AndroidX.Core.App.NotificationCompat.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Media;
using Android.Util;

namespace Android.App
{
    public enum NotificationImportance
    {
        None = 0,
        Min = 1,
        Low = 2,
        Default = 3,
        High = 4,
        Max = 5
    }

    public enum NotificationVisibility
    {
        Secret = -1,
        Private = 0,
        Public = 1
    }

    [Flags]
    public enum NotificationDefaults
    {
        All = -1
    }

    [Flags]
    public enum PendingIntentFlags
    {
        CancelCurrent = 0x10000000,
        UpdateCurrent = 0x08000000,
        Immutable = 0x04000000
    }

    public class NotificationChannel : Java.Lang.Object
    {
        private bool bypassDnd;
        private bool lights;
        private bool vibration;

        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
            Name = name;
            Importance = importance;
        }

        public string Id { get; }

        public string Name { get; internal set; }

        /// <summary>Set by the app at creation; afterwards only the user (AndroidHost.SetChannelImportance) changes it.</summary>
        public NotificationImportance Importance { get; internal set; }

        public NotificationVisibility LockscreenVisibility { get; set; }

        public Net.Uri Sound { get; private set; } = RingtoneManager.GetDefaultUri(RingtoneType.Notification);

        public AudioAttributes AudioAttributes { get; private set; }

        public void SetBypassDnd(bool bypass) => bypassDnd = bypass;

        public bool CanBypassDnd() => bypassDnd;

        public void SetSound(Net.Uri sound, AudioAttributes audioAttributes)
        {
            Sound = sound;
            AudioAttributes = audioAttributes;
        }

        public void EnableLights(bool enable) => lights = enable;

        public bool ShouldShowLights() => lights;

        public void EnableVibration(bool enable) => vibration = enable;

        public bool ShouldVibrate() => vibration;

        internal NotificationChannel Copy()
        {
            return (NotificationChannel)MemberwiseClone();
        }
    }

    /// <summary>A built notification (NotificationCompat.Builder); the host reads what it shows.</summary>
    public class Notification : Java.Lang.Object
    {
        public string ChannelId { get; internal set; }

        public string ContentTitle { get; internal set; }

        public string ContentText { get; internal set; }

        public int Priority { get; internal set; }

        public string Category { get; internal set; }

        public int Number { get; internal set; }

        public int SmallIcon { get; internal set; }

        public Bitmap LargeIcon { get; internal set; }

        public int Visibility { get; internal set; }

        public int Defaults { get; internal set; }

        public Net.Uri Sound { get; internal set; }

        public bool AutoCancel { get; internal set; }

        public bool Ongoing { get; internal set; }

        public PendingIntent ContentIntent { get; internal set; }

        public PendingIntent FullScreenIntent { get; internal set; }

        public override string ToString() => "Notification(channel=" + ChannelId + " title=" + ContentTitle + " text=" + ContentText + ")";
    }

    /// <summary>
    /// An intent the device sends later for the app. As on Android, GetActivity with the same request code and an
    /// intent with the same action, data, categories and target gives the same PendingIntent (extras do not count):
    /// UpdateCurrent replaces its extras, CancelCurrent cancels it and makes a new one.
    /// </summary>
    public sealed class PendingIntent : Java.Lang.Object
    {
        private static readonly Dictionary<string, PendingIntent> Live = new Dictionary<string, PendingIntent>();
        private Intent intent;

        private PendingIntent(Intent intent)
        {
            this.intent = new Intent(intent);
        }

        public bool IsCancelled { get; private set; }

        /// <summary>A copy of the intent that Send would start.</summary>
        public Intent Intent => new Intent(intent);

        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            string key = "activity|" + requestCode + "|" + intent.Action + "|" + intent.DataString + "|"
                + string.Join(",", intent.Categories.OrderBy(c => c, StringComparer.Ordinal)) + "|" + intent.TargetType?.AssemblyQualifiedName;
            lock (Live)
            {
                if (Live.TryGetValue(key, out PendingIntent existing))
                {
                    if (flags.HasFlag(PendingIntentFlags.CancelCurrent))
                    {
                        existing.Cancel();
                    }
                    else
                    {
                        if (flags.HasFlag(PendingIntentFlags.UpdateCurrent))
                            existing.intent = new Intent(intent);
                        return existing;
                    }
                }
                var created = new PendingIntent(intent);
                Live[key] = created;
                return created;
            }
        }

        public void Cancel()
        {
            lock (Live)
            {
                IsCancelled = true;
                foreach (string k in Live.Where(kv => kv.Value == this).Select(kv => kv.Key).ToList())
                    Live.Remove(k);
            }
        }

        /// <summary>Starts the intent as the device would (AndroidHost.StartActivity, on the main loop).</summary>
        public void Send()
        {
            if (IsCancelled)
                throw new CanceledException();
            AndroidHost.StartActivity(null, new Intent(intent));
        }

        public class CanceledException : Exception
        {
            public CanceledException() : base("PendingIntent was cancelled")
            {
            }
        }
    }

    /// <summary>Keeps the app's channels and the posted notifications (listed and tapped through AndroidHost).</summary>
    public class NotificationManager : Java.Lang.Object
    {
        private const string TAG = "NotificationManager";
        private readonly List<NotificationChannel> channels = new List<NotificationChannel>();
        private readonly List<PostedNotification> posted = new List<PostedNotification>();

        internal NotificationManager()
        {
        }

        /// <summary>A copy of each channel, in creation order.</summary>
        public IList<NotificationChannel> NotificationChannels
        {
            get
            {
                lock (channels)
                    return channels.Select(c => c.Copy()).ToList();
            }
        }

        internal IReadOnlyList<PostedNotification> Posted
        {
            get
            {
                lock (posted)
                    return posted.ToArray();
            }
        }

        public bool AreNotificationsEnabled() => AndroidHost.NotificationsEnabled;

        /// <summary>Creates the channel; for an existing id only the name changes (the user owns the rest).</summary>
        public void CreateNotificationChannel(NotificationChannel channel)
        {
            lock (channels)
            {
                NotificationChannel existing = channels.FirstOrDefault(c => c.Id == channel.Id);
                if (existing != null)
                    existing.Name = channel.Name;
                else
                    channels.Add(channel.Copy());
            }
        }

        /// <summary>Posts (or replaces) notification id. Dropped, as on the device, when notifications are off, its
        /// channel does not exist or the channel's importance is None.</summary>
        public void Notify(int id, Notification notification)
        {
            NotificationChannel channel;
            lock (channels)
                channel = channels.FirstOrDefault(c => c.Id == notification.ChannelId);
            if ((int)OS.Build.VERSION.SdkInt >= 26 && channel == null)
            {
                Log.Warn(TAG, "No Channel found for notification " + id + " on channel " + notification.ChannelId);
                return;
            }
            if (!AndroidHost.NotificationsEnabled || channel?.Importance == NotificationImportance.None)
            {
                Log.Info(TAG, "Notification " + id + " blocked (notifications or channel off)");
                return;
            }
            lock (posted)
            {
                posted.RemoveAll(p => p.Id == id);
                posted.Add(new PostedNotification(id, notification, DateTime.Now));
            }
            Log.Info(TAG, "Posted #" + id + ": " + notification);
            AndroidHost.NotificationPosted?.Invoke(id, notification);
        }

        public void Cancel(int id)
        {
            lock (posted)
                posted.RemoveAll(p => p.Id == id);
        }

        internal void SetImportance(string id, NotificationImportance importance)
        {
            lock (channels)
            {
                NotificationChannel c = channels.FirstOrDefault(ch => ch.Id == id);
                if (c != null)
                    c.Importance = importance;
            }
        }

        internal void Remove(PostedNotification p)
        {
            lock (posted)
                posted.Remove(p);
        }
    }

    /// <summary>A notification in the shade, as AndroidHost lists it.</summary>
    public sealed class PostedNotification
    {
        internal PostedNotification(int id, Notification notification, DateTime when)
        {
            Id = id;
            Notification = notification;
            When = when;
        }

        public int Id { get; }

        public Notification Notification { get; }

        public DateTime When { get; }

        public override string ToString() => "#" + Id + " [" + Notification.ChannelId + "] " + Notification.ContentTitle
            + (Notification.Number > 1 ? " (" + Notification.Number + ")" : "") + ": " + Notification.ContentText;
    }
}

namespace AndroidX.Core.App
{
    using Android.App;
    using Android.Content;
    using Android.Graphics;

    public class NotificationCompat
    {
        public const int PriorityMin = -2;
        public const int PriorityLow = -1;
        public const int PriorityDefault = 0;
        public const int PriorityHigh = 1;
        public const int PriorityMax = 2;
        public const int VisibilitySecret = -1;
        public const int VisibilityPrivate = 0;
        public const int VisibilityPublic = 1;
        public const string CategoryCall = "call";

        public class Builder : Java.Lang.Object
        {
            private readonly Notification n = new Notification();

            public Builder(Context context, string channelId)
            {
                n.ChannelId = channelId;
            }

            public Builder SetDefaults(int defaults) => Set(() => n.Defaults = defaults);

            public Builder SetAutoCancel(bool autoCancel) => Set(() => n.AutoCancel = autoCancel);

            public Builder SetSound(Android.Net.Uri sound) => Set(() => n.Sound = sound);

            public Builder SetContentTitle(string title) => Set(() => n.ContentTitle = title);

            public Builder SetContentText(string text) => Set(() => n.ContentText = text);

            public Builder SetPriority(int priority) => Set(() => n.Priority = priority);

            /// <summary>
            /// highPriority is ignored here, whereas Android uses it to mark the notification as
            /// high priority.
            /// </summary>
            public Builder SetFullScreenIntent(PendingIntent intent, bool highPriority) => Set(() => n.FullScreenIntent = intent);

            public Builder SetCategory(string category) => Set(() => n.Category = category);

            public Builder SetContentIntent(PendingIntent intent) => Set(() => n.ContentIntent = intent);

            public Builder SetNumber(int number) => Set(() => n.Number = number);

            public Builder SetSmallIcon(int icon) => Set(() => n.SmallIcon = icon);

            public Builder SetLargeIcon(Bitmap icon) => Set(() => n.LargeIcon = icon);

            public Builder SetVisibility(int visibility) => Set(() => n.Visibility = visibility);

            public Builder SetOngoing(bool ongoing) => Set(() => n.Ongoing = ongoing);

            public Notification Build()
            {
                return new Notification
                {
                    ChannelId = n.ChannelId,
                    ContentTitle = n.ContentTitle,
                    ContentText = n.ContentText,
                    Priority = n.Priority,
                    Category = n.Category,
                    Number = n.Number,
                    SmallIcon = n.SmallIcon,
                    LargeIcon = n.LargeIcon,
                    Visibility = n.Visibility,
                    Defaults = n.Defaults,
                    Sound = n.Sound,
                    AutoCancel = n.AutoCancel,
                    Ongoing = n.Ongoing,
                    ContentIntent = n.ContentIntent,
                    FullScreenIntent = n.FullScreenIntent
                };
            }

            private Builder Set(System.Action set)
            {
                set();
                return this;
            }
        }
    }

    /// <summary>Permission requests are answered by the host: each permission in AndroidHost.DeniedPermissions is
    /// denied, the others granted; the answer reaches OnRequestPermissionsResult on the main loop.</summary>
    public static class ActivityCompat
    {
        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode)
        {
            AndroidHost.RequestPermissions(activity, permissions, requestCode);
        }
    }
}
