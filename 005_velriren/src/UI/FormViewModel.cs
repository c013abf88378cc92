using VelriRen.App;
using VelriRen.Data;
using VelriRen.UI.Model;

namespace VelriRen.UI
{
    /// <summary>
    /// Generic ViewModel that maps into the FormModel and the Controller. 
    /// </summary>
    public class FormViewModel : DralavanViewModel, IFormListener
    {
        protected FormModel form;

        public FormViewModel(ModuleController mc, string viewId, DralavanViewModel parent = null) : base(mc, viewId, parent)
        { }

        public void SetForm(FormModel form)
        {
            this.form = form;
            // A parent that listens to form events receives them instead of this view model.
            if (Parent != null && Parent is IFormListener)
            {
                form.Init((IFormListener)Parent);
            }
            else
            {
                form.Init(this);
            }
        }

        public FormModel GetForm()
        {
            return form;
        }

        public override void OnViewShown(IViewGUI view)
        {
            Controller.Log.Info("FormViewModel OnViewShown, call Refresh");
            view.Refresh();
        }

        public override void OnViewHidden()
        {
            // SetForm must have been called before the view is hidden or the back button is
            // handled.
            form.OnHidden(null);
        }

        public override bool OnBackButton()
        {
            return form.OnBackButton();
        }

        public override void Close(bool done = false)
        {
            // if there is a parent view, let it close
            if (Parent != null)
            {   // ignore base close and let parent model handle it on to the Controller
                Parent.Close(done);
            }
            else
            {   // there is no parent view, going down to controller
                base.Close(done);
            }
        }

        /// <summary>
        /// Entry point to ViewModel functionality to show user prompts from FormModel or its members. UI adapter can
        /// override to implement its own visualization. YesNo prompt not supported yet.
        /// </summary>
        /// <param name="title">Prompt title text</param>
        /// <param name="msg">Prompt message text</param>
        public virtual void ShowUserPrompt(string title, string msg)
        {
            Gui?.ShowAlert(title, msg, LibStrings.common_button_ok);
        }

        public virtual void OnFormEvent(string formId, DataMessage message)
        {
            // Messages addressed to this module go straight to its controller. Any other address
            // goes through the app.
            if (message.Address == Controller.ModuleId)
            {
                Controller.OnMessage(message);
            }
            else
            {   // send to external module
                App.SendMessage(message, false);
            }
        }

        public virtual void CloseForm(string formId, bool finished)
        {
            // Removes this view model's own view whatever formId is, and does nothing without a
            // view manager.
            Gui?.RemoveView(ViewId);
        }
    }
}
