/*
 * Runs one message box as a module: DefineModule registers a list view and a detail view whose ids
 * are the box name plus a suffix, and the controller later matches ModuleId plus the same suffix.
 * Message MES_SHOW_LIST stacks the list, whose view model reads the box's store from the message
 * service, and ShowMessage stacks a detail view model built around one message.
 */
using VelriRen.App;
using VelriRen.Data;

namespace VelriRen.Mes
{
    /// <summary>
    /// Module of one message box: message 1 shows the box's message list, a selected message
    /// opens its details on top of it.
    /// </summary>
    public class MesboxController : ModuleController
    {
        public const int MES_SHOW_LIST = 1;
        public const string LIST_VIEW = "List";
        public const string DETAIL_VIEW = "Detail";

        public static ModuleDef DefineModule(string box)
        {
            return new ModuleDef(box, typeof(MesboxController))
                .AddView(new ViewDef(box + LIST_VIEW, typeof(MesListPage), LibStrings.mesbox_list_title))
                .AddView(new ViewDef(box + DETAIL_VIEW, typeof(MesDetailPage), LibStrings.mesbox_details_title));
        }

        public MesboxController(DralavanApp app, ModuleDef def) : base(app, def)
        {
        }

        public override DralavanViewModel GetViewModel(string viewId)
        {
            if (viewId == ModuleId + LIST_VIEW)
                return new MesListVM(this, viewId, App.GetMessageService().GetStore(ModuleId));
            // Only the list view is built by id here, because ShowMessage passes the detail view
            // model in directly.
            return null;
        }

        public override void OnMessage(DataMessage message)
        {
            if (message.Id == MES_SHOW_LIST)
                Gui.RequestView(ModuleId + LIST_VIEW, ViewMode.STACK_STACK);
        }

        public void ShowMessage(UserMessage um)
        {
            Gui.RequestView(new MesDetailVM(this, ModuleId + DETAIL_VIEW, um), ViewMode.STACK_STACK);
        }
    }
}
