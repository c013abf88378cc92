using System;
using System.Collections.Generic;
using System.IO;
using VelriRen.Data.Node;
using VelriRen.Log;
using VelriRen.Util;

namespace VelriRen.Data.Model {
    /// <summary>
    /// Main class for handling a store of data instances.
    /// Root handle for all access to the data storage.
    /// </summary>
    public class ModelHandle : RootHandle {
        /// <summary>
        /// Serializer for the main instance named "". It is also the fallback for named instances,
        /// and only when it is set does TransactionsDone persist anything.
        /// </summary>
        protected IDataSerializer serializer;
        protected FileInfo mainFile;
        protected IDictionary<string, IDataSerializer> instanceSer;
        protected IDictionary<string, FileInfo> instanceFiles;

        /// <summary>
        /// The meta tree always holds a root group "model" (cardinality one) with a default
        /// instance group named "". Init methods and path lookups depend on that "" instance
        /// existing.
        /// </summary>
        public ModelHandle() {
            metaData = new MetaGroupNode("model", MetaNode.CARD_ONE);
            MetaGroupNode defNode = new MetaGroupNode("", MetaNode.CARD_INSTANCE);
            metaData.PutNode(defNode);
            data = new DataGroupNode(metaData);
        }
        public ModelHandle(Logger logger, int queueSize = 32) : base(logger, queueSize) {
            metaData = new MetaGroupNode("model", MetaNode.CARD_ONE);
            MetaGroupNode defNode = new MetaGroupNode("", MetaNode.CARD_INSTANCE);
            metaData.PutNode(defNode);
            data = new DataGroupNode(metaData);
        }

        /// <summary>
        /// Copy meta data definition from another model, optionally only one instance (by name).
        /// If no instance name is specified, all instances in the other model will be copied
        /// </summary>
        /// <param name="source">The source from which the meta data will be copied</param>
        /// <param name="instance">Optional instance name</param>
        public void CopyMetaData(ModelHandle source, string instance = null) {
            if(contextNodes != null) {
                log.Error("Can't copyMetaData to initialized DataModel", null);
                throw new TransactionException("Can't copyMetaData to initialized DataModel");
            }
            foreach(MetaNode node in source.metaData) {
                if(instance == null || instance == node.Name) metaData.PutNode(node);
            }
        }
        /// <summary>
        /// Add a new MetaGroupNode with instance cardinality.
        /// Must be done prior to initialization of the model.
        /// </summary>
        /// <param name="instanceMeta">The instance meta data to add</param>
        public void AddMetaInstance(MetaGroupNode instanceMeta) {
            if(contextNodes != null) {
                throw new TransactionException("Can't AddMetaInstance to initialized DataModel");
            }
            if((instanceMeta.Cardinality & MetaNode.CARD_FLAG_INSTANCE) == 0) {
                throw new TransactionException("Meta added by AddMetaInstance must be defined as INSTANCE");
            }
            metaData.PutNode(instanceMeta);
        }
        /// <summary>
        /// A null contextNodes means the model is not initialized. Meta changes are only allowed in
        /// that state, and every Init method returns early once it is set.
        /// </summary>
        protected void InitHandle() {
            if(contextNodes == null) {
                // Cleared before the handle goes live, so freshly loaded or created data does not
                // count as modified.
                data.ClearModified();
                // The handle always points at the default "" instance, even when other instances
                // exist.
                contextNodes = new IDataNode[] { data.GetGroupNode("") };
                index = 0;
            }
        }
        public void InitFromMeta() {
            if(contextNodes != null) return;    // already initialized from node(s)
            CreateNodes cmd = new CreateNodes(data);
            cmd.Execute();
            log.Info("DataModel initialized from meta data");
            InitHandle();
        }
        public void InitEmpty() {
            if(contextNodes != null) return;    // already initialized from node(s)
            data.Add(new DataGroupNode((MetaGroupNode)metaData.GetNode("")));
            log.Info("DataModel initialized to empty data");
            InitHandle();
        }
        public void InitFromModel(ModelHandle origin, string instance = null) {
            foreach(IDataNode node in origin.data) {
                if(instance == null || instance == node.Name) {
                    CloneNodes cmd = new CloneNodes(node);
                    cmd.Execute();
                    if(cmd.Result != null) data.AddNode(cmd.Result);
                }
            }
            InitHandle();
        }
        public void InitFromFile() {
            if(contextNodes != null) return;    // already initialized from node(s)

            log.Info("Initializing DataModel from file");
            if(serializer == null) {
                log.Error("No DataSerializer specified", null);
                throw new IOException("No DataSerializer specified");
            }

            TextReader tr = GetInputReader(null);
            if(tr == null) {
                log.Error("No data file specified", null);
                throw new IOException("No data file specified");
            }
            // Set before parsing so the serializer reads meta data along with values against the
            // "" instance meta.
            serializer.SetIncludeMeta(true);
            ParseResult result;
            try {
                result = serializer.DeSerialize(tr, (MetaGroupNode)metaData.GetNode(""));
            } finally {
                tr.Close();
            }

            // Parse errors are logged before the null check, so the cause is in the log when
            // initialization fails.
            foreach(LogEvent le in result.Errors) { log.Log(le); }
            if(result.Data == null) {
                log.Error("Error reading data from file - could not initialize model", null);
                throw new IOException("Error reading data from file - could not initialize model");
            }
            // Nothing is added and the handle stays uninitialized unless parsing produced data.
            data.Add(result.Data);
            log.Info("DataModel initialized from file");
            InitHandle();
        }

