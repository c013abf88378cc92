/*
 * Feeds the document list page: GetQuery reuses or registers a GetDocuments transaction,
 * OnQueryData keeps entries with content and passes them on, and ShowDocument maps a clicked row
 * index to that entry's first attachment for the care controller.
 */
using System;
using System.Collections.Generic;
using PeldeVan.Fhir.Data;
using VelriRen.App;
using VelriRen.Session;
using ZaldaTia.Queries;

namespace ZaldaTia.Careplan {
	

	public class DocumentListVM : DataQueryVM<IList<FhirDocumentReference>> {
		

		public DocumentListVM(ModuleController mc, String id) : base (mc, id) {
			
		}


		protected override DataQuery<IList<FhirDocumentReference>> GetQuery (IDataLayer dl)
		{
			// We use a builtin transaction to get the document references
			GetDocuments gd = (GetDocuments)dl.GetTransaction (GetDocuments.NAME);
			// Registers a new transaction only when the data layer has none under that name.
			if (gd == null) {
				gd = new GetDocuments ();
				dl.AddTransaction (gd);
			}
			return gd;
		}

		public override void OnQueryData(string name, IList<FhirDocumentReference> data) {
			// Filter entries that have no attached doc
			Data = new List<FhirDocumentReference> ();
			foreach (FhirDocumentReference c in data) {
				// Dropping null or empty content lets ShowDocument read content[0] without an
				// index error.
				if (c.content != null && c.content.Count > 0)
					Data.Add (c);
			}

			if (listener != null)
				listener.OnViewData (Data);
		}


		public void ShowDocument(int index) {
			ShowDocument (Data[index].content[0].attachment);
		}

		public void ShowDocument(FhirAttachement doc) {
			((CareController)Controller).ShowDocument (doc);
		}

	}

}
