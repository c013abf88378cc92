/*
 * Checks the VelriRen core classes one rule at a time. Areas covered: log levels and the in-memory
 * log, model transactions validated against meta nodes, subscriber notification, expression
 * evaluation, handle removal, nested state machine order, persistent properties and path removal.
 * Also covered: typed getters, culture-aware number parsing, data provider restarts and JSON
 * serialization. Tests across the assembly reset FLog, set the global app and change
 * FileSystem.AppDataDirectory. The assembly-wide CollectionBehavior attribute therefore runs every
 * test class one at a time.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using VelriRen.App;
using VelriRen.Data;
using VelriRen.Data.Model;
using VelriRen.Data.Node;
using VelriRen.Data.Unit;
using VelriRen.Log;
using VelriRen.Util;
using Xamarin.Essentials;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Dralavan.Tests
{
    /// <summary>Jobs and rules of the VelriRen core: logging, data model, state machine, properties.</summary>
    public class CoreTests
    {
        /// <summary>
        /// Log output that records (level, error, event) for each call at or above its own level,
        /// as set through SetLogLevel on the base class.
        /// </summary>
        private class Capture : LogOutput
        {
            public readonly List<(int level, bool error, string evnt)> Events = new List<(int, bool, string)>();

            public override void Log(string module, int level, bool error, string category, string evnt, string content, int code, Exception ex)
            {
                if (level >= this.level)
                    Events.Add((level, error, evnt));
            }
        }

        /// <summary>
        /// Records the "level" value on every update; the -1 default would show the value was
        /// missing.
        /// </summary>
        private class Subscriber : IDataUpdateSubscriber
        {
            public readonly List<int> Levels = new List<int>();

            public void OnDataValueUpdate(IModelHandle handle) => Levels.Add(handle.GetInt("level", -1));
        }

        /// <summary>
        /// State tree: "a" (1) with children "a1" (2) and "a2" (3), plus a top-level "b" (4). Every
        /// state writes "+name" on entry and "-name" on exit.
        /// </summary>
        private class Machine : StateMachine
        {
            public readonly List<string> Trace = new List<string>();

            public Machine() : base(8)
            {
                State a = Track(new State(1, "a"));
                a.AddChild(Track(new State(2, "a1")));
                a.AddChild(Track(new State(3, "a2")));
                DefineState(a);
                DefineState(Track(new State(4, "b")));
            }

            private State Track(State s)
            {
                s.OnEnter = x => Trace.Add("+" + x.Name);
                s.OnExit = x => Trace.Add("-" + x.Name);
                return s;
            }

            public void Go(int id) => SetState(id);
        }

        [Fact]
        public void LoggerWritesAtAndAboveItsLevelAndMemoryLogKeepsTheLastLines()
        {
            // Clears global outputs left by other tests.
            FLog.Reset();
            var memory = new MemoryLog(2);
            memory.SetLogLevel(Logger.INFO);
            var disabled = new Capture();
            disabled.SetLogLevel(-1);
            FLog.AddLogOutput(memory);
            FLog.AddLogOutput(disabled);
            Logger log = FLog.GetLogger("core");
            FLog.SetLevelsFromOutputs();

            log.Debug("hidden");
            log.Info("first");
            // "$" and "#" are filled from the arguments, giving "second two" and "third 3".
            log.Warn("second $", "two", 0);
            log.Error("third #", null, 3);

            var text = new StringWriter();
            memory.WriteLog(text);
            string[] lines = text.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
            // Debug is below INFO and is dropped; of "first", "second" and "third" the two-line
            // memory log keeps only the last two.
            Assert.Equal(2, lines.Length);
            Assert.Contains("second two", lines[0]);
            Assert.Contains("third 3", lines[1]);
            Assert.DoesNotContain("hidden", text.ToString());
        }

        [Fact]
        public void ErrorWithLevelIsMarkedAsError()
        {
            var log = new Logger("err");
            var capture = new Capture();
            log.AddOutput(capture);
            log.SetLogLevel(Logger.DEBUG);

            // Error with an explicit level is still flagged as an error; a plain Log at INFO is
            // not.
            log.Error(Logger.WARN, "failed", new IOException("disk"));
            log.Log(Logger.INFO, "fine");

            Assert.Equal(new[] { true, false }, capture.Events.Select(e => e.error));
        }

        /// <summary>
        /// Each update flips level between 1 and 2 in a new transaction, so updates never settle;
        /// this triggers the loop limit.
        /// </summary>
        private class Toggler : IDataUpdateSubscriber
        {
            public void OnDataValueUpdate(IModelHandle handle) => handle.SetValueTrans("level", handle.GetInt("level", 0) == 1 ? 2 : 1);
        }

        /// <summary>
        /// "level" starts at 1. With a Capture, the model gets its own logger at DEBUG so tests can
        /// read its events; otherwise the shared "model" logger is used.
        /// </summary>
        private static ModelHandle NewDeviceModel(Capture capture = null)
        {
            Logger log = FLog.GetLogger("model");
            if (capture != null)
            {
                log = new Logger("model");
                log.AddOutput(capture);
                log.SetLogLevel(Logger.DEBUG);
            }
            var device = new MetaGroupNode("Device", MetaNode.CARD_ONE, false, false);
            device.PutNode(new MetaNumberNode("level", 1, 0, 10));
            var model = new ModelHandle(log);
            model.AddMetaNode(null, device);
            model.InitFromMeta();
            return model;
        }

        [Fact]
        public void ModelTakesValuesInTransactionRejectsBrokenRuleNotifiesAndEvaluates()
        {
            ModelHandle model = NewDeviceModel();
            var sub = new Subscriber();
            model.AddSubscription("Device", sub);
            ExprNode high = new ExprParser().Parse("Device/level > 3");

            Assert.Equal(false, model.Eval(high));
            model.StartTransaction();
            // Inside a transaction, the subscriber is not told until the commit.
            model.SetValue("Device/level", 5);
            Assert.Empty(sub.Levels);
            model.CommitTransaction();

            Assert.Equal(new[] { 5 }, sub.Levels);
            Assert.Equal(true, model.Eval(high));

            model.StartTransaction();
            // A transaction with a non-numeric level and an unknown path is rejected: level stays
            // 5, no "colour" node appears and no second update is sent.
            model.SetValue("Device/level", "high");
            model.SetValue("Device/colour", "red");
            model.CommitTransaction();
            Assert.Equal(5, model.GetInt("Device/level"));
            Assert.False(model.GetHandle("Device/colour").HasNode);
            Assert.Single(sub.Levels);
        }

        [Fact]
        public void FailedUpdatesAreLoggedAndLeaveTheModelOpenForTheNextTransaction()
        {
            var capture = new Capture();
            ModelHandle model = NewDeviceModel(capture);

            model.StartTransaction();
            model.SetValue("Device/colour", "red");
            model.CommitTransaction();
            Assert.Contains(capture.Events, e => e.error && e.evnt == "A DataTransaction operation failed");

            // A null path writes to the model root, which is expected to throw
            // TransactionException; the next valid write must still succeed.
            Assert.Throws<TransactionException>(() => model.SetValueTrans(null, 4));
            model.SetValueTrans("Device/level", 4);
            Assert.Equal(4, model.GetInt("Device/level"));

            var toggler = new Toggler();
            model.AddSubscription("Device", toggler);
            model.SetValueTrans("Device/level", 2);
            // The toggling subscriber must be stopped by the loop limit with a logged error, and
            // after removing it writes work again.
            Assert.Contains(capture.Events, e => e.error && e.evnt.StartsWith("Transaction loop limit exceeded"));
            model.RemoveSubscription(toggler);
            model.SetValueTrans("Device/level", 7);
            Assert.Equal(7, model.GetInt("Device/level"));
        }

        [Fact]
        public void RemovedModelHandleHandsItsChildHandlesToItsParent()
        {
            ModelHandle model = NewDeviceModel();
            IModelHandle device = model.GetModelHandle("Device");
            IModelHandle level = device.GetModelHandle("level");
            // A null path gives a handle on the root, and "inner" is a child of it.
            IModelHandle same = model.GetModelHandle(null);
            IModelHandle inner = same.GetModelHandle("Device");

            // After its handle is removed, the child "level" must still write into the model.
            model.RemoveModelHandle(device);
            level.SetValueTrans(null, 6);
            Assert.Equal(6, model.GetInt("Device/level"));

            model.RemoveModelHandle(same);
            inner.SetValueTrans("level", 3);
            Assert.Equal(3, model.GetInt("Device/level"));
        }

        [Fact]
        public void StateMachineEntersAndExitsNestedStatesInOrder()
        {
            var m = new Machine();
            m.Go(2);
            m.Go(3);
            m.Go(4);

            // Go(2) enters parent a and then a1; Go(3) exits only a1 and enters a2; Go(4) exits
            // a2, then a, then enters b.
            Assert.Equal(new[] { "+a", "+a1", "-a1", "+a2", "-a2", "-a", "+b" }, m.Trace);
            Assert.True(m.IsInState(4));
            Assert.False(m.IsInState(1));
        }

        [Fact]
        public void PropertyManagerPersistsAndReadsBackInNewInstance()
        {
            FileSystem.AppDataDirectory = Path.Combine(Path.GetTempPath(), "dralavan-props-" + Guid.NewGuid());
            var first = new PropertyManager(FLog.GetLogger("props"));
            first.AddMetaNode(null, new MetaItemNode("deplUrl", "https://default.example"));
            first.Init();
            // A longer value is saved and then a shorter one; a new instance must read back only
            // the shorter value.
            first.SetValueTrans("deplUrl", "https://a-rather-long-deployment-url.example/path");
            first.SetValueTrans("deplUrl", "https://b.example");

            var second = new PropertyManager(FLog.GetLogger("props"));
            second.AddMetaNode(null, new MetaItemNode("deplUrl", "https://default.example"));
            second.Init();

            Assert.Equal("https://b.example", second.GetString("deplUrl"));
        }

        [Fact]
        public void PathsAndNodesKeepTheirNamesAndRoots()
        {
            var root = new DataGroupNode("root");
            var child = new DataGroupNode("ab");
            root.Add(child);
            root.Add(new DataGroupNode("b"));

            Assert.Same(root, root.GetRoot());
            Assert.Same(root, child.GetRoot());
            // The leading slash resolves from the root, so "/ab" removes the root's child and
            // leaves "b".
            new RemoveNodes(root, new DataPath("/ab")).Execute();
            Assert.Equal("b", Assert.Single(root).Name);
        }

        [Fact]
        public void TypedGetterWithDefaultReturnsDefaultForMissingOrWrongValue()
        {
            var group = new DataGroupNode("g");
            group.Add(new DataValueNode("when", "not a date"));
            var handle = new BasicHandle(group);
            var fallback = new DateTime(2020, 1, 2);

            // An unparseable string and a missing name both give the fallback instead of throwing.
            Assert.Equal(fallback, handle.GetDateTime("when", fallback));
            Assert.Equal(fallback, handle.GetDateTime("missing", fallback));
        }

        [Fact]
        public void StaticLoggingCreatesTheDefaultLoggerWhenNoneIsSet()
        {
            FLog.Reset();
            var memory = new MemoryLog(4);
            memory.SetLogLevel(Logger.DEBUG);
            FLog.AddLogOutput(memory);

            // Adding a DEBUG output does not change IsDebug until SetLevelsFromOutputs is called.
            Assert.False(FLog.IsDebug());
            FLog.SetLevelsFromOutputs();
            FLog.Warn("battery low");

            var text = new StringWriter();
            memory.WriteLog(text);
            Assert.Contains("battery low", text.ToString());
            // Reset again so later tests start without this output.
            FLog.Reset();
        }

        [Fact]
        public void NumbersAreReadInTheFormattingCultureNotTheDisplayLanguage()
        {
            CultureInfo culture = CultureInfo.CurrentCulture, ui = CultureInfo.CurrentUICulture;
            try
            {
                // Comma decimal and dot group separator in CurrentCulture, with an invariant UI
                // culture: "37,5" must parse as 37.5 using CurrentCulture.
                var format = (CultureInfo)CultureInfo.InvariantCulture.Clone();
                format.NumberFormat.NumberDecimalSeparator = ",";
                format.NumberFormat.NumberGroupSeparator = ".";
                CultureInfo.CurrentCulture = format;
                CultureInfo.CurrentUICulture = CultureInfo.InvariantCulture;
                var patient = new MetaGroupNode("Patient", MetaNode.CARD_ONE, false, false);
                patient.PutNode(new MetaItemNode("temp", 36.6));
                var model = new ModelHandle(FLog.GetLogger("model"));
                model.AddMetaNode(null, patient);
                model.InitFromMeta();

                model.SetValueTrans("Patient/temp", "37,5");

                Assert.Equal(37.5, model.GetDouble("Patient/temp"));
                Assert.Equal(37.5, new SimpleUnit(1, 1, "C", 1).ConvertToBase("37,5"));
            }
            finally
            {
                // Both cultures are restored even if an assert fails.
                CultureInfo.CurrentCulture = culture;
                CultureInfo.CurrentUICulture = ui;
            }
        }

        [Fact]
        public void RemovingARootedPathOfOneNameRemovesItFromTheRoot()
        {
            var root = new DataGroupNode("root");
            var child = new DataGroupNode("ab");
            root.Add(child);
            root.Add(new DataGroupNode("b"));
            child.Add(new DataGroupNode("b"));

            // Called on the child, "/b" still resolves from the root: the root's "b" goes and the
            // child's own "b" stays.
            new RemoveNodes(child, new DataPath("/b")).Execute();

            Assert.Equal(new[] { "ab" }, root.Select(n => n.Name));
            Assert.Equal("b", Assert.Single(child).Name);
        }

        [Fact]
        public void ItemMetaOverAGroupIsReportedAsIncompatible()
        {
            var capture = new Capture();
            ModelHandle model = NewDeviceModel(capture);

            model.StartTransaction();
            // An item meta node named like the existing group must be logged as incompatible, not
            // as a generic failed transaction.
            model.AddMetaNode(null, new MetaItemNode("Device", "none"));
            model.CommitTransaction();

            Assert.Contains(capture.Events, e => e.error && e.evnt == "Couldn't add MetaNode - incompatible");
            Assert.DoesNotContain(capture.Events, e => e.evnt == "A DataTransaction operation failed");
        }

        [Fact]
        public void IntegerDivisionByZeroIsAnEvaluationError()
        {
            ModelHandle model = NewDeviceModel();

            // Integer division and modulo by zero must surface as ExprEvaluationException.
            Assert.Throws<ExprEvaluationException>(() => model.Eval(new ExprParser().Parse("Device/level / 0")));
            Assert.Throws<ExprEvaluationException>(() => model.Eval(new ExprParser().Parse("Device/level % 0")));
        }

        [Fact]
        public void MetaPathBeyondALeafFindsNoNode()
        {
            var device = new MetaGroupNode("Device", MetaNode.CARD_ONE, false, false);
            device.PutNode(new MetaNumberNode("level", 1, 0, 10));

            Assert.NotNull(device.FindNode(new DataPath("level")));
            // A path that goes below a leaf finds no node rather than throwing.
            Assert.Null(device.FindNode(new DataPath("level/max")));
        }

        /// <summary>
        /// Provider whose first OnStart throws and later starts succeed; Starts counts every
        /// attempt.
        /// </summary>
        private class FailingProvider : DataProvider
        {
            public int Starts;

            public FailingProvider() : base("battery") { }

            public override bool NeedsConfig() => false;
            public override void OnStart(IDataHandle configs)
            {
                if (++Starts == 1)
                    throw new InvalidOperationException("no service yet");
            }
            public override void OnConfigUpdate(IDataHandle configs) { }
            public override void OnStop() { }
        }

        [Fact]
        public void ProviderThatFailedToStartIsStartedByTheNextSubscriber()
        {
            ModelHandle model = NewDeviceModel();
            var provider = new FailingProvider();
            model.AddDataProvider(provider, null);

            model.ActivateProvider(new Subscriber(), "battery", null);
            // The failed start leaves no activation, and the next subscriber triggers a second
            // start that succeeds.
            Assert.Equal(0, provider.ActivationCount());
            model.ActivateProvider(new Subscriber(), "battery", null);

            Assert.Equal(2, provider.Starts);
            Assert.Equal(1, provider.ActivationCount());
        }

        [Fact]
        public void MergingAnUninitializedModelOnlyWarns()
        {
            var capture = new Capture();
            ModelHandle model = NewDeviceModel(capture);

            // The source model was never initialised, so the merge only logs a warning and level
            // stays 1.
            model.MergeInstance(new ModelHandle(FLog.GetLogger("source")), true);

            Assert.Contains(capture.Events, e => e.evnt == "No GroupNode to merge in ModelHandle");
            Assert.Equal(1, model.GetInt("Device/level"));
        }

        [Fact]
        public void ModelIsWrittenToAFileAfterAWriteWithoutSerializerFailed()
        {
            ModelHandle model = NewDeviceModel();
            var file = new FileInfo(Path.Combine(Path.GetTempPath(), "dralavan-model-" + Guid.NewGuid() + ".json"));
            // Without a serializer, the write throws IOException and leaves the model able to
            // write later.
            Assert.Throws<IOException>(() => model.WriteToFile(null, file));

            model.SetMainSerializer(new JsonSerializer());
            model.WriteToFile(null, file);

            Assert.Contains("level", File.ReadAllText(file.FullName));
        }

        [Fact]
        public void ModelFileThatFailedToLoadIsFreeToBeWritten()
        {
            var file = new FileInfo(Path.Combine(Path.GetTempPath(), "dralavan-model-" + Guid.NewGuid() + ".json"));
            File.WriteAllText(file.FullName, "{\"Device\":{\"level\":\"high\"}}");
            var device = new MetaGroupNode("Device", MetaNode.CARD_ONE, false, false);
            device.PutNode(new MetaNumberNode("level", 1, 0, 10));
            var model = new ModelHandle(FLog.GetLogger("model"));
            model.AddMetaNode(null, device);
            var ser = new JsonSerializer();
            // InvalidException makes the non-numeric level in the file throw
            // DataRestrictionException during load.
            ser.SetMetaOptions(MetaFlags.InvalidException);
            model.SetMainSerializer(ser);
            model.SetMainFile(file);

            Assert.Throws<DataRestrictionException>(() => model.InitFromFile());
            // After the failed load, the model falls back to its meta defaults and overwrites the
            // file with level 1.
            model.InitFromMeta();
            model.WriteToFile(null, file);

            Assert.Contains("\"level\":1", File.ReadAllText(file.FullName));
        }

        [Fact]
        public void StateMachineInAStateIsNotInTheNoneState()
        {
            var m = new Machine();
            m.Go(2);

            // While in a real state, IsInState(-1) must be false.
            Assert.False(m.IsInState(-1));
        }
    }
}
