/*
 * Shows one icon chosen from several by the bound value, with an optional label read from a second
 * data path. GetIcon turns the value into an index, through unit conversion when a meta unit is
 * set, and clamps that index into the icon array.
 */
using System;
using System.Globalization;
using VelriRen.Data;
using VelriRen.Data.Unit;

namespace VelriRen.UI.Model
{

    public class IconItem : DataItem
    {
        protected string labelPath;
        protected String[] iconRes;
        protected string label;
        protected IDataHandle labelHandle;

        public IconItem(string id = null, string dataPath = null, int unit = 0, string labelPath = null) : base(id, dataPath, unit, false)
        {
            this.labelPath = labelPath;
        }


        public override ViewItem CloneDef(ViewItem vi = null)
        {
            IconItem ii;
            if (vi == null)
                ii = new IconItem(Id, DataPath, unit, labelPath);
            else
            {
                ii = (IconItem)vi;
            }
            base.CloneDef(ii);
            // The clone shares the same array reference, so later element changes show in both.
            ii.iconRes = iconRes;
            return ii;
        }

        public override string Label
        {
            get
            {
                // A bound label wins when its node exists; otherwise the label set in code is
                // returned.
                if (labelHandle != null && labelHandle.HasNode)
                    return labelHandle.GetString();
                return label;
            }
            set
            {
                label = value;
            }
        }

        public void SetIcon(String icon)
        {
            iconRes = new String[] { icon };
        }

        public void SetIcons(String[] icons)
        {
            iconRes = icons;
        }

        public override void DataCon(IModelHandle handle, IDataUnitRegistry dur)
        {
            base.DataCon(handle,dur);
            // When the gui unit has id 37 and no meta unit was set, that unit becomes the meta
            // unit and the unit with id 36 becomes the display unit, so GetIcon converts through
            // both.
            if (guiUnit != null && guiUnit.Id == 37 && metaUnit == null)
            {
                metaUnit = guiUnit;
                guiUnit = dur.GetDataUnit(36);
            }
            if(labelPath != null)
                labelHandle = handle.GetHandle(labelPath);
        }

        public String GetIcon()
        {
            if (iconRes == null)
                return null;
            // A single icon, or an item with no bound node, always gives the first entry.
            if (iconRes.Length == 1 || modelHandle == null)
                return iconRes[0];

            int ordinal = 0;

            try
            {
                IConvertible val = modelHandle.GetValue();
                if (val != null && metaUnit != null)
                {
                    double d = metaUnit.ConvertToBase(val);
                    // The converted value is truncated toward zero, e.g. 2.7 gives index 2; a
                    // negative result is caught by the clamp below.
                    ordinal = (int)guiUnit.ConvertFromBase(d);
                }
                else if(val != null)
                {
                    double d = val.ToDouble(CultureInfo.CurrentCulture);
                    // Negative raw values leave the index at 0.
                    if (d >= 0)
                        ordinal = (int)d;
                }

            }
            catch (Exception) { }

            // Read failures leave the index at 0; out-of-range indices clamp, e.g. with three
            // icons an index of 5 gives the third icon.
            if (ordinal < 0)
                return iconRes[0];
            if (ordinal >= iconRes.Length)
                return iconRes[iconRes.Length - 1];
            return iconRes[ordinal];
        }
    }

}
