/*
 * Runs one questionnaire task from download to submission. MedicalFormController keeps the FHIR
 * data layer it is handed by the session callbacks and opens a modal MedicalFormTask for a task.
 * The task's constructor starts a query for the questionnaire JSON and shows its progress. On
 * data, ParseForm builds a FhirQuestModel and switches to the form view; CloseForm moves to the
 * done view; SendResponse posts the response and shows the send progress. The shared state is
 * currentView, which ResolveViewModel returns, and data, which every later step dereferences, so
 * parsing must succeed first.
 */
using System;
using System.Text;

using VelriRen;
using VelriRen.App;
using VelriRen.Log;
using VelriRen.Session;
using VelriRen.Util;

using PeldeVan.Fhir;
using PeldeVan.Fhir.Data;


namespace ZaldaTia.Question {
public class MedicalFormController : ModuleController, ISessionModule {

    public const string MODULE_ID = "FhirForm";

    /// <summary>
    /// View ids passed to RequestView and RemoveView; FORM_TASK names the whole modal task, which
    /// both the download and the send close by removing it.
    /// </summary>
    public const string FORM_TASK = "formTask";
    public const string TRANS_VIEW = "formTransView";
    public const string FORM_VIEW = "formView";
    public const string DONE_VIEW = "formDoneView";
    public const string FORMRESP_VIEW = "formRespView";
    public const string SEND_VIEW = "formSend";

    /// <summary>
    /// Set by OnDataLayer and cleared by OnLogout, so GetDataLayer returns null before the data
    /// layer arrives and after logout.
    /// </summary>
    FhirDataLayer dataLayer;

    public MedicalFormController(DralavanApp app, ModuleDef def) : base(app, def) {}

    #region ISessionModule

    public void OnLogin(SessionAuth sa, ISessionData sd) {
    }

    public void OnSessionUpdate(SessionAuth sa, ISessionData sd) {
    }

    public void OnDataLayer(IDataLayer dataLayer) {
        // An explicit cast, so a data layer of any other type throws InvalidCastException here.
        this.dataLayer = (FhirDataLayer) dataLayer;
    }

    public void OnLogout(bool clearPersisted) {
        dataLayer = null;
    }

    #endregion ISessionModule

    #region Controller

    public override IDataLayer GetDataLayer() {
        return dataLayer;
    }

    #endregion Controller

