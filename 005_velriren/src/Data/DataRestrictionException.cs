using System;

namespace VelriRen.Data
{
    // For validations of individual items
    public class DataRestrictionException : Exception
    {
        /// <summary>
        /// Carries only a message, with no item name or reason code.
        /// </summary>
        public DataRestrictionException(string message)
            : base(message)
        {
        }

    }
}
