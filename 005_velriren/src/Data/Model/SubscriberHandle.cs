/*
 * Tree of data-model handles. Each handle holds context nodes, one subscriber, and an optional
 * sub-path and boolean predicate. Child handles hold further subscriptions on paths relative to
 * their parent's contexts. Adding and removing handles and marking nodes modified are wrapped as
 * transactions passed up the model-parent chain. NotifySubs walks the tree, recomputes child
 * contexts and calls subscribers for modified nodes. During those calls the node index is locked,
 * so a subscriber can read the current node but cannot move it.
 */
using System;
using System.Collections.Generic;
using VelriRen.Log;
using VelriRen.Data.Node;

namespace VelriRen.Data.Model
{
    public class SubscriberHandle : NodeHandle, IModelHandle
    {
        /// <summary>
        /// Path from the parent's context nodes to this handle's nodes; null means the same nodes
        /// as the parent.
        /// </summary>
        internal IDataPath Path;
        protected SubscriberHandle modelParent;
        protected IList<SubscriberHandle> childHandles;
        
        protected IDataUpdateSubscriber subscriber;
        protected IDataPath subPath;
        protected ExprNode subPred;

        /// <summary>
        /// Set while subscribers are being called, so NextNode and ResetNode throw instead of
        /// moving the index under the notification loop.
        /// </summary>
        protected bool lockIndex = false;

        protected SubscriberHandle(string path) : base(null)
        {
            Path = path == null ? null : new DataPath(path);
        }

        protected SubscriberHandle(SubscriberHandle parent, string path) : base(parent)
        {
            modelParent = parent;
            Path = path == null ? null : new DataPath(path);
        }

        protected SubscriberHandle(IList<IDataNode> nodes, SubscriberHandle parent, string path) : base(nodes, parent)
        {
            modelParent = parent;
            Path = path == null ? null : new DataPath(path);
        }

        /// <summary>
        /// A negative index means the handle has no current node, so there is nothing to advance
        /// to.
        /// </summary>
        public override bool NextNode()
        {
            if (index < 0) return false;
            if (lockIndex)
            {
                throw new InvalidOperationException("Can't change handle index while calling subscribers");
            }
            else
            {
                return base.NextNode();
            }
        }

        public override void ResetNode()
        {
            if (lockIndex)
            {
                throw new InvalidOperationException("Can't change handle index while calling subscribers");
            } else
            {
                base.ResetNode();
            }
        }

        /// <summary>
        /// Transactions bubble to the model parent. At a handle without a model parent this
        /// override does nothing.
        /// </summary>
        protected override void DoTransaction(HandleTransaction t)
        {
            if (modelParent != null)
                modelParent.DoTransaction(t);
        }

        /// <summary>
        /// Allows only one open transaction per handle; a second start before the first ends
        /// throws.
        /// </summary>
        public override void StartTransaction(IDataUpdateSubscriber owner = null, Action<bool> onDone = null)
        {
            if (openTransaction != null)
            {
                throw new TransactionException("Already has open transaction");
            }
            openTransaction = new DataTransaction(this, owner, onDone, false);
        }

        /// <summary>
        /// Returns null when the path matches no nodes and no node creation was asked for.
        /// Otherwise a new child handle without a subscriber is added, and the add transaction may
        /// create the nodes.
        /// </summary>
        public IModelHandle GetModelHandle(string path, DataNodeType createNode = DataNodeType.NONE)
        {
            var nodes = GetDataNodes(path); 
            if ((nodes == null || nodes.Count == 0) && createNode == DataNodeType.NONE)
                return null;
            return MakeSubHandle(path, null, null, null, createNode);
        }

        public void RemoveModelHandle(IModelHandle handle)
        {
            if (childHandles != null)
            {
                var del = new List<SubscriberHandle>(1);
                del.Add((SubscriberHandle)handle);
                var t = new DeleteSubHandle(this, del);
                DoTransaction(t);
            }
        }

        /// <summary>
        /// The first subscriber attaches to this handle itself. Each later one gets a child handle
        /// with a null path, so it watches the same context nodes.
        /// </summary>
        public void AddSubscription(IDataUpdateSubscriber sub)
        {
            if (subscriber == null)
                subscriber = sub;
            else
                MakeSubHandle(null, sub, null, null, DataNodeType.NONE);
        }

