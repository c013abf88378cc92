using System;
using VelriRen.Data;
using VelriRen.Data.Node;

namespace VelriRen.UI.Model
{
    /// <summary>
    /// Binds one value node to the UI. When the node's metadata unit and the display unit differ,
    /// values are converted through the base unit in both directions.
    /// </summary>
    public class DataItem : ViewItem
    {
        protected int unit;
        protected DataUnit guiUnit;
        protected DataUnit metaUnit;
        private IConvertible val;

        public MetaItemNode MetaData { get; private set; }

        public IConvertible Value
        {
            get
            {
                // The node is read again on every get. val is reset first so that a handle without
                // a node returns null and not the last value.
                val = null;
                if (modelHandle != null && modelHandle.HasNode)
                {
                    val = modelHandle.GetValue();
                }
                // metaUnit is set only when DataCon found two different non-zero units, and
                // guiUnit is always set with it. The stored value goes meta unit to base to gui
                // unit.
                if (val != null && metaUnit != null)
                {
                    double baseValue = metaUnit.ConvertToBase(val);
                    return guiUnit.ConvertFromBase(baseValue);
                }
                return val;
            }
            protected set
            {
                // This is the reverse of the getter: gui unit to base to meta unit, so the node
                // always holds values in its own unit.
                if (value != null && metaUnit != null)
                {
                    double baseValue = guiUnit.ConvertToBase(value);
                    val = metaUnit.ConvertFromBase(baseValue);
                }
                else
                {
                    val = value;
                }
                if (modelHandle != null)
                {
                    // ValueUpdated is the transaction callback, so the Valid flag follows the
                    // handle after the write.
                    modelHandle.StartTransaction(this, ValueUpdated);
                    modelHandle.SetValue(null, val);
                    modelHandle.CommitTransaction();
                }
            }
        }

        public string InvalidString { get; set; }

        /// <summary>
        /// readOnly is kept only as a cleared Enabled flag. CloneDef rebuilds it from that flag.
        /// </summary>
        public DataItem(string id = null, string dataPath = null, int unit = 0, bool readOnly = false) : base(id, dataPath)
        {
            this.unit = unit;
            if (readOnly)
            {
                RemoveState(UIFlags.Enabled);
            }
        }

        public override ViewItem CloneDef(ViewItem vi = null)
        {
            DataItem di;
            if (vi == null)
            {
                di = new DataItem(Id, DataPath, unit, !HasState(UIFlags.Enabled));
            }
            else
            {
                di = (DataItem)vi;
            }
            // When vi is given, the subclass has already built its own type. This only copies the
            // shared definition onto it.
            base.CloneDef(di);
            di.InvalidString = InvalidString;
            return di;
        }

        public override IGroupNode GetAsNode()
        {
            IGroupNode root = base.GetAsNode();
            root.AddNode(new DataValueNode("unit", unit));
            if (MetaData != null)
            {
                IGroupNode mdi = new DataGroupNode("MetaData");
                mdi.AddNode(new DataValueNode("Cardinality", MetaData.Cardinality));
                mdi.AddNode(new DataValueNode("Unit", MetaData.Unit));
                mdi.AddNode(new DataValueNode("ReadOnly", MetaData.ReadOnly));
                root.AddNode(mdi);
            }
            root.AddNode(new DataValueNode("InvalidString", InvalidString));
            return root;
        }

