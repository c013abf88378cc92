/*
 * Page where the user types a service code; the text goes to the ServicesVM's SelectService when
 * the entry is completed or OK is pressed. Cancel closes through model.Close(false) and is shown
 * only once the model holds a selected service, and OK is enabled only while the view data is
 * non-null. A separate button at the bottom hands off to deployment selection.
 */
using System;
using System.Collections.Generic;
using Xamarin.Essentials;
using Xamarin.Forms;
using VelriRen;
using VelriRen.App;
using VelriRen.Session;
using VelriRen.Data;
using VelriRen.Util;
using VelriRen.XF;
using VelriRen.XF.Views;

namespace ZaldaTia.Session
{
    public class ServiceCodePage : TopBarPage, IDataView<IList<Service>>, IViewGUI
    {
		private ServicesVM model;
		private Button buttonCancel, buttonOk, buttonDepl;
		private Entry input;


		public ServiceCodePage(DralavanViewModel vm) : base(vm)
		{
			// The cast throws unless the given view model is a ServicesVM.
			model = (ServicesVM)vm;

			Label label1 = new Label() { Text = HealthStrings.session_service_select };
			label1.Style = (Style)Application.Current.Resources["Heading3Style"];
			label1.Margin = new Thickness(0, LibStyles.Dims[11], 0, LibStyles.Dims[10]);

			Label label2 = new Label();
			label2.Style = (Style)Application.Current.Resources["BodyTextStyle"];
			label2.Text = HealthStrings.session_service_instr;
			label2.Margin = new Thickness(0, 0, 0, LibStyles.Dims[13]);

			Label label3 = new Label();
			label3.Style = (Style)Application.Current.Resources["InputLabelStyle"];
			label3.Text = HealthStrings.session_service_inplabel;

			this.input = new DralavanEntry();
			this.input.Style = (Style)Application.Current.Resources["InputStyle"];
			input.HorizontalOptions = LayoutOptions.FillAndExpand;
			// Pressing return in the entry submits the same way as the OK button.
			input.Completed += OnDone;

			// One auto-height row split into two equal columns: Cancel on the left, OK on the
			// right.
			Grid grid = new Grid();
			grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0, GridUnitType.Auto) });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
			grid.ColumnSpacing = LibStyles.Dims[12];
			grid.HorizontalOptions = LayoutOptions.FillAndExpand;
			grid.Margin = new Thickness(0, LibStyles.Dims[11], 0, LibStyles.Dims[14]);

			this.buttonCancel = new Button();
			buttonCancel.Style = (Style)Application.Current.Resources["NegativeButtonStyle"];
			buttonCancel.Text = LibStrings.common_button_cancel;
			// Stays hidden until OnViewData finds a selected service.
			buttonCancel.IsVisible = false;
			buttonCancel.Clicked += (object o, EventArgs e) => { model.Close(false); };
			grid.Children.Add(buttonCancel, 0, 0);

			this.buttonOk = new Button();
			buttonOk.Style = (Style)Application.Current.Resources["AffirmativeButtonStyle"];
			buttonOk.Text = LibStrings.common_button_ok;
			buttonOk.Clicked += OnDone;
			grid.Children.Add(buttonOk, 1, 0);


			StackLayout box = new StackLayout();
			box.Children.Add(label1);
			box.Children.Add(label2);
			box.Children.Add(label3);
			box.Children.Add(input);
			box.Children.Add(grid);
			box.VerticalOptions = LayoutOptions.FillAndExpand;
			box.Margin = new Thickness(LibStyles.Dims[15], 0);

			AddChildView(box);

			// Deployment selection as text button on bottom (always there)
			this.buttonDepl = new Button();
			buttonDepl.Style = (Style)Application.Current.Resources["ButtonStyle"];
			buttonDepl.Text = HealthStrings.session_deploy_select;
			buttonDepl.HorizontalOptions = LayoutOptions.Center;
			buttonDepl.WidthRequest = LibStyles.Dims[16];
			buttonDepl.VerticalOptions = LayoutOptions.End;
			buttonDepl.Margin = new Thickness(0, 0, 0, LibStyles.Dims[14]);
			buttonDepl.Clicked += (object o, EventArgs e) => { model.OnDeploymentButton(); };
			// Added as its own child view after the box rather than inside it.
			AddChildView(buttonDepl);
		}


		public void OnViewData(IList<Service> data)
		{
			// Called with the current service list; Cancel appears once the model has a
			// SelectedService.
			this.buttonCancel.IsVisible = model.SelectedService != null;
			// A null list disables OK.
			this.buttonOk.IsEnabled = data != null;
		}


		/// <summary>
		/// Status changes have no effect on this page.
		/// </summary>
		public void OnViewStatus(int status, bool active)
		{
		}


		public void OnDone(object sender, EventArgs e)
		{
			// The entry text is passed as typed; any checking is left to the model.
			this.model.SelectService(input.Text);
		}
	}
}
