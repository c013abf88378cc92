/*
 * Navigation operations that PageManager queues and runs one at a time. Before Execute,
 * PageManager sets Page to the page shown at that moment. Each operation returns a LogEvent
 * describing the outcome. ShowView resolves the requested view model through ResolveViewModel,
 * which may hand back a different model. It drops redundant or stale requests, has
 * PageManager.DisplayPage build and show the page, and can then remove the previous page from the
 * navigation stack. RemoveView pops the top page, optionally only when it matches a view id, and
 * ClearStack pops to the root.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using VelriRen.App;
using VelriRen.Log;

namespace VelriRen.XF {

	/**
	 * Show another view.
	 */
	internal class ShowView : ViewOperation {
		private DralavanViewModel ViewModel;
		private ViewMode Mode;

		/// <summary>
		/// When true, the page shown before this operation is removed from the navigation stack
		/// after the new page is displayed.
		/// </summary>
		private bool removeOld;
		/// <summary>
		/// When set, the replacement is carried out only while this view id is the one on screen.
		/// </summary>
		private string oldViewId;

		internal ShowView(DralavanViewModel vm, ViewMode m) {
			ViewModel = vm;
			Mode = m;
			oldViewId = null;
			removeOld = false;
		}

		internal ShowView(DralavanViewModel vm, ViewMode m, string viewId) {
			ViewModel = vm;
			Mode = m;
			oldViewId = viewId;
			removeOld = true;
		}

		/**
		 * Refresh current view.
		 */
		internal ShowView() {
		}

		internal override void Log(Logger l) {
			if (ViewModel == null) {
				l.Debug("Refresh ViewModel of current View");
			} else {
				l.Debug("Displaying View $ in mode #", ViewModel.ViewId, (int)Mode);
			}
		}

		/// <summary>
		/// Resolves Owner again, stores the result and reports whether it differs from the model
		/// held before.
		/// </summary>
		internal bool Resolve() {
			DralavanViewModel resolved = Owner.ResolveViewModel();
			bool changed = resolved != ViewModel;
			ViewModel = resolved;
			return changed;
		}

		internal override async Task<LogEvent> Execute(PageManager pm, NavigationPage navPage) {
			// Refresh case from the parameterless constructor: the current page's parent
			// re-resolves which model to show, in the same mode, replacing the current page.
			if (ViewModel == null) {
				if (Page != null && Page.ViewModel?.Parent != null) {
					Owner = Page.ViewModel.Parent;
					ViewModel = Owner?.ResolveViewModel();
					Mode = Page.ShownMode;
					removeOld = true;
				} else {
					return new LogEvent("No View to refresh");
				}
			} else {
				// ResolveViewModel may return another model to display; Owner is kept only when
				// such a redirect happened.
				Owner = ViewModel;
				ViewModel = Owner.ResolveViewModel();
				if (ViewModel == Owner)
					Owner = null;
				// A page shown in STACK_TRANS mode is replaced instead of having the new page
				// stacked above it.
				if (Page != null && Page.ShownMode == ViewMode.STACK_TRANS)
					removeOld = true;
			}

			if (ViewModel == null) {
				return new LogEvent(null, "ViewModel $ refused to be shown", Owner?.ViewId, 0);
			}

			if (Page != null) {
				if (Page.ViewId == ViewModel.ViewId) {
					return new LogEvent(null, "Ignoring request for same View ID $", ViewModel.ViewId, 0);
				}
				// Set by ReplaceView: if another view is already on screen, the request is stale
				// and dropped.
				if (oldViewId != null && oldViewId != Page.ViewId) {
					return new LogEvent(null, "Ignoring request because current View ID is not $", oldViewId, 0);
				}
			}

			// Decide what to clear for new view
			if (!removeOld || Mode == ViewMode.MAIN || Mode == ViewMode.STACK_START) {
				Page = null;
			}

			LogEvent res = await pm.DisplayPage(ViewModel, Mode, Animated);

			// The old page is removed only after a successful display, so a failed display leaves
			// the current page in place.
			if (!res.IsError && navPage != null && Page != null) {
				try {
					navPage.Navigation.RemovePage(Page);
				} catch (Exception) {
					// Failed removing -> not critical
				}
			}

			return res;
		}
	}

	/**
	 * Remove a view from the stack while checking a view instance if given.
	 * No view means the current one.
	 */
	internal class RemoveView : ViewOperation {
		private string viewId;

		internal RemoveView(string id = null) {
			this.viewId = id;
		}

		internal override void Log(Logger l) {
			if (viewId == null) {
				l.Debug("Removing current view from stack");
			} else {
				l.Debug("Removing view $ from stack", viewId, 0);
			}
		}

		internal override async Task<LogEvent> Execute(PageManager pm, NavigationPage navPage) {
			if (navPage == null) {
				return new LogEvent("No navPage, can't pop stack");
			}
			if (viewId != null) {
				// HasViewId also matches the parent id, so a child page shown for that parent
				// counts as being on top.
				if (Page == null || !Page.HasViewId(viewId)) {
					return new LogEvent(null, "View $ not on top of stack", viewId, 0);
				}
			}
			// Without a view id, whatever page is on top gets popped.
			await navPage.PopAsync(Animated);
			return new LogEvent("Removed top page from stack");
		}
	}

	internal class ClearStack : ViewOperation {

		internal ClearStack() {
		}

		internal override void Log(Logger l) {
			l.Debug("Clearing stack down to root view");
		}

		internal override async Task<LogEvent> Execute(PageManager pm, NavigationPage navPage) {
			if (navPage == null) {
				return new LogEvent("No navPage, can't clear stack");
			}
			await navPage.PopToRootAsync(Animated);
			return new LogEvent("Page stack cleared to root");
		}
	}
}
