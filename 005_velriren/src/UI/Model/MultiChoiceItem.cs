/*
 * Choice item that stores its selections as a list of values under a sub-path of an array node. A
 * selection change re-reads the stored values, removes the deselected option's value, appends the
 * selected one and writes the whole list in one transaction. GetSelected maps stored values back
 * to option indices, converting units when a meta unit is set.
 */
using System;
using System.Collections.Generic;

using VelriRen.Data;
using VelriRen.Data.Unit;

namespace VelriRen.UI.Model
{
        // Multi or Single Choice where options and data in the same set
        // Nodes that match options values are set
    public class MultiChoiceItem : ChoiceItem
    {

        protected string subPath;  // e.g. valuePath=value
        // DataPath refers to the data to be set and is of form Array e.g. data[,,,], 
        // the subnodes are multiple values matching the options selected
        public MultiChoiceItem(string id = null, string dataPath = null, string valuePath = null) : base(id, dataPath)
        {
            subPath = valuePath;
        }

        /// <summary>
        /// Always multiple choice.
        /// </summary>
        public override bool MultiChoice { get { return true; } }

        public override ViewItem CloneDef(ViewItem vi = null)
        {
            if(vi == null)
                vi = new MultiChoiceItem(Id, DataPath, subPath);
            base.CloneDef(vi);
            return vi;
        }

        public override void DataCon(IModelHandle handle, IDataUnitRegistry dur)
        {
            // With no data path nothing is bound and the Valid flag is left as it was.
            if (DataPath == null)
                return;
            modelHandle = handle.GetModelHandle(DataPath, DataNodeType.GROUP);
            // The Valid flag follows the handle's validity at connect time.
            if (modelHandle.IsValid)
                ViewState |= UIFlags.Valid;
            else
                ViewState &= ~UIFlags.Valid;
            if (EnablerExpr != null)
                ParseEnabler(handle);
        }

        public override void OnSelectionChanged(int selected, int deselected)
        {
            IList<IConvertible> vals = new List<IConvertible>();
            IDataHandle vh = modelHandle.GetHandle(subPath);
            // Collects every currently stored value in node order.
            while (vh.HasNode)
            {
                vals.Add(vh.GetValue());
                vh.NextNode();
            }

            if (deselected > -1)
            {
                IConvertible dev = IndexToValue(deselected);
                // List.Remove drops only the first value equal to the deselected option's value;
                // e.g. stored [2, 5] with 5 deselected leaves [2].
                vals.Remove(dev);
            }
            if (selected > -1)
            {
                IConvertible sel = IndexToValue(selected);
                // The new value is appended after the existing ones, so the stored order is the
                // order of selection.
                vals.Add(sel);
            }

            modelHandle.StartTransaction(this, ValueUpdated);
            modelHandle.SetValues(subPath, vals);
            modelHandle.CommitTransaction();

        }

        public override IList<int> GetSelected()
        {
            if (modelHandle == null)
                return null;

            IList<int> result = new List<int>();
            IDataHandle vh = modelHandle.GetHandle(subPath);
            while (vh.HasNode)
            {
                IConvertible value = vh.GetValue();
                int iv;
                // Stored values go through base units into display units before matching, and
                // values that match no option are skipped.
                if(value != null && metaUnit != null)
                {
                    double basev = metaUnit.ConvertToBase(value);
                    value = guiUnit.ConvertFromBase(basev);
                }
                iv = ValueToIndex(value);
                if (iv > -1)
                    result.Add(iv);
                vh.NextNode();
            }
            return result;
        }
    }
}