        public void AddSubscription(string path, IDataUpdateSubscriber sub, string subPath = null, string pred = null)
        {
            MakeSubHandle(path, sub, subPath, pred, DataNodeType.NONE);
        }

        /// <summary>
        /// Removes the subscriber from this handle and from direct child handles only. Deeper
        /// handles are not searched, and children of removed handles are moved up by
        /// DeleteSubHandle.
        /// </summary>
        public void RemoveSubscription(IDataUpdateSubscriber sub)
        {
            if (subscriber == sub)
            {
                subscriber = null;
                subPath = null;
                subPred = null;
            }
            if (childHandles != null)
            {
                var del = new List<SubscriberHandle>();
                foreach (var s in childHandles)
                {
                    if (s.subscriber == sub)
                        del.Add(s);
                }
                if (del.Count > 0)
                {
                    var t = new DeleteSubHandle(this, del);
                    DoTransaction(t);
                }
            }
        }

        /// <summary>
        /// Throws when there is no current node. Only the first matched node's IsModified flag is
        /// checked: if it is already set, no transaction is issued.
        /// </summary>
        public void SetModified(string path = null, IDataUpdateSubscriber owner = null)
        {
            if (index < 0)
                throw new TransactionException("DataHandle node is null");
            var nodes = GetDataNodes(path);
            if (nodes != null && nodes.Count > 0 && !nodes[0].IsModified)
            {
                DoTransaction(new ModifyTransaction(this, owner, nodes, TransactionResult.VALUE));
            }
        }

        /// <summary>
        /// All child handles are then deleted in one transaction, signalled by a null deletion
        /// list.
        /// </summary>
        public virtual void ClearModelHandles()
        {
            subscriber = null; // make sure no notifications during clearing
            subPath = null;
            subPred = null;
            if (childHandles != null)
            {
                var t = new DeleteSubHandle(this, null);
                DoTransaction(t);
            }
        }

        /// <summary>
        /// Asks the model parent to delete this handle. A handle without a parent stays as it is.
        /// </summary>
        public virtual void DisableHandle()
        {
            if (modelParent != null)
                modelParent.RemoveModelHandle(this);
        }

        /// <summary>
        /// Calls the subscriber whether or not nodes are modified. For each context node that
        /// passes the predicate, it calls once, or once per node matched by the sub-path. The index
        /// points at that context node during the call.
        /// </summary>
        internal virtual void NotifyMySub()
        {
            if (contextNodes == null) return;
            lockIndex = true;
            index = 0;
            while (index < contextNodes.Length)
            {
                bool notify = true;
                if (notify && subPred != null)
                    notify = (bool)subPred.GetValue(contextNodes[index].GetGroupNode(null));
                if (notify && subPath != null)
                {
                    foreach (var n in subPath.GetNodes(contextNodes[index].GetGroupNode(null)))
                        subscriber.OnDataValueUpdate(this);
                }
                else if (notify)
                    subscriber.OnDataValueUpdate(this);
                ++index;
            }
            index = 0;
            lockIndex = false;
        }

        /// <summary>
        /// Skips the subscriber that caused the change, so a writer is not told about its own
        /// update. A context node must be modified to notify. With a sub-path, each modified node
        /// under it adds one call. For example, a modified context whose sub-path matches three
        /// nodes, two modified, gives two calls.
        /// </summary>
        protected virtual void NotifySubs(IDataUpdateSubscriber owner, bool updateContexts)
        {
            if (contextNodes != null && subscriber != null && subscriber != owner)
            {
                lockIndex = true;
                index = 0;
                while (index < contextNodes.Length)
                {
                    bool notify = contextNodes[index].IsModified;
                    if (notify && subPred != null)
                        notify = (bool)subPred.GetValue(contextNodes[index].GetGroupNode(null));
                    if (notify && subPath != null)
                    {
                        foreach (var n in subPath.GetNodes(contextNodes[index].GetGroupNode(null)))
                        {
                            if (n.IsModified)
                                subscriber.OnDataValueUpdate(this);
                        }
                    }
                    else if (notify)
                        subscriber.OnDataValueUpdate(this);

                    ++index;
                }
                index = 0;
                lockIndex = false;
            }
            if (childHandles != null)
            {
                foreach (var h in childHandles)
                {
                    // When contexts are refreshed, a child with no path copies all parent
                    // contexts. Otherwise its path is applied under each parent context that has a
                    // group node, and the matches become its new contexts before it notifies in
                    // turn.
                    if (updateContexts)
                    {
                        IList<IDataNode> sub = new List<IDataNode>();
                        if (h.Path == null && contextNodes != null)
                        {
                            foreach (var c in contextNodes)
                                sub.Add(c);
                        }
                        else if (h.Path != null && contextNodes != null)
                        {
                            foreach (var p in contextNodes)
                            {
                                if (p.GetGroupNode(null) != null)
                                    foreach (var n in h.Path.GetNodes(p.GetGroupNode(null)))
                                        sub.Add(n);
                            }
                        }
                        h.SetContextNodes(sub);
                    }
                    h.NotifySubs(owner, updateContexts);
                }
            }
        }

