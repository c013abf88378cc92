/*
 * Treats a value as a byte of status flags. ConvertToBase hands the byte to
 * ServiceStatus.StatusCatFromFlags, and Format writes up to digits bits, lowest bit first.
 */
using System;
using VelriRen.Util;

namespace VelriRen.Data.Unit
{
    public class FlagsByteUnit : DataUnit
    {

        public FlagsByteUnit() : base(DataUnitManager.UNIT_STATUS_BYTEFLAGS, 0)
        {
        }

        public override double ConvertFromBase(IConvertible value)
        {
            return ToNumber(value);
        }

        public override double ConvertToBase(IConvertible value)
        {
            return ServiceStatus.StatusCatFromFlags((byte)ToNumber(value));
        }

        /// <summary>
        /// For value 5 and the default eight digits, the bits are written from mask 1 upward,
        /// giving "10100000".
        /// </summary>
        public override string Format(IConvertible value, int digits = 8)
        {
            sb.Clear();
            byte v = (byte)ToNumber(value);
            byte mask = 1;
            for (int i = 1; mask <= 255 && i <= digits; mask *= 2, i++)
            {
                if ((v & mask) > 0)
                    sb.Append('1');
                else
                    sb.Append('0');
                    
            }
            return sb.ToString();
        }
    }
}