    public void DoQuestionnaireTask(Task task) {
        // Building the task already starts the questionnaire download, before the modal view is
        // shown.
        Gui.RequestView(new MedicalFormTask(this, FORM_TASK, task), ViewMode.MODAL);
    }


}

public class MedicalFormTask : DralavanViewModel, VelriRen.UI.Model.IFormListener {

protected Logger log;

protected Task fhirTask;

/// <summary>
/// The view model that ResolveViewModel hands out: first the download progress, then the form, the
/// done view or the send progress.
/// </summary>
protected DralavanViewModel currentView;

/// <summary>
/// Stays null until ParseForm succeeds; GetFormAuthored, CloseForm, ReturnToForm and SendResponse
/// dereference it with !.
/// </summary>
protected FhirQuestModel? data;
protected VelriRen.UI.FormViewModel? formView;

public string? FormTitle => data?.GetForm()?.Label;

public MedicalFormTask(ModuleController mc, string id, Task task) : base(mc, id, null) {
    log = mc.Log;
    fhirTask = task;

    // Transact to download and parse current active Questionnaire

    QueryState<string> qs = new QueryState<string>(1, "getQuestionnaire", Controller);
    // Status and text are set before Run so the progress view starts out showing the waiting
    // message.
    qs.Status = ProcessStatus.Wait; qs.StatusText = HealthStrings.question_get_active;

    qs.MakeQuery = (IDataLayer dataLayer) => {
        return new Queries.GetQuestionnaireJson() {
            Qid = fhirTask.questionnaire.id, Cacheable = 0
        };
    };

    qs.OnError = (ProcessState ps) => {
        ps.StatusText = HealthStrings.question_get_error;
    };

    qs.OnData = (QueryState<string> qs, string data) => {
        // JSON that arrives but does not parse is turned into a query error, so the error text
        // from OnError is shown.
        if(!ParseForm(data)) { qs.Error(); }
    };

    // Closing the download state removes the whole modal task under FORM_TASK.
    qs.OnClose = (State s, bool b) => { Controller.Gui.RemoveView(MedicalFormController.FORM_TASK); };

    qs.Run();

    // Transaction
    ProcessVM tv = new ProcessVM(Controller, MedicalFormController.TRANS_VIEW, this);
    // The progress view is bound to the query and shown until ParseForm replaces currentView.
    tv.SetState(qs);
    currentView = tv;

}

public override DralavanViewModel? ResolveViewModel() {
    log.Info("ResolveViewModel to $", currentView.ViewId);
    return currentView;
}

internal VelriRen.Data.IDataHandle? GetFormData() {
    return data;
}

internal DateTimeOffset? GetFormAuthored() {
    // Returns null when the form has no "authored" value; DateTimeOffset.Parse throws
    // FormatException on an unparseable one.
    string? authStr = data!.GetString("authored", null);
    if(authStr == null) { return null; }
    return DateTimeOffset.Parse(authStr);
}

/// <summary>
/// Encodes the string as UTF-8 bytes and wraps them in a stream for the parser. Returns true only
/// when parsing succeeds; a false parse and a thrown exception both show the same alert and return
/// false.
/// </summary>
private bool ParseForm(string dataStr) {

    log.Info("Got Questionnaire JSON - attempt parsing");
    bool error = false;
    try {
        FhirQuestModel fqm = new FhirQuestModel(log);
        var byteArray = (new UTF8Encoding()).GetBytes(dataStr);
        var stream = new System.IO.MemoryStream(byteArray);
        if (fqm.Parse(new System.IO.StreamReader(stream))) {
            log.Info("Questionnaire parsed ok!");
            data = fqm;

            // Modify timestamp if task has Restriction Period
            if(fhirTask?.restriction?.period != null) {
                DateTimeOffset taskEnd = fhirTask.restriction.period.end;
                if(taskEnd.Year < DateTimeOffset.Now.Year) {
                    data.SetTimestamp(taskEnd);
                } else if(taskEnd.Year == DateTimeOffset.Now.Year) {
                    if(taskEnd.DayOfYear < DateTimeOffset.Now.DayOfYear) {
                        data.SetTimestamp(taskEnd);
                    }
                }
            }

            // Create FormVM
            formView = new VelriRen.UI.FormViewModel(Controller, "formView", this);
            formView.SetForm(data.GetForm()!);
            
            // Show form
            currentView = formView;
            currentView.ExitMode = ViewExitMode.FALLBACK;
            // Every swap of currentView in this class is followed by RefreshViewModel.
            Controller.Gui.RefreshViewModel();

        } else {
            log.Error("Parsing Questionnaire failed!", null);
            error = true;
        }

    }
    catch (Exception e) {
        log.Error("Failed to find valid json for parsing", e);
        error = true;
    }

    // One alert covers both failure paths.
    if(error) {
        Controller.Gui.ShowAlert(HealthStrings.question_error_title, 
            HealthStrings.question_error_invalid, LibStrings.common_button_ok);
    }

    return !error;
}

public void ShowUserPrompt(string title, string msg) {
    App.GetViewManager().ShowAlert(title, msg, LibStrings.common_button_ok);
}

public void OnFormEvent(string formId, VelriRen.Data.DataMessage message) {
}

public void CloseForm(string formId, bool finished) {
    // A finished form goes to the done view; an unfinished one goes through Close, which asks
    // before removing the task.
    data!.FormDone(finished);

    if(finished) {
        QuestDoneVM vm = new QuestDoneVM(Controller, MedicalFormController.DONE_VIEW, this);
        vm.ExitMode = ViewExitMode.FALLBACK;
        currentView = vm;
        Controller.Gui.RefreshViewModel();
    } else { Close(); }
}

/// <summary>
/// Unless done is true, the user must confirm the yes/no prompt; a "no" leaves the view open.
/// ViewId is FORM_TASK when the task was opened by DoQuestionnaireTask.
/// </summary>
public override async void Close(bool done = false) {
    bool close = true;
    if(!done) {
        close = await Controller.Gui.ShowPromptYesNo(HealthStrings.question_cancel_title, HealthStrings.question_cancel_prompt);
    }

    if(close) {
        Controller.Gui.RemoveView(ViewId);
    }
    
}

/// <summary>
/// An optional itemId selects that page first; formView exists only after a successful parse.
/// </summary>
public void ReturnToForm(string? itemId = null) {
    if(itemId != null) {
        data!.GetForm()!.SelectPage(itemId);
    }
    currentView = formView!;
    currentView.ExitMode = ViewExitMode.FALLBACK;
    Controller.Gui.RefreshViewModel();
}

public void ShowSummary() {
    ResponseListVM vm = new ResponseListVM(Controller, MedicalFormController.FORMRESP_VIEW, this);
    vm.Links = true;
    // The summary opens as its own modal on top of the task rather than replacing currentView.
    Controller.Gui.RequestView(vm, ViewMode.MODAL);
}
 
 /// <summary>
 /// Does nothing beyond logging when there is no task. Otherwise the response is serialized, posted
 /// as a transaction for the task, and its progress view replaces the done view.
 /// </summary>
 public void SendResponse() {

    if(fhirTask == null) {
        log.Error("Can't send response - no task", null);
        return;
    }

    // The JSON is taken now, so the transaction sends the answers as they are at this call.
    string? json = data!.GetResponseString();

    TransactionState sendTrans = new TransactionState(0, "send", Controller);
    sendTrans.Status = ProcessStatus.Wait; sendTrans.StatusText = string.Format(HealthStrings.question_send_active, fhirTask.For.display);

    sendTrans.MakeTransaction = (IDataLayer dl) => {
        return new Queries.CreateQuestionnaireResponseForTask() { TaskId = fhirTask.id, ResponseJson = json, Cacheable = 0 };
    };

    sendTrans.OnSuccess = (ProcessState ps) => {
        log.Info("QuestionnaireResponse sent successfully");
        ps.StatusText = string.Format(HealthStrings.question_send_ok, fhirTask?.For.display);
        // On success the Care module marks the task done; the cast throws if the "Care" module is
        // not a CareController.
        if(fhirTask != null) { ((Careplan.CareController) App.GetModuleController("Care")).SetTaskDone(fhirTask.id); }
    };

    sendTrans.OnError = (ProcessState ps) => {
        log.Warn("Failed sending QuestionnaireResponse", null);
        ps.StatusText = HealthStrings.question_send_error;
    };  

    // Closing the send state removes the modal task view for either value of the flag.
    sendTrans.OnClose = (State s, bool b) => { if(b) { Controller.Gui.RemoveView(MedicalFormController.FORM_TASK); } else { Controller.Gui.RemoveView(MedicalFormController.FORM_TASK); } };

    // The transaction is entered before its progress view is built and shown.
    sendTrans.DoEnter(null);

    // show result
    ProcessVM tv = new ProcessVM(Controller, MedicalFormController.SEND_VIEW, this);
    tv.SetState(sendTrans);
    currentView = tv;
    Controller.Gui.RefreshViewModel();
} 

} // MedicalFormTask

} // ZaldaTia.Question
