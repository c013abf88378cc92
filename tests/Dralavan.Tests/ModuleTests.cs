/*
 * Drives the whole app through the LoginTests device helpers with tap, type and back commands,
 * then checks both the screen text and the records that the servers store. HealthMenu logs in,
 * waits for the responder to be connected with a health view and a Settings entry on screen, then
 * walks Settings, the health menu and a patient entry. OpenTasks builds on HealthMenu by opening
 * the task list and waiting for four tasks. Tasks and TaskList read the care module's task view
 * model directly, so assertions can check task ids without parsing the screen. Several tests count
 * or read the last stored record before and after an action to show what a step sent.
 */
using System;
using System.Linq;
using Dralavan.Host;
using Responder.Main;
using VelriRen.App;
using Xunit;
using ZaldaTia;
using ZaldaTia.Careplan;
using ZaldaTia.Measure;
using static Dralavan.Tests.LoginTests;

namespace Dralavan.Tests
{
    /// <summary>Jobs of the health modules joined to the Responder, through the host with the stand-in servers.</summary>
    public class ModuleTests
    {
        /// <summary>
        /// The view model is looked up again on every access from the global app's care module, so
        /// it always reflects the current screen. A view model of another type under TASKS_VIEW
        /// makes the cast throw.
        /// </summary>
        private static TasksOfDayVM TaskList =>
            (TasksOfDayVM)DralavanApp.GetDralavanApp().GetModuleController(CareController.MODULE_ID).GetViewModel(CareController.TASKS_VIEW);

        /// <summary>
        /// Merges the to-do and done lists and sorts the ids, so a test doesn't depend on which
        /// list a task sits in. For example, to-do {task-3, task-1} and done {task-2} give task-1,
        /// task-2, task-3. The sort is by string, so a "task-10" would come before "task-2".
        /// </summary>
        private static string[] Tasks() => TaskList.TodoTasks.Concat(TaskList.DoneTasks).Select(t => t.Task.id).OrderBy(id => id).ToArray();

        [Fact]
        public void HealthMenuListsTodaysTasksOfThePickedPatientAndTheDateChangesThem()
        {
            Device device = HealthMenu();
            device.Run("tap " + HealthStrings.careplan_tasklist_title);
            // The four ids checked next are the whole set for today, both open and finished.
            Until(device, () => Tasks().Length == 4);
            Assert.Equal(new[] { "task-1", "task-2", "task-3", "task-4" }, Tasks());
            Assert.Contains("Daily well-being", device.Screen());

            // Types tomorrow's date into the field addressed as #1. The expected set then drops to
            // task-8 and task-9, which shows the list is loaded again for the picked date.
            device.Run("type #1 " + DateTime.Now.AddDays(1).ToString("yyyy-MM-dd"));
            Until(device, () => Tasks().Length == 2);
            Assert.Equal(new[] { "task-8", "task-9" }, Tasks());
        }

        /// <summary>Logs in and opens the health menu for the patient Ola Nordmann (from Settings in the web app).</summary>
        internal static Device HealthMenu()
        {
            // StartAtAuthLaunch, LogIn and Until come from the static import of LoginTests.
            Device device = StartAtAuthLaunch();
            LogIn(device);
            // All three conditions must hold together: the connected state, a non-null health view
            // model, and the braced Settings entry in the screen text. Only then is it certain
            // that tapping Settings reaches the health menu.
            Until(device, () => Main.IsInState(ResponderController.STATE_CONNECTED) && Main.GetViewModel(ResponderController.HEALTH_VIEW) != null
                && device.Screen().Contains("{Settings}"));
            device.Run("tap Settings");
            device.Run("tap " + Responder.Strings.health_menu_title);
            // The patient entry is matched by its formatted label, so the format string must match
            // what the menu renders.
            device.Run("tap " + string.Format(HealthStrings.careplan_profile_patient, "Ola Nordmann"));
            return device;
        }

