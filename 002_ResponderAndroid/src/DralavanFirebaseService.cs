/*
 * Bridges Firebase Cloud Messaging into the Dralavan app: it passes push tokens to the app and
 * turns incoming remote messages into user messages. When the service is created, it initializes
 * the app, starts it if needed, and then asks Firebase for the current token. That token comes
 * back through TokenListener. Every hand-off of a token or message to the app happens under the
 * shared static Lock.
 */
using System;

using Android.Gms.Tasks;
using Android.Util;

using Firebase.Messaging;

using VelriRen;
using VelriRen.App;
using VelriRen.Droid;
using VelriRen.Data;
using VelriRen.Data.Node;
using VelriRen.Log;
using VelriRen.Mes;
using PeldeVan.Fhir;

using Java.Lang;

using Object = System.Object;
using Android.App;

namespace Responder.Droid
{
    /// <summary>
    /// Completion callback for the token request made in RefreshToken.
    /// </summary>
    class TokenListener : Java.Lang.Object, IOnCompleteListener
    {
        public void OnComplete(Task task)
        {
			// A failed token request is ignored, so the app receives no token from this call.
			if (task.IsSuccessful)
			{
				Java.Lang.String result = new Java.Lang.String();
				// The task result is converted to its string form, which is the push token passed
				// to the app.
				string token = task.GetResult(result.Class).ToString();
				// Takes the same lock as the service, so this token delivery cannot interleave
				// with OnNewToken or with a message being added.
				lock (DralavanFirebaseService.Lock)
				{
					DralavanApp.GetDralavanApp().OnPushToken(token);
				}
			}

		}
    }

    [Service(Exported = false), IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    public class DralavanFirebaseService: FirebaseMessagingService
    {
        private const string LOGTAG = "TCResp.Firebase";

        // Set only by OnNewToken, and only under Lock.
        public static string Token = null;

        public static object Lock = new object();

        // Asynchronous: the token arrives later in TokenListener.OnComplete, not as a return
        // value.
        public static void RefreshToken()
        {
			Firebase.Messaging.FirebaseMessaging.Instance.GetToken().AddOnCompleteListener(new TokenListener());
		}

        // Service API

        public override void OnCreate()
        {
            // Runs before base.OnCreate and before the app object is created.
            AppStarter.PreAppInit();

            base.OnCreate();

#pragma warning disable CS0612 // Type or member is obsolete
            Xamarin.Essentials.Platform.Init(this.Application);
#pragma warning restore CS0612 // Type or member is obsolete

            DralavanAppDroid app = AppStarter.CreateDralavanApp(this.ApplicationContext);
            if (!app.IsRunning())
            {
                app.StartApp();
            }
            // Requested only after the app has been created and started if it was not running.
            RefreshToken();
        }

		public override void OnNewToken(string s)
		{
			base.OnNewToken(s);
			lock (Lock)
			{
                Token = s;
                DralavanApp app = DralavanApp.GetDralavanApp();
				// If no app exists yet, the token is still kept in Token but is not delivered.
				if (app != null)
				{
					app.OnPushToken(s);
				}
			}
		}

		/**
         * Receives message from Firebase service and adds them to the Dralavan Messages
         * as user messages (popup messages).
         */
		public override void OnMessageReceived(RemoteMessage message)
        {
            base.OnMessageReceived(message);

            Log.Info(LOGTAG, "Firebase message received, id " + message.MessageId);

            UserMessage um = null;

			RemoteMessage.Notification notification = message.GetNotification();
			if (notification != null)
			{
				Log.Info(LOGTAG, "Firebase message with notification");
			}

            // Data entries take precedence, and notification fields fill in only a missing title
            // or body.
            if (message.Data != null && message.Data.Count > 0)
            {
                // Get event and content from data
                message.Data.TryGetValue(NotificationProtocol.KEY_TITLE, out string title);
                if (title == null && notification != null)
                {
                    title = notification.Title;
                }
                message.Data.TryGetValue(NotificationProtocol.KEY_BODY, out string content);
                if (content == null && notification != null)
                {
                    content = notification.Body;
                }
                // Category ~ mesType
                message.Data.TryGetValue(NotificationProtocol.KEY_TYPE, out string category);
                if (category == null)
                {
                    // Messages without a type are treated as low alarms.
                    category = NotificationProtocol.TYPE_ALARM_LOW;
                }
                // Message with ntf_title and ntf_body
                um = new UserMessage
                {
                    Category = category,
                    Event = title,
                    Content = content,
                    Status = UserMessage.MesStatus.NEW,
                    Data = new DataGroupNode()
                };
                // Add received data to user message
                if (um.Category == NotificationProtocol.TYPE_ALARM_HI)
                {
                    // Only the TYPE_ALARM_HI category gets alarm priority. Any other category,
                    // including the default, gets PRIORITY_MESSAGE.
                    um.Priority = LogEvent.PRIORITY_ALARM_HI;
                }
                else
                {
                    um.Priority = LogEvent.PRIORITY_MESSAGE;
                }

                // Every data pair is copied, including the title, body and type entries. For
                // example, a payload with a body entry plus a notification titled "X" gets Event
                // "X", low category, message priority and one data node.
                foreach (var d in message.Data)
                {
                    um.Data.AddNode(new DataValueNode(d.Key, d.Value));
                }
            }
			else if (notification != null)
			{
				// This path creates no Data node and sets no Priority.
				Log.Warn(LOGTAG,
                    "Firebase notification with notification but no Data: " + notification.Title);
                um = new UserMessage
                {
                    // Category ~ mesType
                    Category = NotificationProtocol.TYPE_ALARM_LOW,
                    Event = notification.Title,
                    Content = notification.Body,
                    Status = UserMessage.MesStatus.NEW
				};
			}

			// add the message to the messages
			if (um != null)
			{
                lock(Lock)
				{
				    um.Module = "Firebase";
				    // The app may not be running when a message arrives, so it is created and
				    // started here before the message is added.
				    DralavanApp app = AppStarter.CreateDralavanApp(this.ApplicationContext);
				    if (!app.IsRunning())
				    {
				        app.StartApp();
				    }
				    app.GetMessageService().AddMessage(um);
			    }
			}
        }

    }
}
