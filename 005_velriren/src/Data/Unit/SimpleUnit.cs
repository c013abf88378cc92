/*
 * Converts linearly between a base unit and this unit, with value*a + b going out of the base and
 * (value - b)/a going back. Format writes the bare number, or VALUE_UNDEFINED for NaN.
 */
using System;

namespace VelriRen.Data.Unit
{
    public class SimpleUnit : DataUnit
    {
        protected readonly String postfix;
        protected readonly double a;
        protected readonly double b;

        public SimpleUnit(int id, int category, String label, double a, double b = 0)
            :base(id, category)
        {
            postfix = label;
            this.a = a;
            this.b = b;
        }

        public override double ConvertFromBase(IConvertible value)
        {
            return ToNumber(value) * a + b;
        }

        /// <summary>
        /// Inverts ConvertFromBase: 212 °F with a = 1.8 and b = 32 gives (212 - 32) / 1.8 = 100.
        /// </summary>
        public override double ConvertToBase(IConvertible value)
        {
            return (ToNumber(value) - b) / a;
        }

        public override String Format(IConvertible value, int digits = -1)
        {
            double v = ToNumber(value);
            if (double.IsNaN(v))
                return VALUE_UNDEFINED;
            // double.ToString follows the current culture, so the decimal separator can differ
            // between machines.
            return v.ToString();
        }
    }
}
