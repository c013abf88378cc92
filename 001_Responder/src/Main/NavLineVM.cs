/*
 * Stores the latest view id, view mode and exit mode reported through the navigation callbacks,
 * and passes them to the NavLineFrame through SetContent. While the frame is hidden, frame is
 * null, so updates are only stored; OnViewShown(IViewGUI) then replays them when the frame
 * appears.
 */
using VelriRen.App;

namespace Responder.Main;

public class NavLineVM : DralavanViewModel, IViewNav
{
    private NavLineFrame frame;

    private string viewId;
    private ViewMode viewMode;
    private ViewExitMode exitMode;

    public NavLineVM(ModuleController mc, string id): base (mc, id, null) {}

    // Called when a view has been shown
    public void OnViewShown(string viewId, string title, ViewMode mode, ViewExitMode exitMode)
    {
        this.viewId = viewId;
        this.viewMode = mode;
        this.exitMode = exitMode;
        frame?.SetContent(viewMode, exitMode, viewId);
    }

    // Called when the exit mode has changed
    public void OnExitMode (ViewExitMode exitMode)
    {
        this.exitMode = exitMode;
        // Keeps the stored view mode and id, so only the exit-side layout can change.
        frame?.SetContent(viewMode, exitMode, viewId);
    }

    // Called when the back state has changed (ignored)
    public void OnBackState (bool canBack) {}

    public override void OnViewShown(IViewGUI view)
    {
        frame = (NavLineFrame) view;
        frame.SetContent(viewMode, exitMode, viewId);
    }

    public override void OnViewHidden()
    {
        frame = null;
    }

    public void ToSettings ()
    {
        // Settings opens the view with id "statusView" in Full mode.
        Gui?.RequestView("statusView", ViewMode.Full);
    }

    public void NavBack ()
    {
        Controller.Gui.NavigateBack();
    }

    public void NavClose ()
    {
        // Close goes back through the same call as Back.
        Controller.Gui.NavigateBack();
    }
}
