/*
 * Changes the "authored" timestamp of the task's form data and forwards the done page's commands
 * to MedicalFormTask. Both update methods combine the new part with the stored remainder. A moment
 * in the future shows an alert and returns the old value for the page to restore; otherwise the
 * new value is written inside a data transaction and null is returned.
 */
using System;

using VelriRen;
using VelriRen.App;
using VelriRen.Data;

namespace ZaldaTia.Question {

public class QuestDoneVM : DralavanViewModel {

    private MedicalFormTask task;

    public string? FormTitle => task.FormTitle;
    public DateTimeOffset? FormAuthored => task.GetFormAuthored();

    public QuestDoneVM(ModuleController mc, string id, MedicalFormTask t) : base(mc, id, t) {
        task = t;
    }

    public override void OnViewShown(IViewGUI view) {
        view.Refresh();
    }

    /// <summary>
    /// Keeps the stored time of day and offset and replaces only the date; for example, a stored
    /// 14:30 at +02:00 becomes 14:30 at +02:00 on the picked day.
    /// </summary>
    public DateTimeOffset? UpdateResponseDate(DateTime newDate) {
        IDataHandle? data = task.GetFormData();
        DateTimeOffset authored = DateTimeOffset.Parse(data!.GetString("authored"));

        DateTimeOffset authDate = new DateTimeOffset(newDate.Year, newDate.Month, newDate.Day, authored.Hour, 
                                authored.Minute, authored.Second, authored.Offset);
        
        if(authDate > DateTimeOffset.Now) {
            Controller.Log.Debug ("DateTime " + authDate.ToString() + " is after current " + DateTimeOffset.Now.ToString());
            Gui?.ShowAlert(LibStrings.common_form_invalid, LibStrings.common_form_onlypast, LibStrings.common_button_ok);
            return authored;
        }

        data.StartTransaction(null, null);
        // Writes milliseconds and the offset, for example 14:30:00.000+02:00 after the date and a
        // 'T'.
        data!.SetValue("authored", authDate.ToString("yyyy-MM-dd'T'HH':'mm':'ss.fffzzz"));
        data.CommitTransaction();
        return null;
    }

    public DateTimeOffset? UpdateResponseTime(TimeSpan newTime) {
        IDataHandle? data = task.GetFormData();
        DateTimeOffset authored = DateTimeOffset.Parse(data!.GetString("authored"));
        // The stored value is first shifted to the device's current offset, so the kept date is
        // the local date and a rejection returns it in local time.
        authored = authored.ToOffset(DateTimeOffset.Now.Offset);

        // The picked hours, minutes and seconds are combined with that local date in the current
        // offset.
        DateTimeOffset authDate = new DateTimeOffset(authored.Year, authored.Month, 
                                authored.Day, newTime.Hours, newTime.Minutes, newTime.Seconds, DateTimeOffset.Now.Offset);
        
        if(authDate > DateTimeOffset.Now) {
            Controller.Log.Debug ("DateTime " + authDate.ToString() + " is after current " + DateTimeOffset.Now.ToString());
            Gui?.ShowAlert(LibStrings.common_form_invalid, LibStrings.common_form_onlypast, LibStrings.common_button_ok);
            return authored;
        }

        data.StartTransaction(null, null);
        data!.SetValue("authored", authDate.ToString("yyyy-MM-dd'T'HH':'mm':'ss.fffzzz"));
        data.CommitTransaction();
        return null;
    }

    // Commands

    public override void Close(bool done = false) {
        task.Close(done);
    }

    public void ReturnToForm() {
        task.ReturnToForm();
    }

    public void ShowSummary() {
        task.ShowSummary();
    }

    public void ResponseDone() {
        task.SendResponse();
    }

} // QuestDoneVM

} // namespace ZaldaTia.Question
