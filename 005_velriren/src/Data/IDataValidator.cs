using System;

namespace VelriRen.Data
{
    /// <summary>
    /// Validates a value against some constraints
    /// </summary>
    public interface IDataValidator
    {
        /// <summary>
        /// Takes an untyped Object, so any value, including null, can be passed.
        /// </summary>
        bool IsValid(Object value);
    }
}
