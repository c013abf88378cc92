/*
 * Keeps a date range for questionnaire responses and shows the results newest first. GetQuery
 * reuses the data layer's transaction registered under GetQuestionnaireResponses.NAME, or adds
 * one, and UpdateQuery copies the dates into it. OnQueryData sorts each result, stores it and
 * passes it to any listener.
 */
using System;
using System.Collections.Generic;
using PeldeVan.Fhir.Data;
using VelriRen.App;
using VelriRen.Session;
using ZaldaTia.Queries;

namespace ZaldaTia.History {
	/// <summary>
	/// Orders responses by authored time, earliest first; ResponseTimeReverse swaps the operands to
	/// put the latest first.
	/// </summary>
	public class ResponseTimeCompare : IComparer<QuestionnaireResponse> {
		public int Compare( QuestionnaireResponse x, QuestionnaireResponse y ) {
			return  x.authored.CompareTo( y.authored );
		}
	}
	public class ResponseTimeReverse : IComparer<QuestionnaireResponse> {
		public int Compare( QuestionnaireResponse x, QuestionnaireResponse y ) {
			return y.authored.CompareTo( x.authored );
		}
	}

	// The view model for list of questionnaire responses
	public class ResponsesVM : DataQueryVM<IList<QuestionnaireResponse>> {
		public DateTime StartDate { get; private set; }
		public DateTime EndDate { get; private set; }

		// Comparison method for internal sorting
		private IComparer<QuestionnaireResponse> comp = new ResponseTimeReverse();

		public ResponsesVM( ModuleController mc, string id ) : base( mc, id ) {
			// Use a default start and end range of dates now
			StartDate = DateTime.Now.AddDays( -14 );
			// Ends one tick before this moment tomorrow, so a run at 10:00 ends just before 10:00
			// the next day.
			EndDate = DateTime.Now.AddDays( 1 ).AddTicks( -1 );
		}

		protected override DataQuery<IList<QuestionnaireResponse>> GetQuery( IDataLayer dl ) {
			GetQuestionnaireResponses q = (GetQuestionnaireResponses) dl.GetTransaction( GetQuestionnaireResponses.NAME );
			if( q==null ) {
				q = new GetQuestionnaireResponses();
				dl.AddTransaction( q );
			}
			return q;
		}
		protected override void UpdateQuery( DataQuery<IList<QuestionnaireResponse>> q ) {
			GetQuestionnaireResponses gq = (GetQuestionnaireResponses) q;
			gq.From = StartDate;
			gq.To = EndDate;
		}

		/// <summary>
		/// The view refreshes before base handling so its pickers show the current dates.
		/// </summary>
		public override void OnViewShown( IViewGUI view ) {
			view.Refresh();
			base.OnViewShown( view );
		}

		public override void OnQueryData( string name, IList<QuestionnaireResponse> data ) {
			// The copy lets the sort reorder the list without touching the query's list.
			List<QuestionnaireResponse> list = new List<QuestionnaireResponse>();
			list.AddRange( data );
			list.Sort( comp );
			Data = list;
			listener?.OnViewData( list );
		}

		public void SetDates( DateTime start, DateTime end ) {
			// Unchanged dates skip Refresh.
			if( start != StartDate || end != EndDate ) {
				StartDate = start;
				EndDate = end;
				Refresh();
			}
		}
	}
}
