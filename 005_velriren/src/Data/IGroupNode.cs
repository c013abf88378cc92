using System;
using System.Collections;
using System.Collections.Generic;

namespace VelriRen.Data
{
    /// <summary>
    /// Besides Get and ChildCount, the node is enumerable as IDataNode values.
    /// </summary>
    public interface IGroupNode : IDataNode, IEnumerable<IDataNode>
    {
        /// <summary>
        /// The node meta description of a group meta node
        /// </summary>
        MetaGroupNode GroupMeta { get; set; }

        /// <summary>
        /// Returns the parent node of this node
        /// </summary>
        IGroupNode Parent { get; }

        /// <summary>
        /// Returns the number of child nodes
        /// </summary>
        int ChildCount { get; }

        /// <summary>
        /// Return the child node at index i
        /// </summary>
        IDataNode Get(int i);

        /// <summary>
        /// Return the root node
        /// </summary>
        IGroupNode GetRoot();

        /// <summary>
        /// Returns the number of children with this name
        /// </summary>
        int GetChildCount(String nodeName);

        /// <summary>
        /// The intern flag shares its name with AddNode's, where it keeps a node from being treated
        /// as modified.
        /// </summary>
        IList<IDataNode> GetOrCreateNodes(string name, ExprNode pred, bool group, bool intern);

        /// <summary>
        /// dropUnknown is an int defaulting to 0, the same form AddNode uses for removing
        /// void-typed nodes of that name.
        /// </summary>
        void SetMeta(MetaGroupNode mgn, int dropUnknown = 0);

        /// <summary>
        /// Add a new node to the end of the node list
        /// </summary>
        IGroupNode Add(IDataNode node);


        /// <summary>
        /// Add a new node
        /// </summary>
        /// <param name="node">
        /// Node to add</param>
        /// <param name="intern">
        /// Should node not be considered as modified</param>
        /// <param name="dropUnknown">
        /// Remove any preexisting node with this name that is of void-type</param>
        void AddNode(IDataNode node, bool intern = false, int dropUnknown = 0);

        /// <summary>
        /// Remove the index node
        /// </summary>
        void RemoveAt(int i);

        /// <summary>
        /// Remove all nodes with this name and (optionally) this predicate
        /// </summary>
        void RemoveNodes(String name, ExprNode pred = null, bool intern = false);
    }
}
