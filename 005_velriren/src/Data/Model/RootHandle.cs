/*
 * As the top of the handle chain, queues every committed transaction and runs them one at a time.
 * Commits made while one is running, for example by subscribers reacting to a notification, wait
 * in the queue. After each effective run subscribers are notified, and a counter stops long chains
 * of transactions that trigger each other. Named data providers and data processors are also
 * registered here. Processors subscribe to the paths they read and are run once as soon as they
 * are added.
 */
using System;
using System.Collections.Generic;
using VelriRen.Data.Node;
using VelriRen.Log;


namespace VelriRen.Data.Model
{
  public class RootHandle : SubscriberHandle
  {
    /// <summary>
    /// Counts of back-to-back effective transactions: the first triggers a warning, and exceeding
    /// the second clears the whole queue.
    /// </summary>
    protected static readonly int TRANS_LOOP_WARNING = 100;
    protected static readonly int TRANS_LOOP_ERROR = 200;

    public int UnknownDataPolicy { get; set; }

    protected Logger log;
    protected ExprParser parser = new ExprParser();
    protected MetaGroupNode metaData;
    protected IGroupNode data;
    protected Queue<HandleTransaction> transactions;
    protected int transCount;
    /// <summary>
    /// While true, executed transactions do not notify subscribers. It is reset only when the queue
    /// drains.
    /// </summary>
    protected bool clearingSubscr;

    protected IDictionary<string, DataProvider> providers;
    protected IDictionary<string, DataProcessor> processors;


    /// <summary>
    /// The single root node is both the context node and `data`, and its group metadata becomes
    /// `metaData`. A null logger falls back to the default logger.
    /// </summary>
    public RootHandle(IGroupNode rootNode, Logger logger=null) : base(new List<IDataNode> { rootNode }, null, "") {
      log = logger == null ? FLog.GetDefaultLogger() : logger;
      transactions = new Queue<HandleTransaction>(32);
      data = rootNode;
      metaData = rootNode.GroupMeta;
    }


    protected RootHandle() : this(FLog.GetDefaultLogger()) {
    }
    /// <summary>
    /// Leaves `data` and `metaData` unassigned.
    /// </summary>
    protected RootHandle(Logger logger, int queueSize=32) : base("") {
      log = logger;
      transactions = new Queue<HandleTransaction>(queueSize);
    }

    public override void ClearModelHandles() {
      clearingSubscr = true;
      base.ClearModelHandles();
    }


    /// <summary>
    /// The head of the queue is the running transaction, because it is dequeued only after it
    /// finishes. If the head is already `inCommit`, this call came from inside an execution and
    /// only queues; otherwise the queue was empty and execution starts at once.
    /// </summary>
    protected override void DoTransaction(HandleTransaction t) {
      transactions.Enqueue(t);

      if (!transactions.Peek().inCommit) {
        ExecuteNextTransaction();
      } else {
        log.Debug("Queued $ for execution", t.ToString());
    } }


    /// <summary>
    /// Runs the head, then recurses for each queued transaction, so call depth grows with the
    /// number of chained commits.
    /// </summary>
    protected virtual void ExecuteNextTransaction() {
      HandleTransaction t = transactions.Peek();
      log.Debug("Executing $", t.ToString());
      t.inCommit = true;

      TransactionResult res = t.Execute(log);
      if (res != TransactionResult.NONE) {
        // If the data tree reports no actual change, the result is downgraded to NONE, so no
        // notification or loop counting happens.
        if (!data.UpdateModified()) {
          res = TransactionResult.NONE;
      } }

      if (res != TransactionResult.NONE) {
        if (!clearingSubscr) {
          NotifySubs(t.owner, res == TransactionResult.NODE);
        }
        // Counts effective runs only while others are waiting. For example, a subscriber that
        // commits again on every notification keeps the queue above one: the 100th such run logs a
        // warning and the 201st clears the queue. `TransactionsDone` runs only when the last
        // queued transaction had an effect.
        if (transactions.Count > 1) {
          transCount++;
          if (transCount == TRANS_LOOP_WARNING) {
            log.Warn("WARNING: Transaction looping detected", null);
          } else if (transCount > TRANS_LOOP_ERROR) {
            log.Error("Transaction loop limit exceeded - transaction canceled", null);
            transactions.Clear();
          }
        } else {
          transCount = 0;
          TransactionsDone();
    }   }


      if (t.callback != null) {
        // The callback always receives false here, whatever the result.
        t.callback(false);
      }


      // Modified flags are cleared after notification and callback, so both still see this
      // transaction's changes.
      data.ClearModified();
      // The queue may already be empty if the loop limit cleared it.
      if (transactions.Count > 0) {
        transactions.Dequeue();
      }
      if (log.IsDebug()) {
        log.Debug("Completed execution of $, new queue size #", t.ToString(), transactions.Count);
      }
      if (transactions.Count > 0) {
        log.Debug("DataModel getting next queued transaction");
        ExecuteNextTransaction();
      } else {
        clearingSubscr = false;
    } }


