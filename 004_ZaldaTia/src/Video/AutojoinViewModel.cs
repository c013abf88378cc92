/*
 * Counts once per second up to Timeout and then joins the video meeting, unless the count is
 * cancelled first. Showing the view resets the count and starts a countdown tied to a fresh
 * CancellationTokenSource. Hiding the view or calling Cancel stops it, so the join is reached only
 * when the loop runs to its end.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using VelriRen.App;
using VelriRen.XF;
using Xamarin.Essentials;

namespace ZaldaTia.Video
{
public class AutojoinViewModel : DralavanViewModel
{
  public int Timeout { get; set; } = 10;
  private int count;
  /// <summary>
  /// Fraction done; for example, 3 ticks of a Timeout of 10 gives 0.3.
  /// </summary>
  public float Progress => (float)count/Timeout;

  private CancellationTokenSource tokenSource;
  private DralavanPage page;

  public AutojoinViewModel(ModuleController mc, string id) : base(mc, id, null) {
  }

  public override void OnViewShown(IViewGUI view)
  {
    page = (DralavanPage)view;
    count = 0;
    tokenSource = new CancellationTokenSource();
    Countdown();
  }

  public override void OnViewHidden()
  {
    if (tokenSource != null) {
      tokenSource.Cancel();
      tokenSource = null;
    };
    page = null;
  }

  private async Task Countdown()
  {
    CancellationTokenSource source = tokenSource;
    try {
      while (count < Timeout) {
        await Task.Delay(1000, source.Token);
        count++;
        MainThread.BeginInvokeOnMainThread(() => page?.Refresh());
      };
      tokenSource = null;
      Controller.Gui.RemoveView("autoJoin");
      ((VideoController)Controller).JoinMeeting();
    }
    catch (TaskCanceledException) {
      // Clears the field only if no newer countdown has replaced this one.
      if (tokenSource == source) tokenSource = null;
    };
  }

  public void Cancel()
  {
    if (tokenSource != null) {
      tokenSource.Cancel();
      tokenSource = null;
    };
    Controller.Gui.RemoveView("autoJoin");
  }
}
}
