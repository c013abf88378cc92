using System;
using System.Collections.Generic;
using VelriRen.Log;

namespace VelriRen.Data.Node
{
    /// <summary>
    /// Removes the meta data of named children of a target node.
    /// </summary>
    public class RemoveMetaData : ITransaction
    {
        /// <summary>
        /// Removes meta data for the named children. The constructor requires a target that has
        /// Meta.
        /// </summary>
        private readonly IGroupNode target;
        private readonly IDataPath targetPath;
        private readonly string name;

        /// <summary>
        /// Constructor from target node to remove meta data from, and name
        /// of child to apply meta to. Use <c>ITransaction.DataMgr.RemoveMetaData</c>
        /// for recursive version of this transaction.
        /// <param name="target">The target node to remove meta data from</param>
        /// <param name="path">A DataPath expression to evaluate from target node.</param>
        /// <param name="name">The String name of member to set or change meta on</param>
        /// <see cref="DataMgr.RemoveMetaData(IGroupNode, DataPath, string)" />
        /// </summary>
        public RemoveMetaData(IGroupNode target, IDataPath path, string name)
        {
            if (target == null || target.Meta == null)
            {
                throw new TransactionException("Must have target node with Meta");
            }
            this.target = target;
            this.targetPath = path;
            this.name = name;
        }

        /// <summary>
        /// Always returns NONE. Failure to find the parent meta is logged, not thrown.
        /// </summary>
        public TransactionResult Execute(Logger log = null)
        {
            log?.Info("Remove meta data from path $", targetPath?.ToString());
            MetaGroupNode metaGroup = null;
            IList<IDataNode> matches;
            // First, if path is null, then remove the meta from all child nodes
            if (targetPath == null)
            {
                log?.Info("Remove meta data from node $", target.Name);
                // With no path, the target itself is the only match. That means the else branch
                // below is reached only when a path exists.
                matches = new List<IDataNode>() { target };
            }
            // Second, remove the node's meta that is at the end of the path
            else
            {
                log?.Info("Remove meta data from path $", targetPath.ToString());
                matches = targetPath.GetNodes(target);
            }
            // third, if we didn't find any matching nodes, then find the parent MetaNode
            // along the path and remove the named MetaNode from it.
            if (matches.Count > 0)
            {
                List<IDataNode> childNodes = new List<IDataNode>();
                IGroupNode current;
                foreach (IDataNode node in matches)
                {
                    current = node.GetGroupNode();
                    // Only matched groups that have meta are processed. Value children lose their
                    // Meta, while group children have their meta reset through SetMeta.
                    if (current != null && node.Meta != null)
                    {
                        // metaGroup ends up as the GroupMeta of the last processed match, and the
                        // named entry is removed only from that one.
                        metaGroup = current.GroupMeta;
                        childNodes.Clear();
                        current.GetChildNodes(childNodes, name);
                        foreach (IDataNode child in childNodes)
                        {
                            if (child.GetGroupNode() == null)
                            {
                                child.Meta = null;
                            }
                            else
                            {
                                child.GetGroupNode().SetMeta(null);
                            }
                        }
                    }
                }
            }
            else
            {
                // No node matched, so the meta tree is walked along the path names instead. Any
                // name that is not a group meta stops the walk with null.
                metaGroup = target.GroupMeta;
                targetPath.ResetFront();
                while (targetPath.MoreLeft() && metaGroup != null)
                {
                    MetaNode node = metaGroup.GetNode(targetPath.GetNextName());
                    if (node != null && node is MetaGroupNode)
                    {
                        metaGroup = (MetaGroupNode)node;
                    }
                    else
                    {
                        metaGroup = null;
                    }
                }
            }
            if (metaGroup == null)
            {
                log?.Error("Couldn't remove MetaNode - No parent MetaNode found");
            }
            else
            {
                metaGroup.RemoveNode(name);
            }
            return TransactionResult.NONE;
        }
    }
}
