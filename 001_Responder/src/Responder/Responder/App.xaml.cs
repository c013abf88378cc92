using VelriRen.App;
using VelriRen.Mes;
using VelriRen.XF;
using VelriRen.XF.Adapters;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Responder.Main;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace Responder
{
    public partial class App : Application
    {
        public static void DralavanAppSetup(DralavanApp dralavanApp)
        {
            dralavanApp.AddModule(MesboxController.DefineModule("debugLog"));
            dralavanApp.AddModule(Responder.Main.ResponderController.DefineModule());
            TopBarPage.ViewType = typeof(NavLineFrame);
            PageManager pageManager = new PageManager(dralavanApp);
            pageManager.AdapterFact = new AdapterFactory();
            dralavanApp.SetViewManager(pageManager);
        }
        public App()
        {
            InitializeComponent();
        }

        protected override void OnStart()
        {
            DralavanApp dralavanApp = DralavanApp.GetDralavanApp();

            AppStyles.InitDimensions();
            AppStyles.InitStyles(Resources);
            dralavanApp.OnGuiStart(this);
        }
        protected override void OnSleep()
        {
            DralavanApp dralavanApp = DralavanApp.GetDralavanApp();
            dralavanApp.OnGuiSleep();
        }
        protected override void OnResume()
        {
            DralavanApp dralavanApp = DralavanApp.GetDralavanApp();
            dralavanApp.OnGuiResume(this);
        }
    }
}