        /// <summary>
        /// Builds the child handle on the nodes the path currently matches, or an empty handle when
        /// there are none, which is refused under a value node. A sub-path or predicate requires
        /// group context nodes, and the predicate must parse to a boolean expression. The handle is
        /// linked in by an AddSubHandle transaction.
        /// </summary>
        protected SubscriberHandle MakeSubHandle(string path, IDataUpdateSubscriber sub, string subPath, string pred, DataNodeType createNode)
        {
            SubscriberHandle h;
            var nodes = GetDataNodes(path);
            if (nodes == null || nodes.Count== 0)
            {
                if (IsValueNode)
                    throw new DataRestrictionException("No subscription node, can't create under value node");
                h = new SubscriberHandle(this, path);
            } else
                h = new SubscriberHandle(nodes, this, path);

            h.subscriber = sub;
            if (subPath != null)
            {
                if (h.IsValueNode)
                    throw new DataRestrictionException("Subscription subPath requires group node");
                h.subPath = new DataPath(subPath);
            }
            if (pred != null)
            {
                if (h.IsValueNode)
                    throw new DataRestrictionException("Subscription predicate requires group node");
                var parser = new ExprParser();
                h.subPred = parser.Parse(pred, null, null);
                if (h.subPred.DataType != MetaType.BOOLEAN)
                    throw new ExprParserException("predicate must be boolean expression");
            }
            var t = new AddSubHandle(this, h, createNode);
            DoTransaction(t);
            return h;
        }

        protected class AddSubHandle : HandleTransaction
        {
            SubscriberHandle owner;
            SubscriberHandle newSubHandle;
            DataNodeType createNode;
            
            internal AddSubHandle(SubscriberHandle h, SubscriberHandle newSub, DataNodeType create = DataNodeType.NONE) : base(h, null, null)
            {
                owner = h;
                newSubHandle = newSub;
                createNode = create;
            }
            public override TransactionResult Execute(Logger log)
            {
                if (newSubHandle.Path != null)
                    log.Debug("Adding subscription for path $", newSubHandle.Path.ToString());
                else
                    log.Debug("Adding subscription for same context");
                TransactionResult res = TransactionResult.NONE;
                // Node creation is tried only when the new handle found no nodes and a node type
                // other than NONE was asked for.
                if (newSubHandle.contextNodes == null && createNode > 0)
                {
                    IDataPath path = newSubHandle.Path;
                    path.ResetFront();
                    ExprParser parser = null;
                    ExprNode pred;
                    IList<IGroupNode> currentGroups = new List<IGroupNode>();
                    IList<IDataNode> matchingNodes = new List<IDataNode>();
                    bool create = true;
                    foreach (var n in owner.contextNodes)
                    {
                        if (n.GetGroupNode(null) != null)
                            currentGroups.Add(n.GetGroupNode(null));
                    }
                    // Walks the path one step at a time from the owner's group nodes. The walk
                    // stops early when no group nodes remain, leaving the handle without contexts.
                    while (path.MoreLeft() && currentGroups.Count > 0)
                    {
                        string subName = path.GetNextName();
                        string predicate = path.GetPredicate();
                        if (predicate != null)
                        {
                            if (parser == null)
                                parser = new ExprParser();
                            pred = parser.Parse(predicate, null, null);
                        }
                        else
                            pred = null;
                        matchingNodes.Clear();
                        // Intermediate steps are allowed to create nodes. At the last step nodes
                        // are created only when a GROUP node was requested.
                        if (!path.MoreLeft())
                            create = createNode == DataNodeType.GROUP;
                        foreach (var g in currentGroups)
                        {
                            foreach (var mn in g.GetOrCreateNodes(subName, pred, create, true))
                            {
                                matchingNodes.Add(mn);
                            }
                        }

                        currentGroups.Clear();
                        // Group nodes matched at an intermediate step become the groups searched
                        // at the next step. Matched value nodes are dropped there.
                        if (path.MoreLeft())
                        {
                            // stepping over multiple nodes
                            foreach (var n in matchingNodes)
                            {
                                if (n.GetGroupNode(null) != null)
                                    currentGroups.Add(n.GetGroupNode(null));
                            }
                        }
                        else if (matchingNodes.Count > 0)
                        {
                            // got matching node(s) at the end
                            newSubHandle.contextNodes = new IDataNode[matchingNodes.Count];
                            matchingNodes.CopyTo(newSubHandle.contextNodes, 0);
                            newSubHandle.index = 0;
                        }
                    }
                    // NODE is reported whenever creation was attempted, even when nothing matched.
                    // The handle is added to the owner's children in every case.
                    res = TransactionResult.NODE;
                }
                
                if (owner.childHandles == null)
                {
                    owner.childHandles = new List<SubscriberHandle>();
                }
                owner.childHandles.Add(newSubHandle);

                return res;
            }

