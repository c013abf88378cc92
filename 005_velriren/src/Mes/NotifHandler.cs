using VelriRen.Data;
using VelriRen.Data.Model;
using VelriRen.App;

namespace VelriRen.Mes
{
    /// <summary>
    /// Mailbox notification handler. A notification will be posted for the application 
    /// through INotifManager when messages are added to the mailbox. Repeated notifications
    /// are sent when new messages are added.
    /// </summary>
    public class NotifHandler : MessageHandler
    {
        public static readonly string NOTIF_PROTOCOL = "no.dralavan.notif.usermes";

        public static readonly string NOTIF_HANDLER = "handler";

        public static readonly string NOTIF_MESID = "mesId";

        internal INotifManager manager;


        public string Channel
        {
            get;
            set;
        }

        public int Icon
        {
            get;
            set;
        }

        public string IconFile
        {
            get;
            set;
        }

        public string MultiText
        {
            get;
            set;
        }


        /// <summary>
        /// The last element of messages is returned; with no messages the index is -1.
        /// </summary>
        public UserMessage Message
        {
            get 
            {
                return messages[messages.Count - 1];
            }
        }


        /// <summary>
        /// Every addition sends again, so one notification follows each new message.
        /// </summary>
        protected override void OnAdded(UserMessage mes)
        {
            manager.SendNotification(this);
        }

        /// <summary>
        /// Withdrawn once the last message is revoked; otherwise sent again to reflect the
        /// remaining messages.
        /// </summary>
        protected override void OnRevoked(int mesId)
        {
            if (messages.Count == 0)
                manager.RevokeNotification(this);
            else
                manager.SendNotification(this);
        }
    }
}
