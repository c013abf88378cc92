/*
 * A handle over a list of data nodes and one current position (`index`) that reads values and
 * queues edits, with paths resolved against the current node's group node. A rooted path whose
 * current node is not a group falls back to the nearest group node up the parent handle chain.
 * Every edit goes through `AddDataUpdate` into the open `DataTransaction`, so callers must call
 * `StartTransaction` first and `CommitTransaction` afterwards. On commit the transaction is passed
 * up the parent chain, and the topmost handle executes it. A handle without a parent runs it
 * directly and marks its current node as updated.
 */
using System;
using System.Collections.Generic;
using VelriRen.Data.Node;
using VelriRen.Log;


namespace VelriRen.Data.Model
{
  public class NodeHandle : BasicHandle
  {
    /// <summary>
    /// Handle this one was created from, used to find a group node for rooted paths and to pass
    /// committed transactions upward.
    /// </summary>
    protected NodeHandle parentHandle;
    /// <summary>
    /// At most one open transaction per handle; a child handle's transaction is separate from its
    /// parent's.
    /// </summary>
    protected DataTransaction openTransaction;

    public NodeHandle(NodeHandle parent) : base() {
      parentHandle = parent;
    }

    public NodeHandle(IList<IDataNode> nodes, NodeHandle parent) : base(nodes) {
      parentHandle = parent;
    }

    /// <summary>
    /// Checks only the first context node, not the one at `index`. If it is absent or not a group,
    /// the search repeats on each parent handle in turn, so the result is the first group node
    /// found going up the chain, or null.
    /// </summary>
    protected IGroupNode FindGroupNode() {
      IGroupNode res = null;
      if (contextNodes != null && contextNodes.Length > 0) {
        res = contextNodes[0].GetGroupNode();
      }
      if (res == null && parentHandle != null) {
        res = parentHandle.FindGroupNode();
      }
      return res;
    }


    #region Low level value access: GetHandle, GetChildHandle, GetValue, GetValue, GetValueNode, Eval

    /// <summary>
    /// With a null path the result is just the current node. With a path, the nodes are found from
    /// the current node's group node, or from an ancestor's for rooted paths. Null is returned when
    /// no group node could be chosen, or when `index` is negative and the path is null.
    /// </summary>
    protected override IList<IDataNode> GetDataNodes(string path) {
      IList<IDataNode> nodes = null;

      if (index >=0 && path == null) {
        nodes = new List<IDataNode>();
        nodes.Add(contextNodes[index]);
      } else if (path != null) {
        IDataPath p = new DataPath(path);
        IGroupNode context = null;
        if (index >=0) {
          context = contextNodes[index].GetGroupNode();
        }
        if (context == null && (p.Flags & PathFlags.Root) >0) {
          context = FindGroupNode();
        }
        if (context != null) {
          nodes = p.GetNodes(context);
      } }

      return nodes;
    }


    /// <summary>
    /// When a path matches several nodes only the first one's value node is returned. For example,
    /// three matches give `nodes[0].GetValueNode()`, and zero matches give null.
    /// </summary>
    protected override IValueNode GetValueNode(string path) {
      if (index >=0 && path == null) {
        return contextNodes[index].GetValueNode();
      }  else if (path != null) {
        IDataPath p = new DataPath(path);
        IGroupNode context = null;
        if (index >=0) {
          context = contextNodes[index].GetGroupNode();
        }
        if (context == null && (p.Flags & PathFlags.Root) >0) {
          context = FindGroupNode();
        }
        if (context != null) {
          IList<IDataNode> nodes = p.GetNodes(context);
          if (nodes.Count == 0) {
            return null;
          }  else {
            return nodes[0].GetValueNode();
          }
        }
     }
      return null;
    }


    /// <summary>
    /// Never returns null: an unresolved path still yields an empty child handle, which keeps this
    /// handle as its parent.
    /// </summary>
    public override IDataHandle GetHandle(string path) {
      IList<IDataNode> nodes = GetDataNodes(path);
      if (nodes != null) {
        return new NodeHandle(nodes, this);
      } else {
        return new NodeHandle(this);
      }
    }


