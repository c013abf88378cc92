/*
 * Maps a data item's value to one entry in a list of alternative values with optional labels, and
 * keeps the chosen value in the data model. A selection arrives as an index through
 * OnSelectionChanged, which stores the result of IndexToValue through Value. GetSelected and
 * GetChoiceLabel go the other way through ValueToIndex. With no alternatives, INTEGER and LONG
 * metadata use the index itself as the value. Display strings come from labels where they are set,
 * and otherwise from ValueAsString, which applies unit conversion and formatting.
 */
using System;
using System.Collections.Generic;
using System.Text;
using VelriRen.Data;
using VelriRen.Data.Node;

namespace VelriRen.UI.Model
{
    public class ChoiceItem : DataItem
    {
        public delegate void SelectionDelegate(ChoiceItem sender, int selected, int deselected);
        /// <summary>
        /// Single choice here, so GetSelected returns at most one index.
        /// </summary>
        public virtual bool MultiChoice => false;

        /// <summary>
        /// Indexed in parallel with altLabels; when null, indexes map straight to integer values.
        /// </summary>
        private IConvertible[] altValues;
        private string[] altLabels;
        
        public event SelectionDelegate OnSelectionEvent;

        public ChoiceItem(string id = null, string dataPath = null, int unit = 0) : base(id, dataPath, unit)
        { }

        public override ViewItem CloneDef(ViewItem vi = null)
        {
            ChoiceItem ci;
            if (vi == null)
            {
                ci = new ChoiceItem(Id, DataPath, unit);
            }
            else
            {
                ci = (ChoiceItem)vi;
            }
            base.CloneDef(ci);

            // The clone receives the same array instances, not copies.
            ci.SetAlternatives(altValues, altLabels);
            return ci;
        }

        public override IGroupNode GetAsNode()
        {
            IGroupNode root = base.GetAsNode();
            // Each alternative becomes its own node named altValues, so the group holds repeated
            // names in array order.
            if (altValues != null)
            {
                foreach(IConvertible ic in altValues)
                {
                    root.AddNode(new DataValueNode("altValues", ic));
                }
            }

            if (altLabels != null)
            {
                foreach (string ic in altLabels)
                {
                    root.AddNode(new DataValueNode("altLabels", ic));
                }
            }
            return root;
        }

        /// <summary>
        /// Setup available selection choices for this Item.  Values and labels must be same size or label null.
        /// </summary>
        /// <param name="values"></param>
        /// <param name="labels"></param>
        public void SetAlternatives(IConvertible[] values, string[] labels = null)
        {
            this.altValues = values;
            this.altLabels = labels;
        }

        /// <summary>
        /// Set labels separately from values. Labels size must be same as values.
        /// </summary>
        /// <param name="labels"></param>
        public void SetLabels(string[] labels)
        {
            this.altLabels = labels;
        }

        public bool HasLabels()
        {
            return altLabels != null && altLabels.Length > 0;
        }

        /// <summary>
        /// Get either AltValue not converted, or list if values have data unit, AltValues will be converted value with
        /// unit suffix.
        /// </summary>
        /// <param name="index">Index in currentAlternatives</param>
        /// <returns>value as string</returns>
        public string ValueAsString(int index)
        {
            // When both units exist, the alternative is converted from the GUI unit to the meta
            // unit through the base unit, then formatted with the GUI unit; index must lie within
            // a non-null altValues.
            if (guiUnit != null)
            {
                IConvertible value = altValues[index];
                if (metaUnit != null)
                {   // convert from gui unit to meta unit
                    double baseValue = guiUnit.ConvertToBase(value);
                    value = metaUnit.ConvertFromBase(baseValue);
                }
                return guiUnit.Format(value);
            }
            else
            {
                // Without a GUI unit the raw value's ToString is used, and an out-of-range index
                // throws.
                return altValues[index].ToString();
            }
        }

        /// <summary>
        /// Get labels of all choices, values are used where a label is not defined.
        /// </summary>
        /// <returns></returns>
        public virtual IList<string> GetChoiceLabels()
        {
            if (altValues == null && altLabels == null)
            {
                return null;
            }

            List<string> list;
            if (altLabels == null)
            {  // if labels not defined then set value to label
                list = new List<string>(altValues.Length);
                for (int i = 0; i < altValues.Length; i++)
                {
                    list.Add(ValueAsString(i));
                }
            }
            else
            {
                // The list length follows altLabels, and a null label at index i uses
                // ValueAsString(i), which needs a value at that index.
                list = new List<string>(altLabels.Length);
                for (int i = 0; i < altLabels.Length; i++)
                {
                    list.Add(altLabels[i] != null ? altLabels[i] : ValueAsString(i));
                }
            }
            return list;
        }