    protected virtual void TransactionsDone() {            // Method for Model to join on Done, if the Model contains DataLinks
    }


    #region Metadata manipulation
    
    /// <summary>
    /// Edits the metadata through the open transaction, relative to the current node's group node,
    /// and passes no path when `path` is null.
    /// </summary>
    public virtual void AddMetaNode(string path, MetaNode meta) {
      if (meta == null) {
        throw new TransactionException("AddMetaNode meta can't be null");
      }
      if (path==null) {
        AddDataUpdate(new AddMetaData(contextNodes[index].GetGroupNode(), null, meta));
      } else {
        AddDataUpdate(new AddMetaData(contextNodes[index].GetGroupNode(), new DataPath(path), meta));
      }
    }


    public virtual void RemoveMetaNode(string path, string metaName) {
      if (metaName == null) {
        throw new TransactionException("RemoveMetaNode metaName can't be null");
      }
      if (path==null) {
        AddDataUpdate(new RemoveMetaData(contextNodes[index].GetGroupNode(), null, metaName));
      } else {
        AddDataUpdate(new RemoveMetaData(contextNodes[index].GetGroupNode(), new DataPath(path), metaName));
    } }
    #endregion


    #region DataProvider and DataProcessor methods
    
    public bool HasDataProvider(string name) {
      if (providers == null) {
        return false;
      }
      return providers.ContainsKey(name);
    }


    /// <summary>
    /// The non-optional method to be used to add a provider.
    /// Place the provider in the RootHandle model and possibly true activation, which requires proper node configuration
    /// </summary>
    /// <param name="provider">DataProvider instance to be added, must have a unique name</param>
    /// <param name="contextPath">Path to the parent of the Provider config node</param>
    public void AddDataProvider(DataProvider provider, string contextPath) {
      string name = provider.Name;
      IDataPath path = new DataPath(contextPath).GetChildPath(name);
      IModelHandle handle = GetModelHandle(path.ToString(), DataNodeType.GROUP);

      if (providers == null) {
        providers = new Dictionary<string, DataProvider>();
      }
      if (providers.ContainsKey(name)) {
         throw new ArgumentException("Already has DataProvider with same name");
      }

      log.Info("Adding DataProvider $", name);
      provider.Init(handle);
      providers.Add(name, provider);
    }


    /// <summary>
    /// Throws when the name is not registered, even if no provider was ever added. The new instance
    /// is initialised with the old one before the old is cleared. Clear and restart errors are
    /// logged, not thrown, so the new provider is registered even if it failed to start.
    /// </summary>
    public void ReplaceDataProvider(DataProvider provider) {
      if (providers == null) {
        providers = new Dictionary<string, DataProvider>();
      }
      string name = provider.Name;

      if (!providers.ContainsKey(name)) {
         throw new ArgumentException("No DataProvider found with name " + name);
      }
      DataProvider old = providers[name];

      log.Info("Replacing DataProvider $ with new instance", name);
      provider.Init(null, old);

      try {
        old.Clear();
      } catch (DataProviderException pe) {
        log.Error("DataProvider deactivation error", pe);
      }

      providers[name] = provider;
      try {
        provider.Restart();
      } catch (DataNotFoundException) {
        log.Error("DataProvider $ missing configuration property for activation", name);
      } catch (DataProviderException pe) {
        log.Error("DataProvider could not be activated", pe);
    } }


    public void ClearDataProviders() {
      if (providers != null) {
        foreach(var v in providers.Values) {
          try {
            v.Clear();
          } catch (DataProviderException pe) {
            log.Error("DataProvider deactivation error", pe);
      } } }
      providers = null;
    }


    /// <summary>
    /// Returns false only when the provider is unknown, or needs configuration and got none.
    /// Activation errors are logged and still return true.
    /// </summary>
    public bool ActivateProvider(IDataUpdateSubscriber sub, string name, IDataNode config) {
      DataProvider p = null;

      if (providers != null && providers.ContainsKey(name)) {
        p = providers[name];
      }
      if (p != null) {
        if (p.NeedsConfig() && config==null) {
          log.Warn("DataProvider $ needs configuration", name);
          return false;
        }

        try {
          p.AddSubscr(sub, config);
        } catch (DataNotFoundException) {
          log.Error("DataProvider $ missing configuration property for activation", name);
          return true;
        } catch (DataProviderException pe) {
          log.Error("DataProvider could not be activated", pe);
          return true;
        }
        log.Info("DataProvider $ activated, count is #", name, p.ActivationCount());
        return true;
      } else {
        log.Warn("Could not find DataProvider $", name);
        return false;
    } }


