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
        private bool internl;

        public UpdateValueNode(IValueNode target, IConvertible value, bool internl = false)
        {
            this.target = target;
            this.value = value;
            this.internl = internl;
        }

        public TransactionResult Execute(Logger log = null)
        {
            target.SetValue(value, internl);
            if (target.IsModified)
            {
                return TransactionResult.VALUE;
            }
            return TransactionResult.NONE;
        }
    }
}
