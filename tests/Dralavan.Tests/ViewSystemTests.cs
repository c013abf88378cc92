/*
 * Tests the VelriRen view layer in-process through Screen, with small modules defined here instead
 * of the health modules. FormHost serves a single form view model and records the ids of the
 * messages it receives. ShowForm fills a ModelHandle, connects a FormModel to it and shows the
 * form. Flow is a state machine module with five plain form views and a wait view, and several
 * tests drive its PageManager with RequestView modes and read the navigation stack back. Further
 * tests cover back handling after sleep and resume, dialogs, a menu without items, and the message
 * box pages and handlers.
 */
using System.Collections.Generic;
using System.Linq;
using VelriRen.App;
using VelriRen.Data;
using VelriRen.Data.Model;
using VelriRen.Data.Node;
using VelriRen.Log;
using VelriRen.Mes;
using VelriRen.UI;
using VelriRen.Util;
using VelriRen.UI.Model;
using VelriRen.XF;
using Xamarin.Forms;
using Xunit;

namespace Dralavan.Tests
{
    /// <summary>Jobs of the VelriRen view system: forms through adapters, PageManager modes, state views.</summary>
    public class ViewSystemTests
    {
        /// <summary>
        /// A minimal module: it serves only the form view model assigned to Form.
        /// </summary>
        public class FormHost : ModuleController
        {
            public FormViewModel Form;
            public readonly List<int> Received = new List<int>();
            public FormHost(DralavanApp app, ModuleDef def) : base(app, def) { }
            /// <summary>
            /// Returns Form only when the requested id equals its ViewId, and null for any other
            /// id.
            /// </summary>
            public override DralavanViewModel GetViewModel(string viewId) => viewId == Form?.ViewId ? Form : null;
            /// <summary>
            /// Records each message id in arrival order, so the form test can check that Send
            /// produced exactly the id 9.
            /// </summary>
            public override void OnMessage(DataMessage message) => Received.Add(message.Id);

            public static ModuleDef Define() => new ModuleDef("forms", typeof(FormHost))
                .AddView(new ViewDef("form", typeof(DralavanFormPage)));
        }

        /// <summary>
        /// Starts a fresh app with only the forms module. The fixed values and any extra nodes are
        /// written in one transaction before the form is connected to the data.
        /// </summary>
        private static (FormHost host, ModelHandle data) ShowForm(FormModel form, params IDataNode[] nodes)
        {
            DralavanApp app = Screen.Start(null, FormHost.Define());
            var host = (FormHost)app.CreateModule("forms");
            var data = new ModelHandle(FLog.GetLogger("formdata"));
            data.InitEmpty();
            data.StartTransaction();
            data.SetValue("name", "Ann");
            data.SetValue("city", "Oslo");
            // The numbers are indexes: level 1 selects the second choice label, and status 2
            // selects the third icon.
            data.SetValue("level", 1);
            data.SetValue("active", true);
            data.SetValue("status", 2);
            foreach (IDataNode n in nodes)
                data.AddNode(n);
            data.CommitTransaction();
            form.DataCon(data, null);
            host.Form = new FormViewModel(host, "form");
            host.Form.SetForm(form);
            // STACK_START makes the form the first page on the stack.
            host.Gui.RequestView(host.Form, ViewMode.STACK_START);
            Screen.Settle();
            return (host, data);
        }