    /// <summary>
    /// The predicate text is parsed again on every call. With a negative `index` the new handle
    /// holds an empty list.
    /// </summary>
    public override IDataHandle GetChildHandle(string nodeName, string predicate=null) {
      List <IDataNode> nodes = new List<IDataNode>();

      if (index >= 0) {
        ExprNode predicateExpr = null;
        if (predicate != null) {
          ExprParser p = new ExprParser();
          predicateExpr = p.Parse(predicate);
        }
        contextNodes[index].GetChildNodes(nodes, nodeName, predicateExpr);                  // Re-structured to avoid new lists
      }

      return new NodeHandle(nodes, this);
    }


    /// <summary>
    /// Unlike the path methods, this always falls back to `FindGroupNode` when the current node is
    /// not a group, whether or not a path is rooted. The expression is then evaluated against that
    /// context, which may be null.
    /// </summary>
    public override IConvertible Eval(ExprNode expr) {
      IGroupNode context = null;
      if (index >= 0) {
        context = contextNodes[index].GetGroupNode();
      }
      if (context == null) {
        context = FindGroupNode();
      }
      return expr.GetValue(context);
    }

    #endregion



    #region Transactions and execution
    
    /// <summary>
    /// `inCommit` is set by the root while the transaction executes, so that commits made during
    /// that execution can be told apart and queued.
    /// </summary>
    public abstract class HandleTransaction : ITransaction
    {
      internal readonly NodeHandle handle;
      internal readonly IDataUpdateSubscriber owner;
      internal readonly Action<bool> callback;
      internal bool inCommit = false;
      protected HandleTransaction(NodeHandle handle, IDataUpdateSubscriber owner, Action<bool> callback) {
        this.handle = handle;
        this.owner = owner;
        this.callback = callback;
      }
      public abstract TransactionResult Execute(Logger log=null);
    }


    /// <summary>
    /// Changes no values: it only flags the given nodes as modified and reports the fixed result
    /// (VALUE by default), so subscribers can be notified.
    /// </summary>
    protected class ModifyTransaction : HandleTransaction
    {
      readonly TransactionResult result;
      readonly IList<IDataNode> nodes;

      internal ModifyTransaction(NodeHandle handle, IDataUpdateSubscriber owner, IList<IDataNode> target, TransactionResult res=TransactionResult.VALUE)
                                             : base(handle, owner, null) {
        nodes = target;
        result = res;
      }

      public override TransactionResult Execute(Logger log=null) {
        foreach (var n in nodes) {
          n.IsModified = true;
        }
        return result;
      }

      public override string ToString() {
        return "ModifyTransaction";
      }
    }


    protected class DataTransaction : HandleTransaction
    {
      internal List<ITransaction> updates;
      private readonly bool intern;
      private int UnknownDataPolicy;
      IList<LogEvent> errors;

      internal DataTransaction(NodeHandle handle, IDataUpdateSubscriber owner, Action<bool> callback, bool intern)
                                          : base(handle, owner, callback) {
        this.intern = intern;
        updates = new List<ITransaction>();
      }

      /// <summary>
      /// Updates run in insertion order, and the result is the highest `TransactionResult` any of
      /// them returned. A failing update is recorded in `errors` and logged, then the rest still
      /// run, so a transaction can be applied in part.
      /// </summary>
      public override TransactionResult Execute(Logger log=null) {
        TransactionResult res = TransactionResult.NONE;
        foreach (var t in updates) {
          try {
            TransactionResult r = t.Execute(log);
            if (r > res) {
              res = r;
            }
          } catch (Exception ex) {
            if (errors==null) {
              errors = new List<LogEvent>();
            }
            LogEvent le = new LogEvent("A DataTransaction operation failed", ex);
            errors.Add(le);
            if (log != null) {
              log.Error(le.Event, ex);
            }
        } }
        return res;
      }

