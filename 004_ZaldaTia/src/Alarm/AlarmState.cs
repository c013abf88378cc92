/*
 * View model for the alarm. It holds the current AState, turns it into display text and UI flags,
 * and in every state except None keeps a device-location query running that posts each fix to the
 * server. SetState is the single place the state changes: it also starts, reruns or cancels the
 * location query and refreshes the view. Clicked moves to Sending and asks the AlarmController to
 * send the request, whose replies come back through SetAlarm.
 */
using PeldeVan.Fhir.Data;
using VelriRen.App;
using VelriRen.Session;
using VelriRen.UI;
using VelriRen.Util;
using Xamarin.Essentials;

namespace ZaldaTia.Alarm
{
	using LocationQuery = VelriRen.Util.LocationQuery;
	using Queries;

	public class AlarmState : DralavanViewModel, IQueryListener<Xamarin.Essentials.Location>, ITransactionListener
	{
		/// <summary>
		/// Order matters. SetAlarm compares with "&gt;= Error", so a null alarm resets Error,
		/// Ready, Accepted and InProgress to None but leaves None and Sending unchanged.
		/// </summary>
		public enum AState
		{
			None,
			Sending,
			Error,
			Ready,
			Accepted,
			InProgress
		}

		DataTransMan locLayer;
		LocationQuery locQuery;
		FhirPosition pos;

	    public AState Current {
			get; private set;
		}

		public string StateString
		{
			get
			{
				// InProgress, the only state not matched earlier, falls through to the progress
				// text.
				return Current == AState.Error ? HealthStrings.alarm_state_error :
					(Current == AState.None ? HealthStrings.alarm_state_enabled :
						(Current == AState.Sending ? HealthStrings.alarm_state_sending :
                            (Current == AState.Ready ? HealthStrings.alarm_state_triggered : 
                                (Current == AState.Accepted ? HealthStrings.alarm_state_accepted: HealthStrings.alarm_state_progress))));

			}
		}
        public UIFlags VisualState
        {
            get
            {
                if (Current == AState.Error) return UIFlags.SEVERITY_ERROR;
                // Only None adds STATE_DONE. Every other non-error state is plain SEVERITY_OK.
                return (Current == AState.None) ? (UIFlags.SEVERITY_OK | UIFlags.STATE_DONE) : (UIFlags.SEVERITY_OK);
            }
        }

		public AlarmState(ModuleController mc, string id) : base(mc, id)
		{
			locLayer = new DataTransMan("location", mc.Log);
			// Starting in None means no location query runs at creation.
			SetState(AState.None);
		}

        public void Clear()
        {
            SetState(AState.None);
        }

		public override void OnViewShown(IViewGUI view)
		{
			View.SetViewModel(this);
		}

		public override void OnViewHidden()
		{
			// Hiding cancels with false and keeps the query object. SetState reruns it later,
			// whereas None cancels with true and drops it.
			if (locQuery != null) { locQuery.Cancel(false); }
		}

		public void SetAlarm(AssistanceRequest alm)
		{
			if (alm != null) {
				// "in-progress" maps to InProgress and "accepted" to Accepted. Any other status,
				// including null, maps to Ready.
				if (alm.status == "in-progress") {
					SetState(AState.InProgress);
				} else if (alm.status == "accepted") {
					SetState(AState.Accepted);
				} else {
					SetState(AState.Ready);
				}
			} else if (Current >= AState.Error) {
				SetState(AState.None);
			}
		}

		public void SetState(AState st)
		{
			Current = st;
			if (Current == AState.None) {
	            // Returning to None stops location tracking. The next non-None state builds a
	            // fresh query through StartLocationQuery.
	            if (locQuery != null) { locQuery.Cancel(true); }
                locQuery = null;
			} else if (locQuery == null)
			{
				StartLocationQuery();
			} else {
				locQuery.Run();
			}
			if (View != null)
			{
				View.Refresh();
			}
		}

		private void StartLocationQuery()
		{
			// Earlier transactions are cleared from the location layer and pos is reset before the
			// query is added again.
			locLayer.RemoveTransactions();
			pos = new FhirPosition();
			if (locQuery == null) 
            {
				locQuery = new LocationQuery("alarmLocation");
				locQuery.Accuracy = GeolocationAccuracy.Medium;
				locQuery.LocationTimeout = 30;
				locQuery.DataValidTime = 300000;	// 5 minutes
				// Refreshes every 120000 ms (2 minutes) and retries every 30000 ms after a
				// failure.
				locQuery.RefreshRate = 120000;
				locQuery.RetryRate = 30000;
				locQuery.SetQueryListener(this);
			}
			locLayer.RunTransaction(locQuery);
		}

        //-----------------------------------------------
        // Client actions
        //-----------------------------------------------

        public void Clicked()
        {
            Controller.Log.Debug("********** ALARM TRIGGERED **********");
            SetState(AState.Sending);

            ((AlarmController) Controller).SendAlarm();
        }


		//-----------------------------------------------
		// IQueryListener<Location> interface
		//-----------------------------------------------

		public void OnQueryData(string name, Xamarin.Essentials.Location data)
		{
			if (data != null)
			{
				Controller.Log.Debug("Got position, will post to API");
				pos.latitude = data.Latitude;
				pos.longitude = data.Longitude;
				// Each fix is sent as its own never-cached SetPatientPosition on the controller's
				// data layer. pos is then replaced, so the next fix does not change the object
				// already handed to this transaction.
				SetPatientPosition trans = new SetPatientPosition();
				trans.Position = pos;
				trans.Cacheable = Transaction.CACHE_NEVER;
				trans.ErrorMessage = null;
				trans.SetListener(this);
				Controller.GetDataLayer().RunTransaction(trans);
				pos = new FhirPosition();
			} else
			{
				Controller.Log.Debug("OnQueryData with no position");
			}
		}

		public void OnTransactionStatus(string name, int status)
		{
			// Only position-post reports with bit 2 clear are logged.
			if (name == SetPatientPosition.NAME && (status & 2) == 0)
			{
				if ((status & Transaction.TRANS_ERROR) != 0)
				{
					Controller.Log.Debug("Error posting position");
				}
				else
				{
					Controller.Log.Debug("Position posted OK");
				}
			}
		}

	}
}
