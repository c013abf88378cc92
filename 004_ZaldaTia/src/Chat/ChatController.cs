/*
 * Keeps the chat module's per-session state. Login stores the session auth, records whether the
 * user is the patient, and creates the single chat-list view model. A session update refreshes
 * only the auth and the patient flag, and logout drops the auth, data layer and view model. The
 * data layer arrives separately through OnDataLayer and is handed back by GetDataLayer. View
 * lookups resolve only CHATLIST_VIEW, so they yield null before login and after logout.
 */
using VelriRen.App;
using VelriRen.Log;
using VelriRen.Session;
using PeldeVan.Fhir;
using PeldeVan.Fhir.Data;
using ZaldaTia.Session;

namespace ZaldaTia.Chat
{
    public class ChatController : ModuleController, ISessionModule
    {
        public const string MODULE_ID = "Chat";
        public const string CHATLIST_VIEW = "chatList";

        private FhirDataLayer dataLayer;
        private SessionAuth auth;
        private ChatListVM chatList;
        private bool isPatient;

        /// <summary>
        /// Reports 0 when no session is held, for example after OnLogout.
        /// </summary>
        public int AccessLevel { get { return auth?.AccessLevel ?? 0; } }

        public ChatController(DralavanApp app, ModuleDef def) :
            base(app, def)
        {
        }

        public void OnLogin(SessionAuth sa, ISessionData sd)
        {
            auth = sa;
            if (sd is PatientSession)
            {
                isPatient = ((PatientSession)sd).UserIsPatient();
            }
            else
            {
                isPatient = false;
            }
            // Created once per login; OnSessionUpdate keeps the same instance.
            chatList = new ChatListVM(this, CHATLIST_VIEW);
            chatList.Color = "#E5FDFF";
        }

        public void OnSessionUpdate(SessionAuth sa, ISessionData sd)
        {
            auth = sa;
            if (sd is PatientSession)
            {
                isPatient = ((PatientSession)sd).UserIsPatient();
            }
            else
            {
                isPatient = false;
            }
        }

        public void OnDataLayer(IDataLayer dl)
        {
            // The cast throws InvalidCastException if the layer passed in is not a FhirDataLayer.
            dataLayer = (FhirDataLayer)dl;
        }

        public void OnLogout(bool clearPersisted)
        {
            auth = null;
            dataLayer = null;
            chatList = null;
        }
        
        public override IDataLayer GetDataLayer()
        {
            return dataLayer;
        }

        public override DralavanViewModel GetViewModel(string viewId)
        {
            switch(viewId)
            {
                case CHATLIST_VIEW:
                    return chatList;
                default:
                    return null;
            }
        }

        public void RequestReauth()
        {
            auth.AccessError(2, null);
        }

        public bool IsSelf(string username)
        {
            // Short-circuits, so auth is read only when the user is the patient; any other user
            // never counts as self.
            return isPatient && username == auth.Username;
        }
    }
}
