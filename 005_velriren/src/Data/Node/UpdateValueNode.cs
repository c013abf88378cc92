/*
 * Writes a new value into one value node and reports VALUE when the node's modified flag is set
 * afterward, otherwise NONE.
 */
using System;
using VelriRen.Log;

namespace VelriRen.Data.Node
{
    /// <summary>
    /// A transaction updates the target value node to the new value.
    /// </summary>
    public class UpdateValueNode : ITransaction
    {
        private readonly IValueNode target;
        private readonly IConvertible value;
        private bool intern;

        public UpdateValueNode(IValueNode target, IConvertible value, bool intern = false)
        {
            this.target = target;
            this.value = value;
            this.intern = intern;
        }

        public TransactionResult Execute(Logger log = null)
        {
            target.SetValue(value, intern);
            // The flag may have been set before this write, in which case VALUE is reported even
            // for an unchanged value.
            if (target.IsModified)
            {
                return TransactionResult.VALUE;
            }
            return TransactionResult.NONE;
        }
    }
}
