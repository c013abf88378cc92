/*
 * Supplies the care profile page with the service and patient names and a menu of care views. Both
 * names are read through the PatientSession given at construction, and the page is refreshed each
 * time it is shown.
 */
using System;

using VelriRen;
using VelriRen.App;
using VelriRen.UI;
using VelriRen.UI.Model;
using ZaldaTia.Session;

namespace ZaldaTia.Careplan
{
    /// <summary>
    /// ViewModel for the Profile page of Care
    /// </summary>
    public class CareProfileVM : DralavanViewModel
    {
        public MenuList Menu { get; private set; }
        PatientSession account;

        /// <summary>
        /// Null-conditional access makes both names null instead of throwing when the session,
        /// service or patient is missing. The session is missing, for example, when CareController
        /// received no PatientSession.
        /// </summary>
        public string ServiceName { get { return account?.Service?.Name; } }
        public string PatientName { get { return account?.Patient?.Name; } }

        /// Create the CareProfileVM 
        public CareProfileVM(ModuleController mc, string id, PatientSession ses) : base (mc, id)
        {
            Name = HealthStrings.careplan_profile_title;
            account = ses;
            // Summary is formatted only once, here, so a later change to the service name does not
            // show up in it.
            Summary = String.Format(HealthStrings.careplan_profile_summary, account?.Service?.Name);
            
            // Choices in profile page
            Menu = new MenuList(null);
            Menu.AddItem(new MenuItem(HealthStrings.careplan_planlist_title, CareController.CAREPLAN_LIST_VIEW, VelriRen.App.ViewMode.VIEW));
            Menu.AddItem(new MenuItem(HealthStrings.careplan_documents_title, CareController.DOCLIST_VIEW, VelriRen.App.ViewMode.VIEW));
            Menu.AddItem(new MenuItem(HealthStrings.history_list_title, "historyObsView", VelriRen.App.ViewMode.VIEW));
            Menu.AddItem(new MenuItem(HealthStrings.history_question_title, "historyRespView", VelriRen.App.ViewMode.VIEW));
            Menu.AddItem(new MenuItem(HealthStrings.history_auditlog_title, "auditLogPage", VelriRen.App.ViewMode.VIEW));
            Menu.Gui = mc.Gui;
        }

        public override void OnViewShown(IViewGUI view)
        {
            view.Refresh();
        }
    }
}
