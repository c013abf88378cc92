/*
 * Builds a dark green bar with a back button, a title label and a reload button, and sends the
 * button taps through its view model to the responder controller. The model gets the frame in
 * OnViewShown and hands itself over through SetViewModel, so the frame's model reference exists
 * only after that call; hiding the view drops the model's frame reference again.
 */
using System;
using VelriRen;
using VelriRen.App;
using VelriRen.XF;
using Xamarin.Forms;

namespace Responder.Main
{
  public class StatusLineModel : DralavanViewModel
  {
    private StatusLineFrame frame;

    public StatusLineModel(ModuleController mc, string id)
        : base(mc, id, null)
    {
    }

    public override void OnViewShown(IViewGUI view)
    {
      // The shown view must be a StatusLineFrame, or the cast throws; passing this model to it is
      // what lets the button handlers reach the controller.
      frame = (StatusLineFrame)view;
      frame.SetViewModel(this);
    }

    public override void OnViewHidden()
    {
      frame = null;
    }

    public void WebBack()
    {
      ((ResponderController)Controller).WebBack();
    }

    public void WebReload()
    {
      ((ResponderController)Controller).WebReload();
    }

    public void WebDebug()
    {
      ((ResponderController)Controller).DebugWeb();
    }

  }

  public class StatusLineFrame : Frame, IViewGUI
  {
    /// <summary>
    /// No view id is exposed for this frame.
    /// </summary>
    public string ViewId { get { return null; } }

    private StatusLineModel model;
    public StatusLineFrame()
    {
      // Horizontal padding only; the vertical padding is zero.
      Padding = new Thickness(LibStyles.Dims[11], 0);
      CornerRadius = 0;
      BackgroundColor= (Color)Application.Current.Resources["GreenDark"];
      // One auto-height row with three columns: the outer two size to their buttons, and the star
      // column gives the title label all remaining width.
      var grid = new Grid()
      {
        RowDefinitions = 
        {
          new RowDefinition{ Height = new GridLength(0, GridUnitType.Auto) }
        },
        ColumnDefinitions = 
        {
          new ColumnDefinition{ Width= new GridLength(0, GridUnitType.Auto) },
          new ColumnDefinition{ Width= new GridLength(1, GridUnitType.Star) },
          new ColumnDefinition{ Width= new GridLength(0, GridUnitType.Auto) }
        },
        RowSpacing = 0,
        ColumnSpacing = LibStyles.Dims[10],
        HorizontalOptions = LayoutOptions.FillAndExpand
      };
      var back = new ImageButton()
      {
        Source = "arrow_left.png",
        BackgroundColor = new Color(0, 0, 0, 0)

      };
      back.Clicked += (object sender, EventArgs args) =>
      {
        model.WebBack();
      };
      grid.Children.Add(back, 0, 0);
      var label = new Label() { Text = Strings.statusline_title, Style = (Style)Application.Current.Resources["LabelStyle"], TextColor = (Color)Application.Current.Resources["LightTextColor"] };
      grid.Children.Add(label, 1, 0);
      var reload = new ImageButton()
      {
        Source = "reload.png",
        BackgroundColor = new Color(0, 0, 0, 0)
      };
      reload.Clicked += (object sender, EventArgs args) =>
      {
        model.WebReload();
      };
      grid.Children.Add(reload, 2, 0);
      Content = grid;
    }

    public void SetViewModel(DralavanViewModel vm)
    {
      model = (StatusLineModel)vm;
    }

    public void Refresh()
    {
    }
  }
}
