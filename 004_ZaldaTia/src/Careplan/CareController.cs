using System;

using VelriRen;
using VelriRen.App;
using VelriRen.UI;
using VelriRen.Session;
using ZaldaTia.Session;
using PeldeVan;
using PeldeVan.Fhir;
using PeldeVan.Fhir.Data;

using ZaldaTia.Measure;
using ZaldaTia.Question;

namespace ZaldaTia.Careplan
{
    /// <summary>
    /// Controller for the care module. The controller has the views 'taskList', 'careProfileView',
    /// 'carePlanList', 'carePlanView' and 'docList'.
    /// </summary>
    public class CareController : ModuleController, ISessionModule
    {
        /// <summary>
        /// Identifier of this module (value of <c>module_id</c>)
        /// </summary>
        public const string MODULE_ID = "Care";

        /// <summary>
        /// View id of the tasks page with tasks for the current date
        /// </summary>
        public const string TASKS_VIEW = "taskList";

        /// <summary>
        /// View id of the profile view
        /// </summary>
        public const string PROFILE_VIEW = "careProfileView";

        /// <summary>
        /// View id of the care plan list view
        /// </summary>
        public const string CAREPLAN_LIST_VIEW = "carePlanList";

        /// <summary>
        /// View id of the care plan page
        /// </summary>
        public const string CAREPLAN_VIEW = "carePlanView";
        /// <summary>
        /// View id of the document list page
        /// </summary>
        public const string DOCLIST_VIEW = "docList";

        string deplUrl = null;
        FhirDataLayer dataLayer = null;
        PatientSession patientSession = null;

        CareProfileVM careProfileVM = null;
        TasksOfDayVM taskManager = null;

        /// Create the controller
        public CareController(DralavanApp app, ModuleDef def) : base(app, def)
        { }

        #region Session Lifecycle

        /// <summary>
        /// Initialize the controller on a login with a patient session
        /// </summary>
        /// <param name="sa">SessionAuth instance</param>
        /// <param name="sd">SessionData instance</param>
        public void OnLogin(SessionAuth sa, ISessionData sd)
        {
            // Trailing slashes are removed so ShowDocument joins with exactly one separator. For
            // example, "a/api/" becomes "a/api".
            deplUrl = sd.ApiUrl.TrimEnd('/');
            // For a non-patient session, patientSession stays null. CareProfileVM reads it with
            // ?., and DoTaskQuestionnaire then leaves task.For unset.
            if (sd is PatientSession ps)
            {
                patientSession = ps;
            }

            // These view models live from login to logout. Before login or after logout,
            // GetViewModel returns null for the tasks and profile views.
            taskManager = new TasksOfDayVM(this, TASKS_VIEW);
            taskManager.Color = "#19196B";

            careProfileVM = new CareProfileVM(this, PROFILE_VIEW, patientSession);
            careProfileVM.Color =  "#DDE4B3";
        }

        /// <summary>
        /// Update the controller on a session change
        /// </summary>
        /// <param name="sa">SessionAuth instance</param>
        /// <param name="sd">SessionData instance</param>
        public void OnSessionUpdate(SessionAuth sa, ISessionData sd)
        { }

        /// <summary>
        /// Called by <see cref="VelriRen.Session.Session"/> when session starts
        /// </summary>
        public void OnDataLayer(IDataLayer dataLayer)
        {
            // The direct cast throws InvalidCastException if the session supplies another
            // IDataLayer type.
            this.dataLayer = (FhirDataLayer)dataLayer;
        }

        /// <summary>
        /// Called on logout
        /// </summary>
        public void OnLogout(bool clearPersisted)
        {
            taskManager = null;
            careProfileVM = null;
            dataLayer = null;
            patientSession = null;
        }

        /// <summary>
        /// Return the data layer for this controller
        /// </summary>
        /// <returns>DataLayer instance</returns>
        public override IDataLayer GetDataLayer()
        { return dataLayer; }

