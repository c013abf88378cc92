/*
 * Base class of data tree nodes: it keeps the name and the modified flag, and holds the messages
 * for breaking meta rules. Subclasses supply the meta node, validity, Clear and traversal. The
 * default lookups return null or add nothing, so a node without children only has to override what
 * it has. UpdateModified only reports the flag here, and ClearModified resets it.
 */
using System.Collections.Generic;

namespace VelriRen.Data
{
    /// <summary>
    /// Common base of the nodes of a data tree: the name, the modified flag and the messages
    /// used when a change breaks the meta rules.
    /// </summary>
    public abstract class DataNode : IDataNode
    {
        public const string GROUPNODE_EX = "Group node needs a group meta node";
        public const string READONLY_EX = "Node is read only";
        public const string UNKNOWN_EX = "Node is not defined by the meta data";
        public const string NODEMETA_EX = "Node to add already has meta data";
        public const string CARDINALITY_EX = "Meta data allows only one node with this name";

        public string Name { get; protected set; }

        public bool IsModified { get; set; }

        public abstract MetaNode Meta { get; set; }

        public abstract bool IsValid { get; }

        protected DataNode(string name)
        {
            Name = name;
        }

        /// <summary>
        /// Returns the flag as it is; an override can work the flag out before returning it.
        /// </summary>
        public virtual bool UpdateModified()
        {
            return IsModified;
        }

        public virtual void ClearModified()
        {
            IsModified = false;
        }

        public abstract void Clear();

        public abstract bool Process(ITraverser t);

        public virtual IValueNode GetValueNode(string name = null)
        {
            return null;
        }

        public virtual IGroupNode GetGroupNode(string name = null)
        {
            return null;
        }

        /// <summary>
        /// Adds nothing to result, so a node without children gives no matches.
        /// </summary>
        public virtual void GetChildNodes(IList<IDataNode> result, string nodeName, ExprNode predicate = null)
        {
        }
    }
}
