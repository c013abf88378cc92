using System.Collections.Generic;

using Xamarin.Forms;
using VelriRen.App;
using VelriRen.Log;

namespace VelriRen.XF {

	/** The view shown on screen: the page with its view model and the sub-views
	 * (top bar, status line) that the page holds, each joined to its own view model. */
	internal class RealizedView {

		private readonly PageManager pageManager;
		private readonly DralavanApp app;
		private readonly Logger log;
		private readonly List<DralavanViewModel> subModels = new List<DralavanViewModel>();

		internal DralavanPage Page { get; private set; }

		/** Kept after the page is gone so that the view can be shown again. */
		internal DralavanViewModel MainModel { get; private set; }

		internal ViewMode Mode { get; private set; }

		internal RealizedView(PageManager pm, DralavanApp app, Logger log) {
			pageManager = pm;
			this.app = app;
			this.log = log;
		}

		/// <summary>
		/// Null when no page is connected.
		/// </summary>
		internal string GetId() {
			return Page?.ViewId;
		}

		internal void ConnectPage(DralavanPage page) {
			Page = page;
			MainModel = page.ViewModel;
			Mode = page.ShownMode;
			// The main model is joined before the sub-views.
			MainModel.SetView(page, pageManager);

			IDictionary<string, View> subViews = page.GetSubViews();
			if (subViews == null)
				return;
			foreach (KeyValuePair<string, View> sv in subViews) {
				DralavanViewModel vm = app.GetViewModule(sv.Key)?.ControllerRef?.GetViewModel(sv.Key);
				// A sub-view with no view model, or one that is not an IViewGUI, is skipped with a
				// warning; the others still connect.
				if (vm == null || !(sv.Value is IViewGUI gui)) {
					log.Warn("No view model for sub-view $", sv.Key, 0);
					continue;
				}
				gui.SetViewModel(vm);
				vm.SetView(gui, pageManager);
				subModels.Add(vm);
			}
		}

		internal void DisconnectPage() {
			// Sub-view models are released before the main one. MainModel itself is kept so the
			// view can be shown again.
			foreach (DralavanViewModel vm in subModels)
				vm.ViewRemove();
			subModels.Clear();
			MainModel?.ViewRemove();
			Page = null;
		}
	}
}
