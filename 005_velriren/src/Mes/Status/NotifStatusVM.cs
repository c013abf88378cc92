/*
 * Gives the notification status page a form model created with the "/Message/notifManager" path.
 * The model's label and info use the same strings as the page's heading and text.
 */
using VelriRen.App;
using VelriRen.UI;
using VelriRen.UI.Model;

namespace VelriRen.Mes.Status {
	public class NotifStatusVM : FormViewModel {

		private FormModel formModel;

		public NotifStatusVM(ModuleController mc, string id) : base(mc, id, null)
		{
			formModel = new FormModel("notifStatusView", Controller.Log, "/Message/notifManager") { Label = LibStrings.mestest_notifs_title, Info = LibStrings.mestest_notifs_android };

			SetForm(formModel);
		}

		public override void OnViewShown(IViewGUI view)
		{
			base.OnViewShown(view);
		}

		public override void OnViewHidden()
		{
			base.OnViewHidden();
		}

		public void OpenSettings(string channel)
		{

		}

		public void SendMessage(string channel)
		{

		}
	}
}
