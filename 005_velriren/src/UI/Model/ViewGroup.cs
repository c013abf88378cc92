/*
 * Holds an ordered list of child view items and carries group operations down to the children:
 * cloning, export as nodes, data connection and disconnection, activation and search. It keeps a
 * Valid flag that reflects all children and its own model handle, and passes changes up the Parent
 * chain. Messages, alerts and page selection are forwarded to the parent.
 */
using System.Collections.Generic;
using System.Collections;
using VelriRen.Data;
using VelriRen.Data.Node;

namespace VelriRen.UI.Model
{
    public class ViewGroup : ViewItem, IEnumerable<ViewItem>
    {
        protected IList<ViewItem> items;

        public ViewGroup(string id = null, string dataPath = null, IList<ViewItem> items = null) : base(id, dataPath)
        {
            if (items != null)
            {
                // A supplied list is used as given, not copied, and each of its items gets this
                // group as its parent.
                this.items = items;

                foreach (ViewItem vi in items)
                {
                    vi.Parent = this;
                }
            }
            else
            {
                this.items = new List<ViewItem>();
            }
        }

        public override ViewItem CloneDef(ViewItem vi = null)
        {
            ViewGroup ng;

            if (vi == null)
            {
                ng = new ViewGroup(Id, DataPath);
            } 
            else
            {
                ng = (ViewGroup) vi;
            }

            base.CloneDef(ng);

            foreach (ViewItem v in items)
            {
                // Children are cloned through AddItem so that each clone's parent is the new
                // group. When a target is passed in, the clones are added after any children it
                // already holds.
                ng.AddItem(v.CloneDef());
            }

            return ng;
        }

        public override IGroupNode GetAsNode()
        {
            IGroupNode gn = base.GetAsNode();

            if (items != null)
            {
                foreach (ViewItem vi in items)
                {
                    // Each child is wrapped in its own Content node, so three children give three
                    // Content nodes.
                    IGroupNode sub = new DataGroupNode("Content");
                    sub.AddNode(vi.GetAsNode());
                    gn.AddNode(sub);
                }
            }

            return gn;
        }

        public virtual void AddItem(ViewItem item)
        {
            item.Parent = this;
            items.Add(item);
        }

        public override void SetState(UIFlags flag)
        {
            // Setting Valid from outside doesn't force it: ChildValid rechecks the children and
            // the handle first.
            if ((flag & UIFlags.Valid) != 0) ChildValid(null, true);
            else base.SetState(flag);
        }

        public virtual void ChildValid(ViewItem child, bool valid)
        {
            // A report of invalid always clears this group's flag and is passed up the Parent
            // chain, even when the flag was already clear.
            if (valid == false)
            {
                // Clear valid flag
                ViewState &= ~UIFlags.Valid;

                guiAdapter?.Refresh(UIFlags.Valid);
                Parent?.ChildValid(this, false);
            }
            else if (HasState(UIFlags.Valid) == false)
            {
                // Becoming valid needs every child to be valid and the group's own handle to be
                // valid; only then does the group set its flag and tell its parent. If the group
                // is already valid, nothing is rechecked.
                foreach (ViewItem vi in items)
                {
                    if (!vi.HasState(UIFlags.Valid)) valid = false;
                }

                if (modelHandle != null && !modelHandle.IsValid)
                    valid = false;

                if (valid == true)
                {
                    ViewState |= UIFlags.Valid;

                    guiAdapter?.Refresh(UIFlags.Valid);
                    Parent?.ChildValid(this, true);
                }
            }
        }

        public override void DataCon(IModelHandle handle, IDataUnitRegistry dur)
        {
            base.DataCon(handle, dur);
            bool valid = true; // Start Validity check

            // Children bind to this group's own handle when it has one, otherwise to the handle
            // passed in, and DataDiscon follows the same choice.
            if (modelHandle != null)
            {
                foreach (ViewItem vi in items)
                {
                    vi.DataCon(modelHandle, dur);
                    if (!vi.HasState(UIFlags.Valid)) valid = false;
                }

                if (!modelHandle.IsValid)
                    valid = false;
            }
            else
            {
                foreach (ViewItem vi in items)
                {
                    vi.DataCon(handle, dur);
                    if (!vi.HasState(UIFlags.Valid)) valid = false;
                }
            }

            // The initial flag is set directly, without refreshing the view or telling the parent.
            if (valid) ViewState |= UIFlags.Valid;
            else ViewState &= ~UIFlags.Valid;
        }

        public override void DataDiscon(IModelHandle handle)
        {
            if (modelHandle != null)
            {
                foreach (ViewItem vi in items)
                {
                    vi.DataDiscon(modelHandle);
                }
            }
            else
            {
                foreach (ViewItem vi in items)
                {
                    vi.DataDiscon(handle);
                }
            }

            base.DataDiscon(handle);
        }

        public override void Activate()
        {
            // The enabler is activated before the children, and Deactivate keeps the same order.
            enabler?.Activate(this, modelHandle);

            foreach (ViewItem v in items)
            {
                v.Activate();
            }
        }

        public override void Deactivate()
        {
            enabler?.Deactivate(modelHandle);

            foreach (ViewItem v in items)
            {
                v.Deactivate();
            }
        }

        public override ViewItem FindItem(string itemId)
        {
            // Depth-first search: this group first, then each child subtree in order, and the
            // first match wins.
            if (Id == itemId) return this;

            foreach (ViewItem v in items)
            {
                ViewItem vi = v.FindItem(itemId);
                if (vi != null) return vi;
            }

            return null;
        }

        public override void OnDone(ViewItem item = null)
        {
            // Completion reported by a child stops here. Only the group's own completion, called
            // with no item, goes up, carrying this group as the item.
            if (item != null) return;
            Parent?.OnDone(this);
        }

        // Message helper functions that mostly pass things onto the Page/ViewPort parent

        public virtual void SendMessage(DataMessage dm)
        {
            Parent?.SendMessage(dm);
        }

        public virtual void ShowMessage(string title, string msg)
        {
            Parent?.ShowMessage(title, msg);
        }

        public virtual void SelectPage(string id)
        {
            Parent?.SelectPage(id);
        }

        public IEnumerator<ViewItem> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return ((IEnumerable) items).GetEnumerator();
        }
    }
}
