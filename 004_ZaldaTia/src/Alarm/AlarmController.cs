/*
 * Runs the alarm module: it holds the session, the data layer and one AlarmState view model, sends
 * an assistance request when the alarm is triggered, and polls the server for the active request.
 * SendAlarm runs a RequestAssistance mutation with this controller as listener. Status reports
 * from that mutation start or rerun the GetAssistanceRequest poll. Results from the poll, and the
 * task embedded in the mutation's response, reach AlarmState.SetAlarm through OnQueryData.
 * OnDataLayer must run before SendAlarm or the poll starts, because both call dataLayer directly.
 * OnLogout detaches the poll and resets the alarm to None.
 */
using System;
using VelriRen.App;
using VelriRen.Session;
using Xamarin.Forms;

namespace ZaldaTia.Alarm
{
	public class AlarmController : ModuleController,  ISessionModule, IQueryListener<AssistanceRequest>, 
            ITransactionListener, IQueryListener<AssistanceRequestResponse>
	{
		public const string MODULE_ID = "Alarm";
		public const string ALARM_FRAME = "alarmFrame";

		SessionAuth session;
        IDataLayer dataLayer;
		GetAssistanceRequest requestQuery;
        AlarmState alarm;

		public AlarmController(DralavanApp app, ModuleDef def) : base(app, def)
		{
            // AlarmState is created once and lives as long as the controller. Logout clears it
            // instead of replacing it, so the view keeps the same model.
            alarm = new AlarmState(this, ALARM_FRAME);
		}

		//-----------------------------------------------
		// ISessionModule interface
		//-----------------------------------------------

		public void OnLogin(SessionAuth sa, ISessionData sd)
		{
			session = sa;
		}

		public void OnSessionUpdate(SessionAuth sa, ISessionData sd)
		{
			session = sa;
		}

		public void OnDataLayer(IDataLayer dl)
		{
			dataLayer = dl;
		}

		public void OnLogout(bool clearPersisted)
		{
			// Detaching the poll's listener before dropping the reference stops a late result from
			// changing the alarm after logout.
			CancelQueries();
            dataLayer = null;
			session = null;
			alarm.Clear();
		}

		public override DralavanViewModel GetViewModel(string viewId)
		{
			// Only ALARM_FRAME maps to a view model. Any other view id gets null.
			if (viewId == ALARM_FRAME) { return alarm; }
			return null;
		}

		public override IDataLayer GetDataLayer()
		{
			return dataLayer;
		}

		//-----------------------------------------------
		// Queries and transactions
		//-----------------------------------------------


		void CancelQueries()
		{
			// Only unhooks the listener. The query itself is not cancelled here.
			if (requestQuery != null) { 
                requestQuery.SetQueryListener(null);
			}
			requestQuery = null;
		}

		void StartRequestQuery()
		{
			// Unhooking the previous poll means only the newest one can reach OnQueryData.
			if (requestQuery != null) {
				requestQuery.SetQueryListener(null);
			}
			requestQuery = new GetAssistanceRequest();
			// With no caching and a valid time of zero, every run goes to the server. It refreshes
			// every 10000 ms and retries 5000 ms after a failure.
			requestQuery.Cacheable = Transaction.CACHE_NEVER;
            requestQuery.DataValidTime = 0;
			requestQuery.RefreshRate = 10000;
			requestQuery.RetryRate = 5000;
			requestQuery.SetQueryListener(this);
			dataLayer.RunTransaction(requestQuery);
		}

		//-----------------------------------------------
		// IQueryListener<AssistanceRequest> interface
		//-----------------------------------------------

		public void OnQueryData(string name, AssistanceRequest data)
		{
			if (data == null) {
				Log.Debug("Query returned no AssistanceRequest");
			} else if (data.input == null) {
				Log.Debug("Query returned AssistanceRequest with no inputs");
			} else {
				Log.Debug("Query returned AssistanceRequest with # inputs", null, data.input.Count);
			}
            // Only a request with an alarm-button input counts. Anything else passes null, and
            // SetAlarm turns that into None only from Error or a later state, so a pending Sending
            // state survives it.
            if (data != null && data.HasAlarm()) {
                alarm.SetAlarm(data);
            } else
            {
                alarm.SetAlarm(null);
            }
		}

		//-----------------------------------------------
		// ITransactionListener interface
		//-----------------------------------------------

		public void OnTransactionStatus(string name, int status)
		{
            if (name == RequestAssistance.NAME) {
                // The poll is started or rerun only for mutation reports with bit 2 clear. Reports
                // with that bit set are ignored.
                if ((status & 2) == 0)
                {
                    // The first send creates the poll. Later sends rerun the existing one, which
                    // SendAlarm cancelled before sending.
                    if (requestQuery == null)
                    {
                        StartRequestQuery();
                    } else
                    {
                        requestQuery.Run();
                    }
                }
            } else if (name == GetAssistanceRequest.NAME)
            {
                // GetAssistanceRequest Query
                if ((status & Transaction.TRANS_ERROR) != 0)
                {
                    // A poll error shows Error on the alarm. Successful poll data arrives through
                    // OnQueryData instead.
                    alarm.SetState(AlarmState.AState.Error);
                }


            }


		}

        //-----------------------------------------------
        // IQueryListener<AssistanceRequestResponse> interface
        //-----------------------------------------------

        public void OnQueryData(string name, AssistanceRequestResponse data)
        {
            if (data != null) {
                if (data.success) {
                    Log.Info("Video meeting request OK, message: $", data.message, 0);
                } else {
                    Log.Error("Video meeting request ERROR, message: $", data.message, 0);
                }
                // The task in the mutation response goes through the AssistanceRequest handler, so
                // the state updates without waiting for the poll. A null task ends as
                // SetAlarm(null).
                OnQueryData(name, data.task);
            }
        }

        public void SendAlarm()
        {
            if (requestQuery != null) {
                // The running poll is cancelled before the send. OnTransactionStatus reruns it
                // once the mutation reports.
                requestQuery.Cancel(false);
            }
            RequestAssistance sendq = new RequestAssistance();
            // These two strings become the tp and pri GraphQL variables in
            // RequestAssistance.CreateRequest.
            sendq.Type = "alarmButton";
            sendq.Priority = "asap";
            sendq.Cacheable = Transaction.CACHE_NEVER;
            sendq.RetryRate = 5000;
            sendq.SetQueryListener(this);
            dataLayer.RunTransaction(sendq);
        }

	}
}
