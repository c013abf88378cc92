// Stand-in for Firebase Cloud Messaging and Google Play services (Tasks, GoogleApiAvailability): token and messages come from AndroidHost.
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Gms.Tasks;
using Xamarin.Forms;

namespace Android.Gms.Tasks
{
    public interface IOnCompleteListener
    {
        void OnComplete(Task task);
    }

    /// <summary>A result that arrives later; listeners run on the main loop once it is there.</summary>
    public class Task : Java.Lang.Object
    {
        private readonly List<IOnCompleteListener> listeners = new List<IOnCompleteListener>();
        private Java.Lang.Object result;

        public bool IsComplete { get; private set; }

        public bool IsSuccessful { get; private set; }

        /// <summary>
        /// Null before completion here, where Play services throws IllegalStateException on a task
        /// that is not complete.
        /// </summary>
        public Java.Lang.Object Result => result;

        /// <summary>
        /// Ignores exceptionType and returns the stored value, which is null before completion.
        /// Play services instead throws IllegalStateException on an incomplete task and rethrows a
        /// failure of the given type.
        /// </summary>
        public Java.Lang.Object GetResult(Java.Lang.Class exceptionType) => result;

        public Task AddOnCompleteListener(IOnCompleteListener listener)
        {
            lock (listeners)
            {
                if (!IsComplete)
                {
                    listeners.Add(listener);
                    return this;
                }
            }
            FormsHost.Post(() => listener.OnComplete(this));
            return this;
        }

        internal void Complete(Java.Lang.Object value, bool successful)
        {
            IOnCompleteListener[] waiting;
            lock (listeners)
            {
                if (IsComplete)
                    return;
                result = value;
                IsSuccessful = successful;
                IsComplete = true;
                waiting = listeners.ToArray();
                listeners.Clear();
            }
            foreach (IOnCompleteListener l in waiting)
                FormsHost.Post(() => l.OnComplete(this));
        }
    }
}

namespace Android.Gms.Common
{
    public static class ConnectionResult
    {
        public const int Success = 0;
        public const int ServiceMissing = 1;
        public const int ServiceVersionUpdateRequired = 2;
        public const int ServiceDisabled = 3;
    }

    /// <summary>Answers AndroidHost.GooglePlayServicesStatus.</summary>
    public sealed class GoogleApiAvailability : Java.Lang.Object
    {
        private GoogleApiAvailability()
        {
        }

        public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();

        /// <summary>
        /// Returns whatever the host set, without looking at the context or the device.
        /// </summary>
        public int IsGooglePlayServicesAvailable(Context context) => AndroidHost.GooglePlayServicesStatus;

        public bool IsUserResolvableError(int errorCode)
        {
            return errorCode == ConnectionResult.ServiceMissing || errorCode == ConnectionResult.ServiceVersionUpdateRequired
                || errorCode == ConnectionResult.ServiceDisabled;
        }

        public string GetErrorString(int errorCode)
        {
            switch (errorCode)
            {
                case ConnectionResult.Success:
                    return "SUCCESS";
                case ConnectionResult.ServiceMissing:
                    return "SERVICE_MISSING";
                case ConnectionResult.ServiceVersionUpdateRequired:
                    return "SERVICE_VERSION_UPDATE_REQUIRED";
                case ConnectionResult.ServiceDisabled:
                    return "SERVICE_DISABLED";
                default:
                    return "UNKNOWN_ERROR_CODE(" + errorCode + ")";
            }
        }
    }
}

namespace Firebase.Messaging
{
    /// <summary>GetToken completes when the host has set a token (AndroidHost.SetFirebaseToken).</summary>
    public sealed class FirebaseMessaging : Java.Lang.Object
    {
        private FirebaseMessaging()
        {
        }

        public static FirebaseMessaging Instance { get; } = new FirebaseMessaging();

        public Task GetToken() => AndroidHost.GetFirebaseToken();
    }

    /// <summary>The app's receiver of tokens and messages; AndroidHost creates the app's subclass and calls it.</summary>
    public class FirebaseMessagingService : Service
    {
        public virtual void OnNewToken(string token)
        {
        }

        public virtual void OnMessageReceived(RemoteMessage message)
        {
        }
    }

    public class RemoteMessage : Java.Lang.Object
    {
        private readonly Notification notification;

        /// <summary>Host: a message with data pairs and, when title or body is given, a notification part.</summary>
        public RemoteMessage(string messageId, IDictionary<string, string> data, string title = null, string body = null)
        {
            MessageId = messageId;
            Data = new Dictionary<string, string>(data ?? new Dictionary<string, string>());
            if (title != null || body != null)
                notification = new Notification(title, body);
        }

        public string MessageId { get; }

        public IDictionary<string, string> Data { get; }

        public Notification GetNotification() => notification;

        public class Notification : Java.Lang.Object
        {
            internal Notification(string title, string body)
            {
                Title = title;
                Body = body;
            }

            public string Title { get; }

            public string Body { get; }
        }
    }
}
