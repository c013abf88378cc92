/*
 * Builds DataNode trees from meta data and copies existing trees. CreateData walks a group's meta
 * entries and adds missing children through two helpers. CreateGroupChild recurses back into
 * CreateData, and CreateValueChild seeds values from meta defaults. CloneNode dispatches to
 * CloneGroup or CloneValue. The three flag properties steer both paths and are shared by
 * subclasses such as the merge and reset transactions.
 */
using System.Collections.Generic;

namespace VelriRen.Data.Node
{
    /// <summary>
    /// Utility methods for creating DataNode implementations. And cloning nodes.
    /// </summary>
    public class NodeFactory
    {
        /// <summary>
        /// When true, CreateData builds every meta entry, not just required ones or ones with
        /// defaults.
        /// </summary>
        public bool CreateAll { get; set; }
        /// <summary>
        /// Makes CloneGroup copy only modified children; unmodified ones are left out of the copy.
        /// </summary>
        public bool CloneModifiedOnly { get; set; }
        /// <summary>
        /// Copies meta onto clones; when false, clones carry only names and values.
        /// </summary>
        public bool CloneKeepMeta { get; set; }

        public NodeFactory()
        {
        }

        protected void CreateData(IGroupNode node)
        {
            foreach (MetaNode meta in node.GroupMeta)
            {
                if (meta is MetaGroupNode groupMeta)
                {
                    // Group children are only built when none of that name exists yet; value
                    // children below are added without such a count check.
                    if ((meta.IsRequired() || CreateAll) && node.GetChildCount(meta.Name) == 0)
                    {
                        CreateGroupChild(node, groupMeta);
                    }
                }
                else
                {
                    MetaItemNode itemMeta = (MetaItemNode)meta;
                    if (meta.IsRequired() || itemMeta.DefaultValues != null ||
                        CreateAll)
                    {
                        CreateValueChild(node, itemMeta);
                    }
                }
            }
        }

        /// <summary>
        /// Create a new child group. Recursively call CreateData
        /// to build out the whole group, or reset defaults.
        /// </summary>
        protected void CreateGroupChild(IGroupNode node, MetaGroupNode metaGroup)
        {
            // The child is filled before it is attached, so the parent only gains a fully built
            // group.
            IGroupNode child = new DataGroupNode(metaGroup);
            CreateData(child);
            node.Add(child);
        }

        protected void CreateValueChild(IGroupNode node, MetaItemNode metaItem)
        {
            if (metaItem.DefaultValues != null)
            {
                // Only a multiple entry with two or more defaults produces one node per default.
                // E.g. defaults {1,2,3} on a multiple item add three nodes, while a single-valued
                // item with the same defaults gets one node holding 1. An empty defaults array
                // makes the index below throw.
                if (metaItem.IsMultiple() && metaItem.DefaultValues.Length > 1)
                {
                    foreach (System.IConvertible defVal in metaItem.DefaultValues)
                    {
                        node.Add(new DataValueNode(metaItem, defVal));
                    }
                }
                else
                {
                    node.Add(new DataValueNode(metaItem, metaItem.DefaultValues[0]));
                }
            }
            else
            {
                // No defaults still yields a node, holding null, so required entries are present.
                node.Add(new DataValueNode(metaItem, null));
            }
        }

        protected IValueNode CloneValue(IValueNode node, string newName)
        {
            DataValueNode child = new DataValueNode(newName, node.Value);
            if (CloneKeepMeta)
            {
                child.ValueMeta = node.ValueMeta;
            }
            return child;
        }

        /// <summary>
        /// Clone a Group (with its children), renaming to <code>newName</code>. If CloneModifiedOnly is true,
        /// only clone modified nodes.
        /// </summary>
        protected IDataNode CloneGroup(IGroupNode node, string newName)
        {
            // The copy starts without meta, which is attached at the end only when CloneKeepMeta
            // is set.
            DataGroupNode child = new DataGroupNode(newName, null);
            if (!CloneModifiedOnly)
            {
                foreach (IDataNode chld in node)
                {
                    // Any child that is not a value node is treated as a group.
                    if (chld.GetValueNode() != null)
                    {
                        child.Add(CloneValue(chld.GetValueNode(), chld.Name));
                    }
                    else
                    {
                        child.Add(CloneGroup(chld.GetGroupNode(), chld.Name));
                    }
                }
            }
            else
            {
                ISet<string> nodesDone = new HashSet<string>();
                IList<IDataNode> dupes = new List<IDataNode>();
                MetaGroupNode groupMeta = node.GroupMeta;
                foreach (IDataNode chld in node)
                {
                    if (!nodesDone.Contains(chld.Name))
                    {
                        MetaNode cMeta = groupMeta == null ? null : groupMeta.GetNode(chld.Name);
                        dupes.Clear();
                        // Collects every sibling with this name so repeated entries are judged
                        // together.
                        node.GetChildNodes(dupes, chld.Name, null);
                        // Repeated names or a multiple meta entry are cloned as a unit: if any one
                        // is modified, all are copied. E.g. children a, a, b with only the second
                        // a modified copy both a nodes and skip b.
                        if (dupes.Count > 1 || (cMeta != null && cMeta.IsMultiple()))
                        {
                            // If any one of these is modified, clone them all
                            bool cloneAll = false;
                            foreach (IDataNode dupe in dupes)
                            {
                                if (dupe.IsModified)
                                {
                                    cloneAll = true;
                                }
                            }
                            if (cloneAll)
                            {
                                foreach (IDataNode dupe in dupes)
                                {
                                    if (dupe.GetValueNode() != null)
                                    {
                                        child.Add(CloneValue(dupe.GetValueNode(), dupe.Name));
                                    }
                                    else
                                    {
                                        child.Add(CloneGroup(dupe.GetGroupNode(), dupe.Name));
                                    }
                                }
                            }
                            // Marks the name so later siblings with it are not reconsidered; a
                            // single child needs no mark since its name does not recur.
                            nodesDone.Add(chld.Name);
                        }
                        else if (chld.IsModified)
                        {
                            if (chld.GetValueNode() != null)
                            {
                                child.Add(CloneValue(chld.GetValueNode(), chld.Name));
                            }
                            else
                            {
                                // The recursive call keeps CloneModifiedOnly, so unmodified
                                // children inside a modified group are dropped too.
                                child.Add(CloneGroup(chld.GetGroupNode(), chld.Name));
                            }
                        }
                    }
                }
            }
            if (CloneKeepMeta)
            {
                child.Meta = node.Meta;
            }
            return child;
        }

        protected IDataNode CloneNode(IDataNode node)
        {
            // A node with no group view is assumed to have a value view.
            if (node.GetGroupNode() != null)
            {
                return CloneGroup(node.GetGroupNode(), node.Name);
            }
            else
            {
                return CloneValue(node.GetValueNode(), node.Name);
            }
        }
    }
}
