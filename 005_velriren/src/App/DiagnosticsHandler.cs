/*
 * Collects diagnostics and hands them to subclass-defined senders. DiagnosticsErrorLog is a log
 * output that turns passing error events into LogEvents and calls SendError on its
 * DiagnosticsHandler. The abstract handler is an app service. It turns the in-memory log and, for
 * diagnostics, a serialized data handle into strings, then passes them to the abstract
 * DoSendError, DoSendDiag and DoSendEvent methods. OnStart must have run before SendDiagnostics,
 * because that method writes through the logger stored there.
 */
using System;
using System.IO;
using VelriRen.Data;
using VelriRen.Data.Node;
using VelriRen.Log;
using VelriRen.UI;

namespace VelriRen.App
{
    public class DiagnosticsErrorLog:LogOutput
    {
        private DiagnosticsHandler diag;

        public DiagnosticsErrorLog(DiagnosticsHandler dh)
        {
            diag = dh;
        }
        /// <summary>
        /// Only error events pass. The event's level must be at least the inherited level, and its
        /// category must equal the inherited category when one is set. A passing event is stamped
        /// with the current UTC ticks.
        /// </summary>
        public override void Log(string module, int level, bool error, string category, string evnt, string content, int code, Exception ex)
        {
            if (!error)
                return;
            if (this.level > level)
                return;
            if (this.category != null && this.category != category)
                return;
            diag.SendError(new LogEvent(DateTime.UtcNow.Ticks, module, level, error, category, evnt, content, code, ex));
        }
    }

    public abstract class DiagnosticsHandler : IAppService
    {
        protected Logger log;
        protected IModelHandle stateReg;
        protected JsonSerializer jsonSer;
        protected MemoryLog memoryLog;

        public abstract string Name { get; }

        /// <summary>
        /// This service declares no configuration definition.
        /// </summary>
        public MetaGroupNode ConfigDef => null;

        public DiagnosticsHandler(MemoryLog ml)
        {
            jsonSer = new JsonSerializer();
            // The serializer is configured once here with a tab character and a count of one, and
            // SendDiagnostics reuses it for every call.
            jsonSer.SetOutputFormat('\t', 1);
            memoryLog = ml;
        }

        public virtual void OnStart(Logger l, IModelHandle stateHandle, IModelHandle config)
        {
            log = l;
            stateReg = stateHandle;
        }

        public virtual void OnExit()
        {
            stateReg = null;
        }

        public virtual void OnGuiShown()
        {
        }

        public virtual void OnGuiHidden()
        {
        }

        /// <summary>
        /// The handler never asks for platform permissions, so OnPermissionResult has nothing to
        /// do.
        /// </summary>
        public bool RequestPermissions()
        {
            return false;
        }

        public void OnPermissionResult(string[] permissions, bool[] granted)
        {
        }

        /// <summary>
        /// Without a memory log the logs argument is null. Otherwise the log buffer is written into
        /// a memory stream and read back as one string.
        /// </summary>
        public void SendError(LogEvent le)
        {
            if (memoryLog == null)
            {
                DoSendError(le, null);
                return;
            }
            MemoryStream stream = new MemoryStream();
            TextWriter output = new StreamWriter(stream);
            memoryLog.WriteLog(output);
            // The writer must be flushed and the stream rewound before reading; otherwise buffered
            // text is missing and the reader starts at the end, returning an empty string.
            output.Flush();
            stream.Flush();
            stream.Seek(0, SeekOrigin.Begin);
            TextReader input = new StreamReader(stream);
            DoSendError(le, input.ReadToEnd());

            output.Close();
            input.Close();
        }

        /// <summary>
        /// Serializes the data handle to JSON first, then captures the log buffer. Unlike
        /// SendError, it passes an empty string rather than null for the logs when there is no
        /// memory log.
        /// </summary>
        public void SendDiagnostics(string msg, IDataHandle data)
        {
            log.Info("DiagnosticsHandler will send state and log with message $", msg);

            MemoryStream stream = new MemoryStream();
            TextWriter output = new StreamWriter(stream);
            data.Serialize(jsonSer, output, false);
            output.Flush();
            stream.Flush();
            stream.Seek(0, SeekOrigin.Begin);
            TextReader input = new StreamReader(stream);
            var json = input.ReadToEnd();
            output.Close();
            input.Close();

            if (memoryLog == null)
            {
                DoSendDiag(msg, json, "");
                return;
            }

            // A fresh stream holds the log text, so its Length after flushing is the byte count
            // reported in the debug line.
            stream = new MemoryStream();
            output = new StreamWriter(stream);
            memoryLog.WriteLog(output);
            output.Flush();
            stream.Flush();
            stream.Seek(0, SeekOrigin.Begin);
            log.Debug("Log buffer bytes to send: #", null, (int)stream.Length);
            input = new StreamReader(stream);

            DoSendDiag(msg, json, input.ReadToEnd());
            output.Close();
            input.Close();
        }

        public void SendEvent(LogEvent le)
        {
            DoSendEvent(le);
        }

        /// <summary>
        /// Subclasses supply the transport for each kind of report; the public Send methods only
        /// prepare the strings.
        /// </summary>
        protected abstract void DoSendError(LogEvent le, string logs);
        protected abstract void DoSendDiag(string msg, string srJson, string logs);
        protected abstract void DoSendEvent(LogEvent le);
    }
}
