/*
 * Shows a list of services to pick from, with Cancel and Connect buttons below it. The view model
 * supplies the list through OnViewData and preselects its current SelectedService. Connect hands
 * the highlighted item back to ServicesVM.SelectService, and Cancel closes the view model without
 * a choice.
 */
using System;
using System.Collections.Generic;
using VelriRen;
using VelriRen.App;
using VelriRen.XF;
using Xamarin.Forms;

namespace ZaldaTia.Session {
    public class ServicesPage : DralavanPage, IDataView<IList<Service>>, IViewGUI
    {
		private ServicesVM model;
		private ListView listView;
		private Button buttonCancel;
		private Button buttonOk;

        public ServicesPage(DralavanViewModel vm) : base(vm) {
			model = (ServicesVM)vm;

			Label header = new Label
			{
				Style = (Style)Application.Current.Resources["Heading2Style"],
				Text = HealthStrings.session_service_select,
				HorizontalOptions = LayoutOptions.Center,
				Margin = new Thickness(0, LibStyles.Dims[13])
			};
			Label subHeader = new Label
			{
				Style = (Style)Application.Current.Resources["LargeTextStyle"],
				Text = HealthStrings.session_service_instr,
				HorizontalOptions = LayoutOptions.Center,
				Margin = new Thickness(0, LibStyles.Dims[12])
			};
			listView = new ListView {
				ItemTemplate = new DataTemplate(typeof(TextCell)),
				BackgroundColor = Color.Transparent,
				VerticalOptions = LayoutOptions.FillAndExpand
			};
			// Each row shows the item's Name property in the theme's primary text colour.
			listView.ItemTemplate.SetBinding(TextCell.TextProperty, "Name");
			listView.ItemTemplate.SetValue(TextCell.TextColorProperty, (Color)Application.Current.Resources["PriTextColor"]);
			listView.ItemTapped += OnItemClicked;
			buttonCancel = new Button { Text = LibStrings.common_button_cancel, Style = (Style)Application.Current.Resources["ButtonStyle"] };
			// Close(false) ends the view without a selection; ServicesVM.SelectService also calls
			// Close(false) when the same service is picked again.
			buttonCancel.Clicked += (o, e) => model.Close(false);
			buttonOk = new Button { Text = HealthStrings.session_deploy_connect, Style = (Style)Application.Current.Resources["ButtonStyle"] };
			buttonOk.Clicked += OnButtonClicked;
			Grid buttonsGrid = new Grid {
				RowDefinitions = { new RowDefinition { Height = new GridLength(0, GridUnitType.Auto) } },
				ColumnDefinitions = { new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
					new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) } },
				RowSpacing = LibStyles.Dims[10],
				ColumnSpacing = LibStyles.Dims[10],
				VerticalOptions = LayoutOptions.End,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Margin = new Thickness(0, LibStyles.Dims[10], 0, LibStyles.Dims[11])
			};
			buttonsGrid.Children.Add(buttonCancel, 0, 0);
			buttonsGrid.Children.Add(buttonOk, 1, 0);
			BackgroundColor = (Color)Application.Current.Resources["BackgroundColor"];
            Content = new StackLayout
            {
				Children = { header, subHeader, listView, buttonsGrid },
				Margin = new Thickness(LibStyles.Dims[15], LibStyles.Dims[11])
			};
        }

        /// <summary>
        /// With a previous selection, that row is highlighted and both buttons are enabled. With
        /// none, both are disabled, so the user must tap a row before Connect can be used.
        /// </summary>
        public void OnViewData(IList<Service> data) {
			listView.ItemsSource = data;
			Service sel = model.SelectedService;
			if (sel != null) {
				listView.SelectedItem = sel;
				buttonOk.IsEnabled = true;
				buttonCancel.IsEnabled = true;
			} else {
				buttonOk.IsEnabled = false;
				buttonCancel.IsEnabled = false;
			}
        }
        public void OnViewStatus(int status, bool active) { }
		/// <summary>
		/// Only Connect is enabled here; Cancel keeps whatever state OnViewData gave it.
		/// </summary>
		public void OnItemClicked(object sender, ItemTappedEventArgs e) {
			buttonOk.IsEnabled = true;
		}
		/// <summary>
		/// Passes the highlighted row to the view model, which closes with true for a new service
		/// or false for the one already selected. Nothing happens if no row is selected.
		/// </summary>
		public void OnButtonClicked(object sender, EventArgs e) {
			Service ser = (Service)listView.SelectedItem;
			if (ser != null) model.SelectService(ser);
		}
	}
}
