using System.Collections.Generic;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using PeldeVan.Fhir.Data;
using VelriRen.XF;
using VelriRen.XF.Views;
using VelriRen.XF.Adapters;
using VelriRen;
using VelriRen.App;
using VelriRen.Session;

namespace ZaldaTia.Careplan {
	/// <summary>
	/// DocumentListPage presents a list of DocumentReference Fhir documents, 
	/// typically one for each visit.
	/// If the user clicks on a document, a document viewer is presented.
	/// </summary>
	public class DocumentListPage : TopBarPage, IDataView<IList<FhirDocumentReference>> {

		/// <summary>
		/// This value matches the style key used in DocItem.
		/// </summary>
		public const string STYLE_FIELD_DOCUMENT = "DocumentFieldStyle";

		DynamicListAdapter<FhirDocumentReference> listView;



		public DocumentListPage(DralavanViewModel vm) : base(vm) {

			// Create views:
			Label title = new Label() {
				Style = (Style)Application.Current.Resources ["Heading3Style"],
				Text = HealthStrings.careplan_documents_title,
				Margin = new Thickness (LibStyles.Dims [15], 0)
			};
			AddChildView(title);

			Label instr = new Label() {
				Style = (Style)Application.Current.Resources ["BodyTextStyle"],
				Text = HealthStrings.careplan_documents_instr,
				Margin = new Thickness(LibStyles.Dims[15], 0, LibStyles.Dims[15], LibStyles.Dims[13])
			};
			AddChildView(instr);

			// Create the adapter to hold the data, and add/overwrite
			// the custom data item:
			listView = new DynamicListAdapter<FhirDocumentReference> () {
				EmptyLabel = HealthStrings.careplan_documents_empty
			};
			listView.CreateItem += DocItem;
			listView.OnItemClicked += OnItemClicked;

			// and finally set the data as described above:
			IList<View> views = listView.CreateViews(-1, Application.Current.Resources);
			// this may give us several views - one for each section (Section header + cells),
			// We add them individually.
			foreach (View v in views) {
				v.Margin = new Thickness (LibStyles.Dims [15], 0);
				AddChildView (v);
			}


			AddAdapterViews (new HomeButtonAdapter(vm));
		}


		/// <summary>
		/// The null test covers only a null first entry or a missing attachment. content must hold
		/// at least one entry, or the index throws. Only the first attachment's title is shown.
		/// </summary>
		ClickableFrame DocItem(FhirDocumentReference item) {
			// perform null tests - in case there are bad entries in the list.
			FhirAttachement att = item.content [0]?.attachment;
			// A null attachment returns no item instead of a row with an empty title.
			if (att == null)
				return null;

			Label title = new Xamarin.Forms.Label () {
				Text = att.title,
				Style = (Style)Application.Current.Resources ["Heading4Style"],
				HorizontalOptions = LayoutOptions.StartAndExpand
			};
			Image icon = new Image () {
				Source = "icon_document.png",
				HorizontalOptions = LayoutOptions.End,
				WidthRequest = LibStyles.Dims[19],
				HeightRequest = LibStyles.Dims[19]
			};
			StackLayout s1 = new StackLayout () {
				Children = { title, icon },
				Orientation = StackOrientation.Horizontal
			};

			ClickableFrame box = new ClickableFrame () {
				PressedColor = (Color)Application.Current.Resources ["DarkPressedColor"],
				Style = (Style)Application.Current.Resources ["DocumentFieldStyle"],
				Padding = LibStyles.Dims[11],
				Content = s1
			};

			return box;
		}


		/// <summary>
		/// Set the status, which is inherited from the view interface IViewGUI.
		/// The method must be called before data is set for the data to have any effect (it seems)
		/// </summary>
		/// <param name="status">Status.</param>
		/// <param name="active">Active.</param>
		public void OnViewStatus(int status, bool active) {
			listView.SetActive(active);
		}


		public void OnViewData(IList<FhirDocumentReference> data) {
			listView.SetData (data);
		}



		/// <summary>
		/// The cast requires a DocumentListVM. The row index is passed through unchanged to
		/// ShowDocument.
		/// </summary>
		void OnItemClicked(int index) {
			((DocumentListVM)ViewModel).ShowDocument (index);
		}


	}

}
