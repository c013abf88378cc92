/*
 * Merges one incoming node into the children of a target group that share its name. Execute wraps
 * the node in a one-element list and passes it to MergeNodesImpl. That method reads the target's
 * meta for the name and then chooses one of four moves: write values into existing nodes, swap the
 * whole set of same-named children, add a first child, or recurse into matching groups. Nodes are
 * copied through the inherited NodeFactory cloning when CloneNodes is set. The returned
 * TransactionResult says whether only values or the node structure changed.
 */
using System;
using System.Collections.Generic;
using VelriRen.Log;

namespace VelriRen.Data.Node
{
    /// <summary>
    /// Merges a new node into a target group node.
    /// </summary>
    public class MergeNodes : NodeFactory, ITransaction
    {
        private readonly IGroupNode target;
        private readonly IDataNode newNode;
        /// <summary>
        /// Passed on to SetValue and AddNode; when true, a read-only multiple meta entry no longer
        /// blocks the merge.
        /// </summary>
        protected bool intern;

        public bool CloneNodes { get; set; }

        /// <summary>
        /// Constructor from target node to merge into
        /// and a new DataNode to adopt.
        /// </summary>
        public MergeNodes(IGroupNode target, IDataNode newNode, bool intern = false)
        {
            this.target = target;
            this.newNode = newNode;
            this.intern = intern;
            // Any node carrying meta turns cloning on, so the target receives copies rather than
            // the caller's own node objects; callers can still change CloneNodes afterward.
            if (newNode.Meta != null)
            {
                this.CloneNodes = true;
            }
        }

        public TransactionResult Execute(Logger log = null)
        {
            List<IDataNode> nodes = new List<IDataNode>(1);
            nodes.Add(newNode);
            return MergeNodesImpl(target, newNode.Name, nodes);
        }

        protected TransactionResult MergeNodesImpl(IGroupNode target, string name, IList<IDataNode> newNodes)
        {
            // Get parent meta data.
            MetaNode infoNode = null;
            if (target.GroupMeta != null)
            {
                // May stay null even when group meta exists, which sends the merge down the
                // no-meta branch below.
                infoNode = target.GroupMeta.GetNode(name);
            }
            IList<IDataNode> currChild = new List<IDataNode>();
            target.GetChildNodes(currChild, name);
            bool replaceNodes = false;
            // determine if we are going to replace multiple element nodes of same type.
            // replace if meta is multiple, or if meta is not defined
            // and number in either list is greater than one.
            if (infoNode != null && infoNode.IsMultiple())
            {
                // A read-only multiple entry can only be replaced by internal callers.
                if (infoNode.ReadOnly && !intern)
                {
                    throw new DataRestrictionException("Attempt to modify read-only DataNode");
                }
                replaceNodes = true;
            }
            // no meta, updating in place by default
            else if (infoNode == null)
            {
                // Without meta, a lone old child and a lone new child are treated as a single
                // value or group; only when either side has several is the whole set swapped.
                if (newNodes.Count > 1 || currChild.Count > 1)
                {
                    // multi replaces multi if counts are equal
                    replaceNodes = true;
                }
            }
            // Equal counts let values be written position by position without touching the node
            // list; e.g. two existing "tag" values and two incoming ones become two SetValue calls
            // and a VALUE result.
            if (replaceNodes && newNodes.Count == currChild.Count)
            {
                bool replaceOk = true;
                for (int i = 0; (i < currChild.Count) && replaceOk; i++)
                {
                    IValueNode currValue = currChild[i].GetValueNode();
                    IValueNode newValue = newNodes[i].GetValueNode();
                    if (currValue != null && newValue != null)
                    {
                        currValue.SetValue(newValue.Value, intern);
                    }
                    else // data types not compatible
                    {
                        // A group on either side at this position stops in-place writing; values
                        // already written stay, and the code falls through to drop and re-add the
                        // whole set.
                        replaceOk = false;
                    }
                }
                if (replaceOk)
                {
                    return TransactionResult.VALUE;
                }
            }
            TransactionResult result = TransactionResult.NONE;
            if (replaceNodes)
            {
                // Not matching counts, drop all of the current, add all of the new
                target.RemoveNodes(name, null, true);
                foreach (IDataNode newEntry in newNodes)
                {
                    if (this.CloneNodes)
                    {
                        target.AddNode(CloneNode(newEntry), true);
                    }
                    else
                    {
                        target.AddNode(newEntry, true);
                    }
                }
                result = TransactionResult.NODE;
            }
            else if (currChild.Count == 0 && newNodes.Count == 1)
            {
                // First child of this name: added directly with the caller's intern flag.
                IDataNode newNode = (this.CloneNodes ? CloneNode(newNodes[0]) : newNodes[0]);
                target.AddNode(newNode, intern);
                return TransactionResult.NODE;
            }
            else if (currChild.Count == 1 && newNodes.Count == 1)
            {
                // Have one matching node and one new node, always replace anyway.
                IValueNode currValue = currChild[0].GetValueNode();
                IValueNode newValue = newNodes[0].GetValueNode();
                if (currValue != null && newValue != null)
                {
                    currValue.SetValue(newValue.Value, intern);
                    result = TransactionResult.VALUE;
                }
                else if (currValue == null && newValue == null)
                {
                    // Group types, merge nodes recursively
                    IGroupNode currGroup = currChild[0].GetGroupNode();
                    IGroupNode newGroup = newNodes[0].GetGroupNode();
                    IDataNode newChild;
                    TransactionResult childResult;
                    // Tracks names already merged, so a name that appears several times in the new
                    // group is merged once, as a list, rather than once per occurrence.
                    ISet<string> nodesDone = new HashSet<string>();
                    for (int j = 0; j < newGroup.ChildCount; j++)
                    {
                        currChild.Clear();
                        newChild = newGroup.Get(j);
                        if (!nodesDone.Contains(newChild.Name))
                        {
                            // currChild is reused here to hold the new group's children of this
                            // name, and the recursive call merges that list into the existing
                            // group; the largest child result is kept.
                            newGroup.GetChildNodes(currChild, newChild.Name);
                            childResult = MergeNodesImpl(currGroup, newChild.Name, currChild);
                            if (childResult > result)
                            {
                                result = childResult;
                            }
                            nodesDone.Add(newChild.Name);
                        }
                    }
                }
                else
                {
                    throw new DataRestrictionException("Attempt to set value in group node");
                }
            }
            else
            {
                // Reached for cases such as several existing children and one new node under a
                // meta entry that is not multiple.
                throw new DataRestrictionException("Incompatible meta data");
            }
            return result;
        }
    }
}
