using System;

namespace VelriRen.Data
{
    // The most basic exception for a data node.
    // item (pars name) is not defined, type is bad, value is overflow, value is null, division by zero
    public class DataNotFoundException : Exception
    {
        public const int REASON_MISSING = 0;
        public const int REASON_TYPE = 1;
        public const int REASON_OVERFLOW = 2;
        public const int REASON_NULL = 3;

        public string ItemName { get; }
        public int Reason { get; }

        public DataNotFoundException(string message)
            : base(message)
        {
            ItemName = null;
            // -1 means no reason was given and lies outside the REASON_ codes 0 to 3.
            Reason = -1;
        }
        
        public DataNotFoundException(string message, Exception ex)
            : base(message, ex)
        {
            ItemName = null;
            Reason = -1;
        }
        
        /// <summary>
        /// No message is passed, so the base Exception supplies its default message.
        /// </summary>
        public DataNotFoundException(string itemName, int reason)
        {
            ItemName = itemName;
            Reason = reason;
        }
        
        public DataNotFoundException(string message, string itemName, int reason)
            : base(message)
        {
            ItemName = itemName;
            Reason = reason;
        }
    }
}
