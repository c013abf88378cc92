using PeldeVan.Fhir.Data;
using VelriRen.App;
using VelriRen.Session;
using ZaldaTia.Queries;

namespace ZaldaTia.History {
	// The view model for a specific assessment response
	public class ResponseVM : DataQueryVM<QuestionnaireResponse> {
		public ResponseVM( ModuleController mc, string id ) : base( mc, id ) { }
		/// <summary>
		/// No default query; QueryData builds one for each requested id.
		/// </summary>
		protected override DataQuery<QuestionnaireResponse> GetQuery( IDataLayer dl ) { return null; }

		/// <summary>
		/// The previous query is cancelled, so an answer for an older id cannot overwrite the data.
		/// </summary>
		public void QueryData( IDataLayer dl, string id ) {
			// Cancel and clear any running queries
			if( query != null ) query.Cancel();
			// Make new query only for the given id
			GetQuestionnaireResponseByID q = new GetQuestionnaireResponseByID() {
				Id = id
			};
			q.SetQueryListener( this );
			query = q;
			// Unbind current data
			Data = null;
			// Run the query
			dl.RunTransaction( query );
		}
	}
}
