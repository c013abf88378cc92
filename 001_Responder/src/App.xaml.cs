/*
 * Registers the program's modules and views with a DralavanApp, then forwards the Xamarin.Forms
 * lifecycle events to that shared instance. DralavanAppSetup is static and receives the
 * DralavanApp as an argument. It adds each module definition with its named views, sets the video
 * module's configuration, and installs a PageManager as the view manager. OnStart looks up the
 * instance with GetDralavanApp, prepares the styles, and hands itself over. OnSleep and OnResume
 * pass the matching events on.
 */
using VelriRen.App;
using VelriRen.Mes;
using VelriRen.XF;
using VelriRen.XF.Adapters;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Responder.Main;
using VelriRen.Session;
using ZaldaTia.Careplan;
using ZaldaTia.History;
using ZaldaTia.Question;
using ZaldaTia.Video;
using ZaldaTia.Chat;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace Responder
{
    public partial class App : Application
    {
        /// <summary>
        /// Each ModuleDef pairs a controller's MODULE_ID with its controller type, and each ViewDef
        /// maps a view name to the page type used for it. Some page types serve several modules:
        /// DralavanFormPage backs both measure data entry and the medical form, WaitPage backs the
        /// transition views of the medical form and video modules, and SendPage backs both send
        /// views.
        /// </summary>
        public static void DralavanAppSetup(DralavanApp dralavanApp)
        {
            dralavanApp.AddModule(MesboxController.DefineModule("debugLog"));
            dralavanApp.AddModule(Responder.Main.ResponderController.DefineModule());
            dralavanApp.AddModule(new ModuleDef(CareController.MODULE_ID, typeof(CareController))
                .AddView(new ViewDef(CareController.TASKS_VIEW, typeof(TasksOfDayPage)))
                .AddView(new ViewDef(CareController.PROFILE_VIEW, typeof(CareProfilePage)))
                .AddView(new ViewDef(CareController.CAREPLAN_LIST_VIEW, typeof(CarePlanListPage)))
                .AddView(new ViewDef(CareController.CAREPLAN_VIEW, typeof(CarePlanPage)))
                .AddView(new ViewDef(CareController.DOCLIST_VIEW, typeof(DocumentListPage))));
            dralavanApp.AddModule(new ModuleDef(ZaldaTia.Measure.MeasureController.MODULE_ID, typeof(ZaldaTia.Measure.MeasureController))
                .AddView(new ViewDef(ZaldaTia.Measure.MeasureController.DATAENTRY_VIEW, typeof(DralavanFormPage)))
                .AddView(new ViewDef(ZaldaTia.Measure.MeasureController.SEND_VIEW, typeof(ZaldaTia.Measure.SendPage))));
            dralavanApp.AddModule(new ModuleDef(HistoryController.MODULE_ID, typeof(HistoryController))
                .AddView(new ViewDef(HistoryController.HISTORY_VIEW, typeof(HistoryPage)))
                .AddView(new ViewDef(HistoryController.RESPONSES_VIEW, typeof(ResponsesPage)))
                .AddView(new ViewDef(HistoryController.OBSERVATION_VIEW, typeof(ZaldaTia.Measure.ObservationPage)))
                .AddView(new ViewDef(HistoryController.AUDITLOG_VIEW, typeof(AuditLogPage))));
            dralavanApp.AddModule(new ModuleDef(MedicalFormController.MODULE_ID, typeof(MedicalFormController))
                .AddView(new ViewDef(MedicalFormController.TRANS_VIEW, typeof(WaitPage)))
                .AddView(new ViewDef(MedicalFormController.FORM_VIEW, typeof(DralavanFormPage)))
                .AddView(new ViewDef(MedicalFormController.DONE_VIEW, typeof(QuestDonePage)))
                .AddView(new ViewDef(MedicalFormController.FORMRESP_VIEW, typeof(ResponseListPage)))
                .AddView(new ViewDef(MedicalFormController.SEND_VIEW, typeof(ZaldaTia.Measure.SendPage))));
            // The video definition is kept in a local rather than passed inline, because its
            // configuration category and items must be set before AddModule registers it.
            ModuleDef video = new ModuleDef(VideoController.MODULE_ID, typeof(VideoController))
                .AddView(new ViewDef(VideoController.VIDEO_MENU, typeof(VideoMenuPage)))
                .AddView(new ViewDef(VideoController.REQLIST_VIEW, typeof(RequestListPage)))
                .AddView(new ViewDef(VideoController.REQUEST_VIEW, typeof(RequestPage)))
                .AddView(new ViewDef(VideoController.TRANS_VIEW, typeof(WaitPage)))
                .AddView(new ViewDef(VideoController.AUTOJOIN_VIEW, typeof(AutojoinPage)))
                .AddView(new ViewDef(VideoController.WEB_VIEW, typeof(VideoWebPage)));
            video.SetConfCategory(VideoController.MODULE_ID);
            // Adds the autostart configuration item with a default of false.
            video.AddConfItem(new VelriRen.Data.MetaItemNode(VideoController.CONF_AUTOSTART, false));
            dralavanApp.AddModule(video);
            dralavanApp.AddModule(new ModuleDef(ChatController.MODULE_ID, typeof(ChatController))
                .AddView(new ViewDef(ChatController.CHATLIST_VIEW, typeof(ChatListPage))));
            // Unlike the other views, the alarm frame is registered with a name only and no page
            // type.
            dralavanApp.AddModule(new ModuleDef(ZaldaTia.Alarm.AlarmController.MODULE_ID, typeof(ZaldaTia.Alarm.AlarmController))
                .AddView(new ViewDef(ZaldaTia.Alarm.AlarmController.ALARM_FRAME)));
            // This is a static assignment, so it affects every TopBarPage rather than one
            // instance.
            TopBarPage.ViewType = typeof(NavLineFrame);
            // The page manager is built on the same app, and its adapter factory is assigned
            // before SetViewManager installs it.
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

            // Dimensions are initialized first, and then the styles are written into this
            // application's Resources.
            AppStyles.InitDimensions();
            AppStyles.InitStyles(Resources);
            // This Application instance is passed to OnGuiStart.
            dralavanApp.OnGuiStart(this);
        }
        protected override void OnSleep()
        {
            // OnGuiSleep takes no argument, while OnGuiResume below receives this Application
            // again.
            DralavanApp.GetDralavanApp().OnGuiSleep();
        }
        protected override void OnResume()
        {
            DralavanApp.GetDralavanApp().OnGuiResume(this);
        }
    }
}
