/*
 * Abstract state-machine module controller that owns the user session. Subclasses define the
 * states, the session object, the auth object and the session modules. OnStart creates the session
 * object, opens this module's persistent config, makes sure a "sessions" group exists, and builds
 * the module list. OnExit leaves the state machine and drops all of these. Stored users are kept
 * as child nodes of "sessions" named by UserId. ProcessMessage handles app-wide commands such as
 * refresh, diagnostics and opening OS settings.
 */
using System;
using System.Collections.Generic;

using VelriRen.App;
using VelriRen.Data;
using VelriRen.Data.Model;
using VelriRen.Data.Node;
using VelriRen.Log;
using VelriRen.Util;


using Xamarin.Forms;

namespace VelriRen.Session
{
    public abstract class SessionController : ModuleControllerSM
    {
        public const string SESSION_VIEWS = "sessionViews";

        public const string WAIT_VIEW = "sessionWait";


        // Commands defined here are used by app to handle open settings and diagnostics
        public const int MES_LOGOUT = 1;
        public const int MES_CLEARTOKEN = 2;
        public const int MES_REFRESHTOKEN = 3;
        public const int MES_DIAGNOSTICS = 4;
        public const int MES_OSSETTINGS = 5;

        public const String CONF_SESSIONS = "sessions";

        public const String STATEREG_AUTH = "auth";



        /// <summary>
        /// Set in OnStart and cleared in OnExit, so the user store methods work only between the
        /// two.
        /// </summary>
        protected IModelHandle confHandle;
        protected ISessionData currentSession;
        protected ISessionData nextSession;
        protected SessionAuth auth;
        protected IDataLayer dataLayer;
        protected IList<ISessionModule> sessionModules;

        protected abstract void DefineStates();

        protected abstract ISessionData CreateSessionObject();

        protected abstract SessionAuth CreateAuth(ISessionData depl);

        protected abstract void CreateModules(IList<ISessionModule> modules);

        protected int AccessLevelNeeded = 1;

        public SessionController(DralavanApp app, ModuleDef def, int stateLimit)
            : base(app, def, stateLimit)
        {
            // DefineStates runs last here, after the view models exist. It runs inside the base
            // constructor call of any subclass, so that subclass's constructor body has not run
            // yet.
            StateView = new StateMachineVM(this, SESSION_VIEWS);  // Using standard session views
            StateView.ProcessView = new ProcessVM(this, WAIT_VIEW, null);

            DefineStates();
        }

        /// <summary>
        /// Adds an "auth" group to the state register the base class creates.
        /// </summary>
        protected override IGroupNode CreateStateReg()
        {
            IGroupNode reg = base.CreateStateReg();
            reg.AddNode(new DataGroupNode(STATEREG_AUTH), false);
            return reg;
        }


        /// <summary>
        /// Returns null by default. GetDataLayer returns the dataLayer field, which nothing in this
        /// class assigns.
        /// </summary>
        protected virtual IDataLayer CreateDataLayer(ISessionData depl, SessionAuth sa)
        {
            return null;
        }

        /// <summary>
        /// sessionModules is null before OnStart and after OnExit, so calls outside that window
        /// throw.
        /// </summary>
        public virtual void AddSessionModule(ISessionModule sm)
        {
            if (sessionModules == null)
                throw new InvalidOperationException("AddSessionModule called before OnStart");
            sessionModules.Add(sm);
        }



        public ISessionData GetSessionData()
        {
            return currentSession;
        }


        /// <summary>
        /// The entry path is "sessions/&lt;UserId&gt;", for example "sessions/demo". An existing
        /// entry is overwritten in place. Otherwise a new group named by UserId is filled through a
        /// BasicHandle and added under "sessions" in one transaction. currentSession.UserId must be
        /// set.
        /// </summary>
        protected virtual void StoreUser()
        {
            // Store the new user deployment in preferences
            IDataHandle dh = confHandle.GetHandle(CONF_SESSIONS + "/" + currentSession.UserId);
            if (dh.HasNode)
            {
                // Exists (and we *expect* it to be the same variant), just update
                this.Log.Debug("Updating stored user entry");

                dh.StartTransaction(null);
                currentSession.ToDataHandle(dh);
                dh.CommitTransaction();
            }
            else
            {
                // Create an entry
                this.Log.Debug("Creating new stored user entry");

                dh = confHandle.GetHandle(CONF_SESSIONS);
                dh.StartTransaction(null);
                DataGroupNode s = new DataGroupNode(currentSession.UserId);
                IDataHandle sh = new BasicHandle(s);
                currentSession.ToDataHandle(sh);
                dh.AddNode(s);
                dh.CommitTransaction();
            }
        }


        /// <summary>
        /// Removes the same "sessions/&lt;UserId&gt;" path that StoreUser writes, inside a
        /// transaction.
        /// </summary>
        protected virtual void UnstoreUser()
        {
            // Remove the user entry from preferences
            confHandle.StartTransaction(null);
            confHandle.RemoveNodes(CONF_SESSIONS + "/" + currentSession.UserId);
            confHandle.CommitTransaction();
        }


        /// <summary>
        /// The session object is created before the config is opened.
        /// </summary>
        public override void OnStart()
        {
            currentSession = CreateSessionObject();

            // Config we store in
            confHandle = App.GetPersistentProperties().GetModelHandle(ModuleId, DataNodeType.RECORD);

            // Stored Users
            IDataHandle dh = confHandle.GetHandle(CONF_SESSIONS);
            // Only the "sessions" group is created on first run; user entries are added later by
            // StoreUser.
            if (dh.HasNode)
            {
                Log.Info("Has # stored users", null, dh.ChildCount);
            }
            else
            {
                // First login - no users ever registered
                Log.Info("Has no stored users");
                confHandle.StartTransaction(null);
                confHandle.AddNode(new DataGroupNode(CONF_SESSIONS));
                confHandle.CommitTransaction();
            }

            // Modules
            sessionModules = new List<ISessionModule>();
            CreateModules(sessionModules);
        }

        public override void OnExit()
        {
            // The state is set to -1 before the session and config references are dropped.
            SetState(-1);
            currentSession = null;
            nextSession = null;
            confHandle = null;
            sessionModules = null;
        }


        public override IDataLayer GetDataLayer()
        {
            return dataLayer;
        }


        /*
         * Handle Messages 
         * 
         * - because of the singleton nature of session controller it means we can handle requests for app level
         *   stuff (clear token, refresh, even logout)
         */
        override protected bool ProcessMessage(DataMessage message)
        {
            if (message.Id == MES_CLEARTOKEN)
            {
                return true;
            }
            if (message.Id == MES_REFRESHTOKEN)
            {
                if (auth != null)
                    auth.DoRefreshAsync();
                return true;
            }
            if (message.Id == MES_DIAGNOSTICS)
            {
                App.SendDiagnostics("Session diagnostics", true);
                return true;
            }
            if (message.Id == MES_OSSETTINGS)
            {
                App.OpenAppSettings();
                return true;
            }
            return false;
        }
    }


}
