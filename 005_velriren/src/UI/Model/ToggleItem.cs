/*
 * Describes a two-state data item with configurable stored values and display labels for on and
 * off. Cloning and node export carry these four settings alongside the base ones. GetValueAsString
 * picks the label that matches the current value.
 */
using System;
using VelriRen.Data;
using VelriRen.Data.Node;
using VelriRen.Log;

namespace VelriRen.UI.Model
{
    public class ToggleItem : DataItem
    {
        /// <summary>
        /// By default the toggle maps to the booleans false and true.
        /// </summary>
        public IConvertible OffValue { get; set; } = false;
        public IConvertible OnValue { get; set; } = true;
        public string OffLabel { get; set; }
        public string OnLabel { get; set; }

        public ToggleItem(string id = null, string dataPath = null) : base(id, dataPath, 0)
        {
        }

        public override ViewItem CloneDef(ViewItem vi = null)
        {
            ToggleItem ti;

            if (vi == null)
            {
                ti = new ToggleItem(Id, DataPath);
            } 
            else
            {
                ti = (ToggleItem) vi;
            }

            base.CloneDef(ti);

            ti.OffValue = OffValue;
            ti.OnValue = OnValue;
            ti.OffLabel = OffLabel;
            ti.OnLabel = OnLabel;
            ti.IsEnabled = IsEnabled;

            return ti;
        }

        public override IGroupNode GetAsNode()
        {
            IGroupNode  t = base.GetAsNode();
            t.AddNode(new DataValueNode("OffValue", OffValue), false, 0);
            t.AddNode(new DataValueNode("OnValue", OnValue), false, 0);
            t.AddNode(new DataValueNode("OffLabel", OffLabel), false, 0);
            t.AddNode(new DataValueNode("OnLabel", OnLabel), false, 0);
            return t;
        }

        /// <summary>
        /// Returns the off or on label if these exist, otherwise the value as a string
        /// </summary>
        public override string GetValueAsString()
        {
            // Anything other than OnValue, including null, counts as off. Equals also compares
            // type, so a stored 1 against an OnValue of true reads as off. For example, Value true
            // with OnLabel "Yes" gives "Yes".
            bool on = (Value != null) && Value.Equals(OnValue);

            if (on && OnLabel != null) return OnLabel;
            if (!on && OffLabel != null) return OffLabel;

            return Value?.ToString();
        }
    }
}