        [Fact]
        public void FormShowsLabelsAndValuesFollowsTheModelWritesInputAndSendsActions()
        {
            var form = new FormModel("form", FLog.GetLogger("form"));
            var person = new ViewGroup(null, null, null) { Label = "Person" };
            person.AddItem(new DataItem(null, "name", 0) { Label = "Name" });
            person.AddItem(new DataItem(null, "city", 0) { Label = "City", IsEnabled = false });
            var level = new ChoiceItem(null, "level", 0) { Label = "Level" };
            level.SetLabels(new[] { "low", "high" });
            person.AddItem(level);
            person.AddItem(new ToggleItem(null, "active") { Label = "Active" });
            var status = new IconItem(null, "status", 0) { Label = "Status" };
            status.SetIcons(new[] { "led_off.png", "led_red.png", "led_green.png" });
            person.AddItem(status);
            form.AddItem(person);
            form.AddItem(new ActionItem(null, null, new DataMessageDef("forms", 9)) { Label = "Send" });
            (FormHost host, ModelHandle data) = ShowForm(form);

            IList<string> texts = Screen.Texts;
            // "Oslo" shows up as label text because the city item is disabled, while the enabled
            // name item is rendered as an Entry.
            foreach (string label in new[] { "Person", "Name", "City", "Level", "Active", "Status", "Oslo" })
                Assert.Contains(label, texts);
            Assert.Equal("Ann", Screen.All<Entry>().Single().Text);
            Assert.Equal("high", Screen.All<Picker>().Single().SelectedItem);
            Assert.True(Screen.All<CheckBox>().Single().IsChecked);
            Assert.Equal("led_green.png", Screen.All<Image>().Single().Source.ToString());

            // A change made on the model reaches the screen after Settle. The Entry change below
            // goes the other way, from the screen into the model.
            data.SetValueTrans("city", "Bergen");
            Screen.Settle();
            Assert.Contains("Bergen", Screen.Texts);

            Screen.All<Entry>().Single().Text = "Bob";
            Screen.Settle();
            Assert.Equal("Bob", data.GetString("name"));

            // The action's DataMessageDef sends message 9 to the module named "forms".
            Screen.ButtonOf("Send").SendClicked();
            Assert.Equal(new[] { 9 }, host.Received);
        }

        [Fact]
        public void FormPageOpensOnTapAndComesBackOnBack()
        {
            var form = new FormModel("form", FLog.GetLogger("form"));
            form.AddItem(new DataItem(null, "name", 0) { Label = "Name" });
            // A nested FormPage is rendered as a clickable frame on the first page. Its items stay
            // off screen until the frame is opened.
            var more = new FormPage("more") { Label = "More" };
            more.AddItem(new DataItem(null, "city", 0) { Label = "City", IsEnabled = false });
            form.AddItem(more);
            ShowForm(form);
            Assert.DoesNotContain("Oslo", Screen.Texts);

            VelriRen.XF.Views.ClickableFrame link = Screen.All<VelriRen.XF.Views.ClickableFrame>().Single();
            // A press followed by a release with false opens the nested page. After Back, the
            // first page is shown again.
            link.OnPressed();
            link.OnReleased(false);
            Screen.Settle();
            Assert.Contains("Oslo", Screen.Texts);
            Assert.DoesNotContain("Name", Screen.Texts);

            Screen.Page.SendBackButtonPressed();
            Screen.Settle();
            Assert.Contains("Name", Screen.Texts);
            Assert.DoesNotContain("Oslo", Screen.Texts);
        }

        /// <summary>
        /// Builds one "visit" group holding a single "place" value, the child shape that the repeat
        /// item expects.
        /// </summary>
        private static DataGroupNode Visit(string place) => new DataGroupNode("visit", new List<IDataNode> { new DataValueNode("place", place) });

        [Fact]
        public void RepeatItemShowsARowPerChildNodeAndANewRowForAnAddedNode()
        {
            var form = new FormModel("form", FLog.GetLogger("form"));
            // The RepeatItem renders its template item once for every "visit" child under
            // "visits".
            form.AddItem(new RepeatItem(null, "visits", "visit", new DataItem(null, "place", 0) { Label = "Place", IsEnabled = false }));
            (FormHost host, ModelHandle data) = ShowForm(form, new DataGroupNode("visits", new List<IDataNode> { Visit("Home") }));
            Assert.Contains("Home", Screen.Texts);
            Assert.Single(Screen.Texts, t => t == "Place");

            // A node added through the child handle inside a transaction adds a second row, and
            // its label and value appear after Settle.
            IModelHandle visits = data.GetModelHandle("visits");
            visits.StartTransaction();
            visits.AddNode(Visit("Clinic"));
            visits.CommitTransaction();
            Screen.Settle();
            Assert.Equal(2, Screen.Texts.Count(t => t == "Place"));
            Assert.Contains("Clinic", Screen.Texts);
        }

