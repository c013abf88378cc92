using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using VelriRen.App;
using VelriRen.Session;
using VelriRen.UI;
using PeldeVan.Fhir.Data;
using ZaldaTia.Queries;

namespace ZaldaTia.History {
	// Compare two events based on time, from latest to earliest
	public class HistoryTimeReverse : IComparer<HistoryObservation> {
		/// <summary>
		/// Comparing y to x instead of x to y sorts the latest time first.
		/// </summary>
		public int Compare( HistoryObservation x, HistoryObservation y ) { return y.Time.CompareTo( x.Time ); }
	}

	// The view model for list of history events
	public class HistoryVM : DataMappingVM<FhirObservation,HistoryObservation> {
		// Display the data as graphs
		public const int DISPLAY_MODE_GRAPH = 0;
		// Display the data as tables
		public const int DISPLAY_MODE_TABLE = 1;

		// True if we are querying all types, false if we are querying only one specified by user
		private bool queryAll;
		// The current event type selected for display
		private string currentType;

		/* Public properties */

		// The start date for the history query
		public DateTime StartDate { get; private set; }
		// The end date for the query
		public DateTime EndDate { get; private set; }
		// The list of possible event types to query
		public List<string> EventTypes { get; private set; }
		// True if we can show graphs
		public bool CanShowGraphs {
			get {
				// We can only show graphs if we are querying for only one event type
				if( currentType==null && EventTypes.Count != 2 ) return false;
				// We can only show graphs if there are at least two data points
				if( data==null || data.Count<2 ) return false;
				return true;
			}
		}
		// Display mode
		public int DisplayMode { get; set; } = DISPLAY_MODE_TABLE;

		/// <summary>
		/// Never null: gives a new empty list when no query result is stored, so adding to it
		/// changes nothing.
		/// </summary>
		public IList<HistoryObservation> Data {
			get {
				if( data!=null ) return data;
				return new List<HistoryObservation>();
			}
		}

		// For internal sorting, the events list should always be in reverse chronological order
		private IComparer<HistoryObservation> eventSort = new HistoryTimeReverse();


		/* Creation and queries */

		public HistoryVM( ModuleController mc, string id ) : base( mc, id ) {
			// Use a default start and end range of dates now
			StartDate = DateTime.Now.AddDays( -14 );
			// The end is one tick short of 24 hours from now.
			EndDate = DateTime.Now.AddDays( 1 ).AddTicks( -1 );
			// We always start with the event types containing all events, with the current event type as ALL
			EventTypes = new List<string>();
			EventTypes.Add( HealthStrings.history_list_typeall );
			currentType = null;
		}

		protected override DataQuery<IList<FhirObservation>> GetQuery( IDataLayer dl ) {
			GetConcreteObservations q = (GetConcreteObservations) dl.GetTransaction( GetConcreteObservations.NAME );
			if( q== null ) {
				q = new GetConcreteObservations();
				dl.AddTransaction( q );
			}
			return q;
		}

		protected override void UpdateQuery( DataQuery<IList<FhirObservation>> q ) {
			GetConcreteObservations gq = (GetConcreteObservations) q;
			gq.From = StartDate;
			gq.To = EndDate;
		}

		// Before we query, we reset the settings for event types, so that we query everything
		private void InitTypes() {
			// With all types, the type list is rebuilt from the next results; with one type the
			// list is kept so the picker still offers the others.
			if( currentType==null ) {
				queryAll = true;
				EventTypes = new List<string>();
				EventTypes.Add( HealthStrings.history_list_typeall );
			} else {
				queryAll = false;
			}
		}

		public override void OnViewShown( IViewGUI view ) {
			view.Refresh();
			// We refresh the type list with every query
			InitTypes();
			base.OnViewShown( view );
		}

		public override void Refresh() {
			// Refresh only happens when dates change, but we still need to reset the types
			InitTypes();
			base.Refresh();
		}

		// Run the query after a short delay, to give the system a chance to pick the dates
		private async void RunQueryDelayed() {
			// Waits 20 ms before querying.
			await System.Threading.Tasks.Task.Delay( 20 );
			// With no listener the view is gone, so no query is run.
			if( listener!=null ) {
				Refresh();
			}
		}

		/* Actions by view */

		public void SetDates( DateTime start, DateTime end ) {
			// Without a listener the dates are only stored and are used when the view is next
			// shown; otherwise a query runs only if a date changed.
			if( listener==null ) {
				StartDate = start;
				EndDate = end;
			} else if( start != StartDate || end != EndDate ) {
				StartDate = start;
				EndDate = end;
				RunQueryDelayed();
			}
		}

		public void SetEventType( string type ) {
			// The "all" entry is stored as null, which InitTypes and GetTypeIndex treat as all
			// types.
			if( type == HealthStrings.history_list_typeall ) type = null;
			if( type != currentType ) {
				currentType = type;
				// We may have changed such that we can no longer show graphs, so we need to check here
				if( !CanShowGraphs ) DisplayMode = DISPLAY_MODE_TABLE;
				if( listener!=null ) {
					RunQueryDelayed();
				}
			}
		}

		public void ShowObservation( HistoryObservation ho ) {
			( (HistoryController) Controller ).ShowHistoryObject( "Observation/" + ho.Observation.id );
		}

		public int GetTypeIndex() {
			// Null means all types, which is always the first entry.
			if( currentType==null ) return 0;
			for( int i=0; i<EventTypes.Count; i++ ) {
				if( EventTypes[i] == currentType ) return i;
			}
			// Returns -1 when the current type is not in the list.
			return -1;
		}

		/* Query responses */

		protected override HistoryObservation CreateItem( FhirObservation fo ) {
			return new HistoryObservation( fo );
		}

		public override void OnQueryData( string name, IList<FhirObservation> qdata ) {
			List<HistoryObservation> data = new List<HistoryObservation>();

			if( qdata!= null ) {
				foreach( FhirObservation obs in qdata ) {
					// Get the event type for this observation
					string type = Loinc.GetFhirObsType( obs );
					// If we are querying all, add this observation to list and find any new types
					if( queryAll ) {
						data.Add( new HistoryObservation( obs ) );
						// New types are collected only when querying all, in the order they first
						// appear.
						if( !EventTypes.Contains( type ) ) EventTypes.Add( type );
					} else if( type == currentType ) {
						// If we are querying only a specific event type, we check type here
						data.Add( new HistoryObservation( obs ) );
					}
				}
				// Make sure the data is sorted by time
				data.Sort( eventSort );
			}

			Controller.Log.Debug( "Total # history events", null, data.Count );
			// Save copy locally
			this.data = data;
			// Make sure we are still able show graphs
			if( !CanShowGraphs ) DisplayMode = DISPLAY_MODE_TABLE;
			// Check if there are listeners
			listener?.OnViewData( data );
		}

		// Set all measurements to contracted
		public void ContractAll() {
			foreach( HistoryObservation ho in data ) ho.IsContracted = true;
		}

		// Log debug
		public void Debug( string msg ) { Controller.Log.Debug( msg ); }
	}
}
