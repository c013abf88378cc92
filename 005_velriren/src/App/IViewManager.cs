/*
 * Navigation types and contracts: view modes and exit modes with alias names, view definitions,
 * and the interfaces linking view models, views and the view manager. The manager is itself an app
 * service, and view models reach it through Gui after SetView.
 */
using System;
using System.Threading.Tasks;
using VelriRen.Data;
using VelriRen.Data.Node;
using VelriRen.Log;
using VelriRen.Util;
using Xamarin.Forms;

namespace VelriRen.App {
  /// <summary>
  /// Many names share one value, so Modal, Push and Sheet, for example, all compare equal to
  /// STACK_STACK.
  /// </summary>
  public enum ViewMode {
    SINGLE, STACK_START, STACK_STACK, STACK_TRANS,
    MAIN, Overlay, Full,
    // Names of other generations: a new stack's root (the state views and the workbench), views pushed on top
    WORKBENCH = STACK_START, Default = STACK_START, Top = Overlay, PARENT = Overlay, MODAL_OVERLAY = Overlay,
    Modal = STACK_STACK, MODAL = STACK_STACK, Model = STACK_STACK, Push = STACK_STACK, Sheet = STACK_STACK, VIEW = STACK_STACK
  }

  /// <summary>
  /// Aliases share values: Keep equals NONE, and NextPage and FALLBACK equal BACK.
  /// </summary>
  public enum ViewExitMode {
    NONE, BACK, CLOSE, CANCEL,
    STACK = BACK, None = NONE, Back = BACK, Close = CLOSE, Keep = NONE, FALLBACK = BACK, NextPage = BACK, ViewClosed = CLOSE
  }

  public class ViewDef {

    public string ViewId { get; }
    public Type ViewClass { get; }
    public string Title { get; }

    /// <summary>
    /// The class and title are optional and stay null when omitted.
    /// </summary>
    public ViewDef(string id, Type vt = null, string title = null) {
      ViewId = id;
      ViewClass = vt;
      Title = title;
    }
  }

  public interface IViewNav {
    void OnViewShown(string viewId, string title, ViewMode mode, ViewExitMode exitMode);
    void OnExitMode(ViewExitMode exitMode);
    void OnBackState(bool canBack);
  }

  public interface IViewGUI {
    string ViewId { get; }
    void Refresh();
    void SetViewModel(DralavanViewModel vm);
  }

  /// <summary>
  /// Views implementing this receive data and status from a DataViewModel, which keeps them as its
  /// listener.
  /// </summary>
  public interface IDataView<T> : IViewGUI {
    void OnViewData(T data);
    void OnViewStatus(int status, bool active);
  }

  public interface IViewManager : IAppService {
    bool HasGUI { get; }
    string CurrentViewId { get; }
    void SetNavListener(IViewNav listener);

    void ExitModeChanged(ViewExitMode vem);
    void RequestView(DralavanViewModel viewModel, ViewMode mode);
    void RequestView(string viewId, ViewMode mode);
    void ReplaceView(DralavanViewModel viewModel, string oldViewId=null);
    void RefreshViewModel();
    void RemoveView();
    void RemoveView(string viewId);
    void ClearStack();
    void NavigateBack();

    void ShowAlert(string title, string message, string cancel);
    Task ShowAlertAsync(string title, string message, string cancel);
    Task<bool> ShowPromptYesNo(string title, string message);

    Task<int> ShowDialog(DialogDef dialog);
  }
}