        /// <summary>
        /// A state machine module. Entering state 1 shows Working's view "flowWait", and the form
        /// views a to e can be requested by id.
        /// </summary>
        public class Flow : ModuleControllerSM
        {
            public readonly ProcessState Working = new ProcessState(1, "working") { ViewId = "flowWait", Status = STATUS_WAIT, StatusText = "Working" };
            public readonly Dictionary<string, FormViewModel> Views = new Dictionary<string, FormViewModel>();

            public Flow(DralavanApp app, ModuleDef def) : base(app, def, 4)
            {
                // The state view uses a ProcessVM for the wait page, which shows the status text
                // and progress of the current process state.
                StateView = new StateMachineVM(this, "flowViews") { ProcessView = new ProcessVM(this, "flowWait") };
                StateViewMode = ViewMode.Default;
                DefineState(Working);
                foreach (string id in new[] { "a", "b", "c", "d", "e" })
                {
                    var vm = new FormViewModel(this, id);
                    vm.SetForm(new FormModel(id) { Label = "Page " + id });
                    Views[id] = vm;
                }
            }

            /// <summary>
            /// Ids other than a to e, such as flowWait, fall through to the base class.
            /// </summary>
            public override DralavanViewModel GetViewModel(string viewId) => Views.TryGetValue(viewId, out var vm) ? vm : base.GetViewModel(viewId);

            /// <summary>
            /// Go(1) enters Working, because that is the state defined with id 1.
            /// </summary>
            public void Go(int id) => SetState(id);

            public static ModuleDef Define()
            {
                var def = new ModuleDef("flow", typeof(Flow)).AddView(new ViewDef("flowWait", typeof(VelriRen.Session.WaitPage)));
                foreach (string id in new[] { "a", "b", "c", "d", "e" })
                    def.AddView(new ViewDef(id, typeof(DralavanFormPage)));
                return def;
            }
        }

        /// <summary>
        /// Every page on the navigation stack is cast to DralavanPage, so a page of any other type
        /// makes this throw.
        /// </summary>
        private static string[] Stack() => ((NavigationPage)Application.Current.MainPage).Navigation.NavigationStack
            .Select(p => ((DralavanPage)p).ViewId).ToArray();

        [Fact]
        public void PageManagerShowsViewsInStackStartModalAndBackModes()
        {
            DralavanApp app = Screen.Start(null, Flow.Define());
            var flow = (Flow)app.CreateModule("flow");
            IViewManager gui = app.GetViewManager();

            // A modal request here also ends up on the same navigation stack, which gives a, b, c.
            gui.RequestView("a", ViewMode.STACK_START);
            gui.RequestView("b", ViewMode.STACK_STACK);
            gui.RequestView(flow.Views["c"], ViewMode.Modal);
            Screen.Settle();
            Assert.Equal(new[] { "a", "b", "c" }, Stack());
            Assert.Contains("Page c", Screen.Texts);

            Screen.Page.SendBackButtonPressed();
            Screen.Settle();
            // Back removes the modal page c and makes b the current view again.
            Assert.Equal(new[] { "a", "b" }, Stack());
            Assert.Equal("b", gui.CurrentViewId);

            // d, shown with STACK_TRANS, is not kept once c is stacked after it, so the stack
            // reads a, b, c.
            gui.RequestView("d", ViewMode.STACK_TRANS);
            gui.RequestView("c", ViewMode.STACK_STACK);
            Screen.Settle();
            Assert.Equal(new[] { "a", "b", "c" }, Stack());

            // Default mode replaces the whole stack with the new view.
            gui.RequestView("e", ViewMode.Default);
            Screen.Settle();
            Assert.Equal(new[] { "e" }, Stack());
        }

