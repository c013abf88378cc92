/*
 * Form whose children must all be FormPage objects, stepped through in the order they were added.
 * Next and previous skip pages without the Enabled state, and pageIndex and currentPage always
 * move together. Back on the first enabled page closes the form as not finished. Next past the
 * last enabled page, or while the form is both Completed and Valid, closes it as finished. The
 * adapter receives page changes and the current page's validity.
 */
using System;
using System.Collections.Generic;
using VelriRen.Log;
using VelriRen.Data;

namespace VelriRen.UI.Model
{
    public class MultiPageModel : FormModel
    {

        public const string SUBMIT_AFFIRMATIVE_BUTTON = "affirmative";
        protected IList<FormPage> pages = new List<FormPage>();
        /// <summary>
        /// -1 until the first page is added.
        /// </summary>
        protected int pageIndex = -1;

        public MultiPageModel(string id, Logger l = null, string dataPath = null) : base(id, l, dataPath)
        {}

        public override IGroupNode GetAsNode()
        {
            IGroupNode gn = base.GetAsNode();
            gn.AddNode(new DataValueNode("pageIndex", pageIndex), false);
            return gn;
        }

        public override void AddItem(ViewItem item)
        {
            FormPage fp = item as FormPage;
            if (fp != null)
            {
                pages.Add(fp);
                // The first page added becomes the current page.
                if (pages.Count == 1)
                {
                    currentPage = fp;
                    pageIndex = 0;
                }
                base.AddItem(item);
            }
            else
                throw new InvalidOperationException("MultiPageModel only supports FormPage items");

        }

        public int NextPageIndex()
        {
            if (pages == null)
                return -1;
            // Searches forward from the page after the current one; e.g. with pages 0 to 3, page 2
            // disabled and current index 1, the result is 3, and -1 means no enabled page follows.
            int i = pageIndex + 1;
            while (i < pages.Count && !(pages[i].HasState(UIFlags.Enabled)))
                i++;
            if (i < pages.Count)
                return i;
            return -1;
        }

        public int PreviousPageIndex()
        {
            if (pages == null)
                return -1;
            int i = pageIndex - 1;
            // Mirror of NextPageIndex, searching backward for the nearest enabled page before the
            // current one.
            while (i > -1 && !(pages[i].HasState(UIFlags.Enabled)))
                i--;
            if (i > -1)
                return i;
            return -1;
        }

        public void NextPage()
        {
            int np = NextPageIndex();
            if (log != null) log.Info("Form page forward from " + pageIndex + " to " + np);
            if (log != null && np > -1) log.Debug("NextPage enabled: " + pages[np].HasState(UIFlags.Enabled));
            if (np != -1 && np != pageIndex)
            {
                pageIndex = np;
                currentPage = pages[pageIndex];
				// Without an adapter the index still moves, but nothing is redrawn and an error is
				// logged.
				if(adapter == null)
                {
                    if (log != null) log.Error("Can't set NextPage - Adapter is null");
                }
                else
                    adapter.SetPage(currentPage);
            }
        }

        public void PreviousPage()
        {
            int np = PreviousPageIndex();
            if (log != null) log.Info("Form page back from " + pageIndex + " to " + np);
            if (np != -1 && np != pageIndex)
            {
                pageIndex = np;
                currentPage = pages[pageIndex];
                if(adapter == null)
                {
                    if (log != null) log.Error("Can't set PreviousPage - Adapter is null");
                }
                else
                    adapter.SetPage(currentPage);
            }
        }
        public override void ChildValid(ViewItem child, bool valid)
        {
            // Only the validity of the displayed page reaches the adapter, and every child still
            // goes through the base handling.
            if (child == currentPage)
                adapter?.PageValid(valid);
            base.ChildValid(child, valid);
        }

        public override bool OnBackButton()
        {
            // With no enabled page behind, back closes the form; otherwise it steps back only
            // while an adapter is attached.
            if (PreviousPageIndex() == -1)
            {
                CloseForm(false);
            }
            else if (adapter != null)
                PreviousPage();
            return false;
        }

        public virtual void OnNextButton()
        {
            // A Completed and Valid form finishes from any page; otherwise Next only closes when
            // no enabled page follows.
            if (NextPageIndex() == -1 || 
                (HasState(UIFlags.Completed) && HasState(UIFlags.Valid)))
                CloseForm(true);
            else
                NextPage();
        }

        public override void OnDone(ViewItem item = null)
        {
            // Unlike FormModel, done never closes the form here; it advances a page when an
            // adapter is attached.
            if(adapter != null)
                NextPage();
        }

    }
}
