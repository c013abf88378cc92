/*
 * Form root that connects a tree of view items to a data model, tracks the current page, and turns
 * navigation and messages into calls on a form listener and a form adapter. Init must run before
 * ShowMessage, SendMessage, DisplayInfo or CloseForm, because those call the listener directly.
 * OnShown takes the adapter and renders the current page. SelectPage and the back button move
 * currentPage upward to the nearest FormPage or to the root. Closing removes Active, optionally
 * sets Completed, and then tells the listener.
 */
using System;

using System.IO;
using VelriRen.Log;
using VelriRen.Data;
using VelriRen.Data.Unit;
using VelriRen.Data.Node;

namespace VelriRen.UI.Model
{
    public class FormModel : ViewGroup
    {
        protected Logger log;

        protected IFormListener formListener;
        /// <summary>
        /// The page the adapter renders; it starts as the form root and is moved by SelectPage,
        /// OnBackButton and subclasses.
        /// </summary>
        protected ViewGroup currentPage;
        /// <summary>
        /// Set by OnShown only when given an IFormAdapter and cleared by OnHidden(null);
        /// OnBackButton calls it directly, so back navigation through an intermediate page needs
        /// the form to be shown.
        /// </summary>
        protected IFormAdapter adapter;
        public ActionItem SubmitAction { get; set; }

        public FormModel(string id, Logger l = null, string dataPath = null) : base(id, dataPath)
        {
            log = l;
            currentPage = this;
        }
        public override ViewItem CloneDef(ViewItem vi = null)
        {
            // FormModel instances are both unique and templates and will be cloned to instantiate/active
            if(vi == null)
                vi = new FormModel(Id, log, DataPath);
            // A subclass may pass its own clone in, and the logger is shared with the clone, not
            // copied.
            base.CloneDef(vi);
            return vi;
        }

        public void LogForm()
        {
            if (log != null && log.IsDebug())
            {
                IGroupNode gn = GetAsNode();
                // Only built when debug logging is on; the node tree is serialized into an
                // in-memory buffer and read back as one string for the log.
                MemoryStream ms = new MemoryStream();
                TextWriter tw = new StreamWriter(ms);
                JsonSerializer js = new JsonSerializer();
                js.Serialize(gn, tw);
                ms.Flush();
                // Rewinds the buffer so the reader starts at the first written byte.
                ms.Seek(0, SeekOrigin.Begin);
                TextReader tr = new StreamReader(ms);
                log.Debug(tr.ReadToEnd());
            }
        }

        public override void DataCon(IModelHandle handle, IDataUnitRegistry dur = null)
        {
            if(log != null) log.Info("Form $ connected to data model", Id);

            // Without a registry the shared DataUnitManager instance is used.
            if (dur == null)
                dur = DataUnitManager.Instance;


            // Resolves the form's own group node, and each child then binds relative to that node
            // rather than to the outer handle.
            modelHandle = handle.GetModelHandle(DataPath,DataNodeType.GROUP);
            foreach (ViewItem vi in items)
            {
                vi.DataCon(modelHandle, dur);
            }

        }

        public override void DataDiscon(IModelHandle handle)
        {
            // The base disconnect runs before the log line.
            base.DataDiscon(handle);
            if (log != null) log.Info("Form $ disconnected from data model", Id);
        }

        // For existing/active FormModels
        public void Init(IFormListener listener)
        {
            formListener = listener;
            // Marks the form Active; CloseForm removes this flag again.
            SetState(UIFlags.Active);
        }

        public override void OnShown(IAdapter ad)
        {
            // Adapters that are not form adapters are ignored entirely, and the form stays
            // inactive.
            IFormAdapter a = ad as IFormAdapter;
            if (a != null)
            {
                if (log != null) log.Info("Form $ shown - render current page", Id);
                guiAdapter = ad;
                adapter = a;
                // The form is activated and then shown at whatever page is current, so a page
                // picked by SelectPage before showing is kept.
                Activate();
                adapter.SetPage(GetCurrentPage());
            }
        }

        public override void OnHidden(IAdapter ad)
        {
            // Only a null adapter counts as hiding the form; a non-null one leaves the form active
            // with its adapter attached.
            if(ad == null)
            {
                if (log != null) log.Info("Form $ hidden", Id);
                base.OnHidden(null);
                adapter = null;
                Deactivate();
            }
        }

        public virtual bool OnBackButton()
        {
            if (currentPage.Parent != null)
            {
                // Climbs one level and then keeps climbing to a FormPage or the root; from a
                // top-level page this lands on the root, and from a page nested inside another
                // page it lands on the outer page.
                currentPage = currentPage.Parent;
                while (currentPage.Parent != null && !(currentPage is FormPage))
                    currentPage = currentPage.Parent;
                adapter.SetPage(currentPage);
            }
            else
            {
                // At the root, back closes the form as not finished.
                CloseForm(false);
            }

            // Always returns false, whether it moved up a page or closed the form.
            return false;
        }


        public override void OnDone(ViewItem item = null)
        {
            // Done with no item closes the form as finished.
            if (item == null) // Not Done with a particular item - implies that Back button was pressed from Form
                CloseForm(true);
        }

        public override void SendMessage(DataMessage message)
        {
            // Only an unaddressed back message is handled here; every other message goes to the
            // listener tagged with the form id.
            if (message.Address == null && message.Id == ActionItem.MES_BACK)
                OnBackButton();
            else
                formListener.OnFormEvent(Id, message);
        }

        public override void ShowMessage(string title, string msg)
        {
            formListener.ShowUserPrompt(title, msg);
        }

        public override void DisplayInfo(ViewItem vi = null)
        {
            // Defaults to the form's own label and info, and the prompt is shown only when both
            // are non-null.
            if (vi == null)
                vi = this;
            string title = vi?.Label;
            string msg = vi?.Info;
            if (title != null && msg != null)
                formListener.ShowUserPrompt(title, msg);
        }

        public override void SelectPage(String itemId)
        {
            if(itemId == null)
            {
                if (log != null) log.Warn("FormModel.SelectPage called with itemId null");
                return;
            }
            ViewItem vi = FindItem(itemId);
            if (vi == null)
            {
                if (log != null) log.Warn("Could not find form page for itemId $", itemId);
                return;
            }
            ViewGroup vg;
            // A non-group item starts the search from its parent, so the item must have one.
            if (vi is ViewGroup)
                vg = (ViewGroup)vi;
            else
                vg = vi.Parent; // Find a ViewGroup (top node not allowed to specify a form)
            ViewGroup p = null;
            // Walks up until it reaches a FormPage or the root; e.g. an item in a group on page P
            // selects P, and an item with no FormPage above it selects the whole form.
            while (p == null)
            {
                if (vg.Parent == null)
                {
                    p = vg;
                }
                else
                {
                    FormPage fp = vg as FormPage;
                    if (fp != null)
                        p = fp;
                    else
                        vg = vg.Parent;
                }
            }
            if (log != null) log.Info("FormModel page set to $", p.Id);
            currentPage = p;
            // Before the form is shown there is no adapter; the page is still recorded and
            // rendered later by OnShown.
            adapter?.SetPage(currentPage);
        }

        public virtual ViewGroup GetCurrentPage()
        {
            return currentPage;
        }


        public virtual void CloseForm(bool finished)
        {
            // Active is removed first, Completed is added only for a finished close, and the
            // listener is told last.
            RemoveState(UIFlags.Active);
            if(finished)
                SetState(UIFlags.Completed);
            formListener.CloseForm(Id, finished);
        }


    }
}
