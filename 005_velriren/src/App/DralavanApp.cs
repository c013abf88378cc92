/*
 * Hosts the application lifecycle. It owns a state model, a persistent property store, and ordered
 * lists of services and modules, and drives them through init, start, GUI show and hide, and exit.
 * The startTime field tracks the phase: -1 before ApplicationInit, 0 once initialized or after
 * exit, and UTC ticks while running. Services must therefore be registered before ApplicationInit,
 * and start happens lazily from StartApp, the GUI callbacks or CreateModule. ApplicationInit
 * gathers config definitions from services and modules, loads the properties and records app and
 * device info. Module controllers are built on demand by reflection, and messages for modules not
 * yet created are held until those modules exist.
 */
using System;
using System.Collections.Generic;
using VelriRen.Data;
using VelriRen.Data.Model;
using VelriRen.Data.Node;
using VelriRen.Log;
using VelriRen.Mes;
using VelriRen.XF;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace VelriRen.App {

  /// <summary>
  /// One instance is shared through SetDralavanApp and GetDralavanApp. Subclasses supply the
  /// platform hooks that are empty here, such as ExitApp, ShowToast, OpenStorePage and the
  /// background task methods.
  /// </summary>
  public class DralavanApp {

    public const string BASE_LOGGER = "App";
    public const string STATEMAN_LOGGER = "StateReg";

    /// <summary>
    /// Stored as the app code in the AppId state group and used as the prefix of every logger name
    /// created here.
    /// </summary>
    public readonly string DralavanAppId;
    public readonly string AppLoggerName;

    /// <summary>
    /// Persistent keys: the last seen build number, compared on each init, and the push token
    /// written by OnPushToken.
    /// </summary>
    public const string APP_PROPERTY_VERSION = "appPropVersion";
    public const string APP_PROPERTY_PUSHID = "appPropPushId";

    /// <summary>
    /// Names of the AppId state group and its values, filled by ApplicationInit.
    /// </summary>
    public const string STATE_APPID = "AppId";
    public const string STATE_APPID_CODE = "code";
    public const string STATE_APPID_PACKAGE = "package";
    public const string STATE_APPID_CURRENT = "versionInt";
    public const string STATE_APPID_PREVIOUS = "versionPrev";
    public const string STATE_APPID_VSTRING = "versionStr";
    public const string STATE_APPID_NAME = "appname";

    /// <summary>
    /// Names of the Device state group and its values, filled by ApplicationInit from DeviceInfo.
    /// </summary>
    public const string STATE_DEVICE = "Device";
    public const string STATE_DEVICE_PLATFORM = "platform";
    public const string STATE_DEVICE_VERSION = "version";
    public const string STATE_DEVICE_MANUFACTURER = "manufacturer";
    public const string STATE_DEVICE_MODEL = "model";
    public const string STATE_DEVICE_NAME = "name";

    /// <summary>
    /// Message id that, when sent with no address, makes the base OnMessage call ExitApp.
    /// </summary>
    public const int MES_EXIT = 1;

    protected Logger log;
    private ModelHandle stateManager;
    /// <summary>
    /// Modules in registration order; lookups by id take the first match.
    /// </summary>
    private IList<ModuleDef> moduleList;
    /// <summary>
    /// Services in registration order; start, exit and GUI callbacks run over them in this order.
    /// </summary>
    protected IList<IAppService> appServices;
    private PropertyManager propertyManager;

    protected PageManager pageManager;
    protected MessageService mesService;
    protected DiagnosticsHandler diagnostics;
    protected ISoundManager soundManager;

    protected BackgroundMode backgroundMode;
    protected IDictionary<string, DataMessageDef> messageDefs;
    /// <summary>
    /// Messages for modules that have no controller yet, held until CreateModule delivers them; the
    /// list is created on first use.
    /// </summary>
    protected List<DataMessage> messageStore;

    /// <summary>
    /// Off and Active are aliases with the same values as OFF and ACTIVE, so either spelling
    /// compares equal.
    /// </summary>
    public enum BackgroundMode {
      OFF, PASSIVE, ACTIVE,
      Off = OFF, Active = ACTIVE
    }

    /// <summary>
    /// Process-wide instance, null until SetDralavanApp is called.
    /// </summary>
    private static DralavanApp appInstance;
    public static AppPlatform Platform;

    public static void SetDralavanApp(DralavanApp dralavanApp) {
      appInstance = dralavanApp;
    }

    public static DralavanApp GetDralavanApp() {
      return appInstance;
    }

    /// <summary>
    /// IsRunning tests for a value above 0, while StartApp, the GUI callbacks and CreateModule
    /// start the app only at exactly 0, so none of them starts it before ApplicationInit has run.
    /// </summary>
    private long startTime = -1L;

    /// <summary>
    /// Logger names derive from the id: for id "demo" the app logger is "demo.App", the state
    /// logger "demo.App.StateReg" and the property logger "demo.App.PropManager". The property
    /// manager becomes the first service, and ApplicationStart skips it when creating state nodes
    /// and calling OnStart.
    /// </summary>
    public DralavanApp(string dralavanAppId) {
      DralavanAppId = dralavanAppId;
      AppLoggerName = dralavanAppId + '.' + BASE_LOGGER;
      log = FLog.GetLogger(AppLoggerName);

      moduleList = new List<ModuleDef>();
      appServices = new List<IAppService>();
      stateManager = new ModelHandle(FLog.GetLogger(AppLoggerName + '.' + STATEMAN_LOGGER), 48);
      propertyManager = new PropertyManager(FLog.GetLogger(AppLoggerName + '.' + PropertyManager.COMP_NAME));
      appServices.Add(propertyManager);

      if (log.IsLevel(LogLevel.CONFIG)) {
        log.Log(LogLevel.CONFIG, "lc_up", "DralavanApp created", "DralavanApp");
      }
    }

    /// <summary>
    /// Runs once. Any later call returns at once because startTime is no longer -1.
    /// </summary>
    public void ApplicationInit() {
      if (startTime != -1L) {
        return;
      }

      // state handle defs
      stateManager.AddMetaNode(null, new MetaGroupNode(STATE_APPID, 1));
      stateManager.AddMetaNode(null, new MetaGroupNode(STATE_DEVICE, 1));

      // Configuration handle defs
      foreach (IAppService aser in appServices) {
        // Services registered by now add their config groups; the property manager itself returns
        // null here. These definitions must be in place before propertyManager.Init, so that
        // loading from the file or from defaults covers them.
        MetaGroupNode confMeta = aser.ConfigDef;
        if (confMeta != null) {
          propertyManager.AddMetaNode(null, confMeta);
        }
      }

      // Module config groups are added the same way, so a module must be added before
      // ApplicationInit for its settings to be loaded.
      foreach (ModuleDef mdef in moduleList) {
        mdef.AddConfToModel(propertyManager);
      }

      // Ready to process.
      stateManager.InitFromMeta();
      propertyManager.Init();
      // The property transaction stays open across the AppId writes, so the version update below
      // is committed with it.
      propertyManager.StartTransaction();

      IDataHandle com = stateManager.GetHandle(STATE_APPID);
      com.StartTransaction();
      // -1 when no version has been saved, as on a first run.
      int prevVersion = propertyManager.GetInt(APP_PROPERTY_VERSION, -1);
      com.SetValue(STATE_APPID_CODE, DralavanAppId);
      com.SetValue(STATE_APPID_NAME, AppInfo.Name);
      com.SetValue(STATE_APPID_PACKAGE, AppInfo.PackageName);
      // If the build string is not an integer, TryParse leaves curVersion at 0 and 0 is stored.
      if (!int.TryParse(AppInfo.BuildString, out int curVersion)) {
        log.Warn("Could not parse version number as integer");
      }
      com.SetValue(STATE_APPID_CURRENT, curVersion);
      com.SetValue(STATE_APPID_PREVIOUS, prevVersion);
      com.SetValue(STATE_APPID_VSTRING, AppInfo.VersionString);
      com.CommitTransaction();

      // Example: a saved 56 and a build of 57 put versionPrev 56 and versionInt 57 in state and
      // save 57. On the next launch both values are 57 and nothing is written. A first run
      // compares against -1.
      if (curVersion != prevVersion) {
        propertyManager.SetValue(APP_PROPERTY_VERSION, curVersion);
      }

      propertyManager.CommitTransaction();

      IDataHandle dev = stateManager.GetHandle(STATE_DEVICE);
      dev.StartTransaction();
      dev.SetValue(STATE_DEVICE_PLATFORM, DeviceInfo.Platform.ToString());
      dev.SetValue(STATE_DEVICE_VERSION, DeviceInfo.VersionString);
      dev.SetValue(STATE_DEVICE_MANUFACTURER, DeviceInfo.Manufacturer);
      dev.SetValue(STATE_DEVICE_MODEL, DeviceInfo.Model);
      dev.SetValue(STATE_DEVICE_NAME, DeviceInfo.Name);
      dev.CommitTransaction();

      // Marks init as done without starting; the next StartApp, GUI start or CreateModule call
      // runs ApplicationStart.
      startTime = 0L;
    }

    public virtual void DebugStatus() { }

    public ModelHandle GetStateManager() {
      return stateManager;
    }

    /// <summary>
    /// The definitions map is created on the first call, and a later definition with the same name
    /// replaces the earlier one.
    /// </summary>
    public void DefineMessage(string name, string moduleId, int mesId, MetaGroupNode metaData) {
      if (messageDefs == null) {
        messageDefs = new Dictionary<string, DataMessageDef>();
      }

      DataMessageDef mdef = new DataMessageDef(moduleId, mesId, metaData);
      messageDefs[name] = mdef;
    }

    /// <summary>
    /// If a property transaction is already open, the token joins it and whoever opened it commits
    /// it. Otherwise the write is wrapped in a transaction of its own.
    /// </summary>
    public void OnPushToken(string token) {
      log.Info("Firebase Cloud Messaging InstanceID: $", token);

      if (propertyManager.HasOpenTransaction()) {
        propertyManager.SetValue(APP_PROPERTY_PUSHID, token);
        return;
      }

      propertyManager.StartTransaction();
      propertyManager.SetValue(APP_PROPERTY_PUSHID, token);
      propertyManager.CommitTransaction();
    }

    public IModelHandle GetPersistentProperties() {
      return propertyManager;
    }

    public void AddPersistentMeta(MetaGroupNode meta) {
      propertyManager.AddMetaNode(null, meta);
    }

    public void ResetDefaultProperties() {
      propertyManager.ResetDefaults();
    }

    /// <summary>
    /// Like every service setter here, this throws once ApplicationInit has run, because config
    /// definitions and state nodes are built from appServices at init and start. The page manager
    /// is also kept separately for GUI and alert calls.
    /// </summary>
    public void SetViewManager(PageManager pm) {
      if (startTime != -1L) {
        throw new InvalidOperationException("Attempt to add AppService after init");
      }
      pageManager = pm;
      appServices.Add(pm);
    }

    public IViewManager GetViewManager() {
      return pageManager;
    }

    public void SetMessageService(MessageService ms) {
      if (startTime != -1L) {
        throw new InvalidOperationException("Attempt to add AppService after init");
      }
      mesService = ms;
      appServices.Add(ms);
    }

    public MessageService GetMessageService() {
      return mesService;
    }

    public void SetDiagnosticsHandler(DiagnosticsHandler dh) {
      if (startTime != -1L) {
        throw new InvalidOperationException("Attempt to add AppService after init");
      }
      diagnostics = dh;
      appServices.Add(dh);
    }

    /// <summary>
    /// Does nothing without a diagnostics handler. Sends the whole state model; when showPrompt is
    /// true the alert needs a view manager to have been set.
    /// </summary>
    public void SendDiagnostics(string msg, bool showPrompt = true) {
      if (diagnostics != null) {
        diagnostics.SendDiagnostics(msg, stateManager);
        if (showPrompt) {
          pageManager.ShowAlert(LibStrings.app_diag_title, LibStrings.app_diag_prompt, LibStrings.common_button_ok);
        }
      }
    }

    /// <summary>
    /// Sends only the given handle, and shows an alert with the given text only when prompt is not
    /// null.
    /// </summary>
    public void SendDiagnostics(string msg, IDataHandle dh, string prompt = null) {
      if (diagnostics != null) {
        diagnostics.SendDiagnostics(msg, dh);
        if (prompt != null) {
          pageManager.ShowAlert(LibStrings.app_diag_title, prompt, LibStrings.common_button_ok);
        }
      }
    }

    public void SetSoundManager(ISoundManager sm) {
      if (startTime != -1L) {
        throw new InvalidOperationException("Attempt to add AppService after init");
      }
      soundManager = sm;
      appServices.Add(sm);
    }

    public ISoundManager GetSoundManager() {
      return soundManager;
    }

    /// <summary>
    /// Adds a generic service, which can be found later by name through GetAppService.
    /// </summary>
    public void SetAppService(IAppService aser) {
      if (startTime != -1L) {
        throw new InvalidOperationException("Attempt to add AppService after init");
      }
      appServices.Add(aser);
    }

    /// <summary>
    /// Linear search returning the first service with the given name, or null. The property manager
    /// is found under its COMP_NAME.
    /// </summary>
    public IAppService GetAppService(string name) {
      foreach (IAppService aser in appServices) {
        if (aser.Name == name) {
          return aser;
        }
      }
      return null;
    }

    /// <summary>
    /// Works in two passes. First, every service except the property manager gets an object node
    /// named after it, all in one state transaction. Then each of those services gets OnStart with
    /// its own logger, a model handle on its node and the property manager as config. All service
    /// nodes therefore exist before the first OnStart runs.
    /// </summary>
    protected void ApplicationStart() {
      startTime = DateTime.UtcNow.Ticks;
      if (log.IsLevel(LogLevel.CONFIG)) {
        log.Log(LogLevel.CONFIG, "lc_up", "APPLICATION START", "DralavanApp");
      }

      stateManager.StartTransaction();
      foreach (IAppService aser in appServices) {
        if (aser != propertyManager) {
          ObjectNode aNode = new ObjectNode(aser, aser.Name);
          stateManager.AddNode(aNode);
        }
      }
      stateManager.CommitTransaction();
      foreach (IAppService aser in appServices) {
        if (log.IsLevel(LogLevel.DEBUG)) {
          log.Log(LogLevel.DEBUG, "lc_up", "AppService Start", aser.Name);
        }
        if (aser != propertyManager) {
          // For example, a service named "Sound" in app "demo" gets the logger "demo.App.Sound".
          Logger appLog = FLog.GetLogger(AppLoggerName + '.' + aser.Name);
          IModelHandle stateHandle = stateManager.GetModelHandle(aser.Name);
          aser.OnStart(appLog, stateHandle, propertyManager);
        }
      }
    }

    /// <summary>
    /// Shuts down in order: module controllers first, then services in registration order, then the
    /// state model's providers and handles. Finally the nodes named after each module and service
    /// are removed in one transaction.
    /// </summary>
    protected void ApplicationExit() {
      foreach (ModuleDef mc in moduleList) {
        if (mc.ControllerRef != null) {
          mc.ControllerRef.OnExit();
          mc.ControllerRef = null;
          if (log.IsLevel(LogLevel.DEBUG)) {
            log.Log(LogLevel.DEBUG, "lc_dn", "Module destroyed", mc.ModuleId);
          }
        }
      }

      // Uses the ticks recorded by ApplicationStart. startTime is then reset to 0, so a later
      // StartApp, GUI start or CreateModule can start the app again.
      TimeSpan sinceStart = new TimeSpan(DateTime.UtcNow.Ticks - startTime);
      if (log.IsLevel(LogLevel.CONFIG)) {
        log.Log(LogLevel.CONFIG, "lc_dn", "APPLICATION EXIT - Was active " + sinceStart, "DralavanApp");
      }
      startTime = 0L;
      foreach (IAppService aser in appServices) {
        if (log.IsLevel(LogLevel.DEBUG)) {
          log.Log(LogLevel.DEBUG, "lc_dn", "AppService Stop", aser.Name);
        }
        aser.OnExit();
      }

      stateManager.ClearDataProviders();
      stateManager.ClearModelHandles();

      // Remove app and service handles
      stateManager.StartTransaction();
      foreach (ModuleDef mc in moduleList) {
        stateManager.RemoveNodes(mc.ModuleId);
      }
      foreach (IAppService aser in appServices) {
        stateManager.RemoveNodes(aser.Name);
      }
      stateManager.CommitTransaction();
    }

    public bool IsRunning() {
      return startTime > 0L;
    }

    /// <summary>
    /// Starts the app only when it is initialized and not running; before ApplicationInit or while
    /// running it does nothing.
    /// </summary>
    public virtual void StartApp() {
      if (startTime == 0L) {
        ApplicationStart();
      }
    }

    /// <summary>
    /// Platform hook called by OnMessage for MES_EXIT; empty here.
    /// </summary>
    public virtual void ExitApp() { }

    public virtual void FinishResult(IDataHandle resultData) { }

    public virtual void SetBackgroundMode(BackgroundMode mode) {
      backgroundMode = mode;
    }

    public BackgroundMode GetBackgroundMode() {
      return backgroundMode;
    }

    public virtual void StartBackgroundTask() { }
    public virtual void EndBackgroundTask() { }

    // Xamarin Forms ********************************************************

    public virtual void OnGuiStart(Application formsApp) {
      // Starts the app if it is initialized but not running, then attaches the GUI.
      if (startTime == 0L) {
        ApplicationStart();
      }
      if (log.IsLevel(LogLevel.VERBOSE)) {
        log.Log(LogLevel.VERBOSE, "lc_up", "Application GUI start", "Xamarin.Forms.App");
      }

      SetGui(formsApp);
    }

    /// <summary>
    /// While running, services are told the GUI is hidden before the page manager drops it. When
    /// not running, only the log entry is written.
    /// </summary>
    public virtual void OnGuiSleep() {
      if (log.IsLevel(LogLevel.VERBOSE)) {
        log.Log(LogLevel.VERBOSE, "lc_dn", "Application GUI sleep", "Xamarin.Forms.App");
      }

      if (IsRunning()) {
        foreach (IAppService aser in appServices) {
          aser.OnGuiHidden();
        }
        pageManager.RemoveGUI();
      }
    }

    /// <summary>
    /// Follows the same sequence as OnGuiStart.
    /// </summary>
    public virtual void OnGuiResume(Application formsApp) {
      if (startTime == 0L) {
        ApplicationStart();
      }
      if (log.IsLevel(LogLevel.VERBOSE)) {
        log.Log(LogLevel.VERBOSE, "lc_up", "Application GUI resume", "Xamarin.Forms.App");
      }

      SetGui(formsApp);
    }

    /// <summary>
    /// Attaches the page manager first, then notifies each service in registration order, including
    /// the page manager if it was registered through SetViewManager.
    /// </summary>
    protected virtual void SetGui(Application formsApp) {
      pageManager.SetGUI(formsApp);
      foreach (IAppService aser in appServices) {
        aser.OnGuiShown();
      }
    }

    /// <summary>
    /// startTime is not checked here, but a module added after ApplicationInit misses the config
    /// step performed there.
    /// </summary>
    public void AddModule(ModuleDef def) {
      moduleList.Add(def);
      log.Debug("Module registered: $", def.ModuleId);
    }

    /// <summary>
    /// Finds the first module with the id. If it has no controller yet, one is built, started,
    /// subscribed to its config category and handed any stored messages. An existing controller is
    /// returned as is, and an unknown id logs an error and returns null.
    /// </summary>
    public ModuleController CreateModule(string moduleId) {
      if (startTime == 0L) {
        ApplicationStart();
      }

      ModuleDef mDef = null;
      foreach (ModuleDef md in moduleList) {
        if (md.ModuleId.Equals(moduleId)) {
          mDef = md;
          break;
        }
      }

      if (mDef != null) {
        if (mDef.ControllerRef == null) {
          try {
            // The controller class needs a constructor taking (DralavanApp, ModuleDef).
            ModuleController mc = (ModuleController)Activator.CreateInstance(mDef.ControllerClass, this, mDef);
            // Recorded before OnStart, so lookups made during OnStart find it; any exception below
            // clears it again.
            mDef.ControllerRef = mc;
            if (log.IsLevel(LogLevel.DEBUG)) {
              log.Log(LogLevel.DEBUG, "lc_up", "Module created, calling OnStart()", mDef.ModuleId);
            }
            mc.OnStart();
            if (mDef.GetConfCategory() != null) {
              propertyManager.AddSubscription(mDef.GetConfCategory(), mc);
            }
            if (messageStore != null && messageStore.Count > 0) {
              SendStoredMsg(mc);
            }
          } catch (Exception e) {
            // Reflection wraps constructor failures, so the innermost exception is logged. Because
            // ControllerRef is cleared, the method then returns null.
            mDef.ControllerRef = null;
            if (e.GetBaseException() != null) {
              e = e.GetBaseException();
            }
            if (log.IsError()) {
              log.Error("Failed to construct object for " + mDef.ModuleId, e);
            }
          }
        }

        return mDef.ControllerRef;
      }

      log.Error("ModuleController $ not defined", moduleId);
      return null;
    }

    /// <summary>
    /// Unknown ids and modules without a controller are ignored. The config subscription is removed
    /// before OnExit, and the controller is cleared so that CreateModule builds a new one next
    /// time.
    /// </summary>
    public void DestroyModule(string moduleId) {
      ModuleDef mDef = null;
      foreach (ModuleDef md in moduleList) {
        if (md.ModuleId.Equals(moduleId)) {
          mDef = md;
          break;
        }
      }

      if (mDef != null && mDef.ControllerRef != null) {
        if (mDef.GetConfCategory() != null) {
          propertyManager.RemoveSubscription(mDef.ControllerRef);
        }
        mDef.ControllerRef.OnExit();
        mDef.ControllerRef = null;
        if (log.IsLevel(LogLevel.DEBUG)) {
          log.Log(LogLevel.DEBUG, "lc_dn", "Module destroyed", moduleId);
        }
      }
    }

    public ModuleController GetModuleController(string moduleId) {
      foreach (ModuleDef mDef in moduleList) {
        if (mDef.ModuleId.Equals(moduleId)) {
          return mDef.ControllerRef;
        }
      }
      return null;
    }

    /// <summary>
    /// Returns the first matching view across modules in registration order, without creating any
    /// controller.
    /// </summary>
    public ViewDef GetViewDef(string viewId) {
      foreach (ModuleDef mDef in moduleList) {
        ViewDef vd = mDef.GetViewDef(viewId);
        if (vd != null) {
          return vd;
        }
      }

      return null;
    }

    /// <summary>
    /// Unlike GetViewDef, this creates the owning module's controller if it is missing. The
    /// definition is returned even if that creation failed.
    /// </summary>
    public ModuleDef GetViewModule(string viewId) {
      foreach (ModuleDef mDef in moduleList) {
        if (mDef.HasView(viewId)) {
          if (mDef.ControllerRef == null) {
            CreateModule(mDef.ModuleId);
          }
          return mDef;
        }
      }

      return null;
    }

    /// <summary>
    /// A null address goes to the app's own OnMessage. With createModule, the target is created if
    /// needed, and if that fails the message is dropped with an error. Without createModule, a
    /// missing controller causes the message to be stored until CreateModule delivers it.
    /// </summary>
    public void SendMessage(DataMessage message, bool createModule = false) {
      if (message.Address == null) {
        log.Debug("Message id=# for app", BASE_LOGGER, message.Id);
        OnMessage(message);
      } else {
        log.Debug("Message id=# for module $", message.Address, message.Id);
        ModuleController mc = createModule ? CreateModule(message.Address) : GetModuleController(message.Address);

        if (mc != null) {
          mc.OnMessage(message);
        } else {
          if (createModule) {
            log.Error("Could not find module $", message.Address);
          } else {
            log.Info("Module $ not found, storing message", message.Address);
            if (messageStore == null) {
              messageStore = new List<DataMessage>();
            }
            messageStore.Add(message);
          }
        }
      }
    }

    /// <summary>
    /// Passes false for createModule, so the message is stored if the module has no controller yet.
    /// </summary>
    public void SendMessage(int messageId, string moduleId) {
      SendMessage(new DataMessage(moduleId, messageId), false);
    }

    /// <summary>
    /// Delivers the matching messages in stored order and removes them; the i-- keeps the index on
    /// the element that moved into the freed slot. Example: for module A and a store of [A1, B1,
    /// A2], A1 is sent and removed, B1 stays, then A2 is sent, leaving [B1].
    /// </summary>
    protected void SendStoredMsg(ModuleController mc) {
      for (int i = 0; i < messageStore.Count; ++i) {
        if (messageStore[i].Address == mc.ModuleId) {
          log.Debug("Sending stored message with id # to module $", mc.ModuleId, messageStore[i].Id);
          mc.OnMessage(messageStore[i]);
          messageStore.RemoveAt(i--);
        }
      }
    }

    /// <summary>
    /// Only MES_EXIT is handled at this level; other ids reach overrides in subclasses.
    /// </summary>
    protected virtual void OnMessage(DataMessage message) {
      if (message.Id == MES_EXIT) {
        ExitApp();
      }
    }

    public virtual void OpenAppSettings() {}

    public virtual void OpenStorePage() { }

    public virtual void ShowToast(string message) { }
  }
}
