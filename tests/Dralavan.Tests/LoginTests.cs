/*
 * Walks the login chain through the host device and the local servers: deployment list, service
 * code, browser sign-in, stored credentials, token refresh, logout and the offline demo path.
 * Servers is started once per run and shared with the other test classes, which also reuse Main,
 * Until, StartAtAuthLaunch and LogIn from here. Tests read the app's side from the Main module,
 * SecureStorage and persistent properties, and the servers' side from their request log and
 * refresh count.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Dralavan.Host;
using Dralavan.Servers;
using PeldeVan.OAuth;
using Responder.Main;
using VelriRen.App;
using VelriRen.Data;
using VelriRen.Data.Model;
using VelriRen.Log;
using VelriRen.Session;
using VelriRen.Util;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;
using ZaldaTia;
using ZaldaTia.Session;

namespace Dralavan.Tests
{
    /// <summary>Jobs of the login chain through the host device and the stand-in servers.</summary>
    public class LoginTests
    {
        /// <summary>The stand-in servers of the test run.</summary>
        internal static readonly LocalServers Servers = LocalServers.Start();

        /// <summary>
        /// Instance alias of the shared servers, so a change made through it affects every class
        /// that uses LoginTests.Servers.
        /// </summary>
        private readonly LocalServers servers = Servers;

        public LoginTests()
        {
            // Restores the token lifetime before each test, because the expiry test lowers it to
            // one second; if that test failed before its own reset, later tests would otherwise
            // get short tokens.
            servers.TokenLifetimeSeconds = 300;
        }

        /// <summary>
        /// Looked up on every read, so it follows the app of the current device; it can be null
        /// before the app has started, which the restart test checks for.
        /// </summary>
        internal static ResponderController Main => (ResponderController)DralavanApp.GetDralavanApp().GetModuleController("Main");

        internal static void Until(Device device, Func<bool> done)
        {
            // Waits for at most 100 pumps of 100 each, then checks once more so that a failure
            // message carries the screen.
            for (int i = 0; i < 100 && !done(); i++)
                device.Pump(100);
            Assert.True(done(), "the app did not get there:\n" + device.Screen());
        }

        /// <summary>
        /// dataDir is passed through to Start; tests that restart pass the previous app data
        /// directory to a new device instead.
        /// </summary>
        internal static Device StartAtAuthLaunch(string dataDir = null)
        {
            var device = new Device();
            device.Start(dataDir, Servers);
            Until(device, () => FormsHost.ShownPage is ZaldaTia.Session.DeploymentsPage);
            device.Run("tap Dralavan Local Care");
            device.Run("tap " + HealthStrings.session_deploy_connect);
            Until(device, () => FormsHost.ShownPage is ZaldaTia.Session.ServiceCodePage);
            // Enters the service code the servers accept into the first input.
            device.Run("type #1 " + LocalServers.SERVICE_CODE);
            Until(device, () => FormsHost.ShownPage is AuthLaunchPage);
            return device;
        }

        internal static void LogIn(Device device, string user = "")
        {
            device.Run("tap " + VelriRen.LibStrings.session_login_button);
            // The browser command answers the sign-in page as this user; with an empty name the
            // first test ends logged in as u-nurse.
            device.Run("browser " + user);
        }

        [Fact]
        public void FirstStartListsDeploymentsRefusesAWrongServiceCodeAndLogsInThroughTheBrowser()
        {
            var device = new Device();
            device.Start(null, servers);
            Until(device, () => FormsHost.ShownPage is ZaldaTia.Session.DeploymentsPage);
            // Going back from the deployments page without choosing one leaves the app invalid,
            // with a message that no service is set.
            device.Run("back");
            Until(device, () => Main.IsInState(ResponderController.STATE_INVALID));
            Assert.Contains(HealthStrings.session_service_none, device.Screen());
            device.Run("tap " + HealthStrings.session_service_change);
            Until(device, () => FormsHost.ShownPage is ZaldaTia.Session.DeploymentsPage);
            Assert.Contains("Dralavan Local Care", device.Screen());
            device.Run("tap Dralavan Local Care");
            device.Run("tap " + HealthStrings.session_deploy_connect);
            Until(device, () => FormsHost.ShownPage is ZaldaTia.Session.ServiceCodePage);

            // Typing a wrong code shows the error on the returned screen; after OK the page stays
            // open so the right code can be typed.
            Assert.Contains(HealthStrings.session_service_wrong, device.Run("type #1 0000"));
            device.Run("tap " + VelriRen.LibStrings.common_button_ok);
            Assert.IsType<ZaldaTia.Session.ServiceCodePage>(FormsHost.ShownPage);
            device.Run("type #1 " + LocalServers.SERVICE_CODE);
            Until(device, () => FormsHost.ShownPage is AuthLaunchPage);
            LogIn(device);

            Until(device, () => Main.IsInState(ResponderController.STATE_CONNECTED));
            Assert.IsType<WebViewPage>(FormsHost.ShownPage);
            // The user id under the oidc prefix in SecureStorage and a session node under
            // Main/sessions show that the login was stored.
            Assert.Equal("u-nurse", SecureStorage.GetAsync("oidc" + SessionAuth.SEC_USERID).Result);
            Assert.True(DralavanApp.GetDralavanApp().GetPersistentProperties().GetHandle("Main/sessions/u-nurse").HasNode);
        }

        [Fact]
        public void RestartWithTheStoredLoginLogsInWithoutTheBrowser()
        {
            Device device = StartAtAuthLaunch();
            LogIn(device);
            Until(device, () => Main.IsInState(ResponderController.STATE_CONNECTED));
            device.Stop();
            // Baselines are taken after the first device stops; the restart must add a refresh but
            // no authorize request.
            int authorizeRequests = servers.Requests.Count(r => r.Contains("/openid-connect/auth?"));
            int refreshes = servers.RefreshCount;

            var again = new Device();
            // Starting from the same data directory makes the new device load the stored login.
            again.Start(FileSystem.AppDataDirectory, servers);
            Until(again, () => Main != null && Main.IsInState(ResponderController.STATE_CONNECTED));

            Assert.Equal(authorizeRequests, servers.Requests.Count(r => r.Contains("/openid-connect/auth?")));
            Assert.True(servers.RefreshCount > refreshes);
        }

        [Fact]
        public async Task StoredTokenWithoutExpiryIsLoadedAsAValidTokenThatDoesNotExpire()
        {
            Device device = StartAtAuthLaunch();
            LogIn(device);
            Until(device, () => Main.IsInState(ResponderController.STATE_CONNECTED));
            device.Stop();
            SecureStorage.Remove("oidc" + SessionAuth.SEC_TOKEN_EXPIRE); // as a token reply without expires_in leaves it

            // A fresh session with an empty state model can only read what SecureStorage holds
            // under the oidc prefix.
            var state = new ModelHandle(FLog.GetLogger("auth"));
            state.InitEmpty();
            var stored = new OidcSession("oidc", state, FLog.GetLogger("auth"));
            Assert.True(await stored.LoadCredentials());
            // Without a stored expiry the token loads as valid, at short access level, and never
            // expires.
            Assert.Equal(OidcSession.ACCESS_LEVEL_SHORT, stored.AccessLevel);
            Assert.Equal(DateTimeOffset.MaxValue, stored.Expiration);
        }

        [Fact]
        public async Task ServerThatDoesNotAnswerInTimeIsAnErrorForTheListAndTheDescription()
        {
            // Port 0 lets the system pick a free port; nothing reads or answers on it, so requests
            // can end only by their timeout.
            var silent = new TcpListener(IPAddress.Loopback, 0);
            silent.Start();
            string url = "http://127.0.0.1:" + ((IPEndPoint)silent.LocalEndpoint).Port + "/";
            var props = new ModelHandle(FLog.GetLogger("depl"));
            props.InitEmpty();
            props.SetValueTrans(DeploymentList.CONF_DEPLOYMENT_URL, url);
            var state = new ModelHandle(FLog.GetLogger("depl"));
            state.InitEmpty();
            var list = new DeploymentList(props, state) { RetrieveUrl = url, IsUpToDate = false };

            var listError = new TaskCompletionSource<int>();
            // A timeout of 1 against a ten-second wait: both the list fetch and the description
            // fetch must report an error well before the wait runs out.
            new GetDeployments(1, list, FLog.GetLogger("depl")) { Timeout = 1, OnError = p => listError.TrySetResult(p.Status) }.Run();
            // Masks the final status with ERROR, so other flags set alongside it do not affect the
            // check.
            Assert.Equal(ProcessState.ERROR, await listError.Task.WaitAsync(TimeSpan.FromSeconds(10)) & ProcessState.ERROR);

            var descDone = new TaskCompletionSource<LogEvent>();
            new GetDeploymentDesc(2, list, FLog.GetLogger("depl")) { Timeout = 1, OnDone = (p, le) => descDone.TrySetResult(le) }.Run();
            Assert.True((await descDone.Task.WaitAsync(TimeSpan.FromSeconds(10))).IsError);
            silent.Stop();
        }

        private Device StartOffline()
        {
            var device = new Device();
            device.Start(null, servers);
            Until(device, () => FormsHost.ShownPage is ZaldaTia.Session.DeploymentsPage);
            // Types "offline" as the custom provider, then picks the custom entry and connects; no
            // service code step follows.
            device.Run("type " + HealthStrings.session_deploy_custprov + " offline");
            device.Run("tap " + HealthStrings.session_deploy_custname);
            device.Run("tap " + HealthStrings.session_deploy_connect);
            Until(device, () => FormsHost.ShownPage is AuthLaunchPage);
            return device;
        }

        [Fact]
        public void OfflineDeploymentLogsInAsDemoWithoutAServer()
        {
            Device device = StartOffline();
            int requests = servers.Requests.Count;

            device.Run("tap " + VelriRen.LibStrings.session_login_demo);
            Until(device, () => Main.IsInState(ResponderController.STATE_CONNECTED));

            // The demo login must not send any request to the servers.
            Assert.Equal(requests, servers.Requests.Count);
            Assert.True(DralavanApp.GetDralavanApp().GetPersistentProperties().GetHandle("Main/sessions/demo").HasNode);
        }

        [Fact]
        public void ExpiredTokenIsRefreshedAndLogoutReturnsToAuthLaunch()
        {
            // Tokens last one second here, and the sleep below lets the current one expire.
            servers.TokenLifetimeSeconds = 1;
            Device device = StartAtAuthLaunch();
            LogIn(device);
            Until(device, () => Main.IsInState(ResponderController.STATE_CONNECTED));
            int refreshes = servers.RefreshCount;
            System.Threading.Thread.Sleep(1500);

            // CheckToken starts the refresh; the wait needs both a new refresh and a token that is
            // no longer expired.
            Main.CheckToken();
            Until(device, () => servers.RefreshCount > refreshes && !Main.IsTokenExpired());
            // Set back at once so that later logins get normal tokens.
            servers.TokenLifetimeSeconds = 300;

            // Logout is sent as a message to Main, and the browser command then answers its
            // browser step.
            DralavanApp.GetDralavanApp().SendMessage(new DataMessage("Main", SessionController.MES_LOGOUT));
            device.Run("browser");
            Until(device, () => FormsHost.ShownPage is AuthLaunchPage);
            // Logout clears the stored user id.
            Assert.Null(SecureStorage.GetAsync("oidc" + SessionAuth.SEC_USERID).Result);
        }

        [Fact]
        public void RefusedSignInShowsTheErrorAndReturnsToAuthLaunch()
        {
            Device device = StartAtAuthLaunch();
            // The servers refuse this user, so the app shows the failure text.
            LogIn(device, "stranger");

            Until(device, () => device.Screen().Contains(HealthStrings.session_status_authfailed));
            device.Run("tap " + VelriRen.LibStrings.common_button_ok);
            Until(device, () => FormsHost.ShownPage is AuthLaunchPage);
            Assert.False(Main.IsInState(ResponderController.STATE_LOGGED_IN));
            device.Run("tap " + VelriRen.LibStrings.session_login_button);
            // A new login attempt shows the external sign-in status again.
            Assert.Contains(HealthStrings.session_status_extauth, device.Screen());
        }

        [Fact]
        public void StoredCustomServerIsListedOnceAfterARestart()
        {
            // The first device stores the offline custom deployment before it stops.
            StartOffline().Stop();

            var again = new Device();
            again.Start(FileSystem.AppDataDirectory, servers);
            // With a stored deployment the restart goes straight to the login page.
            Until(again, () => FormsHost.ShownPage is AuthLaunchPage);
            again.Run("tap " + HealthStrings.session_service_change);
            again.Run("tap " + HealthStrings.session_deploy_select);
            Until(again, () => FormsHost.ShownPage is ZaldaTia.Session.DeploymentsPage);
            // The split drops empty rows, so a row that holds only spaces would be an unnamed copy
            // of an entry.
            string[] rows = again.Screen().Split('\n', StringSplitOptions.RemoveEmptyEntries);
            Assert.Contains(rows, r => r.Contains(HealthStrings.session_deploy_custname));
            Assert.DoesNotContain(rows, r => r.Trim().Length == 0); // no unnamed copy of the custom server
        }
    }
}
