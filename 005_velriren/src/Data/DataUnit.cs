using System;
using System.Globalization;
using System.Text;
using VelriRen.Log;
using VelriRen.Util;

namespace VelriRen.Data
{
    // Thinking about the display value of data based on unit definitions.
    // Going to do this at display time, rather than base value on data. I fear
    // this is not general enough (many display "centralized" assuming a read only)
    // and thus we will end up with too much reftrasct as we build better UI
    public abstract class DataUnit
    {
        public static readonly string VALUE_UNDEFINED = "-";
        /// <summary>
        /// Shared by every DataUnit and subclass; AddTwoDigits appends to it, so a Format run must
        /// read its text before another Format writes to it.
        /// </summary>
        protected static StringBuilder sb = new StringBuilder();
        
        public readonly int Id;
        public readonly int Category;

        // Comes in number, goes out number (of base unit).
        public abstract double ConvertFromBase(IConvertible value);
        public abstract double ConvertToBase(IConvertible value);
        public abstract string Format(IConvertible value, int digits = -1);

        // Add two digits from 00 to 99
        protected static void AddTwoDigits(int i)
        {
            // Only the last two digits are kept, and a single digit gets a leading zero: 123 gives
            // "23", 7 gives "07".
            if (i > 99)
            {
                i = i % 100;
            }
            if (i < 10)
            {
                sb.Append('0');
            }
            sb.Append(i);
        }

        protected static double ToNumber(IConvertible value)
        {
            // Null maps to NaN rather than throwing. Strings convert with the current culture,
            // unlike the invariant-culture getters on DataValueNode.
            if (value == null)
            {
                return double.NaN;
            }
            return value.ToDouble(CultureInfo.CurrentCulture);

        }

        public DataUnit(int id, int category)
        {
            Id = id;
            Category = category;
        }


    }
}
