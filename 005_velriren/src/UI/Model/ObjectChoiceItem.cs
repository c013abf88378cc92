/*
 * Choice item whose options come from one array (OptionsPath), with the selection stored as copies
 * of the chosen option records in another array (DataPath). An option's index is its position in
 * the options array, its identity is the value at IdPath, and its label is the value at LabelPath.
 * selIndices exists only between OnShown and OnHidden. It is rebuilt from the stored records on
 * show and on data updates, and OnSelectionChanged edits it and then rewrites the stored array
 * from it. Every lookup walks the shared altHandle cursor from ResetNode.
 */
using System;
using System.Collections.Generic;


using VelriRen.Data;
using VelriRen.Data.Node;
using VelriRen.Data.Unit;

namespace VelriRen.UI.Model
{

        // Multi or Single Choice where Options and Data are different datasets 
    public class ObjectChoiceItem : ChoiceItem
    {
        /// <summary>
        /// Cursor over the options array; each method resets it before walking, so its position
        /// after any call carries no meaning.
        /// </summary>
        private IDataHandle altHandle;
        /// <summary>
        /// Null while hidden, and GetSelected returns null then.
        /// </summary>
        private IList<Int32> selIndices;  // currently selected items

        /// <summary>
        /// Get-only property set once by the constructor, so it is fixed for the instance.
        /// </summary>
        public override bool MultiChoice { get; }

        public string OptionsPath { get; set; }  // path to options data array relative to root e.g. alerts.profile
        public string IdPath { get; set; } // path to unique id in option/record e.g. profileId
        public string LabelPath { get; set; } // path to option label in option/record e.g. profileDesc


        // DataPath refers to the data to be set and is of form Array e.g. data[,,,], 
        // the subnodes are "copies" of the Option data 
        public ObjectChoiceItem(string id, string dataPath, bool multi = false) : base(id, dataPath)
        {
            MultiChoice = multi;
        }

        public override ViewItem CloneDef(ViewItem vi = null)
        {
            ObjectChoiceItem oi;
            if (vi == null)
                oi = new ObjectChoiceItem(Id, DataPath, MultiChoice);
            else
                oi = (ObjectChoiceItem)vi;
            base.CloneDef(oi);
            oi.OptionsPath = OptionsPath;
            oi.IdPath = IdPath;
            oi.LabelPath = LabelPath;
            return oi;
        }

        public override IGroupNode GetAsNode()
        {
            IGroupNode n = base.GetAsNode();
            n.AddNode(new DataValueNode("MultiChoice", MultiChoice), false);
            n.AddNode(new DataValueNode("OptionsPath", OptionsPath), false);
            n.AddNode(new DataValueNode("IdPath", IdPath), false);
            n.AddNode(new DataValueNode("LabelPath", LabelPath), false);
            return n;
        }

        public override void DataCon(IModelHandle handle, IDataUnitRegistry dur)
        {
            // The options handle is resolved even without a DataPath, so labels can still be
            // listed.
            altHandle = handle.GetHandle(OptionsPath);
            if (DataPath == null)
                return;
            modelHandle = handle.GetModelHandle(DataPath, DataNodeType.GROUP);
            if (modelHandle.IsValid)
                ViewState |= UIFlags.Valid;
            else
                ViewState &= ~UIFlags.Valid;
            if (EnablerExpr != null)
                ParseEnabler(handle);
        }

        public override void DataDiscon(IModelHandle handle)
        {
            base.DataDiscon(handle);
            altHandle = null;
        }

        private void SetSelIndices()
        {
            // Does nothing while hidden or unbound; otherwise the list is cleared and refilled.
            if (selIndices != null && modelHandle != null)
            {
                selIndices.Clear();
                IDataHandle vh = modelHandle.GetChildHandle();
                while (vh.HasNode)
                {
                    // Each stored record's id is matched to an option index, and ids with no
                    // matching option are dropped; e.g. stored ids B and Z against options A, B
                    // and C give [1].
                    IConvertible id = vh.GetValue(IdPath);
                    int i = ValueToIndex(id);
                    if (i > -1)
                        selIndices.Add(i);
                    vh.NextNode();
                }
            }
        }

        public override void OnShown(IAdapter ad)
        {
            // A fresh list is filled from the stored records before base.OnShown runs.
            selIndices = new List<Int32>();
            SetSelIndices();
            base.OnShown(ad);
        }

        public override void OnHidden(IAdapter ad)
        {
            base.OnHidden(ad);
            // Cleared after the base hide, so GetSelected returns null from then on.
            selIndices = null;
        }

        public override IList<String> GetChoiceLabels()
        {
            altHandle.ResetNode();
            // Capacity comes from TotalNodes, and labels follow option order, so label i belongs
            // to index i.
            IList<String> result = new List<String>(altHandle.TotalNodes);
            while (altHandle.HasNode)
            {
                result.Add(altHandle.GetValue(LabelPath).ToString());
                altHandle.NextNode();
            }
            return result;
        }

        private void ValuesUpdated(bool b)
        {
            if(modelHandle != null)
            {
                if(modelHandle.IsValid)
                {
                    // The Valid state changes only on a real transition, following the handle's
                    // validity after the commit.
                    if(!HasState(UIFlags.Valid))
                        SetState(UIFlags.Valid);
                }
                else
                {
                    if (HasState(UIFlags.Valid))
                        RemoveState(UIFlags.Valid);
                }
            }
        }

        public override void OnSelectionChanged(int selected, int deselected)
        {
            if (selected > -1)
                selIndices.Add(selected);
            // List.Remove drops the first occurrence of that index.
            if (deselected > -1)
                selIndices.Remove(deselected);
            modelHandle.StartTransaction(this, ValuesUpdated);
            // The stored array is cleared and rebuilt in option order, not click order; e.g.
            // selIndices [2, 0] stores option 0's record and then option 2's.
            modelHandle.RemoveNodes();
            altHandle.ResetNode();
            int i = 0;
            while (altHandle.HasNode)
            {
                if(selIndices.Contains(i)) 
                    modelHandle.AddNode(altHandle.GetClonedNodes()[0]);
                altHandle.NextNode();
                i++;
            }
            modelHandle.CommitTransaction();
        }

        public override IList<int> GetSelected()
        {
            if (selIndices == null)
                return null;

            IList<int> result = new List<int>();
            // Returns a copy, so callers cannot change selIndices through it.
            foreach(int i in selIndices)
            {
                result.Add(i);
            }
            return result;
        }

        public override void OnDataValueUpdate(IModelHandle handle)
        {
            // The selection is rebuilt before the base class is notified.
            SetSelIndices();
            base.OnDataValueUpdate(handle);
        }

        protected override IConvertible IndexToValue(int index)
        {
            altHandle.ResetNode();
            int i = 0;
            while (altHandle.HasNode)
            {
                // Linear scan; an index outside the options gives null.
                if (i == index)
                    return altHandle.GetValue(IdPath);
                altHandle.NextNode();
                i++;
            }
            return null;
        }

        protected override int ValueToIndex(IConvertible value)
        {
            altHandle.ResetNode();
            int i = 0;
            while (altHandle.HasNode)
            {
                // Static Equals treats two nulls as equal, and boxed numbers must have the same
                // type, so an int 5 never matches a long 5.
                if (Equals(altHandle.GetValue(IdPath), value))
                    return i;
                altHandle.NextNode();
                i++;
            }
            return -1;

        }
    }
}