    public void DeactivateProvider(IDataUpdateSubscriber sub, string name) {
      DataProvider p = null;

      if (providers != null && providers.ContainsKey(name)) {
        p = providers[name];
      }
      if (p != null) {
        try {
          p.RemoveSubscr(sub);
        } catch (DataProviderException pe) {
          log.Error("DataProvider deactivation error", pe);
        }
        log.Info("DataProvider $ activation removed, count is #", name, p.ActivationCount());
      }
    }


    /// <summary>
    /// A processor with an existing id replaces the earlier one after that one's subscriptions are
    /// removed. Rooted paths subscribe through this root, and others through the processor's own
    /// handle, scoped by `objNode` when it is given. The processor then runs once for its initial
    /// result. Any error is only logged, so a processor can stay registered with partial
    /// subscriptions.
    /// </summary>
    private void AddProcessor(DataProcessor proc, string objNode, IList<IDataPath> subscrPaths) {
      if (processors == null) {
        processors = new Dictionary<string, DataProcessor>();
      }
      log.Info("Adding DataProcessor $ to model", proc.Id);
      try {
        if (processors.ContainsKey(proc.Id)) {
          log.Warn("Duplicate DataProcessor $", proc.Id);
          DataProcessor removed = processors[proc.Id];
          RemoveSubscription(removed);
          processors.Remove(proc.Id);
        }
        processors.Add(proc.Id, proc);
        foreach(var p in subscrPaths) {
          if ((p.Flags & PathFlags.Root) >0) {
            MakeSubHandle(p.ToString(), proc, null, null, DataNodeType.NONE);
          } else if (objNode!=null) {
            proc.modelHandle.AddSubscription(objNode, proc, p.ToString(), null);
          } else {
            proc.modelHandle.AddSubscription(p.ToString(), proc);
        } }

        proc.OnDataValueUpdate(proc.modelHandle);
      } catch(Exception e) {
        log.Error("AddProcessor error", e);
    } }


    /// <summary>
    /// The processor works relative to the handle at `contextPath`, or to the root when no context
    /// is given or none is found.
    /// </summary>
    public void AddProcessor(DataProcessor proc, IList<string> subscrPaths, string contextPath=null) {
      IModelHandle handle = null;

      if (contextPath != null) {
        handle = GetModelHandle(contextPath, DataNodeType.GROUP);
      }
      if (handle != null) {
        proc.modelHandle = handle;
      } else {
        proc.modelHandle = this;
      }

      IList<IDataPath> dataPaths = new List<IDataPath>();
      foreach (var p in subscrPaths) {
        dataPaths.Add(new DataPath(p));
      }
      AddProcessor(proc, null, dataPaths);
    }


    /// <summary>
    /// Splits at the first '='. For example, "total = a + b" gives result path "total" and
    /// expression "a + b". The paths to subscribe are read from the shared parser right after
    /// parsing, so they belong to this expression.
    /// </summary>
    public void AddProcessor(string id, string contextPath, string expr) {
      IModelHandle handle = null;

      if (contextPath != null) {
        handle = GetModelHandle(contextPath, DataNodeType.GROUP);
      }
      int i = expr.IndexOf('=');
      if (i==-1) {
        throw new ExprParserException("Not a valid expression, must have '='", 0);
      }
      string resultPath = expr.Substring(0, i);
      string exprText = expr.Substring(i+1);
      ExprNode expression = parser.Parse(exprText.TrimStart(), handle);
      ExprProcessor exprProc = new ExprProcessor(id, resultPath.TrimEnd(), expression);
      if (handle != null) {
        exprProc.modelHandle = handle;
      } else {
        exprProc.modelHandle = this;
      }
      AddProcessor(exprProc, null, parser.ParsedPaths);
    }


    /// <summary>
    /// Same split and parse as the overload above, with `objNode` also passed to the processor and
    /// used to scope its non-rooted subscriptions.
    /// </summary>
    public void AddProcessor(string id, string contextPath, string objNode, string expr) {
      IModelHandle handle = null;

      if (contextPath != null) {
        handle = GetModelHandle(contextPath, DataNodeType.GROUP);
      }
      int i = expr.IndexOf('=');
      if (i==-1) {
        throw new ExprParserException("Not a valid expression, must have '='", 0);
      }
      string resultPath = expr.Substring(0, i);
      string exprText = expr.Substring(i+1);
      ExprNode expression = parser.Parse(exprText.TrimStart(), handle);
      ExprProcessor exprProc = new ExprProcessor(id, objNode, resultPath.TrimEnd(), expression);
      if (handle != null) {
        exprProc.modelHandle = handle;
      } else {
        exprProc.modelHandle = this;
      }
      AddProcessor(exprProc, objNode, parser.ParsedPaths);
    }
    #endregion
  }
}
