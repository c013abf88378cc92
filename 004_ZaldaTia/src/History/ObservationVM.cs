using PeldeVan.Fhir.Data;
using VelriRen.App;
using VelriRen.Session;
using VelriRen.UI;
using ZaldaTia.Measure;
using ZaldaTia.Queries;

namespace ZaldaTia.History {
    /// <summary>
    /// Shows a single observation read-only and loads it by id rather than through the usual query.
    /// </summary>
    public class ObservationVM : DataQueryVM<FhirObservation>, IObservationView {

		/* Public properties */

		public FhirObservation Observation { get { return Data; } }
		/// <summary>
		/// No image or description, and submitting and editing the time or note are all turned off.
		/// </summary>
		public string Image { get { return null; } }
		public string Description { get { return null; } }
		public bool CanSubmit { get { return false; } }
		public bool CanEditTime { get { return false; } }
		public bool CanEditNote { get { return false; } }


		/* Creation and queries */

		public ObservationVM( ModuleController mc, string id ) : base( mc, id ) {
			// By default, use the history observation title
			Name = HealthStrings.history_obs_title;
		}

		/// <summary>
		/// No default query; QueryData builds one for each requested id.
		/// </summary>
		protected override DataQuery<FhirObservation> GetQuery( IDataLayer dl ) { return null; }

		/// <summary>
		/// The running query is cancelled first, so a late answer for an older id does not replace
		/// the new one.
		/// </summary>
		public void QueryData( IDataLayer dl, string id ) {
			// Cancel and clear any running queries
			if( query != null ) query.Cancel();
			// Make new query only for the given id
			GetConcreteObservationById q = new GetConcreteObservationById() {
				Id = id
			};
			// The listener is set before the query is stored and run, so its result reaches this
			// model.
			q.SetQueryListener( this );
			query = q;
			// Unbind current data
			Data = null;
			// Run the query
			dl.RunTransaction( query );
		}


		//  Observation page actions 

		public void OnSubmit() { }
		public void OnCancel() { }
	}
}