        /// <summary>
        /// Set the serializer used for persisting the data
        /// </summary>
        /// <param name="serializer">the DataSerializer</param>
        public void SetMainSerializer(IDataSerializer serializer) {
            this.serializer = serializer;
        }
        /// <summary>
        /// Set the file to be used for persisting the data
        /// </summary>
        /// <param name="file">The file</param>
        public void SetMainFile(FileInfo file) {
            mainFile = file;
        }
        /// <summary>
        /// Set the serializer used for persisting one data instance
        /// </summary>
        /// <param name="instanceName">Name of data instance</param>
        /// <param name="serializer">the DataSerializer</param>
        public void SetInstanceSerializer(string instanceName, IDataSerializer serializer) {
            if(instanceSer == null) instanceSer = new Dictionary<string, IDataSerializer>();
            // Dictionary.Add throws on a duplicate name, so each instance serializer can be set
            // only once.
            instanceSer.Add(instanceName, serializer);
        }
        /// <summary>
        /// Set the file to be used for persisting one data instance
        /// </summary>
        /// <param name="instanceName">Name of data instance</param>
        /// <param name="file">The file</param>
        public void SetInstanceFile(string instanceName, FileInfo file) {
            if(instanceFiles == null) instanceFiles = new Dictionary<string, FileInfo>();
            // Each instance file can be set only once, for the same reason.
            instanceFiles.Add(instanceName, file);
        }
        public void WriteToFile(string instanceName, FileInfo file) {
            IGroupNode instGroup;
            // A null name writes the main "" instance.
            if(instanceName == null) {
                instGroup = data.GetGroupNode("");
            } else {
                instGroup = data.GetGroupNode(instanceName);
            }
            if(instGroup == null) {
                log.Warn("No data instance found with name $", instanceName, 0);
                return;
            }
            // FileMode.Create truncates an existing file. Closing the writer below also closes
            // this stream.
            FileStream fs = file.Open(FileMode.Create, FileAccess.Write);
            StreamWriter sw = new StreamWriter(fs);
            try {
                WriteToStream(instGroup, sw);
            } finally {
                sw.Close();
            }
        }

        /// <summary>
        /// A null or "" name maps to the main file; other names look in instanceFiles. A null
        /// return means no file is configured, and callers skip or fail on it.
        /// </summary>
        protected virtual TextReader GetInputReader(string instanceName) {
            FileInfo file = null;
            if(instanceName == null || instanceName == "") {
                file = mainFile;
            } else if(instanceFiles != null) {
                instanceFiles.TryGetValue(instanceName, out file);
            }
            if(file == null) return null;
            return new StreamReader(file.OpenRead());
        }
        protected virtual TextWriter GetOutputWriter(string instanceName) {
            FileInfo file = null;
            if(instanceName == null || instanceName == "") {
                file = mainFile;
            } else if(instanceFiles != null) {
                instanceFiles.TryGetValue(instanceName, out file);
            }
            if(file == null) return null;
            // Opened with FileMode.Create, so each persist replaces the whole file.
            return new StreamWriter(file.Open(FileMode.Create, FileAccess.Write));
        }
        protected void WriteToStream(IGroupNode instance, TextWriter tw) {
            IDataSerializer ds = serializer;
            // A per-instance serializer only overrides for named instances. The "" instance always
            // uses the main serializer.
            if(instance.Name != "" && instanceSer != null) {
                if(instanceSer.ContainsKey(instance.Name)) {
                    ds = instanceSer[instance.Name];
                }
            }
            if(ds == null) {
                log.Error("No DataSerializer specified", null);
                throw new IOException("No DataSerializer specified");
            }
            ds.Serialize(instance, tw);
            // Flushed here because callers close the writer separately.
            tw.Flush();
        }
        /// <summary>
        /// Writes each top-level instance to its own target. Instances without a configured file
        /// are skipped silently.
        /// </summary>
        protected void PersistAll() {
            for(int i = 0; i < data.ChildCount; i++) {
                IGroupNode instData = data.Get(i).GetGroupNode();
                try {
                    TextWriter tw = GetOutputWriter(instData.Name);
                    if(tw != null) {
                        if(instData.Name == "") {
                            log.Info("Writing main data instance to file");
                        } else {
                            log.Info("Writing data instance $ to file", instData.Name, 0);
                        }
                        try {
                            WriteToStream(instData, tw);
                        } finally {
                            tw.Close();
                        }
                    }
                } catch(Exception e) {
                    log.Error("Error writing data to file", e);
                }
            }
        }
        public void SerializeModel(IDataSerializer ds, TextWriter tw) {
            ds.Serialize(data, tw);
        }

