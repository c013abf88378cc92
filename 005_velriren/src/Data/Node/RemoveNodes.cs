/*
 * Removes the children selected by a path's last step from every node its parent path resolves to.
 * With no path, it hands a null name and predicate to the target's own RemoveNodes. The last
 * step's name and predicate text are read from the path, the predicate is parsed in
 * RemoveChildren, and removal is delegated to each group's RemoveNodes.
 */
using System.Collections.Generic;
using VelriRen.Log;

namespace VelriRen.Data.Node
{
    /// <summary>
    /// Remove child nodes that match the given path.
    /// </summary>
    public class RemoveNodes : ITransaction
    {
        private readonly IGroupNode target;
        private IDataPath remPath;
        private DataNodeType nodeType;
        private bool intern;

        public RemoveNodes(IGroupNode target, IDataPath path, DataNodeType type = DataNodeType.NONE, bool intern = false)
        {
            this.target = target;
            this.remPath = path;
            this.nodeType = type;
            this.intern = intern;
        }

        public TransactionResult Execute(Logger log = null)
        {
            if (remPath == null)
            {
                return RemoveChildren(target, null, null);
            }
            IDataPath parentPath = remPath.GetParentPath();
            // if path is an element of the root node, just remove from root node
            if (parentPath != null)
            {
                IList<IDataNode> nodes = parentPath.GetNodes(target);
                if (nodes.Count == 0)
                {
                    return TransactionResult.NONE;
                }
                // Rewinds to the back so the next name read is the path's final step; e.g. "c" for
                // a path a/b/c whose parent path a/b gave the groups.
                remPath.ResetBack();
                string name = remPath.GetNextName();
                string pred = remPath.GetPredicate();
                TransactionResult result = TransactionResult.NONE;
                foreach (IDataNode node in nodes)
                {
                    if (RemoveChildren(node.GetGroupNode(), name, pred) > TransactionResult.NONE)
                    {
                        // Any parent that reports a change makes the whole result NODE.
                        result = TransactionResult.NODE;
                    }
                }
                return result;
            }
            else
            {
                string name = remPath.GetNextName();
                string pred = remPath.GetPredicate();
                return RemoveChildren(target, name, pred);
            }
        }

        TransactionResult RemoveChildren(IGroupNode group, string name, string pred)
        {
            ExprNode predicate = null;
            if (pred != null)
            {
                // A new parser is built for each call; the predicate text is parsed again for
                // every parent group.
                var exprParser = new ExprParser();
                predicate = exprParser.Parse(pred, null, null);
            }
            group.RemoveNodes(name, predicate, intern);
            // The result follows the group's modified flag, which may already have been set before
            // this removal.
            if (group.IsModified)
            {
                return TransactionResult.NODE;
            }
            return TransactionResult.NONE;
        }
    }
}
