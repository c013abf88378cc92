/*
 * Shows the chat messages of a date window and sends new ones. OnViewShown has to run first: it
 * sets the window start 30 days back, registers a GetCommunications query with the data layer and
 * calls Refresh. Refresh checks the access level, puts a loading row at the top and runs the query
 * from the window start to today. Each result replaces the whole list, sorted by sent time with
 * the newest first, tags each message by sender, and ends with a row whose click widens the
 * window. OnTransactionStatus unlocks sending when a send ends and swaps the loading row for the
 * error row or for nothing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using VelriRen.App;
using VelriRen.Session;
using VelriRen.Util;
using PeldeVan.Fhir.Data;
using ZaldaTia.Queries;

namespace ZaldaTia.Chat
{
    /// <summary>
    /// The chat: the messages of a period, newest first, with status rows (older messages, error, log in again,
    /// loading) and the message being written.
    /// </summary>
    public class ChatListVM : DataViewModel<IList<FhirCommunication>>, IQueryListener<IList<FhirCommunication>>,
        IQueryListener<CommunicationResponse>, INotifyPropertyChanged
    {
        /// <summary>
        /// The window length in days: the first load covers today minus 30 days up to today, and
        /// each click on the bottom row moves the start back another 30, to minus 60, then minus
        /// 90.
        /// </summary>
        public const int PERIOD_DAYS = 30;
        // Tags kept in status: a message from the care personnel, or from the patient's side by someone else
        public const string SENDER_OTHER = "other";
        public const string SENDER_BEHALF = "behalf";

        // Status rows are told from messages by their subject
        public static readonly FhirReference STATUS_ITEM = new FhirReference() { reference = "status" };
        /// <summary>
        /// These rows are static, so every instance shares the same objects; ShowStatus removes
        /// them with Messages.Remove, and OnItemClicked tells them apart by reference.
        /// </summary>
        public static readonly FhirCommunication ERROR_COM = StatusItem(HealthStrings.chat_list_error);
        public static readonly FhirCommunication AUTH_COM = StatusItem(HealthStrings.chat_list_auth);
        public static readonly FhirCommunication TRANS_COM = StatusItem(HealthStrings.chat_list_transaction);

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// This row belongs to each instance because OnQueryData rewrites its text on every load;
        /// it is always added as the last row.
        /// </summary>
        private readonly FhirCommunication olderItem = StatusItem(null);
        /// <summary>
        /// Non-null only between OnViewShown and OnViewHidden; while it is null, Refresh does
        /// nothing and IsActive is false.
        /// </summary>
        private GetCommunications query;
        /// <summary>
        /// Non-null while a send runs, which blocks CanType and CanSend; only OnTransactionStatus
        /// for CreateCommunication clears it.
        /// </summary>
        private CreateCommunication sendQuery;
        /// <summary>
        /// The window start is reset on each OnViewShown, so a widened window is lost once the view
        /// is hidden and shown again.
        /// </summary>
        private DateTime from;
        private string newMessage;

        public ObservableCollection<FhirCommunication> Messages { get; } = new ObservableCollection<FhirCommunication>();

        public string NewMessage
        {
            get { return newMessage; }
            // CanSend depends on the text, so both properties are notified.
            set { newMessage = value; Changed(nameof(NewMessage)); Changed(nameof(CanSend)); }
        }

        public bool CanType { get { return sendQuery == null; } }

        public bool CanSend { get { return sendQuery == null && !string.IsNullOrWhiteSpace(newMessage); } }

        public override bool IsActive { get { return query?.IsActive() ?? false; } }

        public ChatListVM(ModuleController mc, string id) : base(mc, id)
        {
        }

        private static FhirCommunication StatusItem(string text)
        {
            return new FhirCommunication() {
                subject = STATUS_ITEM,
                payload = new List<CommunicationPayload>() { new CommunicationPayload() { contentString = text } }
            };
        }

        private void Changed(string property)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }

        public override void OnViewShown(IViewGUI view)
        {
            IDataLayer dl = Controller.GetDataLayer();
            if (dl == null) return;
            // The window is based on DateTime.Today, so its ends are whole days in local time.
            from = DateTime.Today.AddDays(-PERIOD_DAYS);
            query = new GetCommunications();
            query.SetQueryListener(this);
            dl.AddTransaction(query);
            Refresh();
        }

        public override void OnViewHidden()
        {
            query?.SetQueryListener(null);
            query = null;
        }

        public override void Refresh()
        {
            if (query == null) return;
            // With too low an access level only the log-in row is shown and no query runs;
            // clicking that row calls RequestReauth.
            if (((ChatController)Controller).AccessLevel < query.AccessLevel)
            {
                ShowStatus(AUTH_COM);
                return;
            }
            // The loading row stays until OnQueryData clears the list or OnTransactionStatus
            // reports on GetCommunications.
            ShowStatus(TRANS_COM);
            // Any earlier run is cancelled before the dates change, so that run's results do not
            // mix with the new window.
            query.Cancel(false);
            query.From = from;
            query.To = DateTime.Today;
            query.Run();
        }

        /// <summary>
        /// Keeps at most one status row, at the top; passing null only removes them.
        /// </summary>
        private void ShowStatus(FhirCommunication item)
        {
            Messages.Remove(ERROR_COM);
            Messages.Remove(AUTH_COM);
            Messages.Remove(TRANS_COM);
            if (item != null) Messages.Insert(0, item);
        }

        // Tags the message with its sender: the user's own messages keep no tag
        private FhirCommunication Tag(FhirCommunication com)
        {
            // A sender with no reference, or one not starting with "Patient", gets "other". A
            // patient sender whose display is not the user gets "behalf". Otherwise the existing
            // status stays, so the message's own status field is overwritten.
            if (com.sender?.reference == null || !com.sender.reference.StartsWith("Patient"))
                com.status = SENDER_OTHER;
            else if (!((ChatController)Controller).IsSelf(com.sender.display))
                com.status = SENDER_BEHALF;
            return com;
        }

        /* Actions by view */

        public void SendMessage()
        {
            IDataLayer dl = Controller.GetDataLayer();
            // The CanSend check blocks a second send while one runs, and blocks text that is empty
            // or only whitespace.
            if (!CanSend || dl == null) return;
            sendQuery = new CreateCommunication() {
                Communication = new FhirCommunication() {
                    payload = new List<CommunicationPayload>() { new CommunicationPayload() { contentString = newMessage.Trim() } }
                },
                Cacheable = 0
            };
            sendQuery.SetQueryListener(this);
            Changed(nameof(CanType));
            Changed(nameof(CanSend));
            dl.RunTransaction(sendQuery);
        }

        public void OnItemClicked(FhirCommunication com, int index)
        {
            // Status rows are matched by reference, so a message with the same text does not count
            // as a status row.
            if (com == olderItem)
            {
                // Moves the window start back 30 days; Refresh then reloads the whole widened
                // window.
                from = from.AddDays(-PERIOD_DAYS);
                Refresh();
            }
            else if (com == ERROR_COM)
            {
                Refresh();
            }
            else if (com == AUTH_COM)
            {
                ((ChatController)Controller).RequestReauth();
            }
        }

        // Messages from the other side are marked as read when they come into view
        public void OnItemAppearing(int index)
        {
            IDataLayer dl = Controller.GetDataLayer();
            // The index comes from the view, so it is checked against the list before use.
            if (index < 0 || index >= Messages.Count || dl == null) return;
            FhirCommunication com = Messages[index];
            // Only unread messages from others that have an id are marked. Setting received at
            // once means the same row appearing again sends no second transaction.
            if (com.status == SENDER_OTHER && com.received == null && com.id != null)
            {
                com.received = DateTimeOffset.Now;
                dl.RunTransaction(new MarkCommunicationAsRead() { CommunicationIds = new List<string>() { com.id }, Cacheable = 0 });
            }
        }

        /* Query responses */

        public void OnQueryData(string name, IList<FhirCommunication> data)
        {
            // Clearing the list also removes any status row.
            Messages.Clear();
            IList<FhirCommunication> list = data ?? new List<FhirCommunication>();
            // Tag runs here before the Count line, which counts the same objects through list.
            foreach (FhirCommunication com in list.OrderByDescending(c => c.sent))
            {
                Messages.Add(Tag(com));
            }
            // The bottom row shows the empty text when nothing came back, and otherwise the
            // window, from its start to today.
            olderItem.payload[0].contentString = list.Count == 0 ? HealthStrings.chat_list_empty
                : HealthStrings.chat_list_period + ": " + from.ToShortDateString() + " - " + DateTime.Today.ToShortDateString();
            Messages.Add(olderItem);
            Count = list.Count(c => c.status == SENDER_OTHER && c.received == null);
            Summary = Count > 0 ? HealthStrings.chat_state_mes : HealthStrings.chat_state_nomes;
            // The listener gets the list in the order the query returned it, not the sorted order.
            listener?.OnViewData(list);
        }

        public void OnQueryData(string name, CommunicationResponse data)
        {
            // Only a successful response with a message is shown; it goes to the top as the
            // newest, and clearing NewMessage also updates CanSend.
            if (data?.communication != null && data.success)
            {
                Messages.Insert(0, Tag(data.communication));
                NewMessage = null;
            }
        }

        public void OnTransactionStatus(string name, int status)
        {
            // Wait while it runs, or is queued without an error
            if ((status & 16) != 0 || (status & 6) == 2) return;
            if (name == CreateCommunication.NAME)
            {
                sendQuery = null;
                Changed(nameof(CanType));
                Changed(nameof(CanSend));
            }
            else if (name == GetCommunications.NAME)
            {
                // Bit 4 shows the error row, whose click retries. Without it, all status rows are
                // removed, including the loading row.
                ShowStatus((status & 4) != 0 ? ERROR_COM : null);
            }
            listener?.OnViewStatus(ServiceStatus.StatusCatFromFlags((byte)status), false);
        }
    }
}