        internal static Device OpenTasks()
        {
            Device device = HealthMenu();
            device.Run("tap " + HealthStrings.careplan_tasklist_title);
            Until(device, () => Tasks().Length == 4);
            return device;
        }

        [Fact]
        public void MeasurementTaskRefusesAnEmptyValueSendsTheObservationAndIsDone()
        {
            Device device = OpenTasks();
            // The count taken before any tap lets the test show that a refused Send stores
            // nothing.
            int before = LoginTests.Servers.ReadStore("observations").AsArray().Count;
            Assert.Contains("Body weight (kg)", device.Run("tap Weight"));

            // With the value empty, the screen marks Send as disabled, and the unchanged count
            // confirms that no observation was written.
            Assert.Contains("<Send> (disabled)", device.Run("tap Send"));
            Assert.Equal(before, LoginTests.Servers.ReadStore("observations").AsArray().Count);
            device.Run("type #1 82.5");
            device.Run("tap Send");
            Until(device, () => device.Screen().Contains(HealthStrings.measure_status_ok));

            // The last stored observation is the one just sent. Its taskId links it to the Weight
            // task, and the typed 82.5 is read back from the first component's value.
            var obs = LoginTests.Servers.ReadStore("observations").AsArray().Last();
            Assert.Equal("task-2", (string)obs["taskId"]);
            Assert.Equal(82.5, (double)obs["component"][0]["valueQuantity"]["value"]);
            device.Run("tap OK");
            // After OK, both conditions must hold: the task list page is shown again and task-2
            // has moved into the done list.
            Until(device, () => Xamarin.Forms.FormsHost.ShownPage is TasksOfDayPage && TaskList.DoneTasks.Any(t => t.Task.id == "task-2"));
        }

        [Fact]
        public void DemoModeOpensTheHealthMenuFromItsSettingsAndSendsAMeasurement()
        {
            // Starts without logging in and goes through the deployment page instead. Typing
            // "offline" into the provider field and connecting leads to the demo login.
            var device = new Device();
            device.Start(null, LoginTests.Servers);
            Until(device, () => Xamarin.Forms.FormsHost.ShownPage is ZaldaTia.Session.DeploymentsPage);
            device.Run("type " + HealthStrings.session_deploy_custprov + " offline");
            device.Run("tap " + HealthStrings.session_deploy_custname);
            device.Run("tap " + HealthStrings.session_deploy_connect);
            device.Run("tap " + VelriRen.LibStrings.session_login_demo);
            // In demo mode the health menu entry appears in angle brackets on the screen, and it
            // is tapped directly instead of going through Settings.
            Until(device, () => Main.GetViewModel(ResponderController.HEALTH_VIEW) != null && device.Screen().Contains("<" + Responder.Strings.health_menu_title + ">"));
            device.Run("tap " + Responder.Strings.health_menu_title);
            device.Run("tap " + string.Format(HealthStrings.careplan_profile_patient, "Ola Nordmann"));
            device.Run("tap " + HealthStrings.careplan_tasklist_title);
            // The demo data has three open tasks here. After one measurement is sent, the count
            // must drop to two.
            Until(device, () => TaskList.TodoTasks.Count == 3);

            device.Run("tap Weight");
            device.Run("type #1 80");
            device.Run("tap Send");
            Until(device, () => device.Screen().Contains(HealthStrings.measure_status_ok));
            device.Run("tap OK");
            Until(device, () => Xamarin.Forms.FormsHost.ShownPage is TasksOfDayPage && TaskList.TodoTasks.Count == 2);

            // After the flow, a data entry page is built directly for the type that the measure
            // controller finds under code 29463-7. Its title must be the manual header format
            // filled with that type's label.
            var measure = (MeasureController)DralavanApp.GetDralavanApp().GetModuleController(MeasureController.MODULE_ID);
            MeasurementType weight = measure.FindMeasType("29463-7");
            var entry = new DataEntryPage(new DataEntryVM(measure, MeasureController.DATAENTRY_VIEW, weight));
            Assert.Equal(string.Format(HealthStrings.measure_manual_header, weight.Label), entry.Title);
        }