      public override string ToString() {
        return "DataTransaction";
    } }


    /// <summary>
    /// Non-root handles only forward the transaction. The handle with no parent executes it and
    /// updates the modified state only when something changed.
    /// </summary>
    protected virtual void DoTransaction(HandleTransaction t) {
      if (parentHandle != null) {
        parentHandle.DoTransaction(t);
        return;
      }
      if (t.Execute() > TransactionResult.NONE) {
        contextNodes[index].UpdateModified();
      }
    }


    public override bool HasOpenTransaction() {
      return openTransaction != null;
    }


    /// <summary>
    /// Throws instead of nesting, so `SetValueTrans` also fails while another transaction is open
    /// on this handle.
    /// </summary>
    public override void StartTransaction(IDataUpdateSubscriber owner=null, Action<bool> onDone=null) {
      if (openTransaction != null) {
        throw new TransactionException("Already has open transaction");
      }
      openTransaction = new DataTransaction(this, owner, onDone, false);
    }


    /// <summary>
    /// Commits of the open transaction is one exists
    /// </summary>
    public override void CommitTransaction() {
      if (openTransaction != null) {
        // If `DoTransaction` throws, the next line is skipped and the transaction stays open.
        DoTransaction(openTransaction);
        openTransaction = null;
    } }


    /// <summary>
    /// Nothing queued has been applied yet, because updates only run on commit, so dropping the
    /// transaction discards them.
    /// </summary>
    public override void CancelTransaction() {
      openTransaction = null;
    }


    /// <summary>
    /// Every edit method below ends here and therefore throws `TransactionException` unless
    /// `StartTransaction` was called first.
    /// </summary>
    protected void AddDataUpdate(ITransaction trans) {
      if (openTransaction == null) {
        throw new TransactionException("Attempt to change data outside transaction");
      }
      openTransaction.updates.Add(trans);
    }
    #endregion


    #region Model manipulations
    
    /// <summary>
    /// A null path targets the current node, which must be a value node. A non-null path is stored
    /// with the context chosen now, so the context is fixed when the edit is queued, not when it
    /// runs.
    /// </summary>
    public override void SetValue(string path, IConvertible value) {
      if (path == null) {
        if (index < 0) {
          throw new TransactionException("DataHandle node is null");
        }
        IValueNode n = contextNodes[index].GetValueNode();
        if (n == null) {
          throw new TransactionException("DataHandle node is DataGroupNode");
        }
        AddDataUpdate(new UpdateValueNode(n, value));
      } else {
        IDataPath p = new DataPath(path);

        IGroupNode context = null;
        if (index >=0) {
          context = contextNodes[index].GetGroupNode();
        }
        if (context == null && (p.Flags & PathFlags.Root) >0) {
          context = FindGroupNode();
        }

        if (context == null) {
          throw new DataRestrictionException("DataHandle doesn't have node for SetValue");
        }
        AddDataUpdate(new SetValuePath(context, p, value));
      }
    }


    /// <summary>
    /// Opens and commits its own transaction around a single `SetValue`. When `SetValue` throws,
    /// the transaction is cancelled before the exception propagates, so the handle is not left with
    /// an open transaction.
    /// </summary>
    public override void SetValueTrans(string path, IConvertible value) {
      StartTransaction();
      try {
        SetValue(path, value);
      } catch {
        CancelTransaction();
        throw;
      }
      CommitTransaction();
    }


    /// <summary>
    /// Unlike `SetValue`, this has no current-node form, so a path is required.
    /// </summary>
    public override void SetValues(string path, IList<IConvertible> values) {
      if (path == null)      {
        throw new TransactionException("SetValues must specify path");
      }
      IDataPath p = new DataPath(path);

      IGroupNode context = null;
      if (index >=0) {
        context = contextNodes[index].GetGroupNode();
      }
      if (context == null && (p.Flags & PathFlags.Root) >0) {
        context = FindGroupNode();
      }

      if (context == null) {
        throw new DataRestrictionException("DataHandle doesn't have node for SetValues");
      }
      AddDataUpdate(new SetValuePath(context, p, values));
    }