        /// <summary>
        /// Return formatted label of value
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public string GetChoiceLabel(IConvertible value)
        {
            if (altValues == null && altLabels == null)
            {
                return null;
            }

            // For numeric values with no exact match this is the range index, so the label of the
            // nearest lower alternative is returned.
            int i = ValueToIndex(value);
            if (i < 0)
            { // not found - but don't throw
                return null;
            }

            if (altLabels == null)
            { // if labels not defined then set value to label
                return ValueAsString(i);
            }

            if (altLabels[i] == null)
            {
                return ValueAsString(i);
            }
            else
            {
                return altLabels[i];
            }
        }

        public virtual void OnSelectionChanged(int selected, int deselected)
        {
            // Listeners run before Value is written, so during the event Value still reads the
            // previous model value.
            OnSelectionEvent?.Invoke(this, selected, deselected);

            // -1 clears the value; with alternatives set, an out-of-range index also writes null.
            if (selected == -1)
            {
                Value = null;
            }
            else
            {
                Value = IndexToValue(selected);
            }
        }

        public virtual IList<int> GetSelected()
        {
            // Null means no data connection, and an empty list means nothing is selected or the
            // value matched no alternative.
            if (modelHandle == null)
            {
                return null;
            }
            IList<int> list = new List<int>();
            if (Value != null)
            {
                int i = ValueToIndex(Value);
                if (i > -1)
                {
                    list.Add(i);
                }
            }
            return list;
        }

        public override string GetValueAsString()
        {
            if (Value == null)
            {
                return "";
            }

            // Can be null when the value has no matching alternative, unlike the empty string
            // returned for a null value.
            return GetChoiceLabel(Value);
        }

        protected virtual IConvertible IndexToValue(int index)
        {
            if (altValues != null)
            {
                if (index >= 0 && index < altValues.Length)
                {
                    return altValues[index];
                }
            }
            else
            {
                // Without alternatives the index is the value, e.g. index 3 gives 3 for INTEGER or
                // 3L for LONG; other types give null.
                MetaDataType type = MetaData != null ? MetaData.DataType : MetaType.NOTYPE;
                if (type == MetaType.INTEGER)
                {
                    return index;
                }

                if (type == MetaType.LONG) { return (long)index; }
            }
            return null;
        }

        protected virtual int ValueToIndex(IConvertible value)
        {
            MetaDataType type = MetaData != null ? MetaData.DataType : MetaType.NOTYPE;
            if (value == null)
            {
                return -1;
            }

            if (altValues != null)
            {   // is there exact match?
                for (int n = 0; n < altValues.Length; n++)
                {
                    // Equals on boxed values is type-sensitive, so int 5 does not match long 5;
                    // for numeric metadata the range search below then handles it.
                    if (altValues[n].Equals(value))
                    {
                        return n;
                    }
                }
                if (type.IsNumeric())
                {   // not found, return range. Assumption is that they are increasing order.
                    // Example: alternatives 0, 10, 20 and value 15: n starts at 2, 20 > 15 moves
                    // it to 1, 10 is not greater, so 1 is returned; any value below the first
                    // alternative stops at 0, never -1.
                    double val = (double)MetaType.DOUBLE.Convert(value);
                    int n = altValues.Length - 1;
                    while (n > 0 && (double)MetaType.DOUBLE.Convert(altValues[n]) > val)
                    {
                        n--;
                    }
                    return n;
                }
            }
            else
            {
                // With no metadata type, the type is inferred from the value, so integer values
                // still map directly to an index.
                if (type == MetaType.NOTYPE)
                {
                    type = MetaType.FindDataType(value);
                }
                if (type.IsInteger())
                {
                    // The value itself is the index, e.g. 4 selects index 4, with no range check
                    // here.
                    return (int)MetaType.INTEGER.Convert(value);
                }
            }
            // Unmatched non-numeric values, and non-integer values without alternatives, give -1.
            return -1;
        }
    }
}
