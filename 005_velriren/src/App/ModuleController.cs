/*
 * Base controller for one app module. It builds a logger named from the app id and module id. It
 * registers the module's state node in the app state manager and keeps the handle to it. It holds
 * module status as bit flags, and a committed change marks ModuleStatus modified on that handle so
 * subscribers are notified. Lifecycle, data, view and message hooks are virtual and do nothing by
 * default.
 */
using System.Net.Http;
using System.Timers;
using VelriRen.Data;
using VelriRen.Data.Node;
using VelriRen.Log;
using VelriRen.Util;

namespace VelriRen.App
{
    public class ModuleController : IDataUpdateSubscriber
    {
        /// <summary>
        /// Waiting status shares its value with ProcessState.VISIBLE.
        /// </summary>
        public const int STATUS_WAIT = ProcessState.VISIBLE;

        public string ModuleId { get; }
        private int moduleStatus;
        public int ModuleStatus => moduleStatus;
        protected Logger log;
        public Logger Log => log;
        public DralavanApp App { get; }
        public IViewManager Gui => App.GetViewManager();

        public IModelHandle StateReg { get; }

        public ModuleController(DralavanApp app, ModuleDef def)
        {
            ModuleId = def.ModuleId;
            log = FLog.GetLogger(app.DralavanAppId + "." + ModuleId);
            App = app;
            // When an override returns null, no node is added and StateReg stays null.
            var reg = CreateStateReg();
            if (reg != null)
            {
                var stateMan = App.GetStateManager();
                
                // The node is added inside a transaction and committed before the handle is looked
                // up by ModuleId, so the lookup can find it.
                stateMan.StartTransaction();
                stateMan.AddNode(reg);
                stateMan.CommitTransaction();

                StateReg = stateMan.GetModelHandle(ModuleId);
            }
        }

        protected virtual IGroupNode CreateStateReg()
        {
            // By default the controller object itself is registered as the module's state node
            // under ModuleId.
            return new ObjectNode(this, ModuleId);
        }

        /// <summary>
        /// Replaces the whole status value and commits only when it differs. The return value tells
        /// whether anything changed.
        /// </summary>
        protected bool SetModuleStatus(int newStatus)
        {
            if (newStatus != moduleStatus)
            {
                moduleStatus = newStatus;
                CommitStatusFlags();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Sets or clears bits without committing. A caller must follow with CommitStatusFlags to
        /// notify subscribers. For example, status 0x01 with SetStatusFlag(0x04) becomes 0x05, and
        /// RemoveStatusFlag(0x01) then leaves 0x04.
        /// </summary>
        protected void SetStatusFlag(byte flag)
        {
            moduleStatus |= flag;
        }

        protected void RemoveStatusFlag(byte flag)
        {
            moduleStatus &= ~flag;
        }

        public bool HasStatusFlag(byte flag)
        {
            return (moduleStatus & flag) != 0;
        }

        protected virtual void CommitStatusFlags()
        {
            StateReg.SetModified(nameof(ModuleStatus));
        }

        public virtual void OnStart()
        {
        }

        public virtual void OnExit()
        {
        }

        public virtual void OnDataValueUpdate(IModelHandle data)
        {
        }

        public virtual DralavanViewModel GetViewModel(string viewId)
        {
            return null;
        }

        public virtual IDataLayer GetDataLayer()
        {
            return null;
        }

        public virtual void OnMessage(DataMessage message)
        {
        }
    }
}
