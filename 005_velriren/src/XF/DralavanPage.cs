/*
 * Base Xamarin.Forms page that holds its view model and a PageManager reference assigned from
 * outside. Appearing and disappearing are forwarded to that manager, which connects or disconnects
 * the page. Named child views are kept in a map created on demand. Back-button presses are decided
 * by the view model.
 */
using System.Collections.Generic;

using Xamarin.Forms;
using VelriRen.App;

namespace VelriRen.XF {

	/** The base class for controller based Views.
	 * View models are called from Page add-on methods. */
	public class DralavanPage : ContentPage, IViewGUI {

		internal PageManager pageManager;
		internal ViewMode ShownMode { get; set; }

		private IDictionary<string, View> subViews;
		
		public string ViewId => ViewModel.ViewId;

		protected internal DralavanViewModel ViewModel { get; private set; }

		public DralavanPage(DralavanViewModel vm) {
			ViewModel = vm;
			Resources = Application.Current.Resources;
		}

		protected override void OnAppearing() {
			base.OnAppearing();
			// pageManager is assigned by PageManager.CreatePage after construction, so it is set
			// before the page can appear.
			pageManager.OnPageAppearing(this);
		}

		protected override void OnDisappearing() {
			base.OnDisappearing();
			// Only the id is passed; the manager disconnects only if this id is still the page it
			// has connected.
			pageManager.OnPageDisappearing(ViewId);
		}

		protected virtual void AddChildView(View v) {
			((Layout<View>) Content).Children.Add(v);
		}

		protected void AddSubView(string id, View view) {
			// The map is created on first use, so GetSubViews returns null for a page that never
			// added a sub view.
			if (subViews == null) {
				subViews = new Dictionary<string, View>();
			}
			subViews[id] = view;
		}

		internal IDictionary<string,View> GetSubViews() {
			return subViews;
		}

		/** Check if given viewId is associated with this or any parent view */
		public bool HasViewId(string id) {
			if (ViewModel.ViewId == id) return true;
			// Only the direct parent is checked, not any further ancestors.
			if (ViewModel.Parent != null && ViewModel.Parent.ViewId == id) return true;
			return false;
		}

		// IViewGUI implementation

		public virtual void Refresh() {
		}

		public virtual void SetViewModel(DralavanViewModel vm) {
			ViewModel = vm;
			Refresh();
		}

		public virtual void OnKeyboardToggled(bool shown) {
		}

		//#  Callback from Xamarin

		protected override bool OnBackButtonPressed() {
			// Xamarin keeps the page when this returns true, so the default pop happens only when
			// the view model's OnBackButton returns true.
			bool closeRequired = !ViewModel.OnBackButton();
			return closeRequired;
		}

	}
}
