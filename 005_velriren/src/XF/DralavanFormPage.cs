using Xamarin.Forms;
using VelriRen.App;
using VelriRen.UI;
using VelriRen.UI.Model;

namespace VelriRen.XF {
	/** The base ContentPage for form views, which map the front-end part of a FormViewModel.
	 * Provides a form adapter and managed saving. */
	public class DralavanFormPage : DralavanPage {

		protected FormViewModel model;
		protected Adapters.FormAdapter adapter;

		public DralavanFormPage(DralavanViewModel vm): base(vm) {

			// Populate content
			Content = CreateContent();
			// Assigned only after CreateContent has run, so overrides of CreateContent cannot use
			// model. The cast throws if vm is not a FormViewModel.
			model = (FormViewModel)vm;
		}

		protected virtual StackLayout CreateContent() {
			BackgroundColor = (Color) Application.Current.Resources["BackgroundColor"];
			return new StackLayout();
		}

		public override void Refresh() {
			FormModel fm = model.GetForm();
			// The adapter and its views are built once, on the first Refresh. Later refreshes only
			// call OnShown on the existing adapter.
			if (adapter == null) {
				// Initial creation of content
				Adapters.AdapterFactory fact = pageManager.AdapterFact;
				adapter = fact.CreateFormAdapter(fm);
				// Content must still be the StackLayout returned by CreateContent.
				adapter.CreateViews((StackLayout)Content, Resources);
			}
			fm.OnShown(adapter);
		}

		public override void OnKeyboardToggled(bool shown) {
			adapter?.OnKeyboardToggled(shown);
		}
	}
}
