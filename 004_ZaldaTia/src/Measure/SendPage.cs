/*
 * Shows the progress of a send process: a status message, a spinner and an exit button, plus a
 * result image once the process is no longer busy. CreateContent places the views in a
 * RelativeLayout anchored on the exit button. The status message sits above the button, and the
 * spinner and image sit above the message. Refresh reads the process state's bit flags to pick the
 * image.
 */
using System;
using VelriRen.App;

using Xamarin.Forms;

namespace ZaldaTia.Measure
{
  public class SendPage : VelriRen.Session.WaitPage
  {
    Image image;

    public SendPage(DralavanViewModel vm) : base(vm) { }

    protected override View CreateContent()
    {
      BackgroundColor = (Color) Xamarin.Forms.Application.Current.Resources["BackgroundColor"];

      RelativeLayout waitLayout = new RelativeLayout();
      waitLayout.VerticalOptions = LayoutOptions.FillAndExpand;
      waitLayout.HorizontalOptions = LayoutOptions.FillAndExpand;

      exitButton = new Button()
      {
        Style = (Style) Xamarin.Forms.Application.Current.Resources["NegativeButtonStyle"],
        WidthRequest = VelriRen.LibStyles.Dims[16],
        IsVisible = false
      };
      // Closes the view model with false.
      exitButton.Clicked += (object sender, EventArgs args) => ViewModel.Close(false);

      // Centres the button horizontally, using its requested width, and places its top at two
      // thirds of the page height.
      waitLayout.Children.Add(exitButton,
        Constraint.RelativeToParent((parent) => (parent.Width - VelriRen.LibStyles.Dims[16]) * 0.5),
        Constraint.RelativeToParent((parent) => parent.Height * 0.66));

      statusMes = new Label()
      {
        Style = (Style)Xamarin.Forms.Application.Current.Resources["Heading3Style"],
        HorizontalTextAlignment = TextAlignment.Center,
        Padding = new Thickness(VelriRen.LibStyles.Dims[15], 0)
      };

      // Spans the full width, and its Y is computed from the button's Y minus a fixed gap. Moving
      // the button therefore moves the message with it.
      waitLayout.Children.Add(statusMes, Constraint.Constant(0), Constraint.RelativeToView(exitButton,
        (parent, sibling) => sibling.Y - 5 * VelriRen.LibStyles.Dims[2] - VelriRen.LibStyles.Dims[14]),
        Constraint.RelativeToParent((parent) => parent.Width));

      actInd = new ActivityIndicator()
      {
        Style = (Style) Xamarin.Forms.Application.Current.Resources["ActIndStyle"],
        HorizontalOptions = LayoutOptions.Center
      };

      // The spinner and the image are anchored to the same spot above the message. Refresh hides
      // the image while busy, so the two are meant to alternate.
      waitLayout.Children.Add(actInd, Constraint.RelativeToParent((parent) => (parent.Width - actInd.WidthRequest) * 0.5),
        Constraint.RelativeToView(statusMes, (parent, sibling) => sibling.Y - actInd.HeightRequest - VelriRen.LibStyles.Dims[14]));

      image = new Image()
      {
        HorizontalOptions = LayoutOptions.Center,
        HeightRequest = VelriRen.LibStyles.Dims[21],
        WidthRequest = VelriRen.LibStyles.Dims[21],
        IsVisible = false
      };

      // Horizontally centred by subtracting the image's fixed width from the parent width and
      // halving the rest.
      waitLayout.Children.Add(image, Constraint.RelativeToParent((parent) => (parent.Width - VelriRen.LibStyles.Dims[21]) * 0.5),
        Constraint.RelativeToView(statusMes, (parent, sibling) => sibling.Y - VelriRen.LibStyles.Dims[21] - VelriRen.LibStyles.Dims[14]));


      return waitLayout;
    }

    public override void Refresh()
    {
      // Nothing updates until the process view model and its state exist.
      if (processVM == null || processVM.State == null)
        return;

      base.Refresh();

      int status = processVM.State.Status;
      // Status is a bit set. With BUSY clear, the ERROR bit picks the error image over the OK
      // image. For example, a status with only ERROR set shows the error image.
      if ((status & VelriRen.Util.ProcessState.BUSY) == 0)
      {
        if ((status & VelriRen.Util.ProcessState.ERROR) == 0)
          image.Source = "status_big_ok.png";
        else
          image.Source = "status_big_error.png";

        image.IsVisible = true;
      }
      else
        image.IsVisible = false;
    }
  }
}
