/*
 * Builds the app in-process for view tests and reads what its pages show. Start gives every run
 * its own fresh temporary data directory, registers the app as the global instance, adds the
 * modules, installs a PageManager, runs the optional setup, and only then calls ApplicationInit.
 * After that it attaches a Forms Application carrying the library styles plus the extra keys, and
 * it settles. Settle pumps FormsHost's queue until it has been quiet for a while. The read helpers
 * walk the shown page's element tree depth-first and filter it by type.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using VelriRen;
using VelriRen.App;
using VelriRen.XF;
using VelriRen.XF.Adapters;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Dralavan.Tests
{
    /// <summary>Test helper: starts a DralavanApp with its PageManager on a stand-in Application and reads the screen.</summary>
    internal static class Screen
    {
        /// <summary>
        /// Each key is added as an empty Style. ActIndStyle targets ActivityIndicator and every
        /// other key targets Label.
        /// </summary>
        private static readonly string[] AppStyleKeys = { "Heading1Style", "Heading2Style", "Heading3Style", "Heading4Style",
            "LargeTextStyle", "BodyTextStyle", "SmallTextStyle", "MicroTextStyle", "LabelStyle", "SmallLabelStyle",
            "MicroLabelStyle", "InputLabelStyle", "MenuButtonStyle", "NavigateTextStyle", "ActIndStyle" };

        public static DralavanApp Start(Action<DralavanApp> setup, params ModuleDef[] modules)
        {
            FileSystem.AppDataDirectory = Path.Combine(Path.GetTempPath(), "dralavan-ui-" + Guid.NewGuid());
            FormsHost.SetMainThread();
            var app = new DralavanApp("ui");
            DralavanApp.SetDralavanApp(app);
            foreach (ModuleDef m in modules)
                app.AddModule(m);
            app.SetViewManager(new PageManager(app) { AdapterFact = new AdapterFactory() });
            // The setup hook runs after the modules and the view manager are in place but before
            // ApplicationInit, so services such as a message service can be installed before init.
            setup?.Invoke(app);
            app.ApplicationInit();
            var gui = new Application();
            LibStyles.InitStyles(gui.Resources);
            foreach (string key in AppStyleKeys)
                gui.Resources.Add(key, new Style(key == "ActIndStyle" ? typeof(ActivityIndicator) : typeof(Label)));
            app.OnGuiStart(gui);
            Settle();
            return app;
        }

        /// <summary>Runs the main loop until nothing more is queued for a while.</summary>
        public static void Settle(int quietMs = 150)
        {
            // The quiet window restarts whenever RunPending reports work. With 150 ms, a job run
            // at 100 ms moves the end to 250 ms. The method returns only after quietMs with
            // nothing run, and it doesn't return while work keeps arriving faster than that.
            DateTime until = DateTime.UtcNow.AddMilliseconds(quietMs);
            while (DateTime.UtcNow < until)
            {
                if (FormsHost.RunPending() > 0)
                    until = DateTime.UtcNow.AddMilliseconds(quietMs);
                Thread.Sleep(5);
            }
        }

        public static Page Page => FormsHost.ShownPage;

        /// <summary>
        /// Pre-order: each element comes before its children, and children come in FormsHost order.
        /// </summary>
        public static IEnumerable<Element> Tree(Element e)
        {
            yield return e;
            foreach (Element c in FormsHost.ChildrenOf(e))
                foreach (Element d in Tree(c))
                    yield return d;
        }

        public static IEnumerable<T> All<T>() => Tree(Page).OfType<T>();

        /// <summary>
        /// Only the label's own IsVisible is checked, so a visible label inside a hidden parent is
        /// still listed.
        /// </summary>
        public static IList<string> Texts => All<Label>().Where(l => l.IsVisible).Select(l => l.Text).Where(t => t != null).ToList();

        /// <summary>
        /// First throws if the shown page has no button with exactly this text.
        /// </summary>
        public static Button ButtonOf(string text) => All<Button>().First(b => b.Text == text);
    }
}
