/*
 * Works as a cursor over a fixed array of data nodes: an index names the current node, and nearly
 * every read, path lookup and edit acts on that node alone. Paths are resolved with DataPath
 * against the current node's group node. Child lookups go through GetChildNodes with an optional
 * parsed predicate. Either kind of lookup comes back as a new handle over the matched nodes. Edits
 * build a command object, run it on the group node and then mark the current node modified, for
 * most commands only when Execute returns a count above zero. The transaction hooks do nothing
 * here, so edits take effect at once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using VelriRen.Data.Node;

namespace VelriRen.Data.Model {
    public class BasicHandle : IDataHandle, IKeyValueStore {
        /// <summary>
        /// Nodes the handle walks over; null for an empty handle, and the constructors and
        /// SetContextNodes never store an empty array, so a non-null array holds at least one node.
        /// </summary>
        protected IDataNode[] contextNodes;
        /// <summary>
        /// Position of the current node in contextNodes, or -1 when there is none; members check it
        /// before indexing, so -1 covers both an empty handle and a cursor that has run past the
        /// last node.
        /// </summary>
        protected int index;

        public string Name { get {
                if(index < 0) return null;
                return contextNodes[index].Name;
            } }
        public int ChildCount { get {
                IGroupNode node = null;
                // A value node has no group node, so it reports 0 children, the same as an empty
                // handle.
                if(index >= 0) node = contextNodes[index].GetGroupNode();
                if(node != null) return node.ChildCount;
                return 0;
            } }
        public bool IsValueNode { get {
                if(index < 0) return false;
                return contextNodes[index].GetValueNode() != null;
            } }
        public bool IsModified { get {
                if(index < 0) return false;
                return contextNodes[index].IsModified;
            } }
        public virtual bool IsValid { get {
                if(index < 0) return false;
                return contextNodes[index].IsValid;
            } }
        /// <summary>
        /// Stays true while the cursor rests on a node; loops such as the one in ExprProcessor call
        /// NextNode until this turns false.
        /// </summary>
        public bool HasNode { get { return index >= 0; } }
        /// <summary>
        /// Counts every node in the array regardless of the cursor, so the count is unchanged after
        /// NextNode runs past the end.
        /// </summary>
        public int TotalNodes { get {
                if(contextNodes != null) return contextNodes.Length;
                return 0;
            } }

        public BasicHandle() {
            contextNodes = null;
            index = -1;
        }
        public BasicHandle(IDataNode node) {
            if(node != null) {
                contextNodes = new IDataNode[1];
                contextNodes[0] = node;
                index = 0;
            } else {
                contextNodes = null;
                index = -1;
            }
        }
        public BasicHandle(IList<IDataNode> nodes) {
            SetContextNodes(nodes);
        }
        /// <summary>
        /// Copies the list into a fresh array, so later changes to the caller's list do not reach
        /// this handle, and the cursor restarts at the first node; an empty list leaves the handle
        /// with no node.
        /// </summary>
        internal void SetContextNodes(IList<IDataNode> nodes) {
            if(nodes.Count == 0) {
                contextNodes = null;
                index = -1;
            } else {
                contextNodes = new IDataNode[nodes.Count];
                nodes.CopyTo(contextNodes, 0);
                index = 0;
            }
        }

        /// <summary>
        /// A null path means the current node itself, wrapped in a one-element list; otherwise the
        /// path is resolved below the current node's group node. Returns null rather than an empty
        /// list when there is no current node or the current node has no group node, so every
        /// caller checks for null.
        /// </summary>
        protected virtual IList<IDataNode> GetDataNodes(string path ){
            IList<IDataNode> nodes = null;
            if(index >= 0) {
                if(path == null) {
                    nodes = new List<IDataNode>();
                    nodes.Add(contextNodes[index]);
                } else {
                    if(contextNodes[index].GetGroupNode() != null) {
                        DataPath dp = new DataPath(path);
                        nodes = dp.GetNodes(contextNodes[index].GetGroupNode());
                    }
                }
            }
            return nodes;
        }
        /// <summary>
        /// With a path only the first match counts: a path matching three nodes yields the value
        /// node of the first, and null when that first match has no value node or nothing matches.
        /// </summary>
        protected virtual IValueNode GetValueNode(string path) {
            if(index < 0) return null;
            if(path == null) {
                return contextNodes[index].GetValueNode();
            } else {
                if(contextNodes[index].GetGroupNode() == null) return null;
                DataPath dp = new DataPath(path);
                IList<IDataNode> nodes = dp.GetNodes(contextNodes[index].GetGroupNode());
                if(nodes.Count > 0) {
                    return nodes[0].GetValueNode();
                } else
                    return null;
            }
        }

        /// <summary>
        /// Example with two nodes: index 0 becomes 1 and returns true, then 2 is out of range, so
        /// index becomes -1 and it returns false; further calls return false at once until
        /// ResetNode.
        /// </summary>
        public virtual bool NextNode() {
            if(index < 0) return false;
            index++;
            if(index >= contextNodes.Length) {
                index = -1;
                return false;
            }
            return true;
        }
        public virtual void ResetNode() {
            // Rewinds to the first node, which exists whenever the array is non-null.
            if(contextNodes != null) index = 0;
            else index = -1;
        }

        /// <summary>
        /// With a path it is true if any matched node is modified; a path that cannot be resolved
        /// gives false instead of throwing.
        /// </summary>
        public bool CheckModified(string path = null) {
            if(index < 0) return false;
            if(path == null) {
                return contextNodes[index].IsModified;
            } else {
                IList<IDataNode> nodes = GetDataNodes(path);
                if(nodes == null) return false;
                foreach(IDataNode node in nodes) {
                    if(node.IsModified) return true;
                }
                return false;
            }
        }
        /// <summary>
        /// Always returns a handle; when the path resolves to nothing, the new handle is empty and
        /// its HasNode is false.
        /// </summary>
        public virtual IDataHandle GetHandle(string path) {
            IList<IDataNode> nodes = GetDataNodes(path);
            if(nodes != null) return new BasicHandle(nodes);
            return new BasicHandle();
        }
        /// <summary>
        /// The predicate text is parsed into an expression tree on each call and handed with the
        /// name to the current node's GetChildNodes, which fills the list; with no current node the
        /// list stays empty and the returned handle has no node.
        /// </summary>
        public virtual IDataHandle GetChildHandle(string nodeName, string predicate = null) {
            IList<IDataNode> nodes = new List<IDataNode>();
            if(index >= 0) {
                ExprNode expr = null;
                if(predicate != null) {
                    ExprParser ep = new ExprParser();
                    expr = ep.Parse(predicate);
                }
                contextNodes[index].GetChildNodes(nodes, nodeName, expr);
            }
            return new BasicHandle(nodes);
        }
        /// <summary>
        /// With allNodes and more than one node, every node is placed under a new unnamed group so
        /// the serializer gets a single root. Otherwise only the current node is written, and only
        /// if it is a group node, so a value node or an empty handle writes nothing.
        /// </summary>
        public virtual void Serialize(IDataSerializer ds, TextWriter tw, bool allNodes = false) {
            if(contextNodes != null) {
                if(allNodes && contextNodes.Length > 1) {
                    IGroupNode groupNode = new DataGroupNode("");
                    for(int i = 0; i < contextNodes.Length; i++) {
                        groupNode.AddNode(contextNodes[i]);
                    }
                    ds.Serialize(groupNode, tw);
                } else if(index >= 0) {
                    IGroupNode groupNode = contextNodes[index] as IGroupNode;
                    if(groupNode != null) {
                        ds.Serialize(groupNode, tw);
                    }
                }
            }
        }
        /// <summary>
        /// With modifiedOnly, returns null unless at least one matched node is modified, and each
        /// clone is then built with CloneModifiedOnly set; clones are returned in match order.
        /// </summary>
        public virtual IList<IDataNode> GetClonedNodes(string path, bool modifiedOnly = false) {
            IList<IDataNode> nodes = GetDataNodes(path);
            if(nodes == null) return null;
            if(modifiedOnly) {
                bool found = false;
                foreach(IDataNode node in nodes) {
                    if(node.IsModified) found = true;
                }
                if(!found) return null;
            }
            IList<IDataNode> result = new List<IDataNode>(nodes.Count);
            foreach(IDataNode node in nodes) {
                CloneNodes cmd = new CloneNodes(node);
                cmd.CloneModifiedOnly = modifiedOnly;
                cmd.Execute();
                result.Add(cmd.Result);
            }
            return result;
        }
        /// <summary>
        /// Gives the meta of the first matched node only, or null when nothing matches.
        /// </summary>
        public MetaNode GetMeta(string path = null) {
            IList<IDataNode> nodes = GetDataNodes(path);
            if(nodes == null || nodes.Count == 0) return null;
            return nodes[0].Meta;
        }

        /// <summary>
        /// A value node has no children for names to resolve against, so the expression gets a null
        /// context; for a group node that node is the context.
        /// </summary>
        public virtual IConvertible Eval(ExprNode expr) {
            if(index < 0) throw new TransactionException("DataHandle node is null");
            if(contextNodes[index].GetValueNode() != null) {
                return expr.GetValue(null);
            } else {
                return expr.GetValue(contextNodes[index].GetGroupNode());
            }
        }

        /// <summary>
        /// These hooks are empty here, so a plain handle applies each edit immediately and
        /// Start/Commit pairs around its edits have no effect unless a subclass overrides them.
        /// </summary>
        public virtual bool HasOpenTransaction() { return false; }
        public virtual void StartTransaction(IDataUpdateSubscriber owner = null, Action<bool> onDone = null) { }
        public virtual void CommitTransaction() { }
        public virtual void CancelTransaction() { }

        /// <summary>
        /// A null path writes the current value node directly and throws if the current node is a
        /// group; with a path SetValuePath writes below the group node, and the node is marked
        /// modified only when Execute reports a count above zero.
        /// </summary>
        public virtual void SetValue(string path, IConvertible value) {
            if(index < 0) throw new TransactionException("DataHandle node is null");
            if(path == null) {
                IValueNode valueNode = contextNodes[index].GetValueNode();
                if(valueNode == null) throw new TransactionException("DataHandle node is DataGroupNode");
                valueNode.Value = value;
            } else {
                IGroupNode groupNode = contextNodes[index].GetGroupNode();
                if(groupNode == null) throw new DataRestrictionException("DataHandle node is DataValueNode");
                SetValuePath cmd = new SetValuePath(groupNode, new DataPath(path), value);
                if(cmd.Execute() > 0) contextNodes[index].UpdateModified();
            }
        }
        /// <summary>
        /// Adds no transaction handling of its own and simply delegates to SetValue.
        /// </summary>
        public virtual void SetValueTrans(string path, IConvertible value) {
            SetValue(path, value);
        }
        public virtual void SetValues(string path, IList<IConvertible> values) {
            if(index < 0) throw new TransactionException("DataHandle node is null");
            // A path is required because the values are written through SetValuePath below a group
            // node, not into the current node.
            if(path == null) throw new TransactionException("SetValues must specify path");
            IGroupNode groupNode = contextNodes[index].GetGroupNode();
            if(groupNode == null) throw new DataRestrictionException("DataHandle node is DataValueNode");
            SetValuePath cmd = new SetValuePath(groupNode, new DataPath(path), values);
            if(cmd.Execute() > 0) contextNodes[index].UpdateModified();
        }
        public virtual void RemoveValue(string path) {
            if(index < 0) throw new TransactionException("DataHandle node is null");
            IGroupNode groupNode = contextNodes[index].GetGroupNode();
            if(groupNode == null) throw new DataRestrictionException("DataHandle node is DataValueNode");
            // Passes DataNodeType.VALUE to the remove command, where RemoveNodes below passes
            // NONE.
            RemoveNodes cmd = new RemoveNodes(groupNode, new DataPath(path), DataNodeType.VALUE);
            if(cmd.Execute() > 0) contextNodes[index].UpdateModified();
        }
        public virtual void ClearAll() {
            if(index < 0) throw new TransactionException("DataHandle node is null");
            // Marks the node modified unconditionally, whether or not SetDefaults changed any
            // value.
            SetDefaults cmd = new SetDefaults(contextNodes[index]);
            cmd.Execute();
            contextNodes[index].UpdateModified();
        }
        public virtual void AddNode(IDataNode newNode) {
            if(index < 0) throw new TransactionException("DataHandle node is null");
            IGroupNode groupNode = contextNodes[index].GetGroupNode();
            if(groupNode == null) throw new DataRestrictionException("DataHandle node is DataValueNode");
            // Added straight to the group node without a command object, so the node is always
            // marked modified.
            groupNode.AddNode(newNode);
            contextNodes[index].UpdateModified();
        }
        public virtual void RemoveNodes(string path) {
            if(index < 0) throw new TransactionException("DataHandle node is null");
            IGroupNode groupNode = contextNodes[index].GetGroupNode();
            if(groupNode == null) throw new DataRestrictionException("DataHandle node is DataValueNode");
            // A null path is passed on as a null DataPath rather than being parsed.
            DataPath dataPath = (path == null) ? null : new DataPath(path);
            RemoveNodes cmd = new RemoveNodes(groupNode, dataPath, DataNodeType.NONE);
            if(cmd.Execute() > 0) contextNodes[index].UpdateModified();
        }
        public virtual void MergeNode(IDataNode newNode) {
            if(index < 0) throw new TransactionException("DataHandle node is null");
            IGroupNode groupNode = contextNodes[index].GetGroupNode();
            if(groupNode == null) throw new DataRestrictionException("DataHandle node is DataValueNode");
            // The result of Execute is not checked, so the node is marked modified even when the
            // merge changes nothing.
            MergeNodes cmd = new MergeNodes(groupNode, newNode);
            cmd.Execute();
            contextNodes[index].UpdateModified();
        }
        public virtual void ChangeName(string nodeName, string predicate, string newName) {
            if(index < 0) throw new TransactionException("DataHandle node is null");
            IGroupNode groupNode = contextNodes[index].GetGroupNode();
            if(groupNode == null) throw new DataRestrictionException("DataHandle node is DataValueNode");
            ChangeNodeName cmd = new ChangeNodeName(groupNode, nodeName, predicate, newName);
            if(cmd.Execute() > 0) contextNodes[index].UpdateModified();
        }
        public virtual void CreateNode(string name) {
            if(index < 0) throw new TransactionException("DataHandle node is null");
            IGroupNode groupNode = contextNodes[index].GetGroupNode();
            if(groupNode == null) throw new DataRestrictionException("DataHandle node is DataValueNode");
            CreateNodes cmd = new CreateNodes(groupNode, name);
            if(cmd.Execute() > 0) contextNodes[index].UpdateModified();
        }

        /// <summary>
        /// True only when the path resolves to a value node; a group node at that path gives false.
        /// </summary>
        public bool HasValue(string path) {
            return GetValueNode(path) != null;
        }
        /// <summary>
        /// Throws DataNotFoundException when no value node is found, including on an empty handle.
        /// </summary>
        public IConvertible GetValue(string path) {
            IValueNode valueNode = GetValueNode(path);
            if(valueNode != null) return valueNode.Value;
            else throw new DataNotFoundException(path);
        }

        /// <summary>
        /// Each typed getter comes in two forms: the one-argument form throws DataNotFoundException
        /// when the path has no value node.
        /// </summary>
        public bool GetBoolean(string path) {
            IValueNode valueNode = GetValueNode(path);
            if(valueNode != null) return valueNode.GetBoolean();
            else throw new DataNotFoundException(path);
        }

        /// <summary>
        /// The form with a default returns it when no value node is found and also hands it to the
        /// value node's own getter.
        /// </summary>
        public bool GetBoolean(string path, bool defaultVal) {
            IValueNode valueNode = GetValueNode(path);
            if(valueNode != null) return valueNode.GetBoolean(defaultVal);
            else return defaultVal;
        }

        public int GetInt(string path) {
            IValueNode valueNode = GetValueNode(path);
            if(valueNode != null) return valueNode.GetInt();
            else throw new DataNotFoundException(path);
        }

        public int GetInt(string path, int defaultVal) {
            IValueNode valueNode = GetValueNode(path);
            if(valueNode != null) return valueNode.GetInt(defaultVal);
            else return defaultVal;
        }

        public long GetLong(string path) {
            IValueNode valueNode = GetValueNode(path);
            if(valueNode != null) return valueNode.GetLong();
            else throw new DataNotFoundException(path);
        }

        public long GetLong(string path, long defaultVal) {
            IValueNode valueNode = GetValueNode(path);
            if(valueNode != null) return valueNode.GetLong(defaultVal);
            else return defaultVal;
        }

        public float GetFloat(string path) {
            IValueNode valueNode = GetValueNode(path);
            if(valueNode != null) return valueNode.GetFloat();
            else throw new DataNotFoundException(path);
        }

        public float GetFloat(string path, float defaultVal) {
            IValueNode valueNode = GetValueNode(path);
            if(valueNode != null) return valueNode.GetFloat(defaultVal);
            else return defaultVal;
        }

        public double GetDouble(string path) {
            IValueNode valueNode = GetValueNode(path);
            if(valueNode != null) return valueNode.GetDouble();
            else throw new DataNotFoundException(path);
        }

        public double GetDouble(string path, double defaultVal) {
            IValueNode valueNode = GetValueNode(path);
            if(valueNode != null) return valueNode.GetDouble(defaultVal);
            else return defaultVal;
        }

        public DateTime GetDateTime(string path) {
            IValueNode valueNode = GetValueNode(path);
            if(valueNode != null) return valueNode.GetDateTime();
            else throw new DataNotFoundException(path);
        }

        public DateTime GetDateTime(string path, DateTime defaultVal) {
            IValueNode valueNode = GetValueNode(path);
            if(valueNode != null) return valueNode.GetDateTime(defaultVal);
            else return defaultVal;
        }

        public string GetString(string path) {
            IValueNode valueNode = GetValueNode(path);
            if(valueNode != null) return valueNode.GetString();
            else throw new DataNotFoundException(path);
        }

        public string GetString(string path, string defaultVal) {
            IValueNode valueNode = GetValueNode(path);
            if(valueNode != null) return valueNode.GetString(defaultVal);
            else return defaultVal;
        }

    }
}
