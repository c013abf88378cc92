/*
 * Starts the Responder on the host device and checks what happens before login: the first page and
 * its deployment list, sleep and resume, delivery of Android intents, notification channels and
 * the browser service. Each test uses StartUntil to reach the deployments page, then drives the
 * host through device commands or AndroidHost.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Dralavan.Host;
using ZaldaTia.Session;
using VelriRen.App;
using VelriRen.Data;
using VelriRen.Droid;
using VelriRen.Mes;
using Xamarin.Forms;
using Xunit;

namespace Dralavan.Tests
{
    /// <summary>Jobs of the Responder's start on the host device: first page, sleep and resume, notification channels.</summary>
    public class HostTests
    {
        /// <summary>
        /// Pumps at most 100 times and does not assert, so callers check the shown page themselves.
        /// </summary>
        private static Device StartUntil<T>() where T : Page
        {
            var device = new Device();
            device.Start();
            for (int i = 0; i < 100 && !(FormsHost.ShownPage is T); i++)
                device.Pump(100);
            return device;
        }

        [Fact]
        public void AppStartsThroughSplashAndShowsTheDeploymentsOfTheListServer()
        {
            Device device = StartUntil<DeploymentsPage>();

            Assert.IsType<DeploymentsPage>(FormsHost.ShownPage);
            // Filtering a fixed list keeps only the module ids the app registered, so equality
            // means both exist.
            Assert.Equal(new[] { "debugLog", "Main" }, new[] { "debugLog", "Main" }.Where(m => DralavanApp.GetDralavanApp().GetModuleController(m) != null));
            Assert.Contains("Dralavan Local Care", device.Screen());
        }

        [Fact]
        public void SleepAndResumeReachTheApp()
        {
            Device device = StartUntil<DeploymentsPage>();
            IViewManager gui = DralavanApp.GetDralavanApp().GetViewManager();

            device.Run("sleep");
            Assert.False(gui.HasGUI);
            device.Run("resume");
            Assert.True(gui.HasGUI);
            Assert.IsType<DeploymentsPage>(FormsHost.ShownPage);
        }

        [Fact]
        public void IntentOfADefinedMessageWithoutExtrasIsSentToItsModule()
        {
            Device device = StartUntil<DeploymentsPage>();
            var app = (DralavanAppDroid)DralavanApp.GetDralavanApp();
            // The definition maps the action to debugLog's list message, with a "show" group that
            // holds one string field named filter.
            var meta = new MetaGroupNode("show");
            meta.PutNode(new MetaItemNode("filter", MetaType.STRING));
            app.DefineMessage("no.dralavan.app.responder.SHOW_LOG", "debugLog", MesboxController.MES_SHOW_LIST, meta);

            // The intent has an action but no extras, so the filter field is absent when the
            // message reaches the module.
            AndroidHost.Deliver(new Intent(AndroidHost.ApplicationContext, typeof(Responder.Droid.MainActivity)) { Action = "no.dralavan.app.responder.SHOW_LOG" });
            device.Pump(500);
            Assert.IsType<MesListPage>(FormsHost.ShownPage);
        }

        [Fact]
        public void AlarmChannelsExistAfterStart()
        {
            Device device = StartUntil<DeploymentsPage>();

            string[] ids = { "no.dralavan.app.responder.alarm1", "no.dralavan.app.responder.alarm2", "no.dralavan.app.responder.alarm3" };
            // Ordering the ids makes the check independent of creation order; exactly these three
            // channels must exist.
            Assert.Equal(ids, AndroidHost.Channels.Select(c => c.Id).OrderBy(id => id));
            NotificationChannel hi = AndroidHost.Channels.Single(c => c.Id == ids[2]);
            Assert.Equal(NotificationImportance.High, hi.Importance);
            Assert.True(hi.ShouldVibrate());
            // The notifications command lists each channel as its id, its quoted name and its
            // importance.
            Assert.Contains(ids[0] + " \"" + Responder.Strings.notif_channel_alarmlow + "\" importance Default", device.Run("notifications"));
        }

        [Fact]
        public void ChannelTheUserTurnedDownToMinimumIsAProblemNotDisabled()
        {
            Device device = StartUntil<DeploymentsPage>();

            // The status is read after a sleep and resume cycle, which is where this test expects
            // the app to check its channels again.
            AndroidHost.SetChannelImportance("no.dralavan.app.responder.alarm3", NotificationImportance.Min);
            device.Run("sleep");
            device.Run("resume");
            // Expects 2 under this key; 0 is returned when the key is missing.
            Assert.Equal(2, DralavanApp.GetDralavanApp().GetStateManager().GetInt("Message/notifManager/status", 0));
        }

        [Fact]
        public void SecondBrowserLaunchEndsTheFirstAsCancelledAndGetsTheResponse()
        {
            Device device = StartUntil<DeploymentsPage>();
            var browser = (IBrowserService)DralavanApp.GetDralavanApp().GetAppService("Browser");
            string callback = "no.dralavan.app.tellucare://callback/?code=c2";

            // Two launches with the same callback are started before any reply, and only one
            // callback intent is delivered.
            Task<BrowserResult> first = browser.LaunchBrowserAsync("about:blank#1", "no.dralavan.app.tellucare://callback");
            Task<BrowserResult> second = browser.LaunchBrowserAsync("about:blank#2", "no.dralavan.app.tellucare://callback");
            AndroidHost.Deliver(new Intent(Intent.ActionView, Android.Net.Uri.Parse(callback)));
            device.Pump(500);

            // The first launch ends cancelled, and the callback URL reaches the second one.
            Assert.True(first.IsCanceled);
            Assert.Equal(callback, second.Result.Response);
        }
    }
}
