/*
 * Backs the response list with a MedicalFormTask. The page reads the form items from the task's
 * form data, and choosing an item hands its link id back to the task and then closes this view.
 */
using VelriRen.App;
using VelriRen.Data;

namespace ZaldaTia.Question
{
    public class ResponseListVM : DralavanViewModel
    {
        private MedicalFormTask task;

        // -------------------------------------------------- Properties ------

        public bool Links { get; set; } = true;

        // ---------------------------------------------------- Methods ------

        public ResponseListVM(ModuleController mc, string id, MedicalFormTask t) : base(mc, id, null) {
            task = t;
        }

        public IDataHandle GetFormItems()
        {
            // Returns a handle on the top-level items; the page walks the nested items itself.
            return task.GetFormData().GetHandle("item");
        }
        
        override public void OnViewShown(IViewGUI view)
        {
            // Each showing rebuilds the page from the current form data.
            view.Refresh();
        }
        
        override public void OnViewHidden()
        {
        }

        public void ResponseItemSelected(string itemId)
        {
            // The task learns which item to return to before this view closes.
            task.ReturnToForm(itemId);
            Close(false);
        }
    }
}
