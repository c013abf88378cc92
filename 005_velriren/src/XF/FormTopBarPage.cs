using System;

using Xamarin.Forms;
using VelriRen.App;

namespace VelriRen.XF {

	/// A form page with the top bar above the form (TopBarPage's bar, DralavanFormPage's form).
	public class FormTopBarPage : DralavanFormPage {

		public FormTopBarPage(DralavanViewModel vm) : base(vm) {
		}

		protected override StackLayout CreateContent() {
			StackLayout layout = base.CreateContent();
			// No spacing, so the bar sits directly on the form.
			layout.Spacing = 0;
			if (TopBarPage.ViewType != null) {
				// The bar type needs a public parameterless constructor. Registering it as a
				// sub-view lets the page manager join it to its own view model.
				View tb = (View)Activator.CreateInstance(TopBarPage.ViewType);
				AddSubView(TopBarPage.TOPBAR_VIEW, tb);
				layout.Children.Add(tb);
			}
			return layout;
		}
	}
}
