/*
 * Runs the History and Alarm modules through the host device against the local servers' seeded
 * store. The constructor resets that store, so each test starts from the same observations,
 * questionnaire answers and audit events. Tests navigate by tapping shown texts, wait with Until,
 * and compare flattened screen text or the store contents. The History property fetches the
 * module's view model on every read, so waits see the current list.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Dralavan.Host;
using VelriRen.App;
using Xunit;
using ZaldaTia;
using ZaldaTia.History;
using static Dralavan.Tests.LoginTests;

namespace Dralavan.Tests
{
    /// <summary>Jobs of the History and Alarm modules, through the host with the stand-in servers (seeded store).</summary>
    public class HistoryAlarmTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so the reset runs before every test and store
        /// edits from one test, such as a sent measurement or an accepted alarm, do not reach the
        /// next.
        /// </summary>
        public HistoryAlarmTests()
        {
            LoginTests.Servers.ResetStore();
        }

        private static HistoryVM History =>
            (HistoryVM)DralavanApp.GetDralavanApp().GetModuleController(HistoryController.MODULE_ID).GetViewModel(HistoryController.HISTORY_VIEW);

        /// <summary>The screen with one line per shown text, without the tree's indentation.</summary>
        private static string Flat(string screen) => Regex.Replace(screen, @"\n\s+", "\n");

        [Fact]
        public void ObservationHistoryListsNewestFirstShowsAChartPerTypeAndOpensAnObservation()
        {
            Device device = ModuleTests.HealthMenu();
            device.Run("tap Care profile");
            device.Run("tap " + HealthStrings.history_list_title);
            // The seeded store holds seven observations, and the ids show the list is ordered
            // newest first.
            Until(device, () => History.Data.Count == 7);
            Assert.Equal(new[] { "obs-7", "obs-6", "obs-5", "obs-4", "obs-3", "obs-2", "obs-1" }, History.Data.Select(h => h.Observation.id));
            // Flat drops the whitespace after each newline, blank lines included, so "A\n  B\n\n
            // C" becomes "A\nB\nC" and consecutive rows can be matched as one string.
            string list = Flat(device.Screen());
            // Index 1 is obs-6, a single body-weight value; index 3 is obs-4, which shows two
            // components under one entry.
            Assert.Contains("Body weight\n" + History.Data[1].TimeString + "\nBody weight\n83.1\n", list);
            Assert.Contains("Oxygen saturation\n" + History.Data[3].TimeString + "\nOxygen saturation\n96\nHeart rate\n70\n", list);

            // With all types shown, no chart is drawn.
            Assert.DoesNotContain("chart:", device.Run("tap " + HealthStrings.history_list_graph));    // graphs only for one type

            // Filtering to Body weight leaves two observations, which the single chart plots
            // oldest first: 82.4 three days ago, then 83.1 yesterday, with dates as dd.MM.
            device.Run("pick Type Body weight");
            Until(device, () => History.Data.Count == 2);
            string graphs = Flat(device.Run("tap " + HealthStrings.history_list_graph));
            Assert.Single(Regex.Matches(graphs, "chart:"));
            Assert.Contains("Body weight (kg)\nchart: " + DateTime.Today.AddDays(-3).ToString("dd.MM") + " 82.4 | "
                + DateTime.Today.AddDays(-1).ToString("dd.MM") + " 83.1", graphs);

            device.Run("tap " + HealthStrings.history_list_table);
            // Tapping a value in the table opens that observation; the wait also checks that the
            // page shows 83.1, and the other reading must be absent.
            device.Run("tap 83.1");
            Until(device, () => Xamarin.Forms.FormsHost.ShownPage is ZaldaTia.Measure.ObservationPage && device.Screen().Contains("83.1"));
            Assert.DoesNotContain("82.4", device.Screen());
        }

        [Fact]
        public void QuestionnaireAnswersOpenOneResponseAndTheAuditLogListsTheStoredEvents()
        {
            Device device = ModuleTests.HealthMenu();
            device.Run("tap Care profile");
            device.Run("tap " + HealthStrings.history_question_title);
            Until(device, () => device.Screen().Contains("Daily well-being"));
            // The list shows only the questionnaire title; its questions appear after it is
            // opened.
            Assert.DoesNotContain("How do you feel?", device.Screen());

            string opened = Flat(device.Run("tap Daily well-being"));
            Assert.Contains("How do you feel?\nGood\nDid you sleep well?\nYes\nPain today (0-10)\n2\n", opened);
            // Fair belongs to another response, so only the tapped response is shown.
            Assert.DoesNotContain("Fair", opened);

            device.Run("back");
            device.Run("tap " + HealthStrings.history_auditlog_title);
            // Enters a start date thirty days back into the first field, so the seeded events fall
            // inside the range.
            device.Run("type #1 " + DateTime.Today.AddDays(-30).ToString("yyyy-MM-dd"));
            Until(device, () => device.Screen().Contains("Dan Doctor"));
            // Expected rows are the stored events for pat-1 in store order, formatted with the
            // same string the screen uses, so the comparison checks both content and order.
            var stored = LoginTests.Servers.ReadStore("auditLog").AsArray().Where(e => (string)e["patientId"] == "pat-1")
                .Select(e => string.Format(HealthStrings.history_audit_user, (string)e["userName"]));
            Assert.Equal(stored, Regex.Matches(device.Screen(), "User: .*").Select(m => m.Value));
        }

        [Fact]
        public void AuditLogOpensWithMoreDoneTransactionsHeldThanTheCacheKeepsAndListsTheSentMeasurement()
        {
            Device device = ModuleTests.OpenTasks();
            device.Run("tap Weight");
            device.Run("type #1 79.3");
            device.Run("tap Send");
            Until(device, () => device.Screen().Contains(HealthStrings.measure_status_ok));
            device.Run("tap OK");
            device.Run("back");
            device.Run("tap Care profile");
            device.Run("tap " + HealthStrings.history_list_title);
            // Seven seeded observations plus the one just sent.
            Until(device, () => History.Data.Count == 8);
            device.Run("back");
            device.Run("tap " + HealthStrings.history_question_title);
            Until(device, () => device.Screen().Contains("Daily well-being"));
            // The history and questionnaire screens are opened before the audit log, so more
            // transactions have run by the time it loads.
            device.Run("back");

            device.Run("tap " + HealthStrings.history_auditlog_title);
            string nurse = string.Format(HealthStrings.history_audit_user, "Nina Nurse");
            Until(device, () => device.Screen().Contains(nurse));
            // After Flat, the action, the object type and the user are consecutive rows of the
            // sent measurement's entry.
            Assert.Contains(HealthStrings.history_audit_create + "\n" + HealthStrings.measure_observation_objname + "\n" + nurse, Flat(device.Screen()));
        }

        [Fact]
        public void AlarmTileRequestsAssistanceShowsItSentAndPostsTheDevicePosition()
        {
            Device device = StartAtAuthLaunch();
            LogIn(device);
            Until(device, () => device.Screen().Contains(HealthStrings.alarm_state_enabled));
            // The position is set before the alarm, so the position post that follows carries
            // these coordinates.
            device.Run("position 59.9139 10.7522");

            device.Run("tap " + HealthStrings.alarm_alarm_button);
            // Waits for both the triggered state and a stored position, since they reach the
            // servers through separate requests.
            Until(device, () => device.Screen().Contains(HealthStrings.alarm_state_triggered) && LoginTests.Servers.ReadStore("positions").AsArray().Count > 0);
            var request = LoginTests.Servers.ReadStore("alarmRequests").AsArray().Single();
            Assert.Equal("PASIENTAPP_ALARM_BUTTON", (string)request["input"][0]["type"]["text"]);
            Assert.Equal("asap", (string)request["priority"]);
            var position = LoginTests.Servers.ReadStore("positions").AsArray().Single();
            Assert.Equal((59.9139, 10.7522), ((double)position["latitude"], (double)position["longitude"]));

            // Edits the server's store directly, so the app sees the new status only after its
            // next poll; hence the wait.
            LoginTests.Servers.EditStore(store => store["alarmRequests"][0]["status"] = "accepted");    // the staff accepts; the next poll shows it
            Until(device, () => device.Screen().Contains(HealthStrings.alarm_state_accepted));
            Assert.Contains(HealthStrings.alarm_state_accepted, device.Screen());
        }
    }
}
