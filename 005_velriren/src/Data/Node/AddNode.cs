/*
 * Wraps one child insertion as a transaction: Execute passes the node, the intern flag and the
 * unknown-node policy to the target group's AddNode and reports NODE.
 */
using VelriRen.Log;

namespace VelriRen.Data.Node
{
    public class AddNode : ITransaction
    {
        private readonly IGroupNode target;
        private readonly IDataNode newNode;
        private bool intern;
        private int unknownPolicy;

        public AddNode(IGroupNode target, IDataNode newNode, int unknownPolicy = 0)
        {
            this.target = target;
            this.newNode = newNode;
            this.unknownPolicy = unknownPolicy;
        }

        public TransactionResult Execute(Logger log = null)
        {
            target.AddNode(newNode, this.intern, unknownPolicy);
            return TransactionResult.NODE;
        }
    }
}