        /// <summary>
        /// Counts only back-state notifications and ignores the other callbacks.
        /// </summary>
        private class BackStates : IViewNav
        {
            public int Count;
            public void OnViewShown(string viewId, string title, ViewMode mode, ViewExitMode exitMode) { }
            public void OnExitMode(ViewExitMode exitMode) { }
            public void OnBackState(bool canBack) => Count++;
        }

        [Fact]
        public void BackAfterTheAppCameBackFromBackgroundIsHandledOnce()
        {
            DralavanApp app = Screen.Start(null, Flow.Define());
            app.CreateModule("flow");
            IViewManager gui = app.GetViewManager();
            gui.RequestView("a", ViewMode.STACK_START);
            gui.RequestView("b", ViewMode.STACK_STACK);
            Screen.Settle();
            Application forms = Application.Current;
            // Three sleep and resume cycles come before the pop.
            for (int i = 0; i < 3; i++)
            {
                app.OnGuiSleep();
                app.OnGuiResume(forms);
            }
            // The listener is attached after the resumes, so only notifications from the pop are
            // counted.
            var states = new BackStates();
            ((PageManager)gui).SetNavListener(states);

            ((NavigationPage)forms.MainPage).PopAsync(false);
            Screen.Settle();
            Assert.Equal(new[] { "a" }, Stack());
            Assert.Equal(2, states.Count); // once as page a appears, once for the pop
        }

        [Fact]
        public void StateChangeShowsTheStateViewWithProcessTextAndProgress()
        {
            DralavanApp app = Screen.Start(null, Flow.Define());
            var flow = (Flow)app.CreateModule("flow");

            // Entering Working shows the wait page with its status text, a running indicator and a
            // visible Cancel button.
            flow.Go(1);
            Screen.Settle();
            Assert.IsType<VelriRen.Session.WaitPage>(Screen.Page);
            Assert.Contains("Working", Screen.Texts);
            Assert.True(Screen.All<ActivityIndicator>().Single().IsRunning);
            Assert.Contains(Screen.All<Button>(), b => b.IsVisible && b.Text == VelriRen.LibStrings.common_button_cancel);

            // StatusText is changed before Success, so the finished page shows the new text, hides
            // the indicator and offers OK.
            flow.Working.StatusText = "Finished";
            flow.Working.Success();
            Screen.Settle();
            Assert.Contains("Finished", Screen.Texts);
            Assert.False(Screen.All<ActivityIndicator>().Single().IsVisible);
            Assert.Contains(Screen.All<Button>(), b => b.IsVisible && b.Text == VelriRen.LibStrings.common_button_ok);
        }

        [Fact]
        public void PressingALabelOnAMenuWithoutItemsIsOnlyWarned()
        {
            DralavanApp app = Screen.Start(null, FormHost.Define());
            // The menu has no items, so pressing any label must not throw.
            var menu = new MenuVM(app.CreateModule("forms"), "menu");

            Assert.Null(Record.Exception(() => menu.OnItemPressed("Tasks of the day")));
        }

        [Fact]
        public void DialogWithOnlyTitleAndMessageIsShownAndAnsweredWithNoChoice()
        {
            DralavanApp app = Screen.Start(null, Flow.Define());
            app.CreateModule("flow");
            IViewManager gui = app.GetViewManager();
            gui.RequestView("a", ViewMode.STACK_START);
            Screen.Settle();

            var alerts = new List<Alert>();
            // The hook captures shown alerts and is cleared in finally, so later tests don't
            // inherit it.
            FormsHost.AlertShown = alerts.Add;
            try
            {
                System.Threading.Tasks.Task<int> answer = gui.ShowDialog(new DialogDef("Alarm", "Room 4 needs help"));
                Screen.Settle();
                // Answering with null, given a dialog that has no choices, must complete the task
                // with -1.
                Assert.Single(alerts).Answer(null);
                Screen.Settle();
                Assert.True(answer.IsCompleted);
                Assert.Equal(-1, answer.Result);
            }
            finally
            {
                FormsHost.AlertShown = null;
            }
        }

