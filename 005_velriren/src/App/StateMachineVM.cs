/*
 * View model that delegates display to the view model of its current state, using a shared
 * ProcessVM for process states.
 */
using VelriRen.Data;
using VelriRen.Util;

namespace VelriRen.App {
  public class StateMachineVM : DralavanViewModel {

    protected State currentState;
    public ProcessVM ProcessView { get; set; }

    public StateMachineVM(ModuleController mc, string viewId) : base(mc, viewId) {
    }

    public override DralavanViewModel ResolveViewModel() {
      // currentState must be set before this is called; the chosen model gets this object as its
      // Parent.
      if (ProcessView != null && currentState.ViewId == ProcessView.ViewId) {
        ProcessView.Parent = this;
        return ProcessView;
      }

      if (currentState is DralavanViewModel delegatedState) {
        delegatedState.Parent = this;
        return delegatedState;
      }

      return null;
    }

    public void SetCurrentState(State st) {
      string oldState = currentState == null ? null : currentState.ViewId;
      currentState = st;
      if (ProcessView != null && currentState.ViewId == ProcessView.ViewId) {
        ProcessView.SetState((ProcessState)currentState);
      }

      // Gui.RefreshViewModel is called only when the state's ViewId changes.
      if (currentState.ViewId != oldState) {
        Gui?.RefreshViewModel();
      }
    }
  }
}
