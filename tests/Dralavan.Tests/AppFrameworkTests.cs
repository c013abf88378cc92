/*
 * Drives the VelriRen app framework through its public calls and checks the results. It covers
 * routing of user messages into filtered boxes backed by database tables, and checks that a filter
 * picks the same rows in SQL as in memory. It also covers stored messages after a new service
 * starts, module creation and message delivery, the DataTransMan queue, the mock login and
 * property transactions. NewApp gives each test a fresh global DralavanApp with its own temporary
 * data folder. Small Transaction subclasses write their names into a shared list, so tests can
 * check the order they ran in. Many tests wait a fixed 50 ms for queued work, so their assertions
 * assume the work finishes in that time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using VelriRen.App;
using VelriRen.Data;
using VelriRen.Data.Model;
using VelriRen.Log;
using VelriRen.Mes;
using VelriRen.Session;
using VelriRen.Util;
using Xamarin.Essentials;
using Xunit;

namespace Dralavan.Tests
{
    /// <summary>Jobs of VelriRen's app framework: message service, modules, data transactions, demo login.</summary>
    public class AppFrameworkTests
    {
        /// <summary>
        /// Handler with empty callbacks, attached only to the alarm box; the first test reads its
        /// Count to see how many messages that box passed on.
        /// </summary>
        private class Seen : MessageHandler
        {
            protected override void OnAdded(UserMessage mes) { }
            protected override void OnRevoked(int mesId) { }
        }

        /// <summary>
        /// Turns the callback-style query API into something a test can await: the first
        /// OnQueryData completes the task, and TrySetResult ignores any later call.
        /// </summary>
        private class Rows : IQueryListener<List<UserMessage>>
        {
            public readonly TaskCompletionSource<List<UserMessage>> Result = new TaskCompletionSource<List<UserMessage>>();
            public void OnQueryData(string name, List<UserMessage> data) => Result.TrySetResult(data);
            public void OnTransactionStatus(string name, int status) { }
        }

        /// <summary>
        /// Module type named in a ModuleDef; it records whether OnStart ran and the Id of each
        /// DataMessage it is given, in arrival order.
        /// </summary>
        public class Recorder : ModuleController
        {
            public readonly List<int> Received = new List<int>();
            public bool Started;
            public Recorder(DralavanApp app, ModuleDef def) : base(app, def) { }
            public override void OnStart() => Started = true;
            public override void OnMessage(DataMessage message) => Received.Add(message.Id);
        }

        /// <summary>
        /// Transaction that adds its DataName to the shared log on every run and returns the next
        /// scripted code. Given (RESULT_AUTH_ERROR, RESULT_OK), it fails the first run and succeeds
        /// the retry. Running it more times than it has codes makes Dequeue throw
        /// InvalidOperationException.
        /// </summary>
        private class Step : Transaction
        {
            private readonly Queue<int> codes;
            public readonly List<string> Log;
            public Step(string name, List<string> log, params int[] codes) : base(name) { this.codes = new Queue<int>(codes); Log = log; }
            public override Task<LogEvent> Execute(Logger l)
            {
                Log.Add(DataName);
                return Task.FromResult(new LogEvent(null, null, "done", codes.Dequeue()));
            }
        }

        /// <summary>
        /// Step that sets Timestamp to the current UTC ticks before running, so its cache entry has
        /// a known age; a plain Step leaves Timestamp unset.
        /// </summary>
        private class Stamped : Step
        {
            public Stamped(string name, List<string> log, params int[] codes) : base(name, log, codes) { }
            public override Task<LogEvent> Execute(Logger l)
            {
                Timestamp = DateTime.UtcNow.Ticks;
                return base.Execute(l);
            }
        }

        /// <summary>
        /// Transaction that logs its name when started but does not finish until the test completes
        /// Done. Completing Done with an exception stands for a run that timed out.
        /// </summary>
        private class Gate : Transaction
        {
            public readonly TaskCompletionSource<LogEvent> Done = new TaskCompletionSource<LogEvent>();
            private readonly List<string> log;
            public Gate(string name, List<string> log) : base(name) { this.log = log; }
            public override Task<LogEvent> Execute(Logger l)
            {
                log.Add(DataName);
                return Done.Task;
            }
        }

        /// <summary>
        /// Collects every status reported to the listener, in order; tests check the last one.
        /// </summary>
        private class StatusLog : ITransactionListener
        {
            public readonly List<int> Statuses = new List<int>();
            public void OnTransactionStatus(string name, int status) => Statuses.Add(status);
        }

        /// <summary>
        /// Each call points FileSystem.AppDataDirectory at a new GUID-named temp folder, so tables
        /// and properties start empty. It then registers the app as the global instance and adds
        /// the modules, all before ApplicationInit.
        /// </summary>
        private static DralavanApp NewApp(params ModuleDef[] modules)
        {
            FileSystem.AppDataDirectory = Path.Combine(Path.GetTempPath(), "dralavan-app-" + Guid.NewGuid());
            var app = new DralavanApp("test");
            DralavanApp.SetDralavanApp(app);
            foreach (ModuleDef m in modules)
                app.AddModule(m);
            return app;
        }

        /// <summary>
        /// Adds the boxes before the service is handed to the app, then runs ApplicationInit and
        /// StartApp in that order.
        /// </summary>
        private static MessageService StartMessages(DralavanApp app, params MessageBox[] boxes)
        {
            var ms = new MessageService();
            foreach (MessageBox b in boxes)
                ms.AddBox(b);
            app.SetMessageService(ms);
            app.ApplicationInit();
            app.StartApp();
            return ms;
        }

        /// <summary>
        /// Waits at most 10 s for GetAll to report; WaitAsync throws TimeoutException if it never
        /// does. Tests that discard the result use it to wait until earlier store work is done.
        /// </summary>
        private static async Task<List<UserMessage>> All(IMessageStore store)
        {
            var rows = new Rows();
            store.GetAll(rows);
            return await rows.Result.Task.WaitAsync(TimeSpan.FromSeconds(10));
        }

        /// <summary>
        /// Module "Care" AND (category "alarm" OR error flag set). For example, Care/alarm/no error
        /// and Care/sync/error match, Web/alarm/error fails on module, and Care/sync/no error fails
        /// both inner tests.
        /// </summary>
        private static IUserMesFilter CareAlarmsOrErrors() =>
            new MesAndFilter(new List<IUserMesFilter> { new MesModuleFilter("Care"),
                new MesOrFilter(new List<IUserMesFilter> { new MesCategoryFilter("alarm"), new MesErrorFilter(true) }) });

        /// <summary>
        /// Two boxes: "alarms" uses the filter above and has the handler, "web" takes module "Web".
        /// A message that matches neither box is stored nowhere.
        /// </summary>
        private static MessageBox[] AlarmAndWebBoxes(Seen seen) => new[]
        {
            new MessageBox
            {
                Filter = CareAlarmsOrErrors(),
                Store = new DatabaseTable("alarms"),
                Handlers = new List<MessageHandler> { seen }
            },
            new MessageBox { Filter = new MesModuleFilter("Web"), Store = new DatabaseTable("web") }
        };

        [Fact]
        public async Task MessageServiceStoresEachMessageInTheBoxWhoseFilterMatches()
        {
            var seen = new Seen();
            MessageService ms = StartMessages(NewApp(), AlarmAndWebBoxes(seen));

            // The third constructor argument is the error flag, which is why "Sync failed"
            // (category sync) still lands in the alarms box, while "Synced" lands in no box.
            ms.AddMessage(new UserMessage("Care", UserMessage.PRI_HIGH, false, "alarm", "Fall detected"));
            ms.AddMessage(new UserMessage("Care", UserMessage.PRI_LOW, true, "sync", "Sync failed"));
            ms.AddMessage(new UserMessage("Web", UserMessage.PRI_LOW, false, "nav", "Page opened"));
            ms.AddMessage(new UserMessage("Care", UserMessage.PRI_LOW, false, "sync", "Synced"));

            Assert.Equal(new[] { "Fall detected", "Sync failed" }, (await All(ms.GetStore("alarms"))).Select(m => m.Event));
            Assert.Equal(new[] { "Page opened" }, (await All(ms.GetStore("web"))).Select(m => m.Event));
            // The handler is expected to fire only for the two messages that reached its box.
            Assert.Equal(2, seen.Count);
        }

        [Fact]
        public async Task NestedAndOrFilterSelectsTheSameRowsInSqlAsInMemory()
        {
            // A box with no Filter is expected to take every message, so the query below sees all
            // four.
            MessageService ms = StartMessages(NewApp(), new MessageBox { Store = new DatabaseTable("inbox") });
            var messages = new[]
            {
                new UserMessage("Care", UserMessage.PRI_HIGH, false, "alarm", "a"),
                new UserMessage("Care", UserMessage.PRI_LOW, true, "sync", "b"),
                new UserMessage("Web", UserMessage.PRI_LOW, true, "alarm", "c"),
                new UserMessage("Care", UserMessage.PRI_LOW, false, "sync", "d")
            };
            foreach (UserMessage m in messages)
                ms.AddMessage(m);
            // Read once so the four inserts are done before the separate query runs.
            await All(ms.GetStore("inbox"));
            IUserMesFilter filter = CareAlarmsOrErrors();
            var rows = new Rows();
            // A separate DatabaseManager runs the filter as a database query on the same table,
            // and the result must match filtering the array in memory, both in rows and in order.
            var db = new DatabaseManager(FLog.GetLogger("db"));
            var query = new DBQuery("inbox") { Filter = filter };
            query.SetQueryListener(rows);

            db.RunTransaction(query);

            List<UserMessage> found = await rows.Result.Task.WaitAsync(TimeSpan.FromSeconds(10));
            Assert.Equal(messages.Where(m => filter.Matches(m)).Select(m => m.Event), found.Select(m => m.Event));
            // Traced through the filter: a (Care alarm) and b (Care error) match; c fails on
            // module and d fails both inner tests.
            Assert.Equal(new[] { "a", "b" }, found.Select(m => m.Event));
        }

        [Fact]
        public async Task StoredMessageIsUpdatedDeletedAndSurvivesANewService()
        {
            MessageService ms = StartMessages(NewApp(), AlarmAndWebBoxes(new Seen()));
            string folder = FileSystem.AppDataDirectory;
            ms.AddMessage(new UserMessage("Web", UserMessage.PRI_LOW, false, "nav", "first"));
            ms.AddMessage(new UserMessage("Web", UserMessage.PRI_LOW, false, "nav", "second"));
            List<UserMessage> stored = await All(ms.GetStore("web"));
            // stored[0] is "first" because rows come back in insertion order, which the final
            // asserts depend on.
            stored[0].Status = UserMessage.MesStatus.Unread;
            ms.GetStore("web").UpdateStatus(stored[0]);
            ms.GetStore("web").Delete(stored[1]);
            // The result is thrown away; the call only waits until the update and delete have been
            // applied.
            await All(ms.GetStore("web"));

            // NewApp sets yet another fresh folder, so the old one is put back before
            // StartMessages and the second service opens the same tables.
            DralavanApp again = NewApp();
            FileSystem.AppDataDirectory = folder;
            MessageService second = StartMessages(again, AlarmAndWebBoxes(new Seen()));
            UserMessage left = Assert.Single(await All(second.GetStore("web")));
            Assert.Equal("first", left.Event);
            Assert.Equal(UserMessage.MesStatus.Unread, left.Status);
        }

        [Fact]
        public void AppStartsModulesAndDeliversMessagesAlsoBeforeTheModuleExists()
        {
            DralavanApp app = NewApp(new ModuleDef("one", typeof(Recorder)), new ModuleDef("two", typeof(Recorder)));
            app.ApplicationInit();
            // After ApplicationInit, the state model is expected to hold the package name and
            // device model read through Xamarin.Essentials.
            IModelHandle state = app.GetStateManager();
            Assert.Equal(AppInfo.PackageName, state.GetString("AppId/package"));
            Assert.Equal(DeviceInfo.Model, state.GetString("Device/model"));

            var one = (Recorder)app.CreateModule("one");
            // Message "8" targets a module not yet created: it must be held, not dropped, and
            // sending it must not create the module.
            app.SendMessage(new DataMessage("one", 7));
            app.SendMessage(new DataMessage("two", 8));
            Assert.Null(app.GetModuleController("two"));
            var two = (Recorder)app.CreateModule("two");

            Assert.True(one.Started && two.Started);
            Assert.Equal(new[] { 7 }, one.Received);
            Assert.Equal(new[] { 8 }, two.Received);
        }

        [Fact]
        public async Task TransactionRunsReportsStatusAndWaitsWhileAuthIsPaused()
        {
            var order = new List<string>();
            var man = new DataTransMan("data", FLog.GetLogger("trans"));
            // The first step fails with an auth error on its first run and succeeds on its second;
            // the second step only reports its status.
            var first = new Step("first", order, Transaction.RESULT_AUTH_ERROR, Transaction.RESULT_OK);
            var second = new Step("second", order, Transaction.RESULT_OK);
            var status = new StatusLog();
            second.SetListener(status);

            man.RunTransaction(first);
            man.RunTransaction(second);
            // After the auth error, the queue stops: second has not run and the manager's Status
            // is expected to be 2.
            await Task.Delay(50);
            Assert.Equal(new[] { "first" }, order);
            Assert.Equal(2, man.Status);

            // Resume retries first and then runs second, so "first" appears twice and the last
            // status is 0.
            man.Resume();
            await Task.Delay(50);
            Assert.Equal(new[] { "first", "first", "second" }, order);
            Assert.Equal(0, status.Statuses.Last());
        }

        [Fact]
        public async Task TransactionQueuedAfterCancelAllWaitsForTheRunningOneAndATimeoutIsAFailure()
        {
            var order = new List<string>();
            var man = new DataTransMan("data", FLog.GetLogger("trans"));
            var cancelled = new Gate("cancelled", order);
            var running = new Gate("running", order);

            // The first gate is already running when the queue is cancelled; the gate queued
            // afterwards must not start until the cancelled one completes.
            man.RunTransaction(cancelled);
            man.CancelTransactions();
            man.RunTransaction(running);
            man.RunTransaction(new Step("queued", order, Transaction.RESULT_OK));
            cancelled.Done.SetResult(new LogEvent(null, null, "done", Transaction.RESULT_OK));
            await Task.Delay(50);
            // Once the cancelled gate finishes, "running" starts, but "queued" waits behind it.
            Assert.Equal(new[] { "cancelled", "running" }, order);

            running.Done.SetResult(new LogEvent(null, null, "done", Transaction.RESULT_OK));
            await Task.Delay(50);
            Assert.Equal(new[] { "cancelled", "running", "queued" }, order);

            var timedOut = new Gate("timedOut", order);
            man.RunTransaction(timedOut);
            // A TaskCanceledException from Execute must set the TRANS_ERROR bit in the status,
            // tested with a mask so other bits may also be set.
            timedOut.Done.SetException(new TaskCanceledException());
            await Task.Delay(50);
            Assert.Equal(Transaction.TRANS_ERROR, timedOut.Status & Transaction.TRANS_ERROR);
        }

        [Fact]
        public async Task CacheOverBothLimitsDropsTheOldestFailedAndTheOldestDone()
        {
            var order = new List<string>();
            var man = new DataTransMan("data", FLog.GetLogger("trans"));
            foreach (Step s in new[] { new Step("failed1", order, Transaction.RESULT_ERROR), new Step("failed2", order, Transaction.RESULT_ERROR),
                new Step("done1", order, Transaction.RESULT_OK), new Step("done2", order, Transaction.RESULT_OK) })
            {
                // CACHE_ALWAYS keeps each finished transaction in the cache; two end failed and
                // two end done.
                s.Cacheable = Transaction.CACHE_ALWAYS;
                man.RunTransaction(s);
            }
            await Task.Delay(50);
            // Both limits drop to 1 only after the four are cached, so trimming happens when the
            // next entry arrives.
            man.FailedCache = 1;
            man.OffCache = 1;

            man.RunTransaction(new Step("done3", order, Transaction.RESULT_OK) { Cacheable = Transaction.CACHE_ALWAYS });
            await Task.Delay(50);

            // After one more done entry, failed1 and done1 are expected gone while done2 is still
            // present.
            Assert.Null(man.GetTransaction("failed1"));
            Assert.Null(man.GetTransaction("done1"));
            Assert.NotNull(man.GetTransaction("done2"));
        }

        [Fact]
        public async Task FailedEntryOfUnknownAgeIsDroppedBeforeATimestampedOne()
        {
            var order = new List<string>();
            // With a limit of one failed entry, the second failure forces one out; the entry whose
            // Timestamp was never set is the one expected to go.
            var man = new DataTransMan("data", FLog.GetLogger("trans")) { FailedCache = 1 };

            man.RunTransaction(new Step("unknownAge", order, Transaction.RESULT_ERROR));
            man.RunTransaction(new Stamped("stamped", order, Transaction.RESULT_ERROR));
            await Task.Delay(50);

            Assert.Null(man.GetTransaction("unknownAge"));
            Assert.NotNull(man.GetTransaction("stamped"));
        }

        [Fact]
        public async Task MockAuthLogsInAtItsLevelAndLogsOut()
        {
            // The app is created only to register a global instance with a fresh data folder.
            NewApp();
            var state = new ModelHandle(FLog.GetLogger("auth"));
            state.InitEmpty();
            var auth = new MockAuth(state, FLog.GetLogger("auth"), 3);
            var done = new TaskCompletionSource<bool>();
            // Login reports through the ProcessState callback, so the test waits on OnSuccess, for
            // at most 5 s.
            var ps = new ProcessState(1, "login") { OnSuccess = p => done.TrySetResult(true) };

            // With nothing stored, LoadCredentials is expected to return false.
            Assert.False(await auth.LoadCredentials());
            auth.DoLoginAsync(ps);
            await done.Task.WaitAsync(TimeSpan.FromSeconds(5));
            // The level given to MockAuth (3) must appear both in the state model and as
            // StatusCat; logout resets both to 0.
            Assert.Equal(3, state.GetInt(SessionAuth.PROP_LEVEL));
            Assert.Equal(3, auth.StatusCat);

            await auth.DoLogoutAsync();
            Assert.Equal(0, state.GetInt(SessionAuth.PROP_LEVEL));
            Assert.Equal(0, auth.StatusCat);
        }

        /// <summary>
        /// Module whose OnStart always throws.
        /// </summary>
        public class Failing : ModuleController
        {
            public Failing(DralavanApp app, ModuleDef def) : base(app, def) { }
            public override void OnStart() => throw new InvalidOperationException("no configuration");
        }

        [Fact]
        public void ModuleWhoseStartFailsIsNotRegistered()
        {
            DralavanApp app = NewApp(new ModuleDef("broken", typeof(Failing)));
            app.ApplicationInit();

            // A failed OnStart makes CreateModule return null and leaves no controller registered.
            Assert.Null(app.CreateModule("broken"));
            Assert.Null(app.GetModuleController("broken"));
        }

        [Fact]
        public void MessagesStoredBeforeTheModuleExistsArriveInTheOrderSent()
        {
            DralavanApp app = NewApp(new ModuleDef("late", typeof(Recorder)));
            app.ApplicationInit();
            app.SendMessage(new DataMessage("late", 1));
            app.SendMessage(new DataMessage("late", 2));
            app.SendMessage(new DataMessage("late", 3));

            // The three held messages are delivered when the module is created, in the order they
            // were sent.
            var late = (Recorder)app.CreateModule("late");
            Assert.Equal(new[] { 1, 2, 3 }, late.Received);
        }

        [Fact]
        public void PushTokenArrivingWhileAPropertyTransactionIsOpenIsKept()
        {
            DralavanApp app = NewApp();
            app.ApplicationInit();
            IModelHandle props = app.GetPersistentProperties();
            // The token arrives while a property transaction is open and must still be there after
            // the commit.
            props.StartTransaction();
            app.OnPushToken("token-1");
            props.CommitTransaction();

            Assert.Equal("token-1", props.GetString(DralavanApp.APP_PROPERTY_PUSHID));
        }

        [Fact]
        public async Task SchedulingATransactionWithoutDataLayerFailsToTheCaller()
        {
            var lone = new Step("lone", new List<string>(), Transaction.RESULT_OK);

            // The step was never given to a manager; Schedule is expected to fail through its
            // returned task.
            await Assert.ThrowsAsync<InvalidOperationException>(() => lone.Schedule(10));
        }
    }
}
