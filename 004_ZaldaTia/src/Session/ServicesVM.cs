/*
 * Holds the service list and the chosen service for the selection page, and closes with true only
 * when a different service is chosen. A service can be picked as an object from the page or by a
 * typed code or id; empty or unknown text shows an alert instead. Other handlers open status,
 * about and privacy sheets.
 */
using System;
using System.Collections.Generic;
using VelriRen;
using VelriRen.App;

namespace ZaldaTia.Session {
	public class ServicesVM : DataViewModel<IList<Service>>
    {
		public IList<Service> Services { get; set; }
		public Service SelectedService { get; set; }

        public override bool IsActive { get { return false; } }

		public ServicesVM (int stateId, ModuleController mc, string viewId) : base(stateId, mc, viewId) {}
		public void UseStateless() {
			Parent = null;
		}

		public override void OnViewShown(IViewGUI view) {
			listener.OnViewData(Services);
		}
		public override void Refresh() {
			listener?.OnViewData(Services);
		}

		public void SelectService(Service ser) {
			// Picking the service that is already selected closes with false and leaves
			// SelectedService as it is.
			if (ser == SelectedService) {
				Close(false);
				return;
			}
            SelectedService = ser;
            Close(true);
        }
		public void SelectService(string service)
		{
			if (service == null || service.Length == 0)
			{
				App.GetViewManager().ShowAlert(HealthStrings.session_service_select,
					HealthStrings.session_service_empty, LibStrings.common_button_ok);
				return;
			}
			service = service.Trim();
			Service res = null;
			// The trimmed input is compared case-insensitively, Code before Id, and the loop stops
			// at the first match: " ab " matches an item whose Code is "AB".
			foreach (Service iter in Services) {
				if (iter.Code != null && iter.Code.Equals(service, StringComparison.OrdinalIgnoreCase)) res = iter;
				else if (iter.Id != null && iter.Id.Equals(service, StringComparison.OrdinalIgnoreCase)) res = iter;
				if (res != null) break;
			}
            if (res == null) {
				App.GetViewManager().ShowAlert(HealthStrings.session_service_select,
					HealthStrings.session_service_wrong, LibStrings.common_button_ok);
				return;
			}
			SelectService(res);
		}

		public virtual void OnSettingsButton()
		{
			Controller.Gui.RequestView("statusView", ViewMode.Sheet);
		}

		public virtual void OnDeploymentButton()
		{
			((DralavanSessionController)Controller).ReselectDeployment();
		}

		public bool HasWebLinks() {
			return true;
		}
		public void OnAboutButton()
		{
			Controller.Gui.RequestView("aboutWeb", ViewMode.Sheet);
		}
		public void OnPrivacyButton()
		{
			Controller.Gui.RequestView("privacyWeb", ViewMode.Sheet);
		}
	}
}
