/*
 * Holds an ordered list of child data nodes under an optional MetaGroupNode that constrains their
 * names, kinds, cardinality and read-only state. Changes go through Add and RemoveAt, which keep
 * each DataGroupNode child's Parent in step and raise the modified flags. AddNode and SetMeta
 * check children against the meta first, and GetOrCreateNodes builds missing children from it.
 * Lookups and removals share one predicate scheme: none, a boolean expression tested on child
 * groups, or a numeric 1-based position among name matches.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace VelriRen.Data.Node
{
    public class DataGroupNode : DataNode, IGroupNode
    {
        protected List<IDataNode> childNodes;
        protected MetaGroupNode meta;

        /// <summary>
        /// Accepts null to detach; a non-null meta must carry this node's exact name, as with Meta
        /// and SetMeta.
        /// </summary>
        public virtual MetaGroupNode GroupMeta
        {
            set
            {
                if (value != null && value.Name != this.Name)
                    throw new DataRestrictionException("Can't set MetaNode on DataNode with different name");
                meta = value;
            }
            get
            {
                return meta;
            }
        }

        /// <summary>
        /// Unlike SetMeta, this setter does not visit children; it only checks the name and that
        /// the meta is a group.
        /// </summary>
        public override MetaNode Meta
        {
            set
            {
                if (value == null)
                {
                    this.meta = null;
                    return;
                }
                if (value.Name != this.Name)
                    throw new DataRestrictionException("Can't set MetaNode on DataNode with different name");
                if (value is MetaGroupNode)
                    this.meta = (MetaGroupNode)value;
                else
                    throw new DataRestrictionException(GROUPNODE_EX);
            }
            get
            {
                return this.meta;
            }
        }

        /// <summary>
        /// Children whose meta cardinality is CARD_ZERO_OR_MORE are never counted. For the others,
        /// a required name with no child fails, as do two children with one name that is not
        /// multiple. Every child must then be valid itself, recursively.
        /// </summary>
        public override bool IsValid
        {
            get
            {
                if (meta != null)
                {
                    foreach (MetaNode m in meta)
                    {
                        if (m.Cardinality != MetaNode.CARD_ZERO_OR_MORE)
                        {
                            int count = GetChildCount(m.Name);
                            if (m.IsRequired() && count == 0)
                                return false;
                            if (count > 1 && !m.IsMultiple())
                                return false;
                        }
                    }
                }
                foreach(IDataNode child in childNodes)
                {
                    if (!child.IsValid)
                        return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Set only for DataGroupNode children, by Add, and reset by RemoveAt and Clear; value
        /// children never get a parent here.
        /// </summary>
        public IGroupNode Parent { get; protected set; }

        public int ChildCount => childNodes.Count;

        /// <summary>
        /// A passed list becomes the child list itself rather than a copy, and its nodes get no
        /// Parent.
        /// </summary>
        public DataGroupNode(String name = "", List<IDataNode> nodes = null) : base(name)
        {
            meta = null;
            childNodes = nodes != null ? nodes : new List<IDataNode>();
        }

        /// <summary>
        /// The name comes from the meta, so the name rule of the meta setters holds from
        /// construction.
        /// </summary>
        public DataGroupNode(MetaGroupNode meta, List<IDataNode> nodes = null) : base(meta.Name)
        {
            this.meta = meta;
            childNodes = nodes != null ? nodes : new List<IDataNode>();
        }

        public override String ToString()
        {
            return Name + "[" + childNodes.Count.ToString() + "]";
        }

        /// <summary>
        /// Every child is visited even after one reports a change, so all descendants update their
        /// flags; this flag is only ever raised here, never cleared.
        /// </summary>
        public override bool UpdateModified()
        {
            foreach (IDataNode node in childNodes)
            {
                if (node.UpdateModified())
                    IsModified = true;
            }
            return IsModified;
        }

        public override void ClearModified()
        {
            IsModified = false;
            foreach (IDataNode node in childNodes)
            {
                node.ClearModified();
            }
        }

        /// <summary>
        /// Detaches group children first so they do not point back at a node that no longer lists
        /// them; an empty group stays unmodified.
        /// </summary>
        public override void Clear()
        {
            if (childNodes.Count > 0)
            {
                foreach (IDataNode child in childNodes)
                {
                    if(child is DataGroupNode)
                        ((DataGroupNode)child).Parent = null;
                }
                IsModified = true;
                childNodes.Clear();
            }
        }

        /// <summary>
        /// If EnterGroup declines, the children are skipped but ExitGroup still runs. A child
        /// returning false stops the walk and skips ExitGroup for every group on the way up.
        /// </summary>
        public override bool Process(ITraverser t)
        {
            bool ok = t.EnterGroup(this);
            if (ok)
            {
                // The update clause runs the current child and then advances, so the condition
                // sees that child's result before the next one starts.
                for (int index = 0; ok && index < childNodes.Count; ok = childNodes[index].Process(t), index++)
                {
                    ;
                }
            }
            else
                ok = true;
            if (ok)
                ok = t.ExitGroup(this);
            return ok;
        }

        /// <summary>
        /// Only the first child with the name is asked. If it is a group, the result is null even
        /// when a later value child has the same name.
        /// </summary>
        public override IValueNode GetValueNode(String name = null)
        {
            if (name != null)
            {
                foreach (IDataNode node in childNodes)
                {
                    if (node.Name.Equals(name))
                    {
                        return node.GetValueNode();
                    }
                }
            }

            return null;
        }

        public override IGroupNode GetGroupNode(String name = null)
        {
            if (name == null)
                return this;
            foreach (IDataNode node in childNodes)
            {
                if (node.Name.Equals(name))
                {
                    return node.GetGroupNode();
                }
            }
            return null;
        }

        /// <summary>
        /// A null name matches every child. A numeric predicate is evaluated once on this group and
        /// counted 1-based among name matches: with children a, b, a, name "a" and position 2, the
        /// third child is returned. A position of zero or less, or a predicate of another type,
        /// adds nothing.
        /// </summary>
        public override void GetChildNodes(IList<IDataNode> result, String nodeName, ExprNode predicate = null)
        {
            int num = 0;
            int position = -1;
            if(predicate != null && predicate.DataType.IsNumeric())
            {
                position = predicate.GetValue(this).ToInt32(CultureInfo.InvariantCulture);
            }
            foreach (IDataNode node in childNodes)
            {
                if (nodeName == null || nodeName == node.Name)
                {
                    if (predicate == null)
                        result.Add(node);
                    else if(predicate.DataType == MetaType.BOOLEAN)
                    {
                        IGroupNode g = node.GetGroupNode();
                        // Value children cannot be tested by a boolean predicate, so they never
                        // match one.
                        if (g != null && (bool)predicate.GetValue(g))
                            result.Add(node);
                    }
                    else if(position > -1)
                    {
                        num++;
                        if (position == num)
                            result.Add(node);
                    }
                }
            }
        }

        public IEnumerator<IDataNode> GetEnumerator()
        {
            return childNodes.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return childNodes.GetEnumerator();
        }

        public IDataNode Get(int index)
        {
            if (index >= 0 && index < childNodes.Count)
                return childNodes[index];
            return null;
        }

        /// <summary>
        /// The climb returns the first ancestor whose meta cardinality is CARD_INSTANCE, or the
        /// topmost node if none has it.
        /// </summary>
        public IGroupNode GetRoot() //return current root of node (so that traverser should know everything)
        {
            IGroupNode result = this;
            while(result.Parent != null && result.Meta?.Cardinality != MetaNode.CARD_INSTANCE) //Don't step over MetaGroup with cardinality EXTERNAL (e.g., DataObject)
            {
                result = result.Parent;
            }
            return result;
        }

        public int GetChildCount(String nodeName)
        {
            int count = 0;
            foreach(IDataNode child in childNodes)
            {
                if (child.Name == nodeName)
                    count++;
            }
            return count;
        }

        /// <summary>
        /// A child is created only when nothing matches and no predicate filters, so a filtered
        /// miss returns an empty list. Known meta decides group versus value, overriding the group
        /// argument. The new node is added through Add with its meta set by its constructor.
        /// </summary>
        public IList<IDataNode> GetOrCreateNodes(string name, ExprNode pred, bool group, bool intern)
        {
            IList<IDataNode> result = new List<IDataNode>();
            GetChildNodes(result, name, pred);
            if (result.Count == 0 && pred == null)  // try to create, only when not filtering
            {
                if (meta != null && meta.ReadOnly && !intern)
                    throw new DataRestrictionException(READONLY_EX);
                MetaNode m = meta == null ? null : meta.GetNode(name);
                if (m != null)
                    group = (m is MetaGroupNode) ? true : false;
                if (group)
                {
                    DataGroupNode n;
                    if (m == null)  // unknown node
                    {
                        if (meta != null && !meta.AllowUnknown)
                            throw new DataRestrictionException(UNKNOWN_EX);
                        n = new DataGroupNode(name);
                    }
                    else
                        n = new DataGroupNode((MetaGroupNode)m);
                    Add(n);
                    result.Add(n);
                }
                else
                {
                    DataValueNode n;
                    if (m == null) // unknown node
                    {
                        if (meta != null && !meta.AllowUnknown)
                            throw new DataRestrictionException(UNKNOWN_EX);
                        n = new DataValueNode(name, null);
                    }
                    else
                        n = new DataValueNode((MetaItemNode)m, null);
                    Add(n);
                    result.Add(n);
                }
            }
            return result;
        }

        /// <summary>
        /// Null strips metadata from all descendants. Otherwise children are matched to the new
        /// meta by name, unknown ones are kept, stripped or removed according to AllowUnknown and
        /// dropUnknown, and known ones recurse.
        /// </summary>
        public void SetMeta(MetaGroupNode mgn, int dropUnknown = 0)
        {
            if (mgn == null && meta != null)
            {
                foreach(IDataNode child in childNodes)
                {
                    if (child.GetGroupNode() == null)
                        child.Meta = null;
                    else
                        child.GetGroupNode().SetMeta(null);
                }
            }
            else if (mgn != null)
            {
                if (mgn.Name != this.Name)
                    throw new DataRestrictionException("Can't set MetaNode on DataNode with different name");
                // Walking backwards keeps RemoveAt from shifting the children still to be visited.
                for (int i = childNodes.Count - 1; i >= 0; i--)
                {
                    IDataNode node = childNodes[i];
                    MetaNode newMeta = mgn.GetNode(node.Name);
                    if (newMeta == null) //unknown node
                    {
                        if (mgn.AllowUnknown)
                        {
                            if (dropUnknown == MetaNode.UNKNOWN_DROP_ALL)
                                RemoveAt(i);
                            else if(node.GetGroupNode() == null)
                                node.Meta = null;
                            else
                                node.GetGroupNode().SetMeta(null);
                        }
                        else
                        {
                            if (dropUnknown == MetaNode.UNKNOWN_ERROR)
                                throw new DataRestrictionException(UNKNOWN_EX);
                            else
                                RemoveAt(i);
                        }
                        continue;
                    }
                    IGroupNode grp = node.GetGroupNode();
                    if (grp != null)
                        grp.SetMeta((MetaGroupNode)newMeta, dropUnknown);
                    else
                        node.Meta = newMeta;
                }
                // Checked after the loop, so a failure here likewise leaves the children updated
                // and this node's meta unchanged.
                foreach(MetaNode m in mgn.childNodes)
                {
                    if (!m.IsMultiple() && GetChildCount(m.Name) > 1)
                        throw new DataRestrictionException("Has multiple nodes where meta only allows one");
                }
            }
            this.meta = mgn;
        }

        /// <summary>
        /// Add applies no meta rules; callers that need them use AddNode. Returning this allows
        /// chained calls.
        /// </summary>
        public IGroupNode Add(IDataNode node)
        {
            if (node is DataGroupNode)
                ((DataGroupNode)node).Parent = this;
            childNodes.Add(node);
            node.IsModified = true;
            IsModified = true;
            return this;
        }

        /// <summary>
        /// A node already carrying meta is rejected, so it must be detached first. Unknown names
        /// are added without meta, and only when AllowUnknown is set. Known ones are checked for
        /// cardinality and then get the meta. A group handed item meta goes to the Meta setter,
        /// which throws.
        /// </summary>
        public void AddNode(IDataNode node, bool intern = false, int dropUnknown = 0)
        {
            if (node.Meta != null)
                throw new DataRestrictionException(NODEMETA_EX);
            if (meta == null)
                Add(node);
            else
            {
                if (meta.ReadOnly && !intern)
                    throw new DataRestrictionException(READONLY_EX);
                MetaNode m = meta.GetNode(node.Name);
                if (m == null)
                {
                    if (!meta.AllowUnknown)
                        throw new DataRestrictionException(UNKNOWN_EX);
                    Add(node);
                    return;
                }
                if(!m.IsMultiple() && GetChildCount(node.Name) > 0)
                    throw new DataRestrictionException(CARDINALITY_EX);
                IGroupNode grp = node.GetGroupNode();
                if (grp != null && m is MetaGroupNode)
                    grp.SetMeta((MetaGroupNode)m, dropUnknown);
                else
                    node.Meta = m;
                Add(node);
            }
        }

        /// <summary>
        /// The index must be in range; List.RemoveAt throws otherwise.
        /// </summary>
        public void RemoveAt(int i)
        {
            if (childNodes[i] is DataGroupNode)
                ((DataGroupNode)childNodes[i]).Parent = null;
            childNodes.RemoveAt(i);
            IsModified = true;
        }

        /// <summary>
        /// A numeric predicate removes at most one node, the 1-based match. The break is required
        /// because RemoveAt changes the list the foreach is enumerating. Without a predicate every
        /// match goes; a boolean predicate removes only matching groups; any other type removes
        /// nothing.
        /// </summary>
        public void RemoveNodes(String name, ExprNode pred, bool intern = false)
        {
            if (meta != null && meta.ReadOnly && !intern)
                throw new DataRestrictionException(READONLY_EX);
            if(pred != null && pred.DataType.IsNumeric()) //special case positional predicate
            {
                int position = pred.GetValue(this).ToInt32(CultureInfo.InvariantCulture);
                int found = 0;
                int index = 0;
                foreach(IDataNode child in childNodes)
                {
                    if (name == null || name == child.Name)
                    {
                        found++;
                        if (position == found)
                        {
                            RemoveAt(index);
                            break;
                        }
                    }
                    index++;
                }
            }
            else
            {
                for (int i = childNodes.Count - 1; i >= 0; i--)
                {
                    if (name == null || childNodes[i].Name == name)
                    {
                        if (pred == null)
                            RemoveAt(i);
                        else if (pred.DataType == MetaType.BOOLEAN)
                        {
                            IGroupNode g = childNodes[i].GetGroupNode();
                            if (g != null && (bool)pred.GetValue(g))
                            {
                                RemoveAt(i);
                            }
                        }
                    }
                }
            }
        }
    }
}
