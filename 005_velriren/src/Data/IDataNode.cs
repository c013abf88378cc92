using System.Collections.Generic;

namespace VelriRen.Data
{
    /// <summary>
    /// We can express our data objects like this
    /// <pre>
    /// /person/name 'Jim Beam' -meta:object/person/name.string ; meta node
    /// /person/age 19 -meta:object/person/age-0.int ; meta node
    /// /person/phoneNumbers -meta:object/person/phoneNumbers.time_duration ; meta node
    ///     /homephone 1234567 -unit:CM
    ///     /workphone 89101112 -unit:DL
    /// </pre>
    /// </summary>
    public interface IDataNode
    {
        /// <summary>
        /// A value node accepts only a meta node with this same name.
        /// </summary>
        string Name { get; }

        /**
         * For node of type GroupNode, this is a instance of a GroupMeta.
         * For value node, this is instance of MetaValueItem
         */
        MetaNode Meta { get; set; }

        /**
         * Is node modified since loading?
         */
        bool IsModified { get; set; }

        /**
         * Is node valid/acceptable by the rules of the IModelMeta?
         * If not, what should the consumers of this model do?
         */
        bool IsValid { get; }

        bool UpdateModified();

        void ClearModified();

        /// <summary>
        /// On a value node this bypasses read-only meta. It restores the meta's default when there
        /// is exactly one, and otherwise sets null.
        /// </summary>
        void Clear();

        /**
         * Process this node and all of its descendants in the correct order.
         * — If heading down to descendant nodes, traverser t receives calls to
         *   enterGroup.
         * — If heading back up from a descendant node, traverser t receives calls
         *   to exitGroup.
         * — For each item value node (that is not void.none), a call to processItem.
         *
         * When processing a document, the internal subtrees under description and
         * comments will typically be skipped, as requested when the traverser t
         * returns false from a call to enterGroup
         * for the first of these internal nodes.
         *
         * Thus, a call t.enterGroup(this) will normally tell the
         * traverser to process or completely skip this node, depending on the return
         * value. Processing an entire document, from the top, would be done as
         * follows:
         *
         * t.enterGroup(documentNode) to check if documentNode should be processed
         *     if true
         *
         *     t.enterGroup(metaDataNode) to check if metaDataNode should be processed
         *
         *         if true
         *         t.processItem(documentClassNode) to process documentClassNode
         *         other node values under metaDataNode are processed in similar manner
         *
         *         after processing all value nodes under metaDataNode
         *         t.exitGroup(metaDataNode) to tells traverser that the last node under
         *                                   metaDataNode has been processed
         *
         *         if false, metaDataNode will be skipped by not calling any callbacks for
         *         its descendant nodes
         *
         *     t.enterGroup(bodyNode) to check if bodyNode should be processed
         *
         *         if true
         *             other node values under bodyNode will be processed in similar manner
         *
         *         after processing all value nodes under bodyNode
         *         t.exitGroup(bodyNode) to tells traverser that the last node under
         *                               bodyNode has been processed
         *
         *         if false, bodyNode will be skipped by not calling any callbacks for
         *         its descendant nodes
         *
         *     after processing all group and value nodes under documentNode
         *     t.exitGroup(documentNode) to tells traverser that the last node under
         *                               documentNode has been processed
         *
         *     if false, documentNode will be skipped by not calling any callbacks for
         *     its descendant nodes
         *
         * @param ITraverser t
         */
        bool Process(ITraverser t);

        /// <summary>
        /// With no name, a value node returns itself. JsonSerializer asks GetGroupNode first and
        /// falls back to this to tell groups from values.
        /// </summary>
        IValueNode GetValueNode(string name = null);

        IGroupNode GetGroupNode(string name = null);

        /// <summary>
        /// Matches go into the caller's list rather than a returned one. The predicate is an
        /// ExprNode, as built by ExprParser.
        /// </summary>
        void GetChildNodes(IList<IDataNode> result, string nodeName = null, ExprNode predicate = null);
    }
}
