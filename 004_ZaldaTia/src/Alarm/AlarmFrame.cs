/*
 * Builds the alarm button as a clickable frame with an icon, a title and a status line, and binds
 * it to an AlarmState. A click calls the model's Clicked method, and Refresh copies the model's
 * StateString into the status label.
 */
using VelriRen;
using VelriRen.App;
using VelriRen.Session;
using VelriRen.XF.Views;
using Xamarin.Forms;

namespace ZaldaTia.Alarm
{
	public class AlarmFrame : ClickableFrame, IViewGUI
	{
		AlarmState viewModel;

		Label title, status;

		public AlarmFrame()
		{
			ClickTime = 2000;
			Image icon = new Image();
			icon.Source = "ic_alarm_light.png";
			title = new Label();
			title.Text = HealthStrings.alarm_alarm_button;
			title.FontSize = LibStyles.Dims[FontSizes.SMALL];
			title.Margin = new Thickness(LibStyles.Dims[Dimens.BUTTON_TEXT_MARGIN], 0, 0, 0);
			StackLayout ic = new StackLayout();
			ic.Children.Add(icon);
			ic.Children.Add(title);
			ic.Orientation = StackOrientation.Horizontal;
			ic.HorizontalOptions = LayoutOptions.FillAndExpand; 

			status = new Label();
			status.FontSize = LibStyles.Dims[FontSizes.MEDIUM];
			status.HorizontalOptions = LayoutOptions.Center;
			status.VerticalOptions = LayoutOptions.CenterAndExpand;
			StackLayout main = new StackLayout();
			main.Children.Add(ic);
			main.Children.Add(status);
			Content = main;
		}

		//-----------------------------------------------
		// IViewGUI interface
		//-----------------------------------------------

		public string ViewId { get { return null; } }

		public void SetViewModel(DralavanViewModel vm)
		{
			// The click handler is added only for the first model. Because it reads the viewModel
			// field at click time, later SetViewModel calls retarget the click without stacking
			// extra handlers.
			bool firstModel = viewModel == null;
			viewModel = (AlarmState)vm;
			if (firstModel) OnClick += (sender) => { viewModel.Clicked(); };
			Refresh();
		}

		public void Refresh()
		{
			// Needs a model set through SetViewModel first, since viewModel starts out null.
			status.Text = viewModel.StateString;
		}

	}
}
