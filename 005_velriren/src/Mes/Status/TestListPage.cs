/*
 * Displays a scrollable list of choices under a heading. The constructor creates the views once
 * from the view model's ChoiceItem. Refresh only asks the adapter to update them with all flags,
 * and TestListVM calls Refresh each time its view is shown.
 */
using System.Collections.Generic;

using Xamarin.Forms;

using VelriRen.UI;
using VelriRen.App;
using VelriRen.XF;
using VelriRen.XF.Adapters;

namespace VelriRen.Mes.Status {
	public class TestListPage : TopBarPage {
		private TestListVM model;
		private ChoiceListAdapter listAdapter;

		public TestListPage(DralavanViewModel vm) : base(vm)
		{
			// Throws InvalidCastException unless built for a TestListVM.
			model = (TestListVM)vm;
			listAdapter = new ChoiceListAdapter(model.ChoiceList);

			IList<View> list = listAdapter.CreateViews(1, Application.Current.Resources);
			StackLayout layout = new StackLayout() { VerticalOptions = LayoutOptions.FillAndExpand, Margin = new Thickness(LibStyles.Dims[15], 0) };

			layout.Children.Add(new Label() { Style = (Style)Application.Current.Resources["Heading3Style"], Text = LibStrings.mestest_meslist_title, Margin = new Thickness(0, LibStyles.Dims[13], 0, LibStyles.Dims[12]) });
			foreach (View v in list) {
				layout.Children.Add(v);
			}

			ScrollView sv = new ScrollView() { Content = layout, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand };

			AddChildView(sv);
		}


		public override void Refresh ()
		{
			listAdapter.Refresh(UIFlags.All);
		}

	}
}