    /// <summary>
    /// Only value nodes matched by the path are removed (`DataNodeType.VALUE`), while `RemoveNodes`
    /// below removes any type.
    /// </summary>
    public override void RemoveValue(string path) {
      IDataPath p = new DataPath(path);

      IGroupNode context = null;
      if (index >=0) {
        context = contextNodes[index].GetGroupNode();
      }
      if (context == null && (p.Flags & PathFlags.Root) >0) {
        context = FindGroupNode();
      }

      if (context == null) {
        throw new DataRestrictionException("DataHandle doesn't have node for RemoveValue");
      }
      AddDataUpdate(new RemoveNodes(context, p, DataNodeType.VALUE));
    }


    /// <summary>
    /// Queues a reset of the current node to defaults and needs a current node.
    /// </summary>
    public override void ClearAll() {
      if (index < 0) {
        throw new TransactionException("DataHandle node is null");
      }
      AddDataUpdate(new SetDefaults(contextNodes[index]));
    }


    public override void AddNode(IDataNode newNode) {
      if (index < 0) {
        throw new TransactionException("DataHandle node is null");
      }
      if (newNode == null) {
        throw new TransactionException("AddNode newNode can't be null");
      }
      IGroupNode parent = contextNodes[index].GetGroupNode();
      if (parent == null) {
        throw new DataRestrictionException("DataHandle node is DataValueNode");
      }
      AddDataUpdate(new AddNode(parent, newNode));
    }


    /// <summary>
    /// A null path is allowed here and passed on as null. The rooted-path fallback is then skipped,
    /// so only the current group node can be the context.
    /// </summary>
    public override void RemoveNodes(string path) {
      IDataPath p = path==null ? null : new DataPath(path);

      IGroupNode context = null;
      if (index >=0) {
        context = contextNodes[index].GetGroupNode();
      }
      if (context == null && p!=null  && (p.Flags & PathFlags.Root) >0) {
        context = FindGroupNode();
      }

      if (context == null) {
        throw new DataRestrictionException("DataHandle doesn't have node for RemoveValue");
      }
      AddDataUpdate(new RemoveNodes(context, p, DataNodeType.NONE));
    }


    /// <summary>
    /// Merge node into the group node referenced by the handle.
    /// </summary>
    /// <param name="newNode">Node to merge</param>
    public override void MergeNode(IDataNode newNode) {
      if (index < 0) {
        throw new TransactionException("DataHandle node is null");
      }
      if (newNode == null) {
        throw new TransactionException("MergeNode newNode can't be null");
      }
      IGroupNode parent = contextNodes[index].GetGroupNode();
      if (parent == null) {
        throw new DataRestrictionException("DataHandle node is DataValueNode");
      }
      AddDataUpdate(new MergeNodes(parent, newNode));
    }


    public override void ChangeName(string nodeName, string predicate, string newName) {
      if (index < 0) {
        throw new TransactionException("DataHandle node is null");
      }
      IGroupNode parent = contextNodes[index].GetGroupNode();
      if (parent == null) {
        throw new DataRestrictionException("DataHandle node is DataValueNode");
      }

      AddDataUpdate(new ChangeNodeName(parent, nodeName, predicate, newName));
    }


    /// <summary>
    /// Like `AddNode`, `MergeNode` and `ChangeName`, this requires the current node to be a group
    /// node, which becomes the parent of the change.
    /// </summary>
    public override void CreateNode(string name) {
      if (index < 0) {
        throw new TransactionException("DataHandle node is null");
      }
      IGroupNode parent = contextNodes[index].GetGroupNode();
      if (parent == null) {
        throw new DataRestrictionException("DataHandle node is DataValueNode");
      }

      AddDataUpdate(new CreateNodes(parent, name));
    }
    #endregion
  }
}
