/*
 * Builds the form for requesting a video meeting. It has a heading, a two-column grid with a date
 * picker and a time picker, a custom-time label and entry, a subject editor and a send button.
 * Each input binds by property name to the RequestVM it is given, so the typed values live in that
 * view model and not in the page. The custom-time pair appears only while IsCustomTime is true.
 * Send only calls the view model's MakeRequest; the page never reads its controls back.
 */
using System;
using VelriRen.XF;
using VelriRen.App;
using Xamarin.Forms;
using VelriRen.XF.Views;
using VelriRen.XF.Adapters;
using VelriRen;

using XF = Xamarin.Forms;

namespace ZaldaTia.Video {
    public class RequestPage : TopBarPage {
        private RequestVM viewModel;
        private DralavanDatePicker datePicker;
        private DralavanPicker timePicker;
        private Label custLabel;
        private DralavanEntry custInput;
        private DralavanEditor subject;
        public RequestPage (DralavanViewModel vm) : base(vm) {
            // The cast throws InvalidCastException for any other view model type, and every
            // binding below relies on RequestVM members.
            viewModel = (RequestVM) vm;

            Label title = new XF.Label {
                Style = (Style) XF.Application.Current.Resources["Heading3Style"],
                Text = HealthStrings.video_request_header,
                Margin = new Thickness(0, LibStyles.Dims[11], 0, 0),
            };
            
            Label heading = new XF.Label {
                Style = (Style) XF.Application.Current.Resources["BodyTextStyle"],
                Text = HealthStrings.video_request_instr,
                Margin = new Thickness(0, 0, 0, LibStyles.Dims[12]),
            };

            // Two equal star columns and two auto-height rows. Row 0 holds the captions and row 1
            // the pickers, so date is on the left and time on the right.
            Grid pickGrid = new XF.Grid {
                ColumnDefinitions = {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                },
                RowDefinitions = {
                    new  RowDefinition { Height = new GridLength(0, GridUnitType.Auto) },
                    new  RowDefinition { Height = new GridLength(0, GridUnitType.Auto) },
                },
                ColumnSpacing = LibStyles.Dims[11],
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 0, 0, LibStyles.Dims[11]),
            };

            Label dpTitle = new XF.Label {
                Style = (Style) XF.Application.Current.Resources["InputLabelStyle"],
                Text = HealthStrings.video_request_date};
            pickGrid.Children.Add(dpTitle, 0, 0);

            Label timeTitle = new XF.Label {
                Style = (Style) XF.Application.Current.Resources["InputLabelStyle"],
                Text = HealthStrings.video_request_time,
            };
            pickGrid.Children.Add(timeTitle, 1, 0);

            // MinimumDate is taken from the clock once, when the page is built, so earlier days
            // can't be picked.
            datePicker = new DralavanDatePicker {
                Style = (Style) XF.Application.Current.Resources["DatePickerStyle"],
                Image = "view_date",
                MinimumDate = DateTime.Now,
                BindingContext = viewModel,
            };
            // Binding paths are plain strings checked at run time. A renamed view model property
            // breaks the binding with no compile error.
            datePicker.SetBinding(DatePicker.DateProperty, "DateInput");
            pickGrid.Children.Add(datePicker, 0,1);

            // ItemsSource is read once here. TimeIndex is an index into this same TimeOptions
            // list, so the two must stay aligned.
            timePicker = new DralavanPicker {
                Style = (Style) XF.Application.Current.Resources["PickerStyle"],
                Image = "view_picker",
                ItemsSource = viewModel.TimeOptions,
                BindingContext = viewModel,
            };
            timePicker.SetBinding(Picker.SelectedIndexProperty, "TimeIndex");
            pickGrid.Children.Add(timePicker, 1,1);

            custLabel = new XF.Label {
                Style = (Style) XF.Application.Current.Resources["InputLabelStyle"],
                Text = HealthStrings.video_request_timecust,
                BindingContext = viewModel,
            };
            // The label and the entry bind to the same flag, so they show and hide together.
            custLabel.SetBinding(IsVisibleProperty, "IsCustomTime");

            custInput = new DralavanEntry {
                Style = (Style) XF.Application.Current.Resources["InputStyle"],
                Margin = new Thickness(0, 0, 0, LibStyles.Dims[11]),
                BindingContext = viewModel
            };
            custInput.SetBinding(IsVisibleProperty, "IsCustomTime");
            // Custom time stays free text in TimeInput and is not parsed here.
            custInput.SetBinding(Entry.TextProperty, "TimeInput");
            
            Label subjTitle = new XF.Label {
                Style = (Style) XF.Application.Current.Resources["InputLabelStyle"],
                Text = HealthStrings.video_request_subject
            };

            // A fixed height of 100 gives the multi-line subject a steady size.
            subject = new DralavanEditor {
                Style = (Style) XF.Application.Current.Resources["EditorStyle"],
                HeightRequest = 100,
                BindingContext = viewModel,
            };
            subject.SetBinding(Editor.TextProperty, "SubjectInput");

            // Two star columns with the button only in column 1, so Send fills the right half and
            // the left half stays empty.
            Grid buttonGrid = new XF.Grid {
                RowDefinitions = { new RowDefinition { Height = new GridLength(0, GridUnitType.Auto) } },
                ColumnDefinitions = { new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) } },
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, LibStyles.Dims[12]),
            };
            Button sendButton = new XF.Button {
                Style = (Style) XF.Application.Current.Resources["AffirmativeButtonStyle"],
                Text = HealthStrings.video_request_send,
            };
            // The bound values must already be in the view model when this fires. The handler
            // passes nothing from the controls.
            sendButton.Clicked += delegate {viewModel.MakeRequest();};
            buttonGrid.Children.Add(sendButton, 1, 0);

            // The order of Children is the top-to-bottom order on screen. The custom-time rows sit
            // between the pickers and the subject.
            StackLayout stack = new StackLayout {
                Orientation = StackOrientation.Vertical,
                Children = {title, heading, pickGrid, custLabel, custInput, subjTitle, subject, buttonGrid},
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(LibStyles.Dims[15], 0),
            };

            AddChildView(stack);
            // Gets the same vm that was passed to the constructor.
            AddAdapterViews(new HomeButtonAdapter(vm));
        }
    }
}