        /// <summary>
        /// Overrides base class method to create the ViewModel for a view
        /// </summary>
        /// <param name="viewId">Id of the view</param>
        /// <returns>ViewModel</returns>
        public override DralavanViewModel GetViewModel(string viewId)
        {
            // Tasks and profile reuse the single per-login instance. The plan list and document
            // list get a new view model on each request, and other ids, CAREPLAN_VIEW included, go
            // to the base class.
            if (viewId == TASKS_VIEW)
            {
                return taskManager;
            }
            if (viewId == PROFILE_VIEW)
            { 
                return careProfileVM; 
            }
            else if (viewId == CAREPLAN_LIST_VIEW)
            { 
                return  new CarePlanListVM(this, viewId);
            }
            
            else if (viewId == DOCLIST_VIEW)
            {
                return new DocumentListVM(this, viewId);
            }
            else
            {
                return base.GetViewModel(viewId);
            }
        }
#endregion

#region Workflows
        /// <summary>
        /// Called from the side menu to show the "todays tasks" view
        /// </summary>
        public void ShowTodaysTasks()
        {
            Gui.RequestView(TASKS_VIEW, ViewMode.VIEW); // not a sub-view...
        }
#endregion

#region Task management

        /// <summary>
        /// Mark the task with the given id as done
        /// </summary>
        /// <param name="taskId">Id of the task</param>
        public void SetTaskDone(string taskId)
        {
            // This may only be called between OnLogin and OnLogout, while taskManager is set.
            taskManager.SetTaskDone(taskId);
        }
        
        public void DoTaskQuestionnaire(Task task)
        {
            // The null check covers a missing module. A module of another type makes the direct
            // cast throw instead.
            var fdf = (ZaldaTia.Question.MedicalFormController) App.GetModuleController("FhirForm");
            if (fdf == null)
            {
                Log.Error("Module $ not found", "FhirForm");
                return;
            }

            // The caller's task is changed in place. The reference carries only a type and the
            // patient's display name, and an existing For is never overwritten.
            if (task.For == null && patientSession != null)
            {
                task.For = new FhirReference()
                {
                    type = "Patient",
                    display = patientSession.Patient.Name
                };
            }
            fdf.DoQuestionnaireTask(task);
        }


        public void DoTaskObservation(Task task)
        {
            // As above, only a missing module is handled. A different controller type throws on
            // the cast.
            var mc = (MeasureController) App.GetModuleController("Measure");
            if (mc == null)
            {
                Log.Error("Module $ not found", "Measure");
                return;
            }

            mc.DoObservationTask(task);
        }

#endregion



#region Care Plan

        /// <summary>
        /// Activate the carePlanView to display the details of a care plan
        /// </summary>
        /// <param name="plan">The care plan</param>
        public void ShowCarePlan(CarePlan plan)
        {
            var cvm = new CarePlanVM(this, CAREPLAN_VIEW); // new instance because exitMode differs...
            cvm.CarePlan = plan;
            cvm.ExitMode = ViewExitMode.BACK; // because it may be appropriate ti press BACK here
            Gui.RequestView(cvm, ViewMode.VIEW);
        }

        /// <summary>
        /// Nothing awaits this async void call, so every exception from OpenAsync must be caught
        /// here. With deplUrl "x/api", both "/doc/1" and "doc/1" give "x/api/doc/1".
        /// </summary>
        public async void ShowDocument(FhirAttachement fa)
        {
            if (fa != null && fa.url != null)
            {
                string url;
                if (fa.url.StartsWith("/"))
                {
                    url = deplUrl + fa.url;
                }
                else
                {
                    url = deplUrl + "/" + fa.url;
                }

                Log.Info("Open external file $", url);
                try
                {
                    await Xamarin.Essentials.Launcher.OpenAsync(url);
                }
                catch (Exception e)
                {
                    Log.Error("Could not open external file", e);
                }
            }
            else
            {
                // The cast selects the Log.Error overload that takes an Exception.
                Log.Error("FhirDocumentReference has no URL", (Exception)null);
            }
        }

#endregion

    }
}
