/*
 * Supplies a single message, given at construction, to a detail view. The message is pushed to the
 * listener each time the view is shown.
 */
using System;
using VelriRen.App;

namespace VelriRen.Mes
{
    public class MesDetailVM : DataViewModel<UserMessage>
    {
        private UserMessage mes;


        public override bool IsActive
        {
            get;
        }


        public MesDetailVM(ModuleController mc, String id, UserMessage um)
            : base(mc, id)
        {
            mes = um;
        }


        public override void OnViewShown(IViewGUI view)
        {
            Refresh();
        }


        public override void Refresh()
        {
            // The push is skipped when no listener is attached.
            listener?.OnViewData(mes);
        }
    }
}