        /// <summary>
        /// Connect to data Handle. Subclasses must override and call base method to connect to data handle property. 
        /// If there is DataPath then set as data handle root. May ise metadata of individual nodes in data model
        /// to specify functioning.
        /// </summary>
        /// <param name="handle"></param>
        public override void DataCon(IModelHandle handle, IDataUnitRegistry dur)
        {
            // Without DataPath, no handle, metadata or units are set up here.
            if (DataPath == null)
            {
                return; // dataItem must have data, otherwise it is only meta 
            }

            modelHandle = handle.GetModelHandle(DataPath, DataNodeType.VALUE);
            if (modelHandle.IsValid)
            {
                ViewState |= UIFlags.Valid;
            }
            else
            {
                ViewState &= ~UIFlags.Valid;
            }

            if (EnablerExpr != null)
            {
                ParseEnabler(handle);
            }

            // get meta data for DataItem
            MetaNode mn = modelHandle.GetMeta();
            if (mn != null)
            {   // there may be first a group meta in parent (first element in array)
                // Only item metadata is applied. Any other meta node leaves MetaData and both
                // units unchanged.
                if (mn is MetaItemNode meta)
                {
                    MetaData = meta;
                    if (meta.ReadOnly)
                    {
                        RemoveState(UIFlags.Enabled);
                    }
                    if (meta.DataType.IsNumeric())
                    {
                        if (RenderSize > RENDERSIZE_MEDIUM)
                        {
                            RenderSize = RENDERSIZE_MEDIUM;
                        }
                        // A unit id of 0 means no unit. When only one side names a unit, only
                        // guiUnit is set: values pass through unconverted and are only formatted
                        // with it.
                        if (meta.Unit > 0)
                        {
                            if (unit > 0 && unit != meta.Unit)
                            {   // if metaunit set and is not default unit (0) and not same as gui unit, then we set convert to/from gui units
                                guiUnit = dur.GetDataUnit(unit);
                                metaUnit = dur.GetDataUnit(meta.Unit);
                            }
                            else
                            {
                                guiUnit = dur.GetDataUnit(meta.Unit);
                            }
                        }
                        else if (unit > 0)
                        {  // else if gui unit defined for this value
                            guiUnit = dur.GetDataUnit(unit);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Disconnect from Data Handle. 
        /// </summary>
        /// <param name="handle"></param>
        public override void DataDiscon(IModelHandle handle)
        {
            base.DataDiscon(handle);
            // Without metadata, SetValue stops type-converting input until the next DataCon.
            this.MetaData = null;
        }

        /// <summary>
        /// Set value on onderlying data model value node. 
        /// </summary>
        /// <param name="value">Value may be null</param>
        public bool SetValue(IConvertible value)
        {
            // Active is set even when the input is then rejected.
            ViewState |= UIFlags.Active;
            if (value == null)
            {   // resetting value
                Value = null;
                return true;
            }
            else if (MetaData != null && MetaData.DataType != MetaType.NOTYPE)
            {   // first check if metadata imposes a typing on value
                // Convert returns null for input the type cannot take. The node is then left
                // unwritten and Valid is cleared.
                IConvertible newValue = MetaData.DataType.Convert(value);
                if (newValue == null)
                {   // wrong user input
                    RemoveState(UIFlags.Valid);
                    return false;
                }
                Value = newValue;
            }
            else
            {   // else, type value based on value it self, if value was string
                Value = value;
            }
            return true;
        }

        public virtual string GetValueAsString()
        {
            // Each Value access reads and converts the node again. A null value formats as an
            // empty string.
            if (Value == null)
            {
                return "";
            }
            if (guiUnit != null)
            {
                return guiUnit.Format(Value);
            }
            else
            {
                return Value.ToString();
            }
        }

        public void ValueUpdated(bool b)
        {
            if (modelHandle == null)
            {
                return;
            }
            // Flags change only on a real transition, so the adapter is notified only when
            // validity changes.
            if (modelHandle.IsValid && !HasState(UIFlags.Valid))
            {
                SetState(UIFlags.Valid);
            }
            else if (!modelHandle.IsValid && HasState(UIFlags.Valid))
            {
                RemoveState(UIFlags.Valid);
            }
        }

        /// <summary>
        /// In some cases the gui view is directly referenced to the item.
        /// </summary>
        /// <param name="ad"></param>
        public override void OnShown(IAdapter ad)
        {
            // evaluate validity if dataHandle has valid data
            if (modelHandle != null)
            {
                if (modelHandle.IsValid && !HasState(UIFlags.Valid))
                {
                    SetState(UIFlags.Valid);  // also calls guiAdapter
                }
                else if (!modelHandle.IsValid && HasState(UIFlags.Valid))
                {
                    RemoveState(UIFlags.Valid);
                }
                // Subscribes while shown. OnHidden removes the subscription, so the two calls must
                // stay paired.
                modelHandle.AddSubscription(this);
            }
            base.OnShown(ad);
        }

        public override void OnHidden(IAdapter ad)
        {
            modelHandle?.RemoveSubscription(this);
            base.OnHidden(ad);
        }
    }
}
