/*
 * Runs the responder app's main session module: DefineModule registers its views and settings, and
 * the controller's overrides supply the deployment list, the authentication (a fixed demo identity
 * for offline deployments, OIDC otherwise) and the data layer (mock in demo, a GraphQL-backed FHIR
 * layer otherwise). Entering the connected state hands the data layer to each sub-module, starts a
 * patient query answered in OnQueryData, and creates and shows the web view model. Push IDs, token
 * refreshes and alarms reach the web view only while it exists. Notifications wait in
 * currentMessage until the connected state, then are checked against the current service and user.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;

using Xamarin.Essentials;
using Xamarin.Forms;

using VelriRen.Log;
using VelriRen.App;
using VelriRen;
using VelriRen.Session;
using VelriRen.UI;
using VelriRen.UI.Model;
using VelriRen.Data;
using VelriRen.Data.Model;
using VelriRen.Data.Unit;
using VelriRen.Mes;
using VelriRen.XF;
using VelriRen.Util;

using PeldeVan.OAuth;
using PeldeVan.Fhir;
using PeldeVan.Fhir.Data;

using ZaldaTia.Session;
using ZaldaTia.Queries;
using ZaldaTia;

namespace Responder.Main
{
  /// <summary>
  /// Session controller implementation. 
  /// </summary>
  public class ResponderController : DralavanSessionController, ITransactionListener, IQueryListener<IList<Patient>>
  {
    public const string MODULE_ID = "Main";
    /// <summary>
    /// Id of the child state that DefineSessionStates adds under the logged-in state; the
    /// constructor sets it as LoggedInState, and ProcessMessage and OnQueryData test for it.
    /// </summary>
    public const int STATE_CONNECTED = 17;

    public const string ACCOUNT_VIEW = "accountView";
    public const string STATUS_LINE = "statusLine";
    public const string WEB_VIEW = "webView";
    public const string HEALTH_VIEW = "healthMenu";

    public const string API_DEVICE_ID = "deviceId";

    /// <summary>
    /// Sent by the per-channel test action on the non-iOS status form; ProcessMessage answers it
    /// with a test user message.
    /// </summary>
    public const int MES_NOTIFTEST = 20;

    public static readonly string DEPLOYMENTS_URL = "https://deployments.example/deployments-v5.yaml";

    public static readonly string API_PERSONNEL = "personnelapi/";

    /// <summary>
    /// Built once in the constructor and kept for the controller's lifetime, unlike webView and
    /// healthMenu, which exist only while connected and are cleared on exit; that is why every use
    /// of webView checks for null.
    /// </summary>
    private FormViewModel statusView;
    private NavLineVM topBar;
    private StatusLineModel statusLine;
    private WebViewModel webView;
    private FormViewModel healthMenu;
    /// <summary>
    /// Menu entries of the health menu, rebuilt on each patient query; they stay disabled until
    /// SetPatient enables them.
    /// </summary>
    private MenuList healthItems;

    /// <summary>
    /// Static module description: the view ids that GetViewModel and the pages resolve, plus the
    /// settings stored under the module's configuration category. The top bar and status line are
    /// registered without a page type.
    /// </summary>
    public static ModuleDef DefineModule()
    {
      ModuleDef def = new ModuleDef(MODULE_ID, typeof(ResponderController));
      def.AddView(new ViewDef(TopBarPage.TOPBAR_VIEW));
      def.AddView(new ViewDef("deploymentsView", typeof(DeploymentsPage)));
      def.AddView(new ViewDef("servicesView", typeof(ServiceCodePage)));
      def.AddView(new ViewDef("authLaunchView", typeof(AuthLaunchPage)));
      def.AddView(new ViewDef("sessionWait", typeof(WaitPage)));
      def.AddView(new ViewDef("reauthView", typeof(WaitPage)));
      def.AddView(new ViewDef("statusView", typeof(FormTopBarPage)));
      def.AddView(new ViewDef(STATUS_LINE));
      def.AddView(new ViewDef(WEB_VIEW, typeof(WebViewPage)));
      def.AddView(new ViewDef(HEALTH_VIEW, typeof(FormTopBarPage)));
      // Configuration data

      def.SetConfCategory(MODULE_ID);
      def.AddConfItem(new MetaItemNode("deplUrl", "https://api.example"));
      // GetDeploymentList reads this back, with the same constant as its fallback, so a stored
      // value overrides the built-in list address.
      def.AddConfItem(new MetaItemNode("deplListUrl", DEPLOYMENTS_URL));
      def.AddConfItem(new MetaItemNode(API_DEVICE_ID, MetaType.STRING, null));
      // CreatePushJson and PostPushToken prefer this setting; when it is empty they fall back to
      // the device state's name.
      def.AddConfItem(new MetaItemNode("deviceName", MetaType.STRING, null));
      return def;
    }

    protected override string ServiceAuthUrl { get; } = "authURL";

    public string AlarmId { get; set; }

    /// <summary>
    /// Fixes the required access level and the logged-in state id before any session starts. It
    /// also installs the top bar as navigation listener and builds the status form, which binds
    /// only to app state and needs no session.
    /// </summary>
    public ResponderController(DralavanApp app, ModuleDef def) : base(app, def)
    {
      AccessLevelNeeded = OidcSession.ACCESS_LEVEL_SHORT;
      LoggedInState = STATE_CONNECTED;

      topBar = new NavLineVM(this, TopBarPage.TOPBAR_VIEW);
      app.GetViewManager().SetNavListener(topBar);
      statusLine = new StatusLineModel(this, STATUS_LINE);

      statusView = CreateStatusForm();
    }

    protected override ISessionData CreateSessionObject()
    {
      return new ResponderSession();
    }

    /// <summary>
    /// Assigns confHandle as a side effect; the connected state's push-ID lookup and DebugWeb both
    /// read that field afterwards.
    /// </summary>
    protected override DeploymentList GetDeploymentList()
    {
      IDataHandle stRecord = StateReg.GetHandle("deployment");
      confHandle = App.GetPersistentProperties().GetModelHandle(ModuleId, DataNodeType.RECORD);
      return new DeploymentList(confHandle, stRecord, null)
        {
          RetrieveUrl = confHandle.GetString("deplListUrl", DEPLOYMENTS_URL),
          IsUpToDate = false
        };
    }

    /// <summary>
    /// Both branches share the "auth" state record and a logger named after this controller's
    /// logger plus ".Oidc". An offline deployment gets a fixed demo identity at the short access
    /// level, which is also the level the constructor demands. Otherwise an OIDC session takes its
    /// authority from the deployment.
    /// </summary>
    protected override SessionAuth CreateAuth(ISessionData depl)
    {
      IDataHandle stRecord = StateReg.GetHandle("auth");
      if (depl.IsOffline())
      {
        return new MockAuth(stRecord, FLog.GetLogger(Log.GetLoggerName() + ".Oidc"), OidcSession.ACCESS_LEVEL_SHORT)
        {
          Username = "Demo",
          UserId = "demo",
          AccessToken = "demo"
        };
      }
      else
      {
        OidcSession oidc = new OidcSession("oidc", stRecord, FLog.GetLogger(Log.GetLoggerName() + ".Oidc"))
        {
          AuthorityUri = depl.AuthUrl
        };
        oidc.ClientId = "YOUR_CLIENT_ID";
        oidc.Scope = "openid profile rpm-api";
        oidc.RedirectUri = "no.dralavan.app.tellucare://callback";
        return oidc;
      }
    }

    /// <summary>
    /// The branch follows the demo flag of the authentication, so an offline deployment's mock auth
    /// leads to the mock data layer.
    /// </summary>
    protected override IDataLayer CreateDataLayer(ISessionData depl, SessionAuth sa)
    {
      if (sa.IsDemo)
      {
        // Demo mode
        return new MockDataLayer("FHIRData", FLog.GetLogger(App.DralavanAppId + ".FHIRData"), auth);
      }
      else
      {
        FhirDataLayer layer = new FhirDataLayer("FHIRData", FLog.GetLogger(App.DralavanAppId + ".FHIRData"), auth);
        layer.Gui = Gui;
        layer.ErrorTitle = LibStrings.session_error_general;

        try
        {
          // Joins the API base and the personnel path with exactly one slash: both "base/" and
          // "base" become "base/personnelapi/".
          if (depl.ApiUrl.EndsWith("/"))
            layer.InitGraphQL(depl.ApiUrl + API_PERSONNEL, null, null);
          else
            layer.InitGraphQL(depl.ApiUrl + "/" + API_PERSONNEL, null, null);
        }
        catch (Exception e)
        {
          // An initialisation failure is only logged; the layer is still returned and the session
          // carries on with it.
          Log.Error("Exception " + e.Message, e);
        }
        return layer;
      }
    }

    /// <summary>
    /// Sub-modules are created by id in this fixed order, which is also the order in which they
    /// later receive the data layer. Ids for which App.CreateModule yields no ISessionModule are
    /// skipped, so the list can be shorter than seven.
    /// </summary>
    protected override void CreateModules(IList<ISessionModule> modules)
    {
      foreach (string id in new[] { "Care", "Measure", "History", "FhirForm", "Video", "Chat", "Alarm" })
        if (App.CreateModule(id) is ISessionModule module)
          modules.Add(module);
    }

    /// <summary>
    /// The status view, top bar and status line return the same instances each time, while the auth
    /// launch view gets a fresh model per request. The health menu returns null until a patient
    /// query has completed and again after leaving the connected state. Other ids fall through to
    /// the base class.
    /// </summary>
    public override DralavanViewModel GetViewModel(string viewId)
    {
      if (viewId == "statusView")
        return statusView;
      if (viewId == "authLaunchView")
        return new AuthLaunchVM(this, "authLaunchView");
      if (viewId == TopBarPage.TOPBAR_VIEW)
        return topBar;
      if (viewId == STATUS_LINE)
        return statusLine;
      if (viewId == HEALTH_VIEW)
        return healthMenu;
      return base.GetViewModel(viewId);
    }

    protected override void DefineSessionStates(State loggedIn)
    {
      loggedIn.AddChild(new State(STATE_CONNECTED, "connected")
      {
        OnEnter = s =>
        {
          // Sub-modules get the data layer before the patient query runs.
          foreach (ISessionModule module in sessionModules)
            module.OnDataLayer(dataLayer);
          // The result arrives in OnQueryData, which discards it if the state has changed
          // meanwhile.
          GetPatients patients = new GetPatients();
          patients.SetQueryListener(this);
          dataLayer.RunTransaction(patients);

          // A new web view model is made on each entry into the connected state; OnExit drops it
          // again.
          webView = new WebViewModel(this, WEB_VIEW);
          if (!auth.IsDemo)
          {
            // The stored push ID, if any, goes to the web view now. The subscription routes later
            // changes to OnDataValueUpdate. Demo sessions skip push handling entirely.
            String id = "/appPropPushId";
            String token = confHandle.GetString(id, null);
            if (token != null)
              webView.SetPushJson(CreatePushJson(token));
            App.GetPersistentProperties().AddSubscription(id, this);
          }
          // A notification that arrived before the connection is handled here, now that the web
          // view exists.
          if (currentMessage != null)
            ProcessCurrentMsg();
          StoreUser();

          if (auth.IsDemo)
            Gui.RequestView("statusView", ViewMode.WORKBENCH); // no web app in the demo: its settings lead on
          else
            Gui.RequestView(webView, ViewMode.WORKBENCH);
        },
        OnExit = s =>
        {
          // Removing the subscription and dropping the models makes later push updates, token
          // refreshes and alarms find webView null and do nothing.
          App.GetPersistentProperties().RemoveSubscription(this);
          webView = null;
          healthMenu = null;
        }
      });
    }

    /// <summary>
    /// Acts only when the controller is in the logged-in state; a call in any other state is
    /// ignored.
    /// </summary>
    public override void DoLogout()
    {
      if (IsInState(STATE_LOGGED_IN))
        SetState(STATE_LOGGING_OUT);
    }

    public string GetWebUrl()
    {
      return currentSession.WebUrl;
    }

    internal string GetAuthUrl()
    {
      return currentSession.AuthUrl;
    }

    public string GetTokenJson()
    {
      return auth.GetCredentialString();
    }

    /// <summary>
    /// Base handling runs first. The update is matched by its bare name, and its value is forwarded
    /// only while the web view exists.
    /// </summary>
    public override void OnDataValueUpdate(IModelHandle data)
    {
      base.OnDataValueUpdate(data);
      if (data.Name == "appPropPushId" )
      {
        if(webView != null)
          webView.SetPushJson(CreatePushJson(data.GetString(null)));
      }
    }

    /// <summary>
    /// Unlike the connected state, this sends push JSON even when nothing is stored under the key,
    /// with an empty pushId.
    /// </summary>
    public void DebugWeb()
    {
      if (webView != null)
      {
        String key = ":/appPropPushId";
        String token = confHandle.GetString(key, "");
        webView.SetPushJson(CreatePushJson(token));
      }
    }

    /// <summary>
    /// PhoneDialer.Open throws ArgumentNullException for a null or empty number and
    /// FeatureNotSupportedException on devices without a dialer. Every failure is logged and
    /// swallowed, so callers get no signal.
    /// </summary>
    public void CallPhone(string number)
    {
      try
      {
        Log.Info("Invoke dialer for phone number $", number);
        PhoneDialer.Open(number);
      }
      catch (ArgumentNullException anEx)
      {
        Log.Error("Invalid phone number", anEx);
      }
      catch (FeatureNotSupportedException ex)
      {
        // Phone Dialer is not supported on this device.
        Log.Error(" Phone Dialer is not supported on this device", ex);
      }
      catch (Exception ex)
      {
        // Other error has occurred.
        Log.Error("Error invoking phone dialer", ex);
      }
    }

    public void WebBack()
    {
      if(webView != null)
        webView.NavBack();
    }

    public void WebReload()
    {
      if(webView != null)
        webView.NavReload();
    }

    /// <summary>
    /// Compares against local DateTime.Now; the exact expiry moment still counts as not expired.
    /// </summary>
    public bool IsTokenExpired()
    {
      return auth.Expiration < DateTime.Now;
    }

    /// <summary>
    /// Refreshes only when expired. The web view gets the new credentials only if the refresh
    /// reached the required access level and the web view exists. Being async void, it cannot be
    /// awaited and its exceptions do not reach the caller.
    /// </summary>
    public async void CheckToken()
    {
      if (auth.Expiration < DateTime.Now)
      {
        Log.Info("Try to refresh auth token");
        await auth.DoRefreshAsync();
        if (auth.AccessLevel >= AccessLevelNeeded)
        {
          if(webView != null)
            webView.SetExternalSession(GetTokenJson(), true);
        }
      }
    }

    /// <summary>
    /// Empty override: the base class's handling is replaced, so auth errors trigger no action from
    /// this controller.
    /// </summary>
    public override void OnAuthError(LogEvent le, int transLevel, int authLevel)
    {
    }

    /// <summary>
    /// After the base update, the web view receives the fresh credential string so its session
    /// keeps up with the app's.
    /// </summary>
    protected override void OnTokenUpdate()
    {
      base.OnTokenUpdate();
      if(webView != null)
        webView.SetExternalSession(GetTokenJson(), true);
    }

    /// <summary>
    /// A notification is stored and handled at once only in the connected state; otherwise it waits
    /// for that state's OnEnter. Returning true marks both handled ids as consumed, and all other
    /// ids go to the base class.
    /// </summary>
    protected override bool ProcessMessage(DataMessage message)
    {
      if (message.Id == MES_NOTIFICATION)
      { 
        currentMessage = message.GetDataHandle();
        if (currentStateId == STATE_CONNECTED)
          ProcessCurrentMsg();
        return true;
      }
      else if(message.Id == MES_NOTIFTEST && message.Data != null)
      {
        // The channel id comes from the message data sent by a channel row's test action.
        String channelId = message.Data.GetValueNode(null).GetString();
        UserMessage mes = new UserMessage(LibStrings.mesbox_notif_test);
        mes.Module = "Firebase";
        // Two known channel ids map to high and medium alarms. Every other id, unknown ones
        // included, gets the low category with medium priority.
        if (channelId == "no.dralavan.app.responder.alarm3")
        {
          mes.Category = NotificationProtocol.TYPE_ALARM_HI;
          mes.Priority = UserMessage.PRI_MAX;
          mes.Content = Strings.notif_channel_alarmhi;
        }
        else if(channelId == "no.dralavan.app.responder.alarm2")
        {
          mes.Category = NotificationProtocol.TYPE_ALARM_MED;
          mes.Priority = UserMessage.PRI_MED;
          mes.Content = Strings.notif_channel_alarmmed;
        }
        else
        {
          mes.Category = NotificationProtocol.TYPE_ALARM_LOW;
          mes.Priority = UserMessage.PRI_MED;
          mes.Content = Strings.notif_channel_alarmlow;
        }
        App.GetMessageService().AddMessage(mes);
        return true;
      }
      return base.ProcessMessage(message);
    }

    /// <summary>
    /// Both callers ensure currentMessage is set. Missing provider or user keys read as empty
    /// strings and are compared like any other value.
    /// </summary>
    private void ProcessCurrentMsg()
    {
      String healthProvider = currentMessage.GetString(NotificationProtocol.KEY_PROVIDER, "");
      String userId = currentMessage.GetString(NotificationProtocol.KEY_USERID, "");

      if (((ResponderSession)currentSession).Service.Id != healthProvider)
      {
        log.Warn("Notification for other healthProvider $", healthProvider);
      }
      else if (((ResponderSession)currentSession).UserId != userId)
      {
        log.Warn("Notification is not for the current user");
      }
      else
      {
        AlarmId = currentMessage.GetString(NotificationProtocol.KEY_RESOURCE, null);
        // If the web view cannot show the alarm yet, the id stays in the public AlarmId property;
        // it is cleared once shown.
        if (AlarmId != null && webView != null && webView.hasSession)
        {
          webView.ShowAlarm(AlarmId);
          AlarmId = null;
        }
      }
      // Cleared on every branch, so each notification is processed at most once, even when
      // rejected.
      currentMessage = null;
    }

    /// <summary>
    /// JsonConvert.ToString returns the name already quoted and escaped, so no quotes are added
    /// around it; os and pushId sit inside literal quotes. For example, name Tab "1", platform
    /// Android and token abc give { "deviceName": "Tab \"1\"", "os": "Android", "pushId": "abc" }.
    /// </summary>
    private string CreatePushJson(string token)
    {
      IDataHandle stDevice = App.GetStateManager().GetHandle("Device");
      string name = App.GetPersistentProperties().GetHandle(ModuleId).GetString("deviceName", "");
      if(name == "")
        name = stDevice.GetString("name", "");
      StringBuilder json = new StringBuilder();
      json.Append("{ \"deviceName\": ");
      json.Append(JsonConvert.ToString(name));
      json.Append(", \"os\": \"");
      json.Append(stDevice.GetString("platform", ""));
      json.Append("\", \"pushId\": \"");
      json.Append(token);
      json.Append("\" }");
      return json.ToString();
    }

    /// <summary>
    /// Uses the same device-name fallback as CreatePushJson, but sends the values as a typed
    /// subscription through the data layer. CACHE_NEVER keeps the mutation from being served from
    /// cache, and its status reaches OnTransactionStatus.
    /// </summary>
    private void PostPushToken(string token)
    {
      IDataHandle stDevice = App.GetStateManager().GetHandle("Device");
      String name = App.GetPersistentProperties().GetHandle(ModuleId).GetString("deviceName", "");
      if(name == "")
        name = stDevice.GetString("name", "");

      PushSubscription push = new PushSubscription()
      {
        deviceName = name,
        os = stDevice.GetString("platform", ""),
        pushId = token
      };
      Log.Info("Mutation registerPushSubscription with token $", token);
      Transaction tx = new RegisterPush { Subscription = push };
      tx.SetListener(this);
      tx.Cacheable = Transaction.CACHE_NEVER;
      dataLayer.RunTransaction(tx);
    }

    /// <summary>
    /// Transaction status reports, including the push registration's, are ignored.
    /// </summary>
    public void OnTransactionStatus(string name, int status)
    {
    }

    /// <summary>
    /// The accessible patients decide the session's patient: the one kept from before, the only one, or the user's pick in the health menu.
    /// </summary>
    public void OnQueryData(string name, IList<Patient> patients)
    {
      // A null list, or a result arriving after the connected state was left, leaves the session
      // and the health menu unchanged.
      if (patients == null || !IsInState(STATE_CONNECTED))
        return;
      ResponderSession session = (ResponderSession)currentSession;
      session.PatientCount = patients.Count;
      Patient patient = null;
      // Keeps the previous patient if still accessible, or takes the only one. For ids p1, p2, p3
      // with p2 stored before, p2 is chosen; a one-item list picks that item regardless of the
      // stored id.
      foreach (Patient p in patients)
        if (p.PatientId == session.Patient?.PatientId || patients.Count == 1)
          patient = p;
      log.Info("Accessible patients #, patient $", patient?.PatientId, patients.Count);

      FormModel form = new FormModel(HEALTH_VIEW, log, null);
      form.Label = Strings.health_menu_title;
      // Pick actions appear only for more than one patient. Each lambda captures its own loop
      // variable, so each pick sets its own patient.
      if (patients.Count > 1)
      {
        foreach (Patient p in patients)
        {
          ActionItem pick = new ActionItem(null, null, null) { Label = String.Format(HealthStrings.careplan_profile_patient, p.Name) };
          pick.OnClickEvent += (item, data) => SetPatient(p);
          form.AddItem(pick);
        }
      }
      healthItems = new MenuList(null) { Gui = Gui };
      healthItems.AddItem(new MenuItem(HealthStrings.careplan_tasklist_title, "taskList", ViewMode.VIEW));
      healthItems.AddItem(new MenuItem(HealthStrings.careplan_profile_title, "careProfileView", ViewMode.VIEW));
      healthItems.AddItem(new MenuItem(HealthStrings.video_list_title, "videoMenu", ViewMode.VIEW));
      healthItems.AddItem(new MenuItem(HealthStrings.chat_list_title, "chatList", ViewMode.VIEW));
      form.AddItem(healthItems);
      healthMenu = new FormViewModel(this, HEALTH_VIEW, null);
      healthMenu.SetForm(form);
      // Cleared so that SetPatient sets it again. Without a match it stays null and the menu items
      // are disabled until a pick calls SetPatient.
      session.Patient = null;
      if (patient != null)
        SetPatient(patient);
      else
        healthItems.RemoveViewState(-1, UIFlags.Enabled);
    }

    /// <summary>
    /// Points both the session and the data layer at the patient, then enables the health menu
    /// items.
    /// </summary>
    private void SetPatient(Patient patient)
    {
      ((ResponderSession)currentSession).Patient = patient;
      ((FhirDataLayer)dataLayer).SetPatient(patient.PatientId);
      healthItems.SetViewState(-1, UIFlags.Enabled);
    }


    private FormViewModel CreateStatusForm()
    {
      // Shared icon set for every status header and each channel row.
      String[] icons = { "status_led_off.png", "status_led_red.png", "status_led_yellow.png", "status_led_green.png" };

      FormModel statusForm = new FormModel("statusView", log, null);
      statusForm.Label = LibStrings.app_state_title;
      statusForm.RenderSize = ViewItem.RENDERSIZE_MINIMAL;

      // Each header shows a status category icon bound to a state path. Below it, a group of
      // read-only values comes from the app state manager.
      IconItem header = new IconItem(null, "Device/status", DataUnitManager.UNIT_STATUS_SERVICECAT, null);
      header.Label = LibStrings.app_state_system;
      header.SetIcons(icons);
      statusForm.AddItem(header);

      ViewGroup system = new ViewGroup(null, null, null);
      system.RenderSize = ViewItem.RENDERSIZE_MINIMAL;
      system.AddItem(new DataItem(null, "Device/manufacturer", 0)
      {
        Label = LibStrings.app_state_manufacturer
      });
      system.AddItem(new DataItem(null, "Device/model", 0)
      {
        Label = LibStrings.app_state_model
      });
      system.AddItem(new DataItem(null, "Device/platform", 0)
      {
        Label = LibStrings.app_state_platform
      });
      system.AddItem(new DataItem(null, "Device/version", 0)
      {
        Label = LibStrings.app_state_osversion
      });
      system.AddItem(new DataItem(null, "AppId/versionStr", 0)
      {
        Label = LibStrings.app_state_appversion
      });

      statusForm.AddItem(system);

      header = new IconItem(null, "/Main/deployment/statusCat", DataUnitManager.UNIT_STATUS_SERVICECAT, null);
      header.Label = HealthStrings.session_deploy_title;
      header.SetIcons(icons);
      statusForm.AddItem(header);

      // Relative paths in this group sit under /Main, which matches the absolute path of its
      // header.
      ViewGroup deployment = new ViewGroup(null, "/Main", null);
      deployment.RenderSize = ViewItem.RENDERSIZE_MINIMAL;
      deployment.AddItem(new DataItem(null, "deployment/name", 0)
      {
        Label = HealthStrings.session_deploy_name
      });
      deployment.AddItem(new DataItem(null, "deployment/url", 0)
      {
        Label = LibStrings.session_conf_url
      });

      statusForm.AddItem(deployment);

      header = new IconItem(null, "/Main/auth/statusCat", DataUnitManager.UNIT_STATUS_SERVICECAT, null);
      header.Label = HealthStrings.session_service_title;
      header.SetIcons(icons);
      statusForm.AddItem(header);

      ViewGroup auth = new ViewGroup(null, "/Main", null);
      auth.RenderSize = ViewItem.RENDERSIZE_MINIMAL;
      auth.AddItem(new DataItem(null, "service/name", 0)
      {
        Label = HealthStrings.session_service_name
      });
      // Read-only choice that shows the auth level through three labels.
      ChoiceItem level = new ChoiceItem(null, "auth/level", 0)
      {
        Label = LibStrings.session_state_acclevel,
        IsEnabled = false
      };
      level.SetLabels(new String[]
      {
        HealthStrings.session_status_level0, HealthStrings.session_status_level1,  HealthStrings.session_status_level2
      });
      auth.AddItem(level);

      auth.AddItem(new DataItem(null, "auth/expiration", 0)
      {
        Label = LibStrings.session_state_authexp
      });

      statusForm.AddItem(auth);

      header = new IconItem(null, "Message/notifManager/status", DataUnitManager.UNIT_STATUS_SERVICECAT, null);
      header.Label = LibStrings.mesbox_notif_title;
      header.SetIcons(icons);
      statusForm.AddItem(header);

      // iOS shows the system's notification settings as read-only choices whose first label is
      // "-". Other platforms show an enabled toggle and a page with one row per notification
      // channel.
      if (DralavanApp.Platform == AppPlatform.IOS)
      {
        ViewGroup ios = new ViewGroup(null, "Message/notifManager", null);
        ios.RenderSize = ViewItem.RENDERSIZE_MINIMAL;
        ios.AddItem(new DataItem(null, "authStatus", 0)
        {
          Label = LibStrings.mesbox_notif_enabled
        });
        ChoiceItem alert = new ChoiceItem(null, "alert", 0)
        {
          Label = LibStrings.mesbox_notif_alert,
          IsEnabled = false
        };
        alert.SetLabels(new String[]
        {
        "-", LibStrings.common_form_off, LibStrings.common_form_on
        });
        ios.AddItem(alert);
        ChoiceItem sound = new ChoiceItem(null, "sound", 0)
        {
          Label = LibStrings.mesbox_notif_sound,
          IsEnabled = false
        };
        sound.SetLabels(new String[]
        {
        "-", LibStrings.common_form_off, LibStrings.common_form_on
        });
        ios.AddItem(sound);
        ChoiceItem badge = new ChoiceItem(null, "badge", 0)
        {
          Label = LibStrings.mesbox_notif_badge,
          IsEnabled = false
        };
        badge.SetLabels(new String[]
        {
        "-", LibStrings.common_form_off, LibStrings.common_form_on
        });
        ios.AddItem(badge);
        ChoiceItem notifCenter = new ChoiceItem(null, "notifCenter", 0)
        {
          Label = LibStrings.mesbox_notif_ioscenter,
          IsEnabled = false
        };
        notifCenter.SetLabels(new String[]
        {
        "-", LibStrings.common_form_off, LibStrings.common_form_on
        });
        ios.AddItem(notifCenter);
        ChoiceItem lockScreen = new ChoiceItem(null, "lockScreen", 0)
        {
          Label = LibStrings.mesbox_notif_lockscreen,
          IsEnabled = false
        };
        lockScreen.SetLabels(new String[]
        {
        "-", LibStrings.common_form_off, LibStrings.common_form_on
        });
        ios.AddItem(lockScreen);
        statusForm.AddItem(ios);
      }
      else
      {
        ViewGroup android = new ViewGroup(null, null, null);
        android.RenderSize = ViewItem.RENDERSIZE_MINIMAL;
        android.AddItem(new ToggleItem(null, "Message/notifManager/enabled")
        {
          Label = LibStrings.mesbox_notif_enabled,
          OffLabel = LibStrings.common_button_no,
          OnLabel = LibStrings.common_button_yes,
          IsEnabled = false
        });


        FormPage channels = new FormPage("channels", null, null);
        channels.Label = LibStrings.mesbox_notif_channels;
        channels.RenderSize = ViewItem.RENDERSIZE_MINIMAL;

        // Repeats chVg for each channel entry under Message/notifManager. Each row's test action
        // sends MES_NOTIFTEST to this module.
        RepeatItem repeat = new RepeatItem(null, "Message/notifManager", "channel", null);
        ViewGroup chVg = new ViewGroup(null,null,null);
        chVg.RenderSize = ViewItem.RENDERSIZE_MINIMAL;
        IconItem channelIcon = new IconItem(null, "status", DataUnitManager.UNIT_STATUS_SERVICECAT, "name");
        channelIcon.SetIcons(icons);
        chVg.AddItem(channelIcon);
        chVg.AddItem(new ToggleItem(null, "enabled")
        {
          Label = LibStrings.mesbox_notif_enabled,
          OffLabel = LibStrings.common_button_no,
          OnLabel = LibStrings.common_button_yes,
          IsEnabled = false
        });
        chVg.AddItem(new DataItem(null, "importance", 0)
        {
          Label = LibStrings.mesbox_notif_level        
        });
        chVg.AddItem(new DataItem(null, "wanted", 0)
        {
          Label = LibStrings.mesbox_notif_wantedlevel
        });
        chVg.AddItem(new ActionItem(null, "id", null)
        {
          Label = LibStrings.mesbox_notif_test,
          Message = new DataMessageDef(ResponderController.MODULE_ID, ResponderController.MES_NOTIFTEST, null),
          RenderSize = ViewItem.RENDERSIZE_MINIMAL,
        });
        repeat.Item = chVg; 

        channels.AddItem(repeat);
        android.AddItem(channels);
        statusForm.AddItem(android);
      }

      // Extra page showing the raw state tree from its root.
      FormPage more = new FormPage("more", null, null);
      more.Label = LibStrings.app_state_rawstate;
      more.AddItem(new RawDataItem(null, "/", true));
      statusForm.AddItem(more);

      statusForm.AddItem(new ActionItem(null, null, null)
      {
        Label = LibStrings.app_state_ossettings,
        Message = new DataMessageDef(ResponderController.MODULE_ID, MES_OSSETTINGS)
      });
      statusForm.AddItem(new ActionItem(null, null, null)
      {
        Label = Strings.mesbox_title,
        Message = new DataMessageDef("debugLog", MesboxController.MES_SHOW_LIST)
      });
      // Opens HEALTH_VIEW, whose model stays null until OnQueryData has built it.
      MenuList health = new MenuList(null) { Gui = Gui };
      health.AddItem(new MenuItem(Strings.health_menu_title, HEALTH_VIEW, ViewMode.VIEW));
      statusForm.AddItem(health);
      statusForm.AddItem(new ActionItem(null, null, null)
      {
        Label = HealthStrings.session_deploy_change,
        Message = new DataMessageDef(ResponderController.MODULE_ID, MES_DEPLOYMENTS)
      });

      // Binds the whole form to the app state manager; every data item above reads its value
      // through this connection.
      statusForm.DataCon(App.GetStateManager(), null);
      FormViewModel statusFvm = new FormViewModel(this, "statusView", null);
      statusFvm.SetForm(statusForm);

      return statusFvm;
    }
  }
}
