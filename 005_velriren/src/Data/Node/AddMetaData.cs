/*
 * Registers a MetaNode in a metadata tree and applies it to data nodes that already carry its
 * name. Execute takes the target itself, or the nodes the path resolves from it, and for each
 * group with metadata hands the meta to that group's same-named children, remembering the group's
 * GroupMeta as the parent. When the path resolves to nothing, the parent is found by walking the
 * target's meta tree along the path names instead. The meta is put into the parent only if no
 * assignment failed and a parent was found.
 */
using System;
using System.Collections.Generic;
using VelriRen.Log;

namespace VelriRen.Data.Node
{
    public class AddMetaData : ITransaction
    {
        private readonly IGroupNode target;
        private readonly IDataPath targetPath;
        private readonly MetaNode meta;

        public AddMetaData(IGroupNode target, IDataPath path, MetaNode meta)
        {
            if (target == null || target.Meta == null)
                throw new TransactionException("Must have target node with Meta");
            this.target = target;
            this.targetPath = path;
            this.meta = meta;
        }

        public TransactionResult Execute(Logger log = null)
        {
            TransactionResult result = TransactionResult.NONE;
            bool allowed = true;
            MetaGroupNode parentMeta = null;
            IList<IDataNode> nodes;
            if (targetPath == null)
            {
                log?.Info("Add meta data to node $", target.Name);
                nodes = new List<IDataNode>() { target };
            }
            else
            {
                log?.Info("Add meta data on path $", targetPath.ToString());
                nodes = targetPath.GetNodes(target);
            }
            // A null path always yields the target itself, so this count is zero only for a real
            // path, and the else branch can rewind it safely.
            if (nodes.Count > 0)
            {
                foreach(IDataNode node in nodes)
                {
                    IGroupNode group = node.GetGroupNode();
                    if(allowed && group != null && node.Meta != null)
                    {
                        parentMeta = group.GroupMeta;
                        List<IDataNode> existingNodes = new List<IDataNode>();
                        group.GetChildNodes(existingNodes, meta.Name);
                        foreach (IDataNode exist in existingNodes)
                        {
                            try
                            {
                                if (exist.GetGroupNode() == null)
                                    exist.Meta = meta;
                                else
                                    exist.GetGroupNode().SetMeta((MetaGroupNode)meta);
                                // NODE is reported only when an existing data node took the meta;
                                // adding it to the meta tree alone still returns NONE.
                                result = TransactionResult.NODE;
                            }
                            catch (Exception e) when (e is DataRestrictionException || e is InvalidCastException)
                            {
                                // A group child handed item meta fails the cast; a conflicting
                                // structure throws DataRestrictionException. Either way allowed
                                // stays false, later nodes are skipped and PutNode is never
                                // reached.
                                allowed = false;
                                break;
                            }
                        }
                    }
                }
            }
            else
            {
                parentMeta = target.GroupMeta;
                targetPath.ResetFront();
                // The walk stops early on a missing name or on an item node, since the as-cast
                // then gives null.
                while (targetPath.MoreLeft() && parentMeta != null)
                {
                    MetaNode next = parentMeta.GetNode(targetPath.GetNextName());
                    parentMeta = next as MetaGroupNode;
                }
            }
            
            if(!allowed)
                log?.Error("Couldn't add MetaNode - incompatible", null);
            else if (parentMeta == null)
                log?.Error("Couldn't add MetaNode - No parent MetaNode found", null);
            else
                parentMeta.PutNode(meta);

            return result;
        }
    }
}
