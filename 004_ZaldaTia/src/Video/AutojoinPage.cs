/*
 * Shows a countdown screen before a video meeting is joined automatically: a heading, a large
 * cancel button and a progress bar that fills as AutojoinViewModel counts. The page reads Progress
 * from its view model when the model is attached and again on each Refresh. It hands cancel clicks
 * straight to the model.
 */
using System;
using Xamarin.Forms;
using VelriRen;
using VelriRen.App;
using VelriRen.XF;

namespace ZaldaTia.Video
{
public class AutojoinPage : DralavanPage
{
  private ProgressBar progressBar;

  public AutojoinPage(DralavanViewModel vm) : base(vm)
  {
    Title = HealthStrings.video_autojoin_title;
    var header = new Label {
      Style = (Style)Application.Current.Resources["Heading2Style"],
      Text = HealthStrings.video_autojoin_heading
    };
    var cancel = new Button {
      Style = (Style)Application.Current.Resources["ButtonStyle"],
      FontSize = 40,
      Text = HealthStrings.video_autojoin_cancel,
      VerticalOptions = LayoutOptions.FillAndExpand,
      HorizontalOptions = LayoutOptions.FillAndExpand,
      Margin = new Thickness(0, LibStyles.Dims[12])
    };
    // The page assumes its view model is an AutojoinViewModel; any other type throws
    // InvalidCastException here, in SetViewModel and in Refresh.
    cancel.Clicked += (object sender, EventArgs args) => {
      ((AutojoinViewModel)ViewModel).Cancel();
    };
    var button = new StackLayout {
      Children = { header, cancel },
      VerticalOptions = LayoutOptions.FillAndExpand
    };
    progressBar = new ProgressBar {
      ProgressColor = Color.Green, HorizontalOptions = LayoutOptions.FillAndExpand,
      VerticalOptions = LayoutOptions.End
    };

    var layout = new StackLayout {
      Children = { button, progressBar },
      BackgroundColor = (Color)Application.Current.Resources["BackgroundColor"],
      VerticalOptions = LayoutOptions.FillAndExpand,
      Margin = new Thickness(LibStyles.Dims[15], LibStyles.Dims[15])
    };
    Content = layout;
    // This must come after progressBar is created, because the SetViewModel override writes to it.
    SetViewModel(vm);
  }

  public override void SetViewModel(DralavanViewModel vm)
  {
    base.SetViewModel(vm);
    progressBar.Progress = ((AutojoinViewModel)ViewModel).Progress;
  }

  public override void Refresh()
  {
    progressBar.Progress = ((AutojoinViewModel)ViewModel).Progress;
  }
}
}
