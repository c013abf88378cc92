/*
 * Tracks the video meeting's state and room URL for a VideoFrame view, and refreshes that frame
 * whenever the state changes while it is shown. The state starts as Wait and Clear resets it to
 * None. A click joins the meeting only once the state is InProgress.
 */
using VelriRen.App;
using VelriRen.Session;
using VelriRen.XF;

namespace ZaldaTia.Video
{
public class MeetingState : DralavanViewModel
{
  private VideoFrame frame;

  public enum MState
  {
    None, Wait, Error, Requested, Accepted, InProgress
  }

  public MState Current { get; private set; }
  public string RoomUrl { get; set; }

  public string StateString {
    get {
      if (Current == MState.Error) {
        return HealthStrings.video_state_error;
      }
      else if (Current == MState.Wait) {
        return HealthStrings.video_state_wait;
      }
      else if (Current == MState.Requested) {
        return HealthStrings.video_state_requested;
      }
      else if (Current == MState.Accepted) {
        // Accepted uses the in-process text rather than a string of its own.
        return HealthStrings.video_state_process;
      }
      else if (Current == MState.InProgress) {
        return HealthStrings.video_state_active;
      }
      else {
        return HealthStrings.video_state_none;
      }
    }
  }
  
  public MeetingState(ModuleController mc, string id) : base(mc, id, null)
  {
    SetState(MState.Wait);
  }
  
  public void Clear()
  {
    RoomUrl = null;
    SetState(MState.None);
  }

  public override void OnViewShown(IViewGUI view)
  {
    frame = (VideoFrame)view;
    frame.SetViewModel(this);
  }
  public override void OnViewHidden()
  {
    frame = null;
  }

  public void SetState(MState st)
  {
    Current = st;
    // While no frame is shown, the new state is only stored.
    if (frame != null) {
      frame.Refresh();
    };
  }

  public void Clicked()
  {
    if (Current == MState.InProgress) {
      ((VideoController)Controller).JoinMeeting();
    };
  }
}
}
