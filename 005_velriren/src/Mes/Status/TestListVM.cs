/*
 * Holds the ChoiceItem that a TestListPage displays, and refreshes the view each time it is shown
 * without calling the base handler.
 */
using VelriRen.App;
using VelriRen.UI;
using VelriRen.UI.Model;

namespace VelriRen.Mes.Status {
	public class TestListVM : DralavanViewModel {

		public ChoiceItem ChoiceList { get; private set; }

		public TestListVM(ModuleController mc, string id, ChoiceItem list) : base(mc, id, null)
		{
			ChoiceList = list;
		}

		public override void OnViewShown(IViewGUI view)
		{
			view.Refresh();
		}
	}
}
