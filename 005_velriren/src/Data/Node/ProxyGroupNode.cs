/*
 * Presents another group under its own name. Nearly every query and change is forwarded to the
 * inner group, so the proxy's children, modified flag and validity are the inner group's. Meta
 * cannot be replaced through the proxy, and Clear does nothing. GetGroupNode and Add return the
 * proxy itself, so callers keep working through it.
 */
using System.Collections.Generic;

using VelriRen.Log;

namespace VelriRen.Data.Node
{
    public class ProxyGroupNode : IGroupNode
    {
        private IGroupNode innerNode;

        /// <summary>
        /// The only state of its own besides the inner group; ToString and enumeration still
        /// describe the inner group.
        /// </summary>
        public string Name { get; }

        public MetaNode Meta
        {
            get { return innerNode.Meta; }
            // The Meta and GroupMeta setters ignore assignments, as SetMeta does below, so the
            // inner group's meta always shows through.
            set { }
        }

        public bool IsModified
        {
            get
            {
                return innerNode.IsModified;
            }
            set
            {
                innerNode.IsModified = value;
            }
        }

        public bool IsValid
        {
            get { return innerNode.IsValid; }
        }

        public MetaGroupNode GroupMeta
        {
            get { return innerNode.GroupMeta; }
            set { }
        }

        /// <summary>
        /// Not assigned in this class; only a subclass can set it.
        /// </summary>
        public IGroupNode Parent { get; protected set; }

        public int ChildCount
        {
            get { return innerNode.ChildCount; }
        }

        public ProxyGroupNode(string name, IGroupNode inner)
        {
            Name = name;
            innerNode = inner;
        }

        public override string ToString()
        {
            return "Proxy > " + innerNode.ToString();
        }

        public bool UpdateModified()
        {
            return innerNode.UpdateModified();
        }

        public void ClearModified()
        {
            innerNode.ClearModified();
        }

        public void Clear()
        {
            // Clearing through the proxy leaves the inner group's children in place.
            return;
        }

        public bool Process(ITraverser t)
        {
            // The traverser is handed the inner group, so it sees that node and not the proxy.
            return innerNode.Process(t);
        }

        public IValueNode GetValueNode(string name = null)
        {
            return null;
        }

        public IGroupNode GetGroupNode(string name = null)
        {
            if (name == null)
            {
                // Returns the proxy rather than the inner group, so callers still see the proxy's
                // name.
                return this;
            }
            return innerNode.GetGroupNode(name);
        }

        public void GetChildNodes(IList<IDataNode> result, string nodeName, ExprNode predicate = null)
        {
            innerNode.GetChildNodes(result, nodeName, predicate);
        }

        public IEnumerator<IDataNode> GetEnumerator()
        {
            return innerNode.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return innerNode.GetEnumerator();
        }

        public IDataNode Get(int index)
        {
            return innerNode.Get(index);
        }

        public IGroupNode GetRoot()
        {
            return innerNode.GetRoot();
        }

        public int GetChildCount(string nodeName)
        {
            return innerNode.GetChildCount(nodeName);
        }

        public IList<IDataNode> GetOrCreateNodes(string name, ExprNode pred, bool group, bool intern)
        {
            return innerNode.GetOrCreateNodes(name, pred, group, intern);
        }

        public void SetMeta(MetaGroupNode mgn, int dropUnknown = 0)
        {
            // we use our own
        }

        public IGroupNode Add(IDataNode node)
        {
            innerNode.Add(node);
            // Returns the proxy for chaining rather than what the inner Add returns.
            return this;
        }

        public void AddNode(IDataNode node, bool intern = false, int dropUnknown = 0)
        {
            innerNode.AddNode(node, intern, dropUnknown);
        }

        public void RemoveAt(int i)
        {
            innerNode.RemoveAt(i);
        }

        public void RemoveNodes(string name, ExprNode pred, bool intern)
        {
            innerNode.RemoveNodes(name, pred, intern);
        }
    }
}
