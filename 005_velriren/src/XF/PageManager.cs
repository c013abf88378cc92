/*
 * Controls which DralavanPage the Xamarin.Forms Application shows. Navigation requests become
 * ViewOperation objects in a queue. While a GUI is attached, one async loop runs them one at a
 * time against the current NavigationPage. Page lifecycle callbacks reach OnPageAppearing and
 * OnPageDisappearing, which connect or disconnect the page through shownView and notify the
 * navigation listener. OnStart must run before SetGUI and the other calls, because it creates
 * shownView and sets the logger. The dialog helpers wait briefly for a connected page.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using VelriRen.Data;
using VelriRen.Log;
using VelriRen.App;
using VelriRen.UI;

using Xamarin.Forms;
using VelriRen.XF.Adapters;

namespace VelriRen.XF {

	/// A lifecycle manager for all views of one type.
	public class PageManager : IViewManager, IAppService {

		public const string COMP_NAME = "View";

		public ImageSource NavIcon { get; set; }

		public IList<ToolbarItem> NavMenu { get; set; }

		public View TitleView { get; set; }

		/// <summary>
		/// Requests arriving while this many operations are queued are dropped with a warning.
		/// </summary>
		public const int QUEUE_LIMIT = 20;

		private DralavanApp app;
		private Logger log;
		private IModelHandle stateReg;
		private IViewNav navListener;
		private Application gui;
		private NavigationPage navPage;
		/// <summary>
		/// Holds the connected page and its main model; created in OnStart, so every member that
		/// reads it needs OnStart first.
		/// </summary>
		private RealizedView shownView;

		private Queue<ViewOperation> queue = new Queue<ViewOperation>(QUEUE_LIMIT);
		/// <summary>
		/// The operation being executed; it is non-null across the await in ExecuteCommands, which
		/// stops ViewOp and SetGUI from starting a second loop.
		/// </summary>
		private ViewOperation transaction;

		public Color NavBarColor { get; set; } = Color.Transparent;

		public Color NavBarText { get; set; } = Color.Black;

		public string Name => COMP_NAME;

		public MetaGroupNode ConfigDef => null;

		public bool HasGUI => gui != null;

		public string CurrentViewId => shownView.GetId();

		public AdapterFactory AdapterFact { get; set; }

		public PageManager(DralavanApp app) {
			this.app = app;
		}

		public void OnStart(Logger l, IModelHandle stateHandle, IModelHandle config) {
			log = l;

			AdapterFact?.Init(l);
			shownView = new RealizedView(this, app, log);
			stateReg = stateHandle;
		}

		public void OnExit() {
			// Pending operations are discarded on exit and not run later.
			queue.Clear();
			if (shownView.Page != null)
				shownView.DisconnectPage();

			gui = null;
			navPage = null;
		}

		public void OnGuiShown() {
		}

		public void OnGuiHidden() {
		}

		public bool RequestPermissions() => false;

		public void OnPermissionResult(string[] permissions, bool[] granted) {
		}

		/** The page currently shown on screen. */
		DralavanPage GetGuiPage() {
			// Side effect: caches navPage when MainPage is a NavigationPage. The casts assume
			// every shown page is a DralavanPage.
			if (gui == null) return null;
			if (gui.MainPage != null) {
				if (gui.MainPage is NavigationPage np) {
					log.Debug("Got NavigationPage");
					navPage = np;
					if (navPage.CurrentPage != null)
						return (DralavanPage) (navPage.CurrentPage);
					return null;
				}
			}
			if (gui.MainPage != null)
				return (DralavanPage) (gui.MainPage);
			return null;
		}

		public void SetGUI(Application gui) {
			log.Debug("SetGUI - Get Page");
			this.gui = gui;
			stateReg.SetModified("HasGUI");

			DralavanPage page = GetGuiPage();
			if (navPage != null) {
				// Unsubscribing first keeps repeated SetGUI calls on the same NavigationPage from
				// registering StackPopped twice.
				navPage.Popped -= StackPopped;
				navPage.Popped += StackPopped;
			}

			if (page != null) {
				// App was in background, gets back
				OnPageAppearing(page);
			} else if (shownView.MainModel != null && queue.Count == 0) {
				// Main model set but not connected to page due to missing GUI
				// Or legacy activity 
				ViewOp(new ShowView(shownView.MainModel, shownView.Mode));
			}

			// Execute queued operation even if no GUI as they might mark changed properties
			if (queue.Count > 0 && transaction == null)
				ExecuteCommands();
		}

		public void RemoveGUI() {
			gui = null;
			stateReg.SetModified("HasGUI");

			log.Debug("RemoveGUI - Drop NavigationPage");
			navPage = null;

			// gui is already null here, so a running ExecuteCommands loop stops after its current
			// operation.
			if (shownView.Page != null)
				OnPageDisappearing(shownView.GetId());
		}

		public void SetNavListener(IViewNav listener) {
			navListener = listener;
		}

		public void ExitModeChanged(ViewExitMode vem) {
			navListener?.OnExitMode(vem);
		}

		/** Queue a view operation and schedule an execution. */
		private void ViewOp(ViewOperation cv) {
			if (queue.Count == QUEUE_LIMIT) {
				log.Warn("View queue is full, request dropped", null);
				return;
			}
			// The operation runs at once only with a GUI attached and no operation in progress;
			// otherwise SetGUI or the running loop picks it up later.
			queue.Enqueue(cv);

			// Process queue
			if (gui != null && transaction == null) {
				ExecuteCommands();
			} else {
				log.Debug("Queued View command, queue size is #", null, queue.Count);
			}
		}

		/** Process queued navigation operations. */
		private async void ExecuteCommands() {

			LogEvent le;

			// Operations queued during an await are taken by this same loop. Clearing gui leaves
			// the rest queued for the next SetGUI.
			while (queue.Count > 0 && gui != null) {

				transaction = queue.Dequeue();
				// Each operation sees the page shown when it starts, which earlier operations may
				// have changed through appear callbacks.
				transaction.Page = shownView.Page;

				transaction.Log(log);
				le = await transaction.Execute(this, navPage);

				if (le.IsError) {
					if (le.Exception != null)
						log.Error(le.Event, le.Exception);
					else
						log.Error(le.Event, le.Content, le.Code);
				} else {
					log.Debug(le.Event, le.Content, le.Code);
				}
				transaction = null;
			}
		}

		//################################################################
		//#  Interface IViewManager - Hosting

		public void RequestView(string viewId, ViewMode mode) {
			// Throws for an unknown view id, creates the module on demand when it has no
			// controller, and only warns if no view model is returned.
			ModuleDef md = app.GetViewModule(viewId);
			if (md == null) {
				throw new InvalidOperationException("Invalid viewId " + viewId);
			}
			if (md.ControllerRef == null)
				app.CreateModule(md.ModuleId);

			DralavanViewModel vm = md.ControllerRef?.GetViewModel(viewId);
			if (vm == null) {
				log.Warn("Module " + md.ModuleId + " can't show view $", viewId, 0);
				return;
			}
			RequestView(vm, mode);
		}

		public void RequestView(DralavanViewModel viewModel, ViewMode mode) {
			ViewOp(new ShowView(viewModel, mode));
		}

		public void RefreshViewModel() {
			// The parameterless ShowView makes the current page's parent re-resolve its displayed
			// model.
			ViewOp(new ShowView());
		}

		public void ReplaceView(DralavanViewModel viewModel, string oldViewId = null) {
			// Keeps the current mode, so the new page takes the place of the shown one.
			ViewOp(new ShowView(viewModel, shownView.Mode, oldViewId));
		}

		public void RemoveView() {
			ViewOp(new RemoveView());
		}

		public void RemoveView(string viewId) {
			ViewOp(new RemoveView(viewId));
		}

		public void ClearStack() {
			ViewOp(new ClearStack());
		}

		public void NavigateBack() {
			if (shownView.Page != null) {
				// Exit modes above STACK close through the view model. Otherwise a removal guarded
				// by the view id is queued, so it pops only if that view is still on top.
				if (shownView.MainModel.ExitMode > ViewExitMode.STACK) {
					shownView.MainModel.Close(false);
				} else if (shownView.MainModel.OnBackButton()) {
					ViewOp(new RemoveView(shownView.MainModel.ViewId));
				}
			}
		}

		public void ShowAlert(string title, string message, string cancel) {
			if (shownView.Page != null) {
				log.Debug("Show alert $", title, 0);
				shownView.Page.DisplayAlert(title, message, cancel);
			} else {
				log.Warn("No page, can't show alert $", title, 0);
			}
		}

		public async Task ShowAlertAsync(string title, string message, string cancel) {
			// Waits up to 10 × 50 ms = 500 ms for a page to connect before giving up.
			for (int count = 0; shownView.Page == null && count < 10; count++) {
				await Task.Delay(50);
			}
			if (shownView.Page != null) {
				log.Debug("Show alert $", title, 0);
				await shownView.Page.DisplayAlert(title, message, cancel);
			} else {
				log.Warn("No page, can't show alert $", title, 0);
			}
		}

		public async Task<bool> ShowPromptYesNo(string title, string message) {
			DialogDef dd = new DialogDef {
				Title = title,
				Message = message,
				AltLabels = new string[] { LibStrings.common_button_yes, LibStrings.common_button_no }
			};
			int button = await ShowDialog(dd);
			// Label index 0 is "yes", so any other result, including -1 for no page, counts as no.
			return button == 0;
		}

		public async Task<int> ShowDialog(DialogDef dialog) {
			for (int count = 0; shownView.Page == null && count < 10; count++) {
				await Task.Delay(50);
			}
			if (shownView.Page != null) {
				log.Debug("Show dialog $", dialog.Title, 0);
				// One label gives a single-button alert. Two labels give an accept/cancel alert
				// whose true result maps to index 0. Any other count uses an action sheet, whose
				// chosen label text is mapped back through GetValue.
				if (dialog.AltLabels?.Length == 1) {
					await shownView.Page.DisplayAlert(dialog.Title, dialog.Message, dialog.AltLabels[0]);
					return dialog.GetValue(0);
				} else if (dialog.AltLabels?.Length == 2) {
					bool yes = await shownView.Page.DisplayAlert(dialog.Title, dialog.Message,
						dialog.AltLabels[0], dialog.AltLabels[1]);
					return dialog.GetValue(yes? 0: 1);
				} else {
					string pressed = await shownView.Page.DisplayActionSheet(dialog.Message, null, null, dialog.AltLabels);
					return dialog.GetValue(pressed);
				}
			} else {
				log.Warn("No page, can't show dialog $", dialog.Title, 0);
				// -1 signals that no page was available to show the dialog.
				return -1;
			}
		}

		//################################################################
		//#  View conductor

		internal void OnPageAppearing(DralavanPage page) {
			// The same page appearing again is ignored; a different page first disconnects the
			// previous one, so only one page is connected at a time.
			if (shownView.Page != null) {
				if (shownView.Page == page) {
					return;
				} else {
					OnPageDisappearing(shownView.GetId());
				}
			}

			// Connects new view content with the app
			if (log.IsLevel(1)) {
				log.Log(1, "lc_up", "View appearing", page.ViewId, 0);
			}
			stateReg.SetModified("CurrentViewId");
			shownView.ConnectPage(page);

			// Update title
			navListener?.OnViewShown(page.ViewId, page.Title, page.ShownMode, page.ViewModel.ExitMode);
			UpdateBackState(shownView);
			// When a page appears outside a ShowView, for example after a back pop or a
			// RemoveView, a child page queues a refresh so its parent can choose again what to
			// display.
			if (transaction == null || transaction is RemoveView) {
				if (page.ViewModel.Parent != null) {
					ViewOp(new ShowView());
				}
			}
		}

		/// <summary>
		/// Handler for NavigationPage.Popped, subscribed in SetGUI and DisplayPage.
		/// </summary>
		public void StackPopped(object sender, NavigationEventArgs e) {
			if (shownView != null) {
				UpdateBackState(shownView);
			}
		}

		private void UpdateBackState(RealizedView vo) {
			bool hasBackButton;
			if (vo.MainModel == null) {
				// No view model
				hasBackButton = false;
			} else if (!vo.MainModel.AllowBack) {
				hasBackButton = false;
			} else if (navPage == null) {
				// No navigation
				hasBackButton = false;
			} else if (navPage.Navigation.NavigationStack.Count > 1) {
				hasBackButton = true;
			} else {
				hasBackButton = false;
			}
			navListener?.OnBackState(hasBackButton);
			// Uses the same condition as hasNav in DisplayPage, so the back button is set only on
			// pages that show a navigation bar.
			if (navPage != null && vo.Page != null && NavBarColor != Color.Transparent && vo.Page.Title != null) {
				NavigationPage.SetHasBackButton(vo.Page, hasBackButton);
			}
		}

		internal void OnPageDisappearing(string pageId) {
			// The id check stops a late disappearing event from an already replaced page from
			// disconnecting the newer one.
			if (shownView.Page != null && shownView.GetId() == pageId) {
				// Disconnect view content from app
				if (log.IsLevel(1)) {
					log.Log(1, "lc_dn", "View disappearing", pageId, 0);
				}
				shownView.DisconnectPage();
			}
		}

		private DralavanPage CreatePage(ModuleDef md, DralavanViewModel vm) {
			ViewDef vd = md.GetViewDef(vm.ViewId);
			// The page class is built by reflection with the view model as its only constructor
			// argument.
			DralavanPage page = (DralavanPage) Activator.CreateInstance(vd.ViewClass, args: vm);
			if (vd.Title != null)
				page.Title = vd.Title;
			page.pageManager = this;
			return page;
		}

		/**
		 *  Build a page and display it on the stack.
		 */
		internal async Task<LogEvent> DisplayPage(DralavanViewModel vm, ViewMode mode, bool anim) {

			// Create the View
			ModuleDef md = app.GetViewModule(vm.ViewId);
			if (md == null) {
				return new LogEvent(null, "No ViewDef found for viewId $", null, vm.ViewId, 0);
			}

			DralavanPage page;
			try {
				page = CreatePage(md, vm);
				page.ShownMode = mode;
			} catch (Exception e) {
				// Activator wraps constructor exceptions, so the inner one is logged as the real
				// cause.
				if (e.InnerException != null)
					e = e.InnerException;
				return new LogEvent(null, "Failed creating page for viewId " + vm.ViewId, e, vm.ViewId, 0);
			}

			// MAIN replaces the main page without navigation and forgets navPage, so a later stack
			// mode starts a new NavigationPage.
			if (mode == ViewMode.MAIN) {
				// Main View first time before already set
				gui.MainPage = page;
				navPage = null;
			} else {
				// The navigation bar is shown only when a bar color is configured and the page has
				// a title.
				bool hasNav = NavBarColor != Color.Transparent && page.Title != null;
				// With no existing stack, or for STACK_START, the page becomes the root of a new
				// NavigationPage instead of being pushed.
				if (navPage == null || mode == ViewMode.STACK_START) {
					// Push a stack
					log.Debug("Creating NavigationPage");
					navPage = new NavigationPage(page);
					navPage.Popped += StackPopped;

					// Setup the page in the stack
					if (TitleView != null) {
						NavigationPage.SetTitleView(page, TitleView);
					} else if (hasNav) {
						navPage.BarBackgroundColor = NavBarColor;
						navPage.BarTextColor = NavBarText;
						// Has to be done before assignment to gui.MainPage
						if (NavMenu != null) {
							foreach (ToolbarItem i in NavMenu)
								navPage.ToolbarItems.Add(i);
						}
						if (NavIcon != null) {
							NavigationPage.SetTitleIconImageSource(page, NavIcon);
						}
					}
					NavigationPage.SetHasNavigationBar(page, hasNav);
					gui.MainPage = navPage;
				} else {
					// Push onto nav stack
					NavigationPage.SetHasNavigationBar(page, hasNav);
					if (NavIcon != null) {
						NavigationPage.SetTitleIconImageSource(page, NavIcon);
					}
					// Pushes onto the existing stack; the Popped handler was attached when that
					// stack was created or cached.
					await navPage.PushAsync(page, anim);
				}
			}
			return new LogEvent("Page created and displayed");
		}

		//################################################################
		//#  Interface IAppService

		public void OnKeyboardShown() {
			log.Log(0, "Keyboard shown", null, 0);
			if (shownView.Page != null)
				shownView.Page.OnKeyboardToggled(true);
		}

		public void OnKeyboardHidden() {
			log.Log(0, "Keyboard hidden", null, 0);
			if (shownView.Page != null)
				shownView.Page.OnKeyboardToggled(false);
		}

	}
}
