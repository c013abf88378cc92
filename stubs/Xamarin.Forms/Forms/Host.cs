// Stand-in for the device side of Xamarin.Forms/Essentials: the hooks through which the host program plays the device.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
    public enum AlertKind
    {
        /// <summary>DisplayAlert(title, message, cancel): one button.</summary>
        Alert,

        /// <summary>DisplayAlert(title, message, accept, cancel): answers true for Accept.</summary>
        Confirm,

        /// <summary>DisplayActionSheet(title, cancel, destruction, buttons): answers the chosen text.</summary>
        ActionSheet
    }

    /// <summary>A dialog a page shows. It waits until the host calls Answer (or is answered at once, see FormsHost).</summary>
    public sealed class Alert
    {
        private readonly TaskCompletionSource<string> result = new TaskCompletionSource<string>();

        internal Alert(Page page, AlertKind kind, string title, string message, string accept, string cancel,
            string destruction, string[] buttons)
        {
            Page = page;
            Kind = kind;
            Title = title;
            Message = message;
            Accept = accept;
            Cancel = cancel;
            Destruction = destruction;
            var choices = new List<string>();
            if (accept != null)
                choices.Add(accept);
            if (destruction != null)
                choices.Add(destruction);
            foreach (string b in buttons)
                if (b != null)
                    choices.Add(b);
            if (cancel != null)
                choices.Add(cancel);
            Choices = choices;
        }

        public Page Page { get; }

        public AlertKind Kind { get; }

        public string Title { get; }

        public string Message { get; }

        public string Accept { get; }

        public string Cancel { get; }

        public string Destruction { get; }

        /// <summary>The buttons in display order: accept, destruction, the sheet's buttons, cancel.</summary>
        public IReadOnlyList<string> Choices { get; }

        /// <summary>The answer without a host: Accept of a confirmation, the first button of a sheet (else Cancel),
        /// the only button of an alert.</summary>
        public string DefaultAnswer => Choices.Count == 0 ? null : Choices[0];

        public bool IsAnswered => result.Task.IsCompleted;

        internal Task<string> Result => result.Task;

        /// <summary>Closes the dialog with the text of the pressed button; the awaiting page code continues on this thread.</summary>
        public void Answer(string choice)
        {
            lock (FormsHost.Pending)
                FormsHost.Pending.Remove(this);
            result.TrySetResult(choice);
        }
    }

    /// <summary>
    /// The hooks of the stand-in that the host program (stubs/AndroidHost) and tests use to play the device:
    /// <list type="bullet">
    /// <item>Dialogs: Page.DisplayAlert/DisplayActionSheet create an <see cref="Alert"/>. If <see cref="AlertShown"/> is
    /// null it is answered at once with its DefaultAnswer; otherwise it is handed to AlertShown, listed in
    /// <see cref="PendingAlerts"/> and waits until someone calls Alert.Answer(choice).</item>
    /// <item>Main loop: MainThread.BeginInvokeOnMainThread (and <see cref="MainContext"/>, the SynchronizationContext
    /// installed by <see cref="SetMainThread"/>) queue work; the host drains it with <see cref="RunPending"/> and
    /// waits for more with <see cref="WaitForPending"/>.</item>
    /// <item>Device requests: Launcher.OpenAsync and PhoneDialer.Open ("tel:" + number) go to <see cref="OpenUri"/>,
    /// which records them in <see cref="OpenedUris"/> and calls <see cref="UriOpened"/>.</item>
    /// <item>Lifecycle and input, on the elements themselves: Application.SendStart/SendSleep/SendResume,
    /// Page.SendBackButtonPressed, Button/ImageButton.SendClicked, TapGestureRecognizer.SendTapped,
    /// ListView.Cells/SendItemTapped, Entry.SendCompleted, VisualElement.Focus/Unfocus, setting Entry.Text,
    /// Picker.SelectedIndex, DatePicker.Date, TimePicker.Time, CheckBox.IsChecked, Switch.IsToggled directly;
    /// WebView.SendNavigating/SendNavigated and its EvaluateJavaScriptRequested/ReloadRequested for a web renderer.</item>
    /// <item>Screen: <see cref="ShownPage"/> and <see cref="ChildrenOf"/> walk what is shown (for the host's text tree
    /// and the renderers of stubs/Android); elements raise PropertyChanged for their bindable properties.</item>
    /// <item>Device values: Xamarin.Essentials AppInfo, DeviceInfo, DeviceDisplay (settable), FileSystem.AppDataDirectory
    /// and FileSystem.AppPackageDirectory (the shipped files that OpenAppPackageFileAsync reads).</item>
    /// </list>
    /// </summary>
    public static class FormsHost
    {
        internal static readonly List<Alert> Pending = new List<Alert>();
        private static readonly Queue<Action> queue = new Queue<Action>();
        private static readonly List<string> opened = new List<string>();
        private static int mainThreadId;
        private static int runningThreadId;

        /// <summary>Receives each dialog, which then stays pending until answered; null answers dialogs at once.</summary>
        public static Action<Alert> AlertShown { get; set; }

        /// <summary>Dialogs shown and not yet answered, oldest first.</summary>
        public static IReadOnlyList<Alert> PendingAlerts
        {
            get
            {
                lock (Pending)
                    return Pending.ToArray();
            }
        }

        /// <summary>Posts to the main-loop queue; installed on the main thread by SetMainThread.</summary>
        public static SynchronizationContext MainContext { get; private set; } = new MainLoopContext();

        /// <summary>True on the thread given by SetMainThread and while RunPending runs on a thread.</summary>
        public static bool IsMainThread
        {
            get
            {
                int id = Environment.CurrentManagedThreadId;
                return id == mainThreadId || id == runningThreadId;
            }
        }

        /// <summary>Called for every URI the app asks the device to open (after it is recorded).</summary>
        public static Action<string> UriOpened { get; set; }

        /// <summary>Every URI the app asked the device to open, oldest first.</summary>
        public static IReadOnlyList<string> OpenedUris
        {
            get
            {
                lock (opened)
                    return opened.ToArray();
            }
        }

        /// <summary>The page on screen: Application.Current.MainPage, or the top page of a NavigationPage there.</summary>
        public static Page ShownPage
        {
            get
            {
                Page page = Application.Current?.MainPage;
                while (page is NavigationPage np)
                    page = np.CurrentPage;
                return page;
            }
        }

        /// <summary>The elements shown inside an element, in order: a page's content, a layout's children, a cell's
        /// view, a list's cells (the top page only for a NavigationPage).</summary>
        public static IEnumerable<Element> ChildrenOf(Element element)
        {
            if (element is NavigationPage np)
                return np.CurrentPage == null ? new Element[0] : new Element[] { np.CurrentPage };
            if (element is ListView lv)
                return lv.Cells;
            var result = new List<Element>();
            foreach (BindableObject child in element.ContextChildren())
                if (child is Element e)
                    result.Add(e);
            return result;
        }

        /// <summary>Makes the calling thread the main thread and installs MainContext on it.</summary>
        public static void SetMainThread()
        {
            mainThreadId = Environment.CurrentManagedThreadId;
            // a new main loop, as in a new process: work queued or posted later through the earlier one is dropped
            MainContext = new MainLoopContext();
            lock (queue)
                queue.Clear();
            SynchronizationContext.SetSynchronizationContext(MainContext);
        }

        /// <summary>Queues work for the main loop (any thread).</summary>
        public static void Post(Action action)
        {
            lock (queue)
            {
                queue.Enqueue(action);
                Monitor.PulseAll(queue);
            }
        }

        /// <summary>Runs queued work on the calling thread until the queue is empty; returns how many actions ran.</summary>
        public static int RunPending()
        {
            int count = 0;
            int before = runningThreadId;
            runningThreadId = Environment.CurrentManagedThreadId;
            SynchronizationContext previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(MainContext);
            try
            {
                while (true)
                {
                    Action next;
                    lock (queue)
                    {
                        if (queue.Count == 0)
                            return count;
                        next = queue.Dequeue();
                    }
                    next();
                    count++;
                }
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
                runningThreadId = before;
            }
        }

        /// <summary>Blocks until work is queued or the timeout passes; true when work is waiting.</summary>
        public static bool WaitForPending(TimeSpan timeout)
        {
            lock (queue)
            {
                if (queue.Count > 0)
                    return true;
                Monitor.Wait(queue, timeout);
                return queue.Count > 0;
            }
        }

        /// <summary>Records a URI opened on the device and hands it to UriOpened (for Essentials and other stand-ins).</summary>
        public static void OpenUri(string uri)
        {
            lock (opened)
                opened.Add(uri);
            UriOpened?.Invoke(uri);
        }

        internal static Task<string> Show(Alert alert)
        {
            Action<Alert> handler = AlertShown;
            if (handler == null)
            {
                alert.Answer(alert.DefaultAnswer);
                return alert.Result;
            }
            lock (Pending)
                Pending.Add(alert);
            handler(alert);
            return alert.Result;
        }

        private sealed class MainLoopContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state)
            {
                if (this == MainContext)
                    FormsHost.Post(() => d(state));
            }

            public override void Send(SendOrPostCallback d, object state)
            {
                if (IsMainThread)
                {
                    d(state);
                    return;
                }
                using (var done = new ManualResetEventSlim())
                {
                    FormsHost.Post(() =>
                    {
                        d(state);
                        done.Set();
                    });
                    done.Wait();
                }
            }

            public override SynchronizationContext CreateCopy() => this;
        }
    }
}
