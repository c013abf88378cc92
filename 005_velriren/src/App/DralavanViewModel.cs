/*
 * Base view models that link a module controller to a view. The view manager attaches a view
 * through SetView and detaches it through ViewRemove, and navigation calls go through the attached
 * manager, doing nothing while none is attached. DataViewModel also keeps the view as a typed data
 * listener when it implements IDataView.
 */
using VelriRen.Data;
using VelriRen.Util;

namespace VelriRen.App {
  public class DralavanViewModel : State {

    protected ModuleController Controller { get; }
    protected DralavanApp App => Controller.App;
    protected IViewManager Gui { get; private set; }
    protected IViewGUI View { get; private set; }
    protected internal DralavanViewModel Parent { get; set; }

    /// <summary>
    /// A change is pushed to the attached view manager only when the value actually differs.
    /// </summary>
    private ViewExitMode exitMode = ViewExitMode.BACK;
    public ViewExitMode ExitMode {
      get => exitMode;
      set {
        if (value != exitMode) {
          exitMode = value;
          Gui?.ExitModeChanged(exitMode);
        }
      }
    }

    public virtual string Summary { get; set; }
    public string Color { get; set; }
    public string Icon { get; set; }
    public bool AllowBack { get; set; } = true;

    // For lists.
    public int Count { get; set; } = -1;

    /// <summary>
    /// Passes state id 0 to the base State.
    /// </summary>
    public DralavanViewModel(ModuleController mc, string viewId, DralavanViewModel parent = null) : base(0, viewId) {
      Controller = mc;
      ViewId = viewId;
      Parent = parent;
    }

    public DralavanViewModel(int stateId, ModuleController mc, string viewId) : base(stateId, viewId) {
      Controller = mc;
      ViewId = viewId;
    }

    public virtual DralavanViewModel ResolveViewModel() {
      return this;
    }

    public virtual void OnViewShown(IViewGUI view) {}
    public virtual void OnViewHidden() {}

    /// <summary>
    /// When a close handler is set, it is invoked with done false if back is allowed, and false is
    /// returned either way. Without a handler, the result is AllowBack.
    /// </summary>
    public virtual bool OnBackButton() {
      if (OnClose != null) {
        if (AllowBack) {
          OnClose.Invoke(this, false);
        }
        return false;
      }
      return AllowBack;
    }

    public void RequestView(string viewId, ViewMode mode) {
      Gui?.RequestView(viewId, mode);
    }

    public void ClearStack() {
      Gui?.ClearStack();
    }

    /// <summary>
    /// A close handler takes precedence; otherwise the view with this ViewId is removed.
    /// </summary>
    public virtual void Close(bool done = false) {
      if (OnClose != null) {
        OnClose.Invoke(this, done);
      } else {
        Gui?.RemoveView(ViewId);
      }
    }

    /// <summary>
    /// View and Gui are set before OnViewShown, so overrides can use them.
    /// </summary>
    protected internal virtual void SetView(IViewGUI view, IViewManager vm) {
      View = view;
      Gui = vm;
      OnViewShown(view);
    }

    /// <summary>
    /// Both are cleared before OnViewHidden runs, so overrides there see no view.
    /// </summary>
    protected internal virtual void ViewRemove() {
      View = null;
      Gui = null;
      OnViewHidden();
    }
  }

  public abstract class DataViewModel<T> : DralavanViewModel {

    protected IDataView<T> listener;
    public abstract bool IsActive { get; }

    public DataViewModel(ModuleController mc, string id) : base(mc, id) {
    }

    public DataViewModel(int stateId, ModuleController mc, string viewId) : base(stateId, mc, viewId) {
    }

    public abstract void Refresh();

    /// <summary>
    /// The listener is set before the base call, so it is available inside OnViewShown; a view that
    /// is not an IDataView leaves it unchanged.
    /// </summary>
    protected internal override void SetView(IViewGUI view, IViewManager vm) {
      if (view is IDataView<T> dataView) {
        listener = dataView;
      }
      base.SetView(view, vm);
    }

    protected internal override void ViewRemove() {
      listener = null;
      base.ViewRemove();
    }
  }
}
