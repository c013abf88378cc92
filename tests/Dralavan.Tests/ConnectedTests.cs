/*
 * Runs the connected Responder end to end on a simulated device. Connected starts at the auth
 * launch page, logs in with the statically imported LoginTests helpers, then waits until the
 * controller reports STATE_CONNECTED. It also waits until the web page's state() shows a session
 * and a push ID. Each test then drives the device with text commands and checks the page state,
 * posted notifications, opened URIs or screen text.
 */
using System.Linq;
using Android.App;
using Dralavan.Host;
using Responder.Main;
using VelriRen.App;
using VelriRen.Mes;
using Xamarin.Forms;
using Xunit;
using static Dralavan.Tests.LoginTests;

namespace Dralavan.Tests
{
    /// <summary>Jobs of the connected Responder: web view hand-off, alarm pushes, status view, debug log, dialer, logout.</summary>
    public class ConnectedTests
    {
        /// <summary>
        /// Both waits must pass before a test begins: the controller state first, then the session
        /// and push subscription seen in the page itself.
        /// </summary>
        private static Device Connected()
        {
            Device device = StartAtAuthLaunch();
            LogIn(device);
            Until(device, () => Main.IsInState(ResponderController.STATE_CONNECTED));
            Until(device, () => PageState(device).Contains("\"hasSession\":true") && PageState(device).Contains("pushId"));
            return device;
        }

        /// <summary>
        /// Single throws unless exactly one WebView is on screen. A missing page gives "", so
        /// Contains checks fail instead of throwing.
        /// </summary>
        private static string PageState(Device device) =>
            Device.Page(Screen.All<WebView>().Single())?.Evaluate("state()") ?? "";

        [Fact]
        public void WebViewGetsTheSessionTokenAndThePushSubscription()
        {
            Device device = Connected();

            string state = PageState(device);
            // The access token is read from the controller's token JSON and must appear verbatim
            // in the page state.
            string token = Main.GetTokenJson();
            Assert.Contains("\"accessToken\":\"" + Newtonsoft.Json.Linq.JObject.Parse(token)["accessToken"], state);
            Assert.Contains("\"pushId\":\"" + Device.FIREBASE_TOKEN + "\"", state);
            Assert.Contains("\"deviceName\":\"" + Xamarin.Essentials.DeviceInfo.Name + "\"", state);
        }

        [Fact]
        public void DeviceNameWithQuotesReachesThePushSubscriptionAsTyped()
        {
            Device device = StartAtAuthLaunch();
            // Sets a device name with an apostrophe and double quotes before login; in the page
            // state the double quotes must come out JSON-escaped and the apostrophe unchanged.
            device.Run("type #1 Ola's \"night\" phone");
            LogIn(device);
            Until(device, () => PageState(device).Contains("pushId"));

            Assert.Contains("\"deviceName\":\"Ola's \\\"night\\\" phone\"", PageState(device));
        }

        [Fact]
        public void PushedAlarmIsPostedAndOpensTheAlarmOnlyForThisProviderAndUser()
        {
            Device device = Connected();

            // A push for another health provider still posts a notification on the given channel,
            // but opening it must leave the page at "/".
            device.Run("push healthProvider=other userId=u-nurse resource=B8 type=alarmHigh title=Elsewhere body=x");
            Assert.Equal("no.dralavan.app.responder.alarm3", AndroidHost.Notifications.Single().Notification.ChannelId);
            device.Run("open 1");
            device.Pump(500);
            Assert.Contains("\"path\":\"/\"", PageState(device));

            // A push that matches this provider and user must open the alarm page for its
            // resource.
            device.Run("push healthProvider=care-north userId=u-nurse resource=A7 type=alarmHigh title=Fall body=Room_4");
            device.Run("open 1");
            Until(device, () => PageState(device).Contains("\"path\":\"/alarm/A7\""));
        }

        [Fact]
        public void StatusViewShowsTheStateAndItsChannelTestPostsOnThatChannel()
        {
            Device device = Connected();
            device.Run("tap Settings");
            string screen = device.Screen();
            foreach (string shown in new[] { "AndroidHost", "Care North", "http://127.0.0.1:", ZaldaTia.HealthStrings.session_deploy_title })
                Assert.Contains(shown, screen);

            device.Run("tap " + VelriRen.LibStrings.mesbox_notif_channels);
            // Taps the third test button in the channel list; the notification it posts must use
            // the same channel ID as a high alarm.
            Screen.All<Button>().Where(b => b.Text == VelriRen.LibStrings.mesbox_notif_test).ElementAt(2).SendClicked();
            device.Pump();

            PostedNotification test = AndroidHost.Notifications.Single();
            Assert.Equal("no.dralavan.app.responder.alarm3", test.Notification.ChannelId);
            Assert.Equal(Responder.Strings.notif_channel_alarmhi, test.Notification.ContentText);
        }

        [Fact]
        public void DebugLogListsWebMessagesDialerOpensAndLogoutReturnsToAuthLaunch()
        {
            Device device = Connected();

            // The duty call button must hand a tel: URI to the host.
            device.Run("tap Call duty phone");
            Assert.Contains("tel:+4712345678", FormsHost.OpenedUris);
            // Sends the debug log module the show-list message directly; its screen must list the
            // setExternalSession web message.
            DralavanApp.GetDralavanApp().SendMessage(new VelriRen.Data.DataMessage("debugLog", MesboxController.MES_SHOW_LIST));
            device.Pump(500);
            Assert.Contains("setExternalSession", device.Screen());
            device.Run("back");

            // After logout, the browser step leads back to the auth launch page.
            device.Run("tap Log out");
            device.Run("browser");
            Until(device, () => FormsHost.ShownPage is AuthLaunchPage);
        }
    }
}
