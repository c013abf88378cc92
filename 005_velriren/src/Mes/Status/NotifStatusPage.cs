/*
 * Shows a scrollable page with the notification title and its explanatory text. The constructor
 * builds only an empty stack inside a scroll view, and Refresh fills that stack with the two
 * labels.
 */
using Xamarin.Forms;

using VelriRen.App;
using VelriRen.UI;
using VelriRen.XF;
using VelriRen.XF.Adapters;

namespace VelriRen.Mes.Status {
	public class NotifStatusPage : TopBarPage {
		private NotifStatusVM model;

		private StackLayout layout;
		public NotifStatusPage(DralavanViewModel vm) : base(vm)
		{
			// Throws InvalidCastException unless the page is built for a NotifStatusVM.
			model = (NotifStatusVM)vm;

			layout = new StackLayout() { VerticalOptions = LayoutOptions.FillAndExpand, Margin = new Thickness(LibStyles.Dims[15], 0) };
			ScrollView sv = new ScrollView() { Content = layout, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand };

			AddChildView(sv);
		}


		public override void Refresh ()
		{
			// Clearing first stops repeated refreshes from stacking duplicate labels.
			layout.Children.Clear();
			layout.Children.Add(new Label() { Style = (Style)Application.Current.Resources["Heading3Style"], Text = LibStrings.mestest_notifs_title, Margin = new Thickness(0, LibStyles.Dims[11], 0, 0) });
			layout.Children.Add(new Label() { Style = (Style)Application.Current.Resources["SmallTextStyle"], Text = LibStrings.mestest_notifs_android, Margin = new Thickness(0, LibStyles.Dims[11], 0, LibStyles.Dims[12]) });
		}

	}
}
