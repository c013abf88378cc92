/*
 * Drives an app session through a hierarchical state machine, from fetching the deployment list to
 * choosing a deployment, then a service, then logging in. DefineStates builds the state tree, and
 * the private On* handlers attached to its states move between states with SetState. The
 * deployments list, the services view model, auth and dataLayer are shared by those handlers.
 * OnLoggedInEnter and OnLoggedInExit pair up to register and undo login work, including the auth
 * error subscription. Subclasses supply the deployment list and the states that live under the
 * logged-in state.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;

using Xamarin.Essentials;

using VelriRen;
using VelriRen.App;
using VelriRen.Data;
using VelriRen.Data.Model;
using VelriRen.Data.Node;
using VelriRen.Log;
using VelriRen.Session;
using VelriRen.Util;

namespace ZaldaTia.Session
{
	public abstract class DralavanSessionController : SessionController
	{
		/// <summary>
		/// Minimum OS major versions for each platform. CheckOSVersion compares
		/// DeviceInfo.Version.Major against them.
		/// </summary>
		public static readonly int IOS_MIN_VERSION = 11;
		public static readonly int ANDROID_MIN_VERSION = 7;
		public static readonly bool BLOCK_LOW_VERSION = true;

		public const string DEPLOYMENTS_VIEW = "deploymentsView";
		public const string SERVICES_VIEW = "servicesView";
		public const string AUTH_LAUNCH_VIEW = "authLaunchView";
		public const string REAUTH_VIEW = "reauthView";
		public const string STATUS_VIEW = "statusView";
		public const string PRIVACY_VIEW = "privacyWeb";
		public const string ABOUT_VIEW = "aboutWeb";

		/// <summary>
		/// State ids given to DefineState and the state constructors in DefineStates. SetState and
		/// IsInState take these ids.
		/// </summary>
		public const int STATE_GET_DEPLOYMENTS = 1;
		public const int STATE_SELECT_DEPLOYMENT = 2;
		public const int STATE_DEPLOYMENT_DESC = 3;
		public const int STATE_DEPLOYMENT = 4;
		public const int STATE_SELECT_SERVICE = 5;
		public const int STATE_INVALID = 6;
		public const int STATE_INVALID_APP = 7;
		public const int STATE_INVALID_OS = 8;
		public const int STATE_INVALID_SEC = 9;
		public const int STATE_SERVICE = 10;
		public const int STATE_CHECKAUTH = 11;
		public const int STATE_LOGGED_OUT = 12;
		public const int STATE_LOGGING_IN = 13;
		public const int STATE_LOGGED_IN = 14;
		public const int STATE_LOGGING_OUT = 15;

		/// <summary>
		/// Message ids that ProcessMessage turns into modal deployment or service selection.
		/// </summary>
		public const int MES_DEPLOYMENTS = 10;
		public const int MES_SERVICES = 11;
		public const int MES_NOTIFICATION = 12;

		public const string CONF_DEVICE_NAME = "deviceName";

		/// <summary>
		/// Names of the two group nodes that CreateStateReg adds to the state registry. They also
		/// name the deployment and service states.
		/// </summary>
		public const String STATEREG_DEPL = "deployment", STATEREG_SERVICE = "service";
		protected DeploymentList deployments;
		protected ServicesVM services;

		/// <summary>
		/// Only created on Android, so every use goes through "?.".
		/// </summary>
		protected LoginTimer loginTimer;

		protected IDataHandle currentMessage;

		/// <summary>
		/// State entered after a successful credential check or login. It is protected, so a
		/// subclass can point it at another state id.
		/// </summary>
		protected int LoggedInState = STATE_LOGGED_IN;

		/// <summary>
		/// Passed into the GetDeploymentDesc state in DefineStates.
		/// </summary>
		protected virtual string ServiceAuthUrl { get; } = "patientAuthURL";

		public DralavanSessionController(DralavanApp app, ModuleDef def) : base(app, def, 30)
		{
			StateViewMode = ViewMode.Default;

			// The platform string is read from the state registry. On other platforms loginTimer
			// stays null.
			if (StateReg.GetString(":/Device/platform").Equals("android",
				StringComparison.OrdinalIgnoreCase))
			{
				loginTimer = new LoginTimer(5000, StateReg.GetModelHandle(":/View"));
				// On timeout, OnLoginTimeout logs out only if the login is still running.
				loginTimer.OnTimeout = () => OnLoginTimeout();
			}
		}

		/// <summary>
		/// Adds the deployment and service nodes. OnServiceEnter later fills the service node
		/// through StateReg.GetHandle.
		/// </summary>
		protected override IGroupNode CreateStateReg()
		{
			IGroupNode sr = base.CreateStateReg();
			sr.AddNode(new DataGroupNode(STATEREG_DEPL));
			sr.AddNode(new DataGroupNode(STATEREG_SERVICE));

			return sr;
		}

		public override void OnStart()
		{
			base.OnStart();
			SetState(STATE_GET_DEPLOYMENTS);
		}


		/// <summary>
		/// Refetches the list if it is stale. Otherwise it reloads the description of the current
		/// deployment. If the list is up to date and there is no current deployment, nothing
		/// happens.
		/// </summary>
		public void RetryDeployment()
		{
			if (!deployments.IsUpToDate) {
				SetState(STATE_GET_DEPLOYMENTS);
			}
			else if (deployments.CurrentDeployment != null) {
				SetState(STATE_DEPLOYMENT_DESC);
			}
		}

		/// <summary>
		/// Builds a new selection view model on each call and shows it modally. Confirming moves to
		/// the description step, and cancelling only removes the view.
		/// </summary>
		public virtual void ReselectDeployment()
		{
			DeploymentsVM vm = new DeploymentsVM(STATE_SELECT_DEPLOYMENT, this,
				deployments, DEPLOYMENTS_VIEW);

			vm.OnClose = (s, b) => {
				if (b) {
					SetState(STATE_DEPLOYMENT_DESC);
				}
				else {
					Gui.RemoveView(DEPLOYMENTS_VIEW);
				}
			};

			Gui.RequestView(vm, ViewMode.Modal);
		}

		/// <summary>
		/// With no deployment there are no services to list, so a deployment must be chosen first.
		/// </summary>
		public virtual void ReselectService()
		{
			if (deployments.CurrentDeployment == null) {
				ReselectDeployment();
				return;
			}
			services.UseStateless();
			Gui.RequestView(services, ViewMode.Modal);
		}


		public virtual void DoLogin()
		{
			SetState(STATE_LOGGING_IN);
		}

		/// <summary>
		/// Ignored unless the session is in the logged-in state.
		/// </summary>
		public virtual void DoLogout()
		{
			if (IsInState(STATE_LOGGED_IN)) {
				SetState(STATE_LOGGING_OUT);
			}
		}

		/// <summary>
		/// async void: the prompt result is awaited, but callers cannot await or catch this method.
		/// </summary>
		public virtual async void LogoutPrompt()
		{
			bool res = await Gui.ShowPromptYesNo(LibStrings.session_logout_title,
				LibStrings.session_logout_prompt);

			if (res) {
				DoLogout();
			}
		}

		protected override bool ProcessMessage(DataMessage message)
		{
			if (message.Id == MES_DEPLOYMENTS) {
				ReselectDeployment();
				return true;
			}
			if (message.Id == MES_SERVICES) {
				ReselectService();
				return true;
			}
			return base.ProcessMessage(message);
		}

		protected virtual void ShowMessageContent(IDataHandle mesData)
		{
		}

		/// <summary>
		/// Writes "required" and "status" into the Device handle, then returns whether the session
		/// may continue. Example: Android major 6 against minimum 7 gives stat 1 when prod is true,
		/// and the method returns false. The same case with prod false gives stat 2 and returns
		/// true. A version at or above the minimum gives stat 3.
		/// </summary>
		protected virtual bool CheckOSVersion(bool prod)
		{
			int min = DeviceInfo.Platform == DevicePlatform.iOS ? IOS_MIN_VERSION : ANDROID_MIN_VERSION;
			int vers = DeviceInfo.Version.Major;
			int stat = 3;

			if (vers < min) {
				if (prod) {
					stat = 1;
				}
				else {
					stat = 2;
				}
			}

			IDataHandle dev = App.GetStateManager().GetHandle("Device");

			// The two values are set inside one transaction and committed together.
			dev.StartTransaction(null);
			dev.SetValue("required", min);
			dev.SetValue("status", stat);
			dev.CommitTransaction();

			return stat != 1;
		}


		/// <summary>
		/// Subscribed in OnLoggedInEnter. If the access level is too low, declining the prompt logs
		/// out. Otherwise declining calls dataLayer.Resume(true) and keeps the session. In both
		/// branches, accepting starts DoReauth.
		/// </summary>
		public virtual async void OnAuthError(LogEvent le, int transLevel, int authLevel)
		{
			bool logout = false;
			bool res;

			if (auth.AccessLevel < AccessLevelNeeded) {
				res = await Gui.ShowPromptYesNo(HealthStrings.session_reauth_title,
					HealthStrings.session_reauth_needed);

				if (!res) {
					logout = true;
				}
			}
			else {
				res = await Gui.ShowPromptYesNo(HealthStrings.session_reauth_title,
					HealthStrings.session_reauth_prompt);

				if (!res) {
					dataLayer.Resume(true);
				}
			}

			if (logout) {
				SetState(STATE_LOGGED_OUT);
			}
			else if (res) {
				DoReauth();
			}
		}

		public void OnLoginTimeout()
		{
			if (IsInState(STATE_LOGGING_IN)) {
				SetState(STATE_LOGGED_OUT);
			}
			else {
				log.Warn("Login timeout in state $", currentState.Name);
			}
		}

		/// <summary>
		/// Runs a standalone "reauth" process with id 0 that is not part of the state tree, and
		/// shows it in a modal REAUTH_VIEW. Closing the view logs out. On success, a sufficient
		/// access level pushes the new token to the data layer and the modules. An insufficient one
		/// logs out.
		/// </summary>
		public virtual void DoReauth()
		{
			ProcessState ps = new ProcessState(0, "reauth") {
				Status = ModuleController.STATUS_WAIT,
				StatusText = HealthStrings.session_status_reauth,
				OnClose = (s, b) => {
					SetState(STATE_LOGGED_OUT);
				},
				OnRun = (s) => {
					loginTimer?.Start();
					auth.DoLoginAsync(s);
				}
			};
			ps.OnError = (s) => {
				loginTimer?.Stop();
				ps.StatusText = HealthStrings.session_status_authfailed;
			};
			ps.OnSuccess = (s) => {
				loginTimer?.Stop();
				log.Debug("OnTokenUpdate, level #", null, auth.AccessLevel);

				if (auth.AccessLevel < AccessLevelNeeded) {
					SetState(STATE_LOGGED_OUT);
				}
				else {
					OnTokenUpdate();
					Gui.RemoveView(REAUTH_VIEW);
				}
			};
			ps.OnCancel = (st) => { auth.CancelAsync(); loginTimer?.Stop();};
			// Run is called before the view is requested, so the login has already started when
			// the view appears.
			ps.Run();

			ProcessVM vm = new ProcessVM(this, REAUTH_VIEW, null);
			vm.SetState(ps);
			Gui.RequestView(vm, ViewMode.Modal);
		}



		/// <summary>
		/// The data layer may be null when no session is logged in, so it is checked before the
		/// token is set.
		/// </summary>
		protected virtual void OnTokenUpdate()
		{
			if (dataLayer != null) {
				dataLayer.SetAccessToken(auth.AccessToken);
			}

			foreach (ISessionModule module in sessionModules) {
				module.OnSessionUpdate(auth, currentSession);
			}
		}




		/// <summary>
		/// Builds the tree. deployment holds service selection, invalid, and service. service holds
		/// checkAuth, loggedOut, loggingIn, and loggedIn, and loggedIn holds loggingOut plus the
		/// subclass states. The deployments field must be set first because several states capture
		/// it.
		/// </summary>
		protected override void DefineStates()
		{
			deployments = GetDeploymentList();

			DefineState(new GetDeployments(STATE_GET_DEPLOYMENTS, deployments, Log) {
				LanguageCode = HealthStrings.session_language_code,
				ViewId = "sessionWait",
				Status = ModuleController.STATUS_WAIT,
				StatusText = HealthStrings.session_status_getdepls,
				OnDone = OnGetDeploymentsDone
			});

			DefineState(new DeploymentsVM(STATE_SELECT_DEPLOYMENT, this, deployments, DEPLOYMENTS_VIEW) {
				OnClose = OnSelectDeploymentClose
			});

			DefineState(new GetDeploymentDesc(STATE_DEPLOYMENT_DESC, deployments, Log) {
				ServiceAuthUrl = this.ServiceAuthUrl,
				ViewId = "sessionWait",
				Status = ModuleController.STATUS_WAIT,
				StatusText = HealthStrings.session_status_depldescr,
				OnDone = OnDeploymentDescDone
			});

			State deployState = new State(STATE_DEPLOYMENT, STATEREG_DEPL) {
				OnEnter = OnDeploymentEnter,
				OnExit = OnDeploymentExit
			};


			services = new ServicesVM(STATE_SELECT_SERVICE, this, SERVICES_VIEW) {
				OnEnter = OnSelectServiceEnter,
				OnClose = OnSelectServiceClose
			};

			deployState.AddChild(services);

			deployState.AddChild(new State(STATE_INVALID, "invalid") {
				OnEnter = OnInvalidEnter,

				Children = new List<State> {
					new State(STATE_INVALID_APP, "invalidApp"),
					new State(STATE_INVALID_OS, "invalidOs"),
					new State(STATE_INVALID_SEC, "invalidSec"),
				}
			});

			State serviceState = new State(STATE_SERVICE, STATEREG_SERVICE) {
				OnEnter = OnServiceEnter,
				OnExit = OnServiceExit
			};

			serviceState.AddChild(new ProcessState(STATE_CHECKAUTH, "checkAuth") {
				ViewId = "sessionWait",
				Status = ModuleController.STATUS_WAIT,
				StatusText = HealthStrings.session_status_checkauth,
				OnRun = OnCheckAuthRun,
				OnCancel = OnCheckAuthCancel,
				OnClose = OnCheckAuthClose
			});

			serviceState.AddChild(new State(STATE_LOGGED_OUT, "loggedOut") {
				OnEnter = OnLoggedOutEnter
			});

			serviceState.AddChild(new ProcessState(STATE_LOGGING_IN, "loggingIn") {
				ViewId = "sessionWait",
				Status = ModuleController.STATUS_WAIT,
				StatusText = HealthStrings.session_status_extauth,
				OnRun = OnLoggingInRun,
				OnError = OnLoggingInError,
				OnSuccess = OnLoggingInSuccess,
				OnCancel = OnLoggingInCancel,
				OnClose = OnLoggingInClose,
				OnExit = OnLoggingInExit
			});

			State loggedIn = new State(STATE_LOGGED_IN, "loggedIn") {
				OnEnter = OnLoggedInEnter,
				OnExit = OnLoggedInExit,
				OnMessage = OnLoggedInMessage
			};

			loggedIn.AddChild(new ProcessState(STATE_LOGGING_OUT, "loggingOut") {
				ViewId = "sessionWait",
				Status = ModuleController.STATUS_WAIT,
				StatusText = HealthStrings.session_status_logout,
				OnRun = OnLoggingOutRun,
				OnCancel = OnLoggingOutCancel,
				OnClose = OnLoggingOutClose
			});

			// Subclass states are added before loggedIn is attached to its parent.
			DefineSessionStates(loggedIn);

			serviceState.AddChild(loggedIn);
			deployState.AddChild(serviceState);
			DefineState(deployState);
		}

		/// <summary>
		/// A current deployment leads to loading its description. A stale list leads to the invalid
		/// state. Otherwise the user picks a deployment.
		/// </summary>
		private void OnGetDeploymentsDone(ProcessState ps)
		{
			if (log.IsDebug()) {
				deployments.Log(log);
			}

			if (deployments.CurrentDeployment != null) {
				SetState(STATE_DEPLOYMENT_DESC);
			}
			else if (!deployments.IsUpToDate) {
				SetState(STATE_INVALID);
			}
			else {
				SetState(STATE_SELECT_DEPLOYMENT);
			}
		}

		private void OnSelectDeploymentClose(State s, bool b)
		{
			SetState(STATE_DEPLOYMENT_DESC);
		}

		/// <summary>
		/// The first failing check decides the next state. A description error leads to invalid,
		/// and a blocked OS leads to invalidOs. A missing deployment, or a status with both bits 4
		/// and 8 set, leads to invalid. Bit 1 set leads to service selection, and anything else to
		/// invalid.
		/// </summary>
		private void OnDeploymentDescDone(ProcessState ps, LogEvent le)
		{
			Deployment depl = deployments.CurrentDeployment;
			bool prod = false;

			// prod is true only when the deployment name equals "prod", ignoring case, so a null
			// deployment or name counts as non-prod.
			if (depl?.Name != null) {
				prod = depl.Name.Equals("prod", StringComparison.OrdinalIgnoreCase);
			}

			if (le.IsError) {
				SetState(STATE_INVALID);
			}
			else if (!CheckOSVersion(prod && BLOCK_LOW_VERSION)) {
				SetState(STATE_INVALID_OS);
			}
			else if (depl == null || (depl.Status & 4) != 0 && (depl.Status & 8) != 0) {
				SetState(STATE_INVALID);
			}
			else if ((depl.Status & 1) != 0) {
				SetState(STATE_SELECT_SERVICE);
			}
			else {
				SetState(STATE_INVALID);
			}
		}

		/// <summary>
		/// Feeds the services view model. With no current deployment, both its list and its
		/// selection become null.
		/// </summary>
		private void OnDeploymentEnter(State st)
		{
			((DralavanSessionData)currentSession).SetDeployment(deployments.CurrentDeployment);
			services.Services = deployments.CurrentDeployment?.ServiceList;
			services.SelectedService = deployments.CurrentDeployment == null ? null : deployments.GetCurrentService();
		}

		private void OnDeploymentExit(State st)
		{
			((DralavanSessionData)currentSession).SetDeployment(null);
		}

		/// <summary>
		/// With a service already chosen, the selection screen is skipped and the credential check
		/// starts at once.
		/// </summary>
		private void OnSelectServiceEnter(State st)
		{
			if (deployments.GetCurrentService() != null) {
				SetState(STATE_CHECKAUTH);
			}
		}

		/// <summary>
		/// Confirming while already inside the service state re-enters service selection. That
		/// exits the service state, and OnSelectServiceEnter then sees the new service and moves to
		/// checkAuth. Cancelling only removes the view when the selection was opened from inside
		/// the service state.
		/// </summary>
		private void OnSelectServiceClose(State s, bool b)
		{
			if (b) {
				Service service = services.SelectedService;
				deployments.SetCurrentService(service);
				log.Info("Selected service $", service.Name);

				if (IsInState(STATE_SERVICE)) {
					SetState(STATE_SELECT_SERVICE);
				}
				else {
					SetState(STATE_CHECKAUTH);
				}
			}
			else if (IsInState(STATE_SERVICE)) {
				Gui.RemoveView(SERVICES_VIEW);
			}
		}

		private void OnInvalidEnter(State st)
		{
			SetStatusFlag(1);
			SetStatusFlag(4);
			SetStatusFlag(8);
			RemoveStatusFlag(16);
			CommitStatusFlags();
			Gui.RequestView(AUTH_LAUNCH_VIEW, ViewMode.Default);
		}

		/// <summary>
		/// Records the current service in the session and copies its data into the service node in
		/// one transaction. OnServiceExit clears both.
		/// </summary>
		private void OnServiceEnter(State st)
		{
			Service service = deployments.GetCurrentService();
			((DralavanSessionData)currentSession).SetService(service);

			IDataHandle handle = StateReg.GetHandle(STATEREG_SERVICE);
			handle.StartTransaction(null);
			service.ToDataHandle(handle);
			handle.CommitTransaction();
		}

		private void OnServiceExit(State st)
		{
			((DralavanSessionData)currentSession).SetService(null);

			IDataHandle handle = StateReg.GetHandle(STATEREG_SERVICE);
			handle.StartTransaction(null);
			handle.ClearAll();
			handle.CommitTransaction();
		}

		/// <summary>
		/// Creates auth and loads stored credentials. When a notification is pending (nextSession
		/// and currentMessage are both set), a different stored user prompts the user, and
		/// answering yes discards the stored credentials. If nothing is stored, an alert is shown.
		/// Valid credentials are refreshed and must still meet AccessLevelNeeded.
		/// </summary>
		private async void OnCheckAuthRun(ProcessState ps)
		{
			auth = CreateAuth(currentSession);
			bool ok = await auth.LoadCredentials();

			if (nextSession != null && currentMessage != null) {
				if (ok) {
					if (nextSession.Username == auth.Username) {
						log.Debug("Notification for currently stored token");
					}
					else {
						log.Debug("Notification for a different user");
						string text = string.Format(HealthStrings.session_notif_user, nextSession.Username);

						if (await Gui.ShowPromptYesNo(HealthStrings.session_notif_heading, text)) {
							ok = false;
						}
					}
				}
				else {
					string text = string.Format(HealthStrings.session_notif_noauth, nextSession.Username);
					await Gui.ShowAlertAsync(HealthStrings.session_notif_heading, text, LibStrings.common_button_ok);
				}
			}

			if (ok) {
				log.Info("Found stored credentials, check if valid");
				await auth.DoRefreshAsync();

				if (auth.AccessLevel < AccessLevelNeeded) {
					// An insufficient level after refresh clears the stored session before logging
					// out.
					auth.ClearSession();
					SetState(STATE_LOGGED_OUT);
				}
				else {
					SetState(LoggedInState);
				}
			}
			else {
				log.Info("No stored token");
				SetState(STATE_LOGGED_OUT);
			}
		}

		private void OnCheckAuthCancel(ProcessState st)
		{
			auth.CancelAsync();
		}

		private void OnCheckAuthClose(State s, bool b)
		{
			SetState(STATE_LOGGED_OUT);
		}

		private void OnLoggedOutEnter(State st)
		{
			SetStatusFlag(1);
			SetStatusFlag(8);
			CommitStatusFlags();
			Gui.RequestView(AUTH_LAUNCH_VIEW, ViewMode.Default);
		}

		/// <summary>
		/// Starts the timer just before the asynchronous login so that a stalled login can be ended
		/// by OnLoginTimeout.
		/// </summary>
		private void OnLoggingInRun(ProcessState ps)
		{
			ps.StatusText = HealthStrings.session_status_extauth;
			SetStatusFlag(1);
			RemoveStatusFlag(8);
			SetStatusFlag(16);
			CommitStatusFlags();
			loginTimer?.Start();
			auth.DoLoginAsync(ps);
		}

		/// <summary>
		/// Stops the timer but stays in the state, so the view shows the failure text.
		/// </summary>
		private void OnLoggingInError(ProcessState ps)
		{
			loginTimer?.Stop();
			ps.StatusText = HealthStrings.session_status_authfailed;
		}

		private void OnLoggingInSuccess(ProcessState ps)
		{
			loginTimer?.Stop();

			if (auth.AccessLevel >= AccessLevelNeeded) {
				SetState(LoggedInState);
			}
			else {
				SetState(STATE_LOGGED_OUT);
			}
		}

		private void OnLoggingInCancel(ProcessState st)
		{
			auth.CancelAsync();
			loginTimer?.Stop();
		}

		private void OnLoggingInClose(State s, bool b)
		{
			SetState(STATE_LOGGED_OUT);
		}

		/// <summary>
		/// Flag 16 set in OnLoggingInRun is removed on every exit from loggingIn, including cancel
		/// and close.
		/// </summary>
		private void OnLoggingInExit(State s)
		{
			RemoveStatusFlag(16);
		}

		/// <summary>
		/// Attaches auth to the session, subscribes to auth errors, and notifies modules. The data
		/// layer is created after the modules have been told about the login.
		/// </summary>
		private void OnLoggedInEnter(State s)
		{
			((DralavanSessionData)currentSession).SetAuth(auth);
			auth.OnAuthError += OnAuthError;

			SetStatusFlag(2);
			RemoveStatusFlag(4);
			SetStatusFlag(8);
			CommitStatusFlags();

			foreach (ISessionModule module in sessionModules) {
				module.OnLogin(auth, currentSession);
			}

			dataLayer = CreateDataLayer(currentSession, auth);

			// Shows the deployment's status message as an alert when status bit 4 is set and the
			// message is not null.
			if ((deployments.CurrentDeployment.Status & 4) != 0 && deployments.CurrentDeployment.StatusMessage != null) {
				Gui.ShowAlert(HealthStrings.session_deploy_issue, deployments.CurrentDeployment.StatusMessage,
					LibStrings.common_button_ok);
			}
		}

		/// <summary>
		/// Undoes OnLoggedInEnter. Unsubscribing prevents a second OnAuthError handler after the
		/// next login. Dropping dataLayer makes OnTokenUpdate skip it until the next login.
		/// </summary>
		private void OnLoggedInExit(State s)
		{
			((DralavanSessionData)currentSession).LoggedOut();

			if (auth != null) {
				auth.OnAuthError -= OnAuthError;
				auth.ClearSession();
			}

			dataLayer.RemoveTransactions();
			dataLayer = null;

			foreach (ISessionModule module in sessionModules) {
				module.OnLogout(false);
			}

			RemoveStatusFlag(2);
		}

		private bool OnLoggedInMessage(DataMessage mes)
		{
			if (mes.Id == MES_LOGOUT) {
				SetState(STATE_LOGGING_OUT);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Removes the stored user before the server logout. Moving to loggedOut then exits
		/// loggedIn, which runs OnLoggedInExit.
		/// </summary>
		private async void OnLoggingOutRun(ProcessState ps)
		{
			UnstoreUser();
			await auth.DoLogoutAsync();
			SetState(STATE_LOGGED_OUT);
		}

		private void OnLoggingOutCancel(ProcessState st)
		{
			auth.CancelAsync();
		}

		private void OnLoggingOutClose(State s, bool b)
		{
			SetState(STATE_LOGGED_OUT);
		}

		/// <summary>
		/// Adds the subclass states as children of loggedIn before it joins the tree.
		/// </summary>
		protected abstract void DefineSessionStates(State loggedIn);

		/// <summary>
		/// Called once at the start of DefineStates, and the result is shared by every state that
		/// captures deployments.
		/// </summary>
		protected abstract DeploymentList GetDeploymentList();
	}
}
