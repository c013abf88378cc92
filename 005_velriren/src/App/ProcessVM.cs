/*
 * View model for a running process state; it derives its exit mode from the state's status and
 * refreshes the view on each update.
 */
using VelriRen.Util;

namespace VelriRen.App {
  public class ProcessVM : DralavanViewModel {

    public ProcessState State { get; private set; }
    public bool HasDiagnostics { get; set; }

    public ProcessVM(ModuleController mc, string id, DralavanViewModel parent = null) : base(mc, id, parent) {
    }

    /// <summary>
    /// Unhooks the previous state so that its updates stop reaching this model; ps must not be
    /// null.
    /// </summary>
    public void SetState(ProcessState ps) {
      if (State != null) {
        State.OnUpdate = null;
      }

      State = ps;
      // Not BUSY gives CLOSE, busy and cancellable gives CANCEL, otherwise NONE; Update applies
      // the same rule.
      if ((State.Status & ProcessState.BUSY) == 0) {
        ExitMode = ViewExitMode.CLOSE;
      } else if (State.CanCancel()) {
        ExitMode = ViewExitMode.CANCEL;
      } else {
        ExitMode = ViewExitMode.NONE;
      }

      State.OnUpdate = Update;
      View?.Refresh();
    }

    public override void OnViewShown(IViewGUI view) {
      View?.Refresh();
    }

    public override bool OnBackButton() {
      if (AllowBack) {
        Close();
      }
      return false;
    }
    /// <summary>
    /// Closing goes to the process state rather than to the view manager.
    /// </summary>
    public override void Close(bool done = false) {
      State.Close();
    }

    public void Update(ProcessState ps) {
      if ((ps.Status & ProcessState.BUSY) == 0) {
        ExitMode = ViewExitMode.CLOSE;
      } else if (ps.CanCancel()) {
        ExitMode = ViewExitMode.CANCEL;
      } else {
        ExitMode = ViewExitMode.NONE;
      }
      View?.Refresh();
    }

    public void OnDiagButton() {
      App.SendDiagnostics("ProcessViewModel " + ViewId + " diagnostics", true);
    }

  }
}
