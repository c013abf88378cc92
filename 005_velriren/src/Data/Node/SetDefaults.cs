/*
 * Resets a node to what its meta describes. For a group, ResetGroup first fixes child counts
 * against each meta entry. It creates missing required or defaulted children through the inherited
 * NodeFactory helpers and removes optional ones. It then walks the children in reverse, deleting
 * any without meta, recursing into groups and clearing values to their defaults.
 */
using VelriRen.Log;

namespace VelriRen.Data.Node
{
    /// <summary>
    /// A transaction that resets the target node to the defaults
    /// of its meta data.
    /// </summary>
    public class SetDefaults : NodeFactory, ITransaction
    {
        private readonly IDataNode target;

        /// <summary>
        /// Constructor from target node to reset.
        /// </summary>
        public SetDefaults(IDataNode target)
        {
            this.target = target;
        }

        public TransactionResult Execute(Logger log = null)
        {
            IGroupNode groupTarget = target.GetGroupNode();
            if (groupTarget != null)
            {
                return ResetGroup(groupTarget);
            }
            else
            {
                // A value node is reset by its own Clear; the result is reported as a value change
                // whatever Clear did.
                target.Clear();
                return TransactionResult.VALUE;
            }
        }

        /// <summary>
        /// Ensure the group matches the meta data in the node
        /// </summary>
        public TransactionResult ResetGroup(IGroupNode node)
        {
            if (node.Meta == null)
            {
                // without meta, the group is simply cleared
                node.Clear();
            }
            else
            {
                // check child counts for required children.
                foreach (MetaNode child in node.GroupMeta)
                {
                    int count = node.GetChildCount(child.Name);
                    if (count > 1)
                    {
                        // Repeated children are dropped entirely and rebuilt below; e.g. two
                        // "port" entries with default 80 become one "port" holding 80.
                        node.RemoveNodes(child.Name, null, true);
                        count = 0;
                    }
                    if (child is MetaGroupNode)
                    {
                        if (child.IsRequired() && count == 0)
                        {
                            CreateGroupChild(node, (MetaGroupNode)child);
                            node.IsModified = true;
                        }
                        else if (child.IsRequired() == false && count == 1)
                        {
                            // An optional group that exists exactly once is removed; one with
                            // several was already removed above.
                            node.RemoveNodes(child.Name, null, true);
                        }
                    }
                    else
                    {
                        MetaItemNode itemMeta = (MetaItemNode)child;
                        bool hasDefault = itemMeta.DefaultValues != null;
                        if (count == 0 && (child.IsRequired() || hasDefault))
                        {
                            CreateValueChild(node, itemMeta);
                            node.IsModified = true;
                        }
                        else if (count > 0 && child.IsRequired() == false && hasDefault == false)
                        {
                            // Optional items are kept when they have defaults, so they are reset
                            // instead of removed.
                            node.RemoveNodes(child.Name, null, true);
                        }
                    }
                }
                // reset children to default values,
                // unknown children are deleted...
                for (int i = node.ChildCount - 1; i >= 0; i--)
                {
                    IDataNode child = node.Get(i);
                    if (child.Meta == null)
                    {
                        node.RemoveAt(i);
                        node.IsModified = true;
                    }
                    else if (child.GetGroupNode() != null)
                    {
                        ResetGroup(child.GetGroupNode());
                    }
                    else
                    {
                        child.Clear();
                    }
                }
            }
            // Always reports a structural change, even when nothing was added or removed.
            return TransactionResult.NODE;
        }
    }
}