        protected override void TransactionsDone() {
            // With only instance serializers set and no main one, nothing is persisted after
            // transactions.
            if(serializer != null) {
                PersistAll();
            }
        }

        public override void AddMetaNode(string path, MetaNode meta) {
            if(contextNodes != null) {
                base.AddMetaNode(path, meta);
                return;
            }
            IDataPath dp;
            // Before initialization, paths resolve against the meta tree. Null means the root, and
            // a leading "/" gets a ":" prefix, e.g. "/a" becomes ":/a".
            if(path == null) {
                dp = new DataPath(":/");
            } else if(path.StartsWith("/")) {
                dp = new DataPath(":" + path);
            } else {
                dp = new DataPath(path);
            }
            MetaNode m = metaData.FindNode(dp);
            // The target must be a group. A value meta or an unknown path throws.
            if(m != null && m is MetaGroupNode) {
                ((MetaGroupNode)m).PutNode(meta);
            } else throw new TransactionException("Meta path not found");
        }

        public override void RemoveMetaNode(string path, string metaName) {
            if(contextNodes != null) {
                base.RemoveMetaNode(path, metaName);
                return;
            }
            // Unlike AddMetaNode, a null path is rejected here.
            if(path == null) throw new TransactionException("Must specify path to remove meta before initialization");
            IDataPath dp;
            if(path.StartsWith("/")) {
                dp = new DataPath(":" + path);
            } else {
                dp = new DataPath(path);
            }
            MetaNode m = metaData.FindNode(dp);
            if(m != null && m is MetaGroupNode) {
                ((MetaGroupNode)m).RemoveNode(metaName);
            } else throw new TransactionException("Meta path not found");
        }

        /// <summary>
        /// Resets all data value nodes to their default values
        /// </summary>
        /// <param name="onDone">callback with result of transaction</param>
        public void ResetDefaults(Action<bool> onDone = null) {
            log.Info("Reset data values to defaults");
            DataTransaction trans = new DataTransaction(this, subscriber, onDone, true);
            trans.updates.Add(new SetDefaults(data));
            DoTransaction(trans);
        }
        /// <summary>
        /// Copy all values in a DataModel or a model instance from a different model
        /// </summary>
        /// <param name="source">Model to copy from</param>
        /// <param name="instance">Instance name to copy, or null for copying all instances</param>
        public void CopyFromModel(ModelHandle source, string instance, Action<bool> onDone = null) {
            log.Info("Copy values from model");
            // The updates run inside one transaction, so the model is marked modified and
            // persisted once, after all merges.
            DataTransaction trans = new DataTransaction(this, subscriber, onDone, true);
            IList<IDataNode> instances = new List<IDataNode>();
            // A null instance collects every child of the source data.
            source.data.GetChildNodes(instances, instance);
            foreach(IDataNode node in instances) {
                MergeNodes mergeCmd = new MergeNodes(data, node, true);
                // Cloning is always on here, unlike MergeInstance where the caller chooses.
                mergeCmd.CloneNodes = true;
                trans.updates.Add(mergeCmd);
            }
            DoTransaction(trans);
        }
        /// <summary>
        /// Merge a data instance (i.e. GroupNode with meta instance cardinality) into the model
        /// through a data transaction.
        /// </summary>
        /// <param name="instance">Instance group node to be merged</param>
        public void MergeInstance(IGroupNode instance, bool clone, Action<bool> onDone = null) {
            log.Info("Merge data nodes as instance");
            DataTransaction trans = new DataTransaction(this, subscriber, onDone, true);
            MergeNodes mergeCmd = new MergeNodes(data, instance, true);
            mergeCmd.CloneNodes = clone;
            trans.updates.Add(mergeCmd);
            DoTransaction(trans);
        }
        /// <summary>
        /// Merge the first group node of another model into this model as a data instance
        /// through a data transaction.
        /// </summary>
        /// <param name="source">ModelHandle whose first GroupNode will be merged</param>
        public void MergeInstance(ModelHandle source, bool clone, Action<bool> onDone = null) {
            // Null when the source is not initialized or its first context node is not a group. In
            // that case nothing is merged and onDone is not called.
            IGroupNode instance = source.contextNodes?[0]?.GetGroupNode();
            if(instance != null) {
                log.Info("Merge data nodes as instance");
                DataTransaction trans = new DataTransaction(this, subscriber, onDone, true);
                MergeNodes mergeCmd = new MergeNodes(data, instance, true);
                mergeCmd.CloneNodes = clone;
                trans.updates.Add(mergeCmd);
                DoTransaction(trans);
            } else {
                log.Warn("No GroupNode to merge in ModelHandle");
            }
        }
    }
}
