/*
 * Lets one unit slot switch among several units of a category. Every conversion and Format call is
 * forwarded to the currently selected entry, which starts at the first element; the id of this
 * object equals the category passed in.
 */
using System;

namespace VelriRen.Data.Unit
{
    public class VariableUnit : DataUnit
    {
        private int currentIndex;
        private DataUnit[] units;

        public VariableUnit(int category, DataUnit[] units)
            : base(category, category)
        {
            this.units = units;
            currentIndex = 0;
        }

        /// <summary>
        /// Selects the first entry with that id. An id not found leaves the current selection
        /// unchanged.
        /// </summary>
        public void SetUnit(int unit)
        {
            for(int i=0; i < units.Length; i++)
            {
                if (units[i].Id == unit)
                {
                    currentIndex = i;
                    return;
                }
            }
        }

        public override double ConvertFromBase(IConvertible value)
        {
            return units[currentIndex].ConvertFromBase(value);
        }

        public override double ConvertToBase(IConvertible value)
        {
            return units[currentIndex].ConvertToBase(value);
        }

        public override string Format(IConvertible value, int digits = -1)
        {
            return units[currentIndex].Format(value, digits);
        }
    }
}
