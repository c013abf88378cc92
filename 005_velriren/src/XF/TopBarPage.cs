using System;

using Xamarin.Forms;
using VelriRen.App;
using VelriRen.XF.Adapters;


namespace VelriRen.XF {

	/// A root content page which shows the top bar at the top of the page.
	/// Subclasses show content under the bar and receive TopBarModel
	/// as their ViewModel.
	public class TopBarPage : DralavanPage {

		/// <summary>
		/// Null means no top bar. Otherwise it must be a View type with a parameterless
		/// constructor, set before any TopBarPage is built.
		/// </summary>
		public static Type ViewType = null;
		public static string TOPBAR_VIEW = "topBar";

		protected StackLayout ContentLayout;

		public TopBarPage(DralavanViewModel vm) : base(vm) {

			BackgroundColor = (Color) Application.Current.Resources["BackgroundColor"];
			ContentLayout = new StackLayout {
				VerticalOptions = LayoutOptions.FillAndExpand,
				Spacing = 0
			};
			if (ViewType != null) {
				View tb = (View)Activator.CreateInstance(ViewType);
				AddSubView(TOPBAR_VIEW, tb);
				ContentLayout.Children.Add(tb);
			}
			Content = ContentLayout;
		}

		protected override void AddChildView(View v) {
			// Children go into ContentLayout below the top bar instead of replacing Content.
			ContentLayout.Children.Add(v);
		}

		protected void AddAdapterViews(XamAdapter ad) {
			foreach (View v in ad.CreateViews(-1, Application.Current.Resources)) {
				ContentLayout.Children.Add(v);
			}
		}

	}
}
