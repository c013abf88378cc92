/*
 * Writes one value or a list of values at a data path inside a target group, creating missing
 * nodes along the way. Execute either resolves a multi-step path through SetPathImpl, starting
 * from the target or a root ancestor, or treats the whole path text as one child name. SetPathImpl
 * consumes the path step by step, finding or creating nodes with GetOrCreateNodes and recursing
 * into each match with its own copy of the path. At the last step it hands off to SetValueImpl for
 * a single value or SetValuesImpl for a list.
 */
using System;
using System.Collections.Generic;

using VelriRen.Log;

namespace VelriRen.Data.Node
{
    /// <summary>
    /// A transaction that sets the value at the path, extending the path if necessary.
    /// If a node at the path has children, only one ValueNode can be at that path.
    /// </summary>
    public class SetValuePath : ITransaction
    {
        private readonly IGroupNode target;
        private readonly IDataPath targetPath;
        private readonly IConvertible value;
        private readonly IList<IConvertible> values;
        /// <summary>
        /// Neither constructor sets this, so writes run with intern false.
        /// </summary>
        private bool intern;
        /// <summary>
        /// Created on the first predicate and reused for later steps and recursive calls.
        /// </summary>
        private ExprParser parser;

        /// <summary>
        /// Sets the stored value for the node at the path.
        /// <param name="target">The target node to add value to as Path</param>
        /// <param name="path">A PathNode to set value at</param>
        /// <param name="value">The new value at the path</param>
        /// </summary>
        public SetValuePath(IGroupNode target, IDataPath path, IConvertible value)
        {
            this.target = target;
            this.targetPath = path;
            this.value = value;
            // A null list is what selects the single-value path in Execute and SetPathImpl.
            this.values = null;
        }

        /// <summary>
        /// Sets the stored value for the node at the path.
        /// <param name="target">The target node to add value to as Path</param>
        /// <param name="path">A PathNode to set value at</param>
        /// <param name="values">The list of replacement values at the path</param>
        /// </summary>
        public SetValuePath(IGroupNode target, IDataPath path, IList<IConvertible> values)
        {
            this.target = target;
            this.targetPath = path;
            this.value = null;
            this.values = values;
        }

        public TransactionResult Execute(Logger log = null)
        {
            if ((targetPath.Flags & PathFlags.IsPath) != 0)
            {
                IGroupNode node = target;
                // Start the path with the root instance
                if ((targetPath.Flags & PathFlags.Root) != 0)
                {
                    // Without the Instance flag, the climb stops at the first ancestor whose meta
                    // marks it as an instance; with it, the climb continues to the topmost parent.
                    bool instance = (targetPath.Flags & PathFlags.Instance) == 0;
                    while (node.Parent != null)
                    {
                        if (instance && node.Meta != null &&
                            node.Meta.Cardinality == MetaNode.CARD_INSTANCE)
                        {
                            break;
                        }
                        node = node.Parent;
                    }
                }
                return SetPathImpl(node, targetPath);
            }
            else
            {
                if (values != null)
                {
                    // A path without the IsPath flag is taken as one child name, with no
                    // predicate.
                    return SetValuesImpl(target, targetPath.ToString());
                }
                else
                {
                    return SetValueImpl(target, targetPath.ToString(), null);
                }
            }
        }

        TransactionResult SetValueImpl(IGroupNode target, string name, ExprNode pred)
        {
            IList<IDataNode> matchingEntries = new List<IDataNode>();
            target.GetChildNodes(matchingEntries, name, pred);
            if (matchingEntries.Count == 0)
            {
                // A new node is added only when no predicate was given, since a fresh node could
                // not be known to satisfy it; a filtered miss changes nothing.
                if (pred == null)
                {
                    target.AddNode(new DataValueNode(name, value), intern);
                    return TransactionResult.NODE;
                }
                else
                {
                    return TransactionResult.NONE;
                }
            }
            else if (matchingEntries.Count == 1)
            {
                IValueNode existing = matchingEntries[0].GetValueNode();
                if (existing != null)
                {
                    existing.SetValue(value, intern);
                    // The result depends on the node's flag after the write; for property nodes
                    // any successful write sets it.
                    if (existing.IsModified)
                    {
                        return TransactionResult.VALUE;
                    }
                    return TransactionResult.NONE;
                }
                else
                {
                    throw new DataRestrictionException("Attempt to set value in group node");
                }
            }
            else
            {
                // remove all the children, just have one node when done.
                foreach (IDataNode pd in matchingEntries)
                {
                    if (pd.GetGroupNode() != null)
                    {
                        throw new DataRestrictionException("Attempt to set value in group node");
                    }
                }
                // Removes every child with this name, not only those the predicate matched, then
                // adds one value node; e.g. three "tag" values collapse to one.
                target.RemoveNodes(name, null, intern);
                target.AddNode(new DataValueNode(name, value), intern);
                return TransactionResult.NODE;
            }
        }

