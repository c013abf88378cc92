/*
 * Renames matching children by replacing them with renamed clones. Execute parses the optional
 * predicate, collects the matches, removes them with the same name and predicate, and adds clones
 * built by NodeFactory under the new name.
 */
using System;
using System.Collections.Generic;
using VelriRen.Log;

namespace VelriRen.Data.Node
{
    public class ChangeNodeName : NodeFactory, ITransaction
    {
        private readonly IGroupNode target;
        private readonly String nodeName;
        private readonly String predicate;
        private readonly String newName;
        private bool intern;

        public ChangeNodeName(IGroupNode target, String nodeName, String predicate, String newName)
        {
            this.target = target;
            this.nodeName = nodeName;
            this.predicate = predicate;
            this.newName = newName;
        }

        public TransactionResult Execute(Logger log = null)
        {
            ExprNode pred = null;
            if (predicate != null)
            {
                ExprParser p = new ExprParser();
                pred = p.Parse(predicate);
            }
            IList<IDataNode> result = new List<IDataNode>();
            target.GetChildNodes(result, nodeName, pred);
            if(result.Count > 0)
            {
                // Only the first match is checked, so a later match with metadata is not caught
                // here.
                if (result[0].Meta != null) //first item decides meta status
                    throw new DataRestrictionException("Can't change name of node which has MetaNode");
                // Re-adding goes through Add, which appends, so renamed nodes end up after all
                // other children.
                target.RemoveNodes(nodeName, pred, intern);
                foreach(IDataNode old in result)
                {
                    if(old.GetGroupNode() != null)
                        target.AddNode(CloneGroup(old.GetGroupNode(), newName));
                    else
                        target.AddNode(CloneValue(old.GetValueNode(), newName));
                }
                return TransactionResult.NODE;
            }
            return TransactionResult.NONE;
        }
    }
}