        [Fact]
        public void QuestionnaireTaskIsAnsweredOverItsPagesSummedUpAndSent()
        {
            Device device = HealthMenu();
            // Picks a second patient from the health menu that HealthMenu already opened. Only
            // that patient's list holds the questionnaire task.
            device.Run("tap " + string.Format(HealthStrings.careplan_profile_patient, "Kari Hansen"));
            device.Run("tap " + HealthStrings.careplan_tasklist_title);
            Until(device, () => device.Screen().Contains("Diabetes check"));
            // The follow-up question is hidden at first and appears only after the yes-question is
            // tapped, so the questionnaire has a conditional item.
            Assert.DoesNotContain("When was it low?", device.Run("tap Diabetes check"));
            Assert.Contains("When was it low?", device.Run("tap Have you had a low blood sugar?"));
            device.Run("tap Evening");
            Assert.Contains("What did you do today?", device.Run("tap Next"));
            // Going Previous and then Next again must keep the answer already picked on the first
            // page.
            Assert.Contains("When was it low?", device.Run("tap Previous"));
            device.Run("tap Next");
            device.Run("tap Took a walk");
            device.Run("tap Followed the diet");
            device.Run("tap Done");
            Until(device, () => Xamarin.Forms.FormsHost.ShownPage is ZaldaTia.Question.QuestDonePage);

            // The summary joins the picked choices with ", " in the order they were tapped.
            Assert.Contains("Took a walk, Followed the diet", device.Run("tap Summary"));
            device.Run("back");
            device.Run("tap Send");
            Until(device, () => device.Screen().Contains(string.Format(HealthStrings.question_send_ok, "Kari Hansen")));

            // The stored response nests answers by page and then by question. The second question
            // of the first page holds the code "evening", and the second page's first question
            // holds both codes in tap order.
            var response = LoginTests.Servers.ReadStore("questionnaireResponses").AsArray().Last();
            Assert.Equal("task-12", (string)response["taskId"]);
            Assert.Equal("evening", (string)response["item"][0]["item"][1]["answer"][0]["valueCoding"]["code"]);
            Assert.Equal(new[] { "walk", "diet" },
                response["item"][1]["item"][0]["answer"].AsArray().Select(a => (string)a["valueCoding"]["code"]).ToArray());

            // After sending, the answer must also appear under the questionnaire history in the
            // care profile.
            device.Run("tap OK");
            device.Run("back");
            device.Run("tap " + HealthStrings.careplan_profile_title);
            device.Run("tap " + HealthStrings.history_question_title);
            Until(device, () => device.Screen().Contains("Diabetes check"));
            Assert.Contains("Took a walk, Followed the diet", device.Run("tap Diabetes check"));
        }

        [Fact]
        public void CareProfileShowsCarePlansWithActivitiesAndOpensADocument()
        {
            Device device = HealthMenu();
            // Tapping Care profile returns a screen that names the selected patient.
            Assert.Contains("Patient: Ola Nordmann", device.Run("tap Care profile"));

            device.Run("tap Care plans");
            Until(device, () => device.Screen().Contains("Heart failure follow-up"));
            device.Run("tap Heart failure follow-up");
            // The plan detail lists its activities grouped by kind, with measurements and
            // questionnaires on separate lines.
            Until(device, () => device.Screen().Contains("Measurements: Weight"));
            Assert.Contains("Questionnaires: Daily well-being", device.Screen());
            device.Run("back");
            device.Run("back");

            device.Run("tap Documents");
            Until(device, () => device.Screen().Contains("Diet advice"));
            Assert.Contains("How to measure blood pressure", device.Screen());
            device.Run("tap Diet advice");
            // Tapping a document hands its URI to FormsHost, which records it in OpenedUris. The
            // test only checks that the recorded URI ends with the document's path.
            Until(device, () => Xamarin.Forms.FormsHost.OpenedUris.Any(u => u.EndsWith("/documents/diet-advice.pdf")));
        }
    }
}