        TransactionResult SetValuesImpl(IGroupNode target, string name)
        {
            MetaNode infoNode = null;
            if (target.GroupMeta != null)
            {
                MetaGroupNode parentMeta = target.GroupMeta;
                // A read-only parent group blocks list writes unless the write is internal.
                if (parentMeta.ReadOnly && !intern)
                {
                    throw new DataRestrictionException("Attempt to modify read-only DataNode");
                }
                infoNode = parentMeta.GetNode(name);
            }
            IList<IDataNode> matchingEntries = new List<IDataNode>();
            target.GetChildNodes(matchingEntries, name);
            foreach (IDataNode itm in matchingEntries)
            {
                if (itm.GetGroupNode() != null)
                {
                    throw new DataRestrictionException("Attempt to set value in group node");
                }
            }
            if (infoNode != null)
            {
                // A list can only replace an entry declared multiple and of item type; any other
                // declared entry is rejected.
                if (infoNode.IsMultiple() && (infoNode is MetaItemNode))
                {
                    if (infoNode.ReadOnly && !intern)
                    {
                        throw new DataRestrictionException("Attempt to modify read-only DataNode");
                    }
                    MetaItemNode itemMeta = (MetaItemNode)infoNode;
                    if (itemMeta.DataType != MetaType.NOTYPE)
                    {
                        foreach (IConvertible v in values)
                        {
                            if (v != null)
                            {
                                // Null values pass; others must have the exact TypeCode of the
                                // meta type, so e.g. an Int64 value for an Int32 entry is refused.
                                // NOTYPE skips this check.
                                if (itemMeta.DataType.Code != v.GetTypeCode())
                                {
                                    throw new DataRestrictionException("Data type is incompatible");
                                }
                            }
                        }
                    }
                }
                else
                {
                    throw new DataRestrictionException("Incompatible meta data");
                }
            }
            // Equal counts are written in place by position, so the existing nodes are kept.
            if (matchingEntries.Count == values.Count)
            {
                bool valuesModified = false;
                for (int i = 0; i < matchingEntries.Count; i++)
                {
                    IValueNode itm = matchingEntries[i].GetValueNode();
                    itm.SetValue(values[i], intern);
                    if (itm.IsModified)
                    {
                        valuesModified = true;
                    }
                }
                if (!valuesModified)
                {
                    return TransactionResult.NONE;
                }
                return TransactionResult.VALUE;
            }
            else
            {
                // remove all the children, and add new values when done.
                // count of the set does not match count of children
                target.RemoveNodes(name, null, true);
                // Counts differ, e.g. two existing and three new: all are removed with intern true
                // and three nodes are added in list order.
                foreach (IConvertible val in values)
                {
                    target.AddNode(new DataValueNode(name, val), intern);
                }
                if (!target.IsModified)
                {
                    return TransactionResult.NONE;
                }
                return TransactionResult.NODE;
            }
        }

        /// <param name="target">The target node to recursively set values from.</param>
        /// <param name="path">The DataPath to apply to this node, Path is modified.</param>
        TransactionResult SetPathImpl(IGroupNode target, IDataPath path)
        {
            // Reading the name advances the path, which is why recursive calls get a cloned path.
            string name = path.GetNextName();
            string pred = path.GetPredicate();
            ExprNode predicate = null;
            if (pred != null)
            {
                if (this.parser == null)
                {
                    this.parser = new ExprParser();
                }
                predicate = this.parser.Parse(pred, null, null);
            }
            // At the last step with neither a value nor a list, execution falls through to find or
            // create the node without writing a value.
            if (path.MoreLeft() == false)
            {
                if (values != null)
                {
                    return SetValuesImpl(target, name);
                }
                else if (value != null)
                {
                    return SetValueImpl(target, name, predicate);
                }
            }
            // The group flag is true for intermediate steps, so missing nodes along the path are
            // created as groups, and false for the final node.
            IList<IDataNode> children = target.GetOrCreateNodes(name, predicate, path.MoreLeft(), intern);
            if (children.Count == 0)
            {
                return TransactionResult.NONE;
            }
            else if (path.MoreLeft() == false)
            {
                // Reached only when neither a value nor a list was given, so the final nodes exist
                // but hold no new value.
                return TransactionResult.NODE;
            }
            else
            {
                TransactionResult result = TransactionResult.NONE;
                foreach (IDataNode child in children)
                {
                    IGroupNode grpNode = child.GetGroupNode();
                    if (grpNode == null)
                    {
                        throw new DataRestrictionException("Attempt to set group in value node");
                    }
                    // Each child gets its own copy of the remaining steps; sharing one path would
                    // let the first branch consume the steps its siblings still need. The largest
                    // child result is returned.
                    TransactionResult childResult = SetPathImpl(grpNode, path.ClonePath());
                    if (childResult > result)
                    {
                        result = childResult;
                    }
                }
                return result;
            }
        }
    }
}
