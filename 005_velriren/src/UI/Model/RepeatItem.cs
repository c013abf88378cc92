/*
 * Shows one copy of a template view item per data node found under a child path of its group node.
 * DataCon resolves the group handle and the child's metadata. OnShown clones the template once per
 * child node, binds each clone to its node and subscribes for updates. OnDataValueUpdate rebuilds
 * the copies when the child count changes, and OnHidden tears them down. AddItem and DeleteItem
 * change the data nodes inside a model transaction.
 */
using System.Collections.Generic;
using VelriRen.Data;
using VelriRen.Data.Node;
using VelriRen.Log;

namespace VelriRen.UI.Model
{
    public class RepeatItem : ViewGroup
    {
        public ViewItem Item { get; set; }
        /// <summary>
        /// Counts the built copies, which is zero until the item is shown and again after teardown.
        /// </summary>
        public int InstanceCount { get { return items.Count; } }

        public bool CanDelete { get; set; } = false;

        public string AddLabel { get; set; }

        private string child;
        /// <summary>
        /// Child count at the last build, compared in OnDataValueUpdate to decide whether to
        /// rebuild.
        /// </summary>
        private int childCount;

        private MetaNode meta;
        private IDataUnitRegistry dur;

        private IModelHandle childHandle;

        public RepeatItem(string id, string dataPath, string childPath, ViewItem temp = null) : base (id, dataPath)
        {
            child = childPath;
            Item = temp;
        }

        public override ViewItem CloneDef(ViewItem vi = null)
        {
            RepeatItem ri;

            if (vi == null)
            {
                // Copies only the definition: the template is cloned, but built copies are not.
                ri = new RepeatItem(Id, DataPath, child);
            }
            else
            {
                ri = (RepeatItem) vi;
            }

            ri.Label = Label;
            ri.Info = Info;
            ri.RenderSize = RenderSize;
            ri.EnablerExpr = EnablerExpr;
            ri.EnablerFlag = EnablerFlag;
            ri.CanDelete = CanDelete;
            ri.AddLabel = AddLabel;
            ri.Item = Item.CloneDef();

            return ri;
        }

        /// <summary>
        /// Does nothing, don't add anything to this, its template must be set via constructor
        /// </summary>
        public override void AddItem(ViewItem item)
        {
        }

        public override void DataCon(IModelHandle handle, IDataUnitRegistry dur)
        {
            if (DataPath != null)
            {
                modelHandle = handle.GetModelHandle(DataPath, DataNodeType.GROUP);
            }

            // Without metadata for the child path, AddItem does nothing.
            meta = modelHandle?.GetMeta(child);
            this.dur = dur;
        }

        public override void DataDiscon(IModelHandle handle)
        {
            if (modelHandle != null)
            {
                handle.RemoveModelHandle(modelHandle);
            }

            modelHandle = null;
            enabler = null;
        }

        public void AddItem()
        {
            if (meta != null)
            {
                modelHandle.StartTransaction(null);
                modelHandle.CreateNode(child);
                modelHandle.CommitTransaction();
            }
        }

        public void DeleteItem(int index)
        {
            UndoItems();
            modelHandle.StartTransaction(null);
            // The path index is one-based, so index 0 removes child[1]. The copies are torn down
            // first because they are bound to the nodes being removed.
            modelHandle.RemoveNodes(child + "[" + (index + 1) + "]");
            modelHandle.CommitTransaction();
        }

        private void CreateItems()
        {
            items = new List<ViewItem>();
            childHandle = modelHandle.GetModelHandle(child, DataNodeType.NONE);
            childCount = modelHandle.ChildCount;

            if (childHandle != null)
            {
                // The first pass only counts the nodes, cloning the template once per node. The
                // handle is then reset, so the second pass binds each clone while the handle sits
                // on that clone's own node.
                while (childHandle.HasNode) 
                { 
                    ViewItem ic = Item.CloneDef();
                    ic.Parent = this;
                    items.Add(ic);
                    childHandle.NextNode(); 
                }

                childHandle.ResetNode();

                foreach (ViewItem ic in items)
                {
                    ic.DataCon(childHandle, dur);
                    ic.Activate();
                    childHandle.NextNode();
                }
            }
        }

        private void UndoItems()
        {
            if (childHandle != null)
            {
                foreach (ViewItem ic in items)
                {
                    ic.Deactivate();
                    ic.DataDiscon(childHandle);
                }

                modelHandle.RemoveModelHandle(childHandle);
                items.Clear();
                childHandle = null;
            }
        }

        public override void OnDataValueUpdate(IModelHandle handle)
        {
            // Only a change in child count makes this item rebuild; value changes within existing
            // nodes leave its copies as they are.
            if (modelHandle.ChildCount != childCount)
            {
                UndoItems();
                CreateItems();
                guiAdapter.Refresh(UIFlags.Changed);
            }
        }

        public override void OnShown(IAdapter ad)
        {
            if (modelHandle != null)
            {
                CreateItems();
                // Subscribing after the build means updates only arrive once the copies exist.
                modelHandle?.AddSubscription(this);
            }

            base.OnShown(ad);
        }

        public override void OnHidden(IAdapter ad)
        {
            UndoItems();
            modelHandle?.RemoveSubscription(this);
            base.OnHidden(ad);
        }
    }
}