        /// <summary>
        /// Builds a service with one box and sets it on the app. The tests call it from Start's
        /// setup, so this happens before ApplicationInit.
        /// </summary>
        private static MessageService Messages(DralavanApp app, MessageBox box)
        {
            var ms = new MessageService();
            ms.AddBox(box);
            app.SetMessageService(ms);
            return ms;
        }

        [Fact]
        public void DebugLogListsMessagesNewestFirstAndShowsTheTappedOne()
        {
            MessageService ms = null;
            DralavanApp app = Screen.Start(a => ms = Messages(a, new MessageBox { Store = new DatabaseTable("debugLog") }),
                MesboxController.DefineModule("debugLog"));
            app.CreateModule("debugLog");
            ms.AddMessage(new UserMessage("Web", UserMessage.PRI_LOW, false, "nav", "older", "first page"));
            // The short pause separates the two messages in time. The list is expected to show the
            // newer one first.
            System.Threading.Thread.Sleep(2);
            ms.AddMessage(new UserMessage("Web", UserMessage.PRI_LOW, true, "nav", "newer", "second page", 42));

            app.SendMessage(new DataMessage("debugLog", MesboxController.MES_SHOW_LIST));
            Screen.Settle(300);
            ListView list = Screen.All<ListView>().Single();
            // Each cell's first label in tree order holds the message title.
            Assert.Equal(new[] { "newer", "older" }, list.Cells.Select(c => Screen.Tree(c).OfType<Label>().First().Text));

            // Tapping row 0 opens the detail page for the newer message, which shows its text and
            // its code 42.
            list.SendItemTapped(0);
            Screen.Settle();
            Assert.IsType<MesDetailPage>(Screen.Page);
            Assert.Contains("second page", Screen.Texts);
            Assert.Contains(string.Format(VelriRen.LibStrings.mesbox_details_code, 42), Screen.Texts);
        }

        [Fact]
        public void DialogHandlerShowsAQueuedMessageAsAlertAndRecordsTheAnswer()
        {
            MessageService ms = null;
            var alerts = new List<Alert>();
            // The box carries a DialogHandler, so a queued message is shown as an alert. The care
            // module is a Recorder, which collects the ids it receives.
            DralavanApp app = Screen.Start(a => ms = Messages(a, new MessageBox
            {
                Store = new DatabaseTable("dialogs"),
                Handlers = new List<MessageHandler> { new DialogHandler() }
            }), Flow.Define(), new ModuleDef("care", typeof(AppFrameworkTests.Recorder)));
            var care = (AppFrameworkTests.Recorder)app.CreateModule("care");
            app.CreateModule("flow");
            app.GetViewManager().RequestView("a", ViewMode.STACK_START);
            Screen.Settle();
            FormsHost.AlertShown = alerts.Add;
            try
            {
                var data = new DataGroupNode("data");
                // Each "response" group pairs a button label with the id that answering with that
                // label must send.
                foreach (var (label, id) in new[] { ("Accept", 11), ("Decline", 12) })
                    data.Add(new DataGroupNode("response", new List<IDataNode> { new DataValueNode("label", label), new DataValueNode("id", id) }));
                ms.AddMessage(new UserMessage("care", UserMessage.PRI_HIGH, false, "alarm", "Alarm", "Room 4 needs help") { Data = data });
                Screen.Settle();

                Alert alert = Assert.Single(alerts);
                Assert.Equal("Room 4 needs help", alert.Message);
                // Answering with the "Decline" label must send its id, 12, to the "care" module
                // named in the message.
                alert.Answer("Decline");
                Screen.Settle();
                Assert.Equal(new[] { 12 }, care.Received);
            }
            finally
            {
                FormsHost.AlertShown = null;
            }
        }
    }
}