            public override string ToString()
            {
                return "AddSubHandle";
            }
        }

        protected class DeleteSubHandle : HandleTransaction
        {
            SubscriberHandle owner;
            IList<SubscriberHandle> delSubHandles;

            internal DeleteSubHandle(SubscriberHandle h, IList<SubscriberHandle> delSubs) : base(h, null, null)
            {
                owner = h;
                delSubHandles = delSubs;
            }
            public override TransactionResult Execute(Logger log)
            {
                var childHandles = owner.childHandles;

                // A null deletion list means remove every child handle and its whole subtree.
                // Otherwise each listed handle is removed on its own.
                if (delSubHandles == null)
                {
                    if (log != null) log.Info("Removing all data subscriptions");
                    ClearAll(childHandles);
                }
                else
                {
                    foreach (var del in delSubHandles)
                    {
                        if (log != null) log.Info("Removing data subscription");
                        DeleteHandle(childHandles, del);
                    }
                }

                return TransactionResult.NONE;
            }

            /// <summary>
            /// A handle that is not a direct child is ignored. Its children are moved up to the
            /// owner with paths that still reach the same nodes. A child with no path takes a copy
            /// of the deleted handle's path, and a child with a path has it combined with the
            /// deleted handle's path. The deleted handle then loses its subscriber and parent.
            /// </summary>
            private void DeleteHandle(IList<SubscriberHandle> childHandles, SubscriberHandle delSubHandle)
            {
                if (childHandles.Contains(delSubHandle))
                {
                    if (delSubHandle.childHandles != null)
                    {
                        foreach (var h in delSubHandle.childHandles)
                        {
                            if (h.Path == null)
                                h.Path = delSubHandle.Path?.ClonePath();
                            else if (delSubHandle.Path != null)
                                h.Path = delSubHandle.Path.CombinePath(h.Path);

                            h.modelParent = owner;
                            childHandles.Add(h);
                        }
                        delSubHandle.childHandles.Clear();
                    }
                    delSubHandle.subscriber = null;
                    delSubHandle.subPath = null;
                    delSubHandle.modelParent = null;
                    childHandles.Remove(delSubHandle);
                }
            }

            /// <summary>
            /// Recursively detaches every handle in the subtree from its subscriber and parent,
            /// then empties the list.
            /// </summary>
            private void ClearAll(IList<SubscriberHandle> childHandles)
            {
                foreach (var h in childHandles)
                {
                    h.subscriber = null;
                    h.subPath = null;
                    h.modelParent = null;
                    if (h.childHandles != null)
                    {
                        ClearAll(h.childHandles);
                    }
                }
                childHandles.Clear();
            }
        }
    }
}
