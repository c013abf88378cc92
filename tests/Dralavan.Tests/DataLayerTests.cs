/*
 * Drives the Responder's FHIR GraphQL data layer end to end: each test logs in through the host
 * device, then runs transactions and waits on a listener until they finish. LoggedIn walks the
 * login chain and points the layer at patient pat-1. Run attaches a Listener and pumps the shared
 * device until the listener reports a final status, and TasksOf wraps the day's task query. The
 * device field is shared by these helpers, so LoggedIn, or a test that sets the device itself,
 * must run before Run. The tests read bit 4 of a final status as the failure flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dralavan.Host;
using PeldeVan.Fhir;
using PeldeVan.Fhir.Data;
using Responder.Main;
using VelriRen.App;
using VelriRen.Session;
using Xamarin.Forms;
using Xunit;
using ZaldaTia.Queries;
using static Dralavan.Tests.LoginTests;
using FhirTask = PeldeVan.Fhir.Data.Task;

namespace Dralavan.Tests
{
    /// <summary>Jobs of the FHIR GraphQL data layer as the Responder builds it, against the API stand-in.</summary>
    public class DataLayerTests
    {
        /// <summary>
        /// Collects what the layer reports for one transaction, so the test can assert on it after
        /// the pump loop ends.
        /// </summary>
        private class Listener<T> : IQueryListener<T>
        {
            public bool Done;
            public T Data;
            public int Status;
            public void OnQueryData(string name, T data) => Data = data;
            public void OnTransactionStatus(string name, int status)
            {
                Status = status;
                // Done turns true at the first status without bit 2 and then stays true, so a
                // later status cannot reopen the wait; a status of 1 ends the wait, 3 does not.
                Done |= (status & 2) == 0;
            }
        }

        /// <summary>
        /// Set by LoggedIn and by the demo test; Run and TasksOf pump whichever device was set
        /// last.
        /// </summary>
        private static Device device;

        private static DataTransMan LoggedIn(string user = "", string deployment = "Dralavan Local Care")
        {
            device = StartAtAuthLaunch();
            LogIn(device, user);
            Until(device, () => Main.IsInState(ResponderController.STATE_CONNECTED));
            // Cast to DataTransMan here; the patient is set only if the same object is also a
            // FhirDataLayer, otherwise the call is skipped.
            var layer = (DataTransMan)Main.GetDataLayer();
            (layer as FhirDataLayer)?.SetPatient("pat-1");
            return layer;
        }

        private static Listener<T> Run<T>(IDataLayer layer, Transaction t)
        {
            var l = new Listener<T>();
            // Mutations take their listener through SetQueryListener and every other transaction
            // through SetListener; a listener that is never attached leaves Done false, and Until
            // fails at its pump limit.
            if (t is FhirMutation<T> m)
                m.SetQueryListener(l);
            else
                t.SetListener(l);
            layer.RunTransaction(t);
            Until(device, () => l.Done);
            return l;
        }

        private static IList<FhirTask> TasksOf(IDataLayer layer, DateTime day)
        {
            var q = new GetPatientTasksOfTheDay { SelectedDate = day };
            IList<FhirTask> tasks = Run<IList<FhirTask>>(layer, q).Data;
            // The query is built without a patient, so this checks that the layer filled in the id
            // given to SetPatient in LoggedIn.
            Assert.Equal("pat-1", q.PatientId);
            return tasks;
        }

        [Fact]
        public void PatientTasksOfADayCarryThePatientAndDifferByDate()
        {
            DataTransMan layer = LoggedIn();

            IList<FhirTask> today = TasksOf(layer, DateTime.Today);
            IList<FhirTask> tomorrow = TasksOf(layer, DateTime.Today.AddDays(1));

            Assert.NotEmpty(today);
            Assert.NotEmpty(tomorrow);
            // Task ids must not repeat between the two days, which shows the selected date reaches
            // the server.
            Assert.Empty(today.Select(t => t.id).Intersect(tomorrow.Select(t => t.id)));
            Assert.All(today, t => Assert.NotNull(t.status));
        }

        [Fact]
        public void ManualObservationIsStoredAndReturnedByTheNextQuery()
        {
            DataTransMan layer = LoggedIn();
            // Picks the first task that carries an observation template; First throws if the day
            // has none.
            FhirTask task = TasksOf(layer, DateTime.Today).First(t => t.observation != null);
            var obs = new ObservationTemplate
            {
                status = "final",
                effectiveDateTime = DateTimeOffset.Now,
                code = new FhirCodeableConcept { coding = new[] { new FhirCoding { system = "http://loinc.org", code = "29463-7" } } },
                component = new List<FhirObsComponent> { new FhirObsComponent
                {
                    code = new FhirCodeableConcept { coding = new[] { new FhirCoding { system = "http://loinc.org", code = "29463-7" } } },
                    valueQuantity = new FhirQuantity { value = 81.5, unit = "kg" }
                } }
            };

            Assert.Equal(0, Run<object>(layer, new ManualObservationForTask { TaskId = task.id, Observation = obs }).Status & 4);
            // The window runs from midnight today to midnight tomorrow, so an observation stamped
            // now falls inside it.
            var q = new GetConcreteObservations { From = DateTime.Today, To = DateTime.Today.AddDays(1) };
            IList<FhirObservation> found = Run<IList<FhirObservation>>(layer, q).Data;

            // The null-conditional checks let observations without components or quantities fail
            // to match instead of throwing; only the 81.5 sent above counts.
            Assert.Contains(found, o => o.component?.Any(c => c.valueQuantity?.value == 81.5) == true);
        }

        [Fact]
        public void DevicePushSubscriptionGatewayProviderAndPatientOperationsRunAndParse()
        {
            DataTransMan layer = LoggedIn();
            var device1 = new AppDevice { deviceName = "Ward tablet", os = "Android", appSettings = new AppSettings { pushId = "fcm-1" } };

            AppDevice created = Run<AppDeviceMutationResponse>(layer, new CreateAppDevice { DeviceInput = device1 }).Data.appDevice;
            // The same input object is reused with a new name, so the update check proves the
            // server took the changed field.
            device1.deviceName = "Ward tablet 2";
            Assert.Equal("Ward tablet 2", Run<AppDeviceMutationResponse>(layer, new UpdateAppDevice { AppDeviceId = created.id, DeviceInput = device1 }).Data.appDevice.deviceName);
            Assert.Contains(Run<IList<AppDevice>>(layer, new GetAppDevices()).Data, d => d.id == created.id);
            // Order matters: the subscription calls use the created id, and the delete comes last
            // so the device still exists for them.
            foreach (Transaction t in new Transaction[] { new RegisterPush { Subscription = new PushSubscription { deviceName = "vm", os = "Android", pushId = "fcm-1" } },
                new SubscrMeasurement { DeviceId = created.id }, new UnsubscrMeasurement { DeviceId = created.id }, new DeleteAppDevice { DeviceId = created.id } })
                Assert.Equal(0, Run<object>(layer, t).Status & 4);
            Assert.DoesNotContain(Run<IList<AppDevice>>(layer, new GetAppDevices()).Data, d => d.id == created.id);

            Assert.NotEmpty(Run<IList<GatewayDevice>>(layer, new GetGateways()).Data);
            Assert.NotNull(Run<HealthProviderSettings>(layer, new GetProviderSettings()).Data);
            Assert.Contains(Run<IList<Patient>>(layer, new GetPatients()).Data, p => p.PatientId == "pat-1");
        }

        [Fact]
        public void RefusedTokenIsRefreshedBeforeTheQueueGoesOnAndGraphQLErrorsReachTheListener()
        {
            DataTransMan layer = LoggedIn();
            int refreshes = LoginTests.Servers.RefreshCount;
            // Swaps in a token the server does not know; the next query must still return tasks
            // and the refresh count must grow, so the layer has to refresh and resend before it
            // reports.
            layer.SetAccessToken("expired-or-unknown");
            var first = new GetPatientTasksOfTheDay { SelectedDate = DateTime.Today };
            var l = new Listener<IList<FhirTask>>();
            first.SetListener(l);
            layer.RunTransaction(first);

            Until(device, () => l.Done);
            Assert.NotEmpty(l.Data);
            Assert.True(LoginTests.Servers.RefreshCount > refreshes);

            ((FhirDataLayer)layer).SetPatient(null);
            Listener<IList<FhirTask>> failed = Run<IList<FhirTask>>(layer, new GetPatientTasksOfTheDay { SelectedDate = DateTime.Today });
            Assert.NotEqual(0, failed.Status & 4);
            Assert.Null(failed.Data);
        }

        [Fact]
        public void DemoTasksComeFromTheDemoFile()
        {
            // A fresh device using the offline custom deployment and the demo login, so the tasks
            // come from the bundled response file.
            device = new Device();
            device.Start(null, LoginTests.Servers);
            Until(device, () => FormsHost.ShownPage is ZaldaTia.Session.DeploymentsPage);
            device.Run("type " + ZaldaTia.HealthStrings.session_deploy_custprov + " offline");
            device.Run("tap " + ZaldaTia.HealthStrings.session_deploy_custname);
            device.Run("tap " + ZaldaTia.HealthStrings.session_deploy_connect);
            device.Run("tap " + VelriRen.LibStrings.session_login_demo);
            Until(device, () => Main.IsInState(ResponderController.STATE_CONNECTED));
            IDataLayer layer = Main.GetDataLayer();

            IList<FhirTask> tasks = Run<IList<FhirTask>>(layer, new GetPatientTasksOfTheDay { SelectedDate = DateTime.Today }).Data;

            // Expected ids are read from the JSON in the test output folder; Assert.Equal on the
            // two sequences also checks their order.
            string file = System.IO.File.ReadAllText(System.IO.Path.Combine(AppContext.BaseDirectory, "responses", "getPatientTasksOfTheDay.json"));
            var expected = Newtonsoft.Json.Linq.JObject.Parse(file)["data"]["getPatientTasksOfTheDay"].Select(t => (string)t["id"]);
            Assert.Equal(expected, tasks.Select(t => t.id));
        }
    }
}
