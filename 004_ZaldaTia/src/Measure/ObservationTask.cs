/*
 * A view model that drives manual entry of an observation for a FHIR task, then sends the result
 * and shows its progress. ResolveViewModel lazily creates a form view model from the task's
 * observation template. The form calls back through IFormListener: finishing the form sends the
 * observation, and cancelling goes through Close, which may ask the user to confirm. Sending
 * starts a transaction, marks the task done on success, and swaps currentView to a progress view.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using VelriRen;
using VelriRen.Util;
using VelriRen.App;
using VelriRen.Data;
using VelriRen.Session;

using ZaldaTia.Queries;
using ZaldaTia.Careplan;

using PeldeVan.Fhir.Data;
using VelriRen.UI.Model;
using VelriRen.UI;

// Enter Observation via GUI forms

namespace ZaldaTia.Measure
{
    public class ObservationTask : DralavanViewModel, IFormListener
    {
        /// <summary>
        /// This field is created by ManualInput and read again in CloseForm, so the form must come
        /// from ManualInput before it can be finished.
        /// </summary>
        protected FhirObsModel data;

        public ObservationTask(ModuleController mc, string id, PeldeVan.Fhir.Data.Task task) : base(mc, id, null)
        {
            fhirTask = task;
        }

        public ObservationTask(ModuleController mc, string id, FhirObservation obs) : base(mc, id, null)
        {
        }

        protected PeldeVan.Fhir.Data.Task fhirTask;
        protected DralavanViewModel currentView;

        /// <summary>
        /// The child view is built only once; later calls return the cached view, which SendResult
        /// replaces with the progress view.
        /// </summary>
        public override DralavanViewModel ResolveViewModel()
        {
            if (currentView == null)
            {
                currentView = MeasurementView(fhirTask?.observation);
                currentView.ExitMode = ViewExitMode.ViewClosed;
            }
            Controller.Log.Debug("ObservationTask ResolveViewModel to $", currentView.ViewId);
            return currentView;
        }

        protected virtual DralavanViewModel MeasurementView(ObservationTemplate obs)
        {
            return ManualInput(obs);
        }

        protected DralavanViewModel ManualInput(ObservationTemplate obs)
        {
            data = new FhirObsModel(Controller.Log, obs);

            // A past restriction period stamps the observation with the period end; for example,
            // an end on day 40 of this year when today is day 45, or any day of an earlier year,
            // sets the timestamp, while an end today or later leaves it unchanged.
            if (fhirTask?.restriction?.period != null)
            {
                var pc = fhirTask.restriction.period;
                if (pc.end.Year < DateTimeOffset.Now.Year)
                {
                    data.SetTimestamp(pc.end);
                }
                else
                {
                    if (pc.end.Year == DateTimeOffset.Now.Year)
                    {
                        if (pc.end.DayOfYear < DateTimeOffset.Now.DayOfYear)
                        {
                            data.SetTimestamp(pc.end);
                        }
                    }
                }
            }

            // This task object is passed as the form's listener, so form events and closing come
            // back to OnFormEvent and CloseForm.
            FormViewModel fvm = new FormViewModel(Controller, "bleDataEntry", this);
            fvm.Name = HealthStrings.measure_manual_title;
            fvm.SetForm(data.GetForm());
            return fvm;
        }

        public void ShowUserPrompt(string title, string msg)
        {
            App.GetViewManager().ShowAlert(title, msg, LibStrings.common_button_ok);
        }

        /// <summary>
        /// Messages addressed to this module go straight to its controller; all others go through
        /// the app-wide dispatch.
        /// </summary>
        public void OnFormEvent(string formId, DataMessage message)
        {
            if (message.Address == Controller.ModuleId)
            {
                Controller.OnMessage(message);
                return;
            }
            App.SendMessage(message);
        }

        /// <summary>
        /// Finishing sends the collected observation without calling Close; any other close goes
        /// through Close(false), which may ask for confirmation.
        /// </summary>
        public void CloseForm(string formId, bool finished)
        {
            if (finished)
            {
                SendObservation(data.GetObservation());
                return;
            }
            Close();
        }

        /// <summary>
        /// The yes/no prompt is shown only when a task exists and the close is not marked done;
        /// otherwise the view is removed at once and OnClose receives the done flag.
        /// </summary>
        public override async void Close(bool done = false)
        {
            bool dismiss = true;
            if (!done && fhirTask != null)
            {
                dismiss = await Controller.Gui.ShowPromptYesNo(HealthStrings.measure_cancel_title, HealthStrings.measure_cancel_prompt);
            }
            if (dismiss)
            {
                Controller.Gui.RemoveView(ViewId);
                if (OnClose != null)
                {
                    OnClose.Invoke(this, done);
                }
            }
        }

        protected virtual void SendObservation(FhirObservation obs, MeasurementDeviceInput dev = null)
        {
            SendResult((ObservationTemplate)obs, dev);
        }

        protected void SendResult(ObservationTemplate obs, MeasurementDeviceInput dev = null)
        {
            // The outgoing observation points back to its template through instantiates and has
            // its own id and manual fields cleared before it is sent.
            FhirReference fref = new FhirReference
            {
                reference = "Observation/" + obs.id
            };
            obs.instantiates = new List<FhirReference>();
            obs.instantiates.Add(fref);
            obs.id = null;

            obs.manual = null;

            TransactionState td = new TransactionState(0, "send", Controller);
            td.Status = ProcessStatus.Wait;
            td.StatusText = HealthStrings.measure_status_sending;
            // The transaction type depends on whether device input was given: none sends a manual
            // observation for the task, otherwise a device measurement; neither is cached.
            td.MakeTransaction = (IDataLayer dl) =>
            {
                if (dev == null)
                {
                    return new ManualObservationForTask
                    {
                        TaskId = fhirTask.id,
                        Observation = obs,
                        Cacheable = Transaction.CACHE_NEVER
                    };
                }
                return new AppDeviceMeasurement
                {
                    TaskId = fhirTask.id,
                    Observation = obs,
                    Device = dev,
                    Cacheable = Transaction.CACHE_NEVER
                };
            };
            // On success the "Care" module controller marks the task done by its id.
            td.OnSuccess = (ProcessState ps) =>
            {
                ps.StatusText = HealthStrings.measure_status_ok;
                if (fhirTask != null)
                {
                    CareController cc = (CareController)App.GetModuleController("Care");
                    cc.SetTaskDone(fhirTask.id);
                }
            };
            td.OnError = (ProcessState ps) =>
            {
                ps.StatusText = HealthStrings.measure_status_error;
            };
            // The "obsTask" view is removed whether or not the process finished.
            td.OnClose = (State s, bool d) =>
            {
                if (d)
                {
                    Controller.Gui.RemoveView("obsTask");
                } else
                {
                    Controller.Gui.RemoveView("obsTask");
                }
            };
            td.Run();
            // The progress view replaces currentView, and RefreshViewModel makes the GUI resolve
            // it through ResolveViewModel, which now returns this process view instead of the
            // form.
            ProcessVM pvm = new ProcessVM(Controller, "bleSend", this);
            pvm.SetState(td);
            currentView = pvm;
            Controller.Gui.RefreshViewModel();
        }
    }
}
