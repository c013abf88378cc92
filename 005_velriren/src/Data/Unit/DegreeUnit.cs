/*
 * Treats angle values as decimal degrees: both conversions return the number unchanged, and Format
 * writes it as degrees, minutes, seconds and hundredths of a second. A negative value is written
 * by its magnitude, followed by the negative label when one is set. The two labels let one class
 * serve plain angles, latitudes and longitudes.
 */
using System;

namespace VelriRen.Data.Unit
{
    public class DegreeUnit : DataUnit
    {
        private readonly string posLabel;
        private readonly string negLabel;

        public DegreeUnit(int id, int category, string positive = null, string negative = null) : base(id, category)
        {
            posLabel = positive;
            negLabel = negative;
        }

        public override double ConvertFromBase(IConvertible value)
        {
            return ToNumber(value);
        }

        public override double ConvertToBase(IConvertible value)
        {
            return ToNumber(value);
        }

        /// <summary>
        /// Each step keeps the fractional remainder and scales it. For -45.25, the sign is dropped
        /// and 45 degrees are written, then 0.25 × 60 = 15 minutes, then 0 seconds and 0
        /// hundredths, and the negative label is appended if set.
        /// </summary>
        public override String Format(IConvertible value, int digits = -1)
        {
            
            double val = ToNumber(value);
            bool pos = true;
            if (val < 0)
            {
                val *= -1;
                pos = false;
            }
            int deg = (int)val;
            sb.Clear();
            sb.Append(deg).Append('°');
            val = (val - deg) * 60.0;
            deg = (int)val;
            AddTwoDigits(deg);
            sb.Append('\'');
            val = (val - deg) * 60.0;
            deg = (int)val;
            AddTwoDigits(deg);
            // Hundredths of a second follow the dot, taken from the remaining fraction times 100
            // and cut off rather than rounded.
            sb.Append('.');
            val = (val - deg) * 100;
            deg = (int)val;
            AddTwoDigits(deg);
            sb.Append('"');
            if (pos && posLabel != null)
                sb.Append(posLabel);
            else if (!pos && negLabel != null)
                sb.Append(negLabel);
            return sb.ToString();
        }
    }
}
