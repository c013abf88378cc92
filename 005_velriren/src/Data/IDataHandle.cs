/*
 * Declares a handle over a data node tree that extends the keyed getters and setters. It adds node
 * naming and counting, stepping through nodes, sub-handles by path, serializing, cloning nodes,
 * evaluating expressions, and grouping edits in transactions.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace VelriRen.Data
{
    public interface IDataHandle : IKeyValueStore
    {
        string Name { get; }

        int ChildCount { get; }
        bool IsValueNode { get; }

        bool IsModified { get; }
        bool IsValid { get; }
        bool HasNode { get; }
        int TotalNodes { get; }

        bool NextNode();

        void ResetNode();

        bool CheckModified(string path);

        IDataHandle GetHandle(string path);

        /// <summary>
        /// Both the node name and the predicate default to null.
        /// </summary>
        IDataHandle GetChildHandle(string nodeName = null, string predicate = null);

        void Serialize(IDataSerializer ds, TextWriter tw, bool allNodes = false);

        IList<IDataNode> GetClonedNodes(string path = null, bool modifiedOnly = false);

        MetaNode GetMeta(string path = null);

        IConvertible Eval(ExprNode expr);

        bool HasOpenTransaction();

        /// <summary>
        /// Both owner and onDone default to null; onDone is an Action that takes one bool.
        /// </summary>
        void StartTransaction(IDataUpdateSubscriber owner = null, Action<bool> onDone = null);

        void CommitTransaction();

        void CancelTransaction();

        void SetValueTrans(string key, IConvertible value);

        void SetValues(string path, IList<IConvertible> values);

        void AddNode(IDataNode newNode);

        void RemoveNodes(string path = null);

        void MergeNode(IDataNode newNode);

        void ChangeName(string nodeName, string predicate, string newName);

        void CreateNode(string name);
    }
}
