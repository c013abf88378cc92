using System;
using System.Linq;
using Dralavan.Host;
using Responder.Main;
using VelriRen.App;
using Xunit;
using ZaldaTia;
using ZaldaTia.Careplan;
using static Dralavan.Tests.LoginTests;

namespace Dralavan.Tests
{
    /// <summary>Jobs of the health modules joined to the Responder, through the host with the stand-in servers.</summary>
    public class ModuleTests
    {
        private static TasksOfDayVM TaskList =>
            (TasksOfDayVM)DralavanApp.GetDralavanApp().GetModuleController(CareController.MODULE_ID).GetViewModel(CareController.TASKS_VIEW);

        private static string[] Tasks() => TaskList.TodoTasks.Concat(TaskList.DoneTasks).Select(t => t.Task.id).OrderBy(id => id).ToArray();

        [Fact]
        public void HealthMenuListsTodaysTasksOfThePickedPatientAndTheDateChangesThem()
        {
            Device device = StartAtAuthLaunch();
            LogIn(device);
            Until(device, () => Main.IsInState(ResponderController.STATE_CONNECTED) && Main.GetViewModel(ResponderController.HEALTH_VIEW) != null
                && device.Screen().Contains("{Settings}"));

            device.Run("tap Settings");
            device.Run("tap " + Responder.Strings.health_menu_title);
            device.Run("tap " + string.Format(HealthStrings.careplan_profile_patient, "Ola Nordmann"));
            device.Run("tap " + HealthStrings.careplan_tasklist_title);
            Until(device, () => Tasks().Length == 4);
            Assert.Equal(new[] { "task-1", "task-2", "task-3", "task-4" }, Tasks());
            Assert.Contains("Daily well-being", device.Screen());

            device.Run("type #1 " + DateTime.Now.AddDays(1).ToString("yyyy-MM-dd"));
            Until(device, () => Tasks().Length == 2);
            Assert.Equal(new[] { "task-8", "task-9" }, Tasks());
        }
    }
}
