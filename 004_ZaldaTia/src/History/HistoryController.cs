/*
 * Serves the history module's view models and opens history objects from resource references. The
 * FHIR data layer arrives through OnDataLayer and is used by the views it creates. The data layer
 * and the cached history view model are both dropped at logout. Views for responses and the audit
 * log are built anew on each request.
 */
using System;

using Xamarin.Forms;

using VelriRen.App;
using VelriRen.Session;

using PeldeVan.Fhir;

namespace ZaldaTia.History
{
  public class HistoryController : ModuleController, ISessionModule
  {
    public const string MODULE_ID = "History";

    public const string HISTORY_VIEW = "historyObsView";
    public const string RESPONSES_VIEW = "historyRespView";
    public const string OBSERVATION_VIEW = "observationPage";
    public const string AUDITLOG_VIEW = "auditLogPage";

    FhirDataLayer dataLayer;
    HistoryVM historyView;

    public HistoryController(DralavanApp app, ModuleDef def) : base(app, def) { } 

    public void OnLogin(SessionAuth sa, ISessionData sd) { }
    public void OnSessionUpdate(SessionAuth sa, ISessionData sd) { }

    public void OnDataLayer(IDataLayer dataLayer) { this.dataLayer = (FhirDataLayer) dataLayer; }

    public void OnLogout(bool clearPersisted)
    {
      // Clearing the cached view model makes the next session build a fresh one.
      dataLayer = null; historyView = null;
    }

    public override IDataLayer GetDataLayer()
    {
      return this.dataLayer;
    }

    public override DralavanViewModel GetViewModel(string viewId)
    {
      if (viewId == HISTORY_VIEW)
      {
        // The history view model is created once and reused until logout. The other views get a
        // new instance per call. Unknown ids return null.
        if (historyView == null)
        {
          historyView = new HistoryVM(this, HISTORY_VIEW);
          historyView.ExitMode = ViewExitMode.NextPage;
        }
        return historyView;
      }
      else if (viewId == RESPONSES_VIEW)
      {
        ResponsesVM respView = new ResponsesVM(this, RESPONSES_VIEW);
        respView.ExitMode = ViewExitMode.NextPage;
        return respView;
      }
      else if (viewId == AUDITLOG_VIEW)
      {
        return new AuditLogVM(this, AUDITLOG_VIEW);
      }
      else
        return null;
    }

    public void ShowHistoryObject(string apiRef)
    {
      // Expects "Type/id". For example, "Observation/123" splits into two parts, while
      // "Observation/123/_history/2" yields four parts and is rejected.
      string[] parts = apiRef.Split('/');
      if (parts.Length != 2)
      {
        Log.Warn("Could not parse reference $", apiRef);
        return;
      }

      if (parts[0].Equals("Observation", StringComparison.OrdinalIgnoreCase))
      {
        ObservationVM obsVM = new ObservationVM(this, OBSERVATION_VIEW);
        // Starts loading the observation by id before the page is pushed.
        obsVM.QueryData(dataLayer, parts[1]);
        Gui.RequestView(obsVM, ViewMode.Push);
      }
      else if (parts[0].Equals("QuestionnaireResponse", StringComparison.OrdinalIgnoreCase))
      {
        // The id is not used here; the general responses view is opened instead.
        Gui.RequestView(RESPONSES_VIEW, ViewMode.Push);
      }
      else
        Log.Warn("Unknown reference type $", parts[0]);
    }
  }
}
