/*
 * Shows one observation on a scrolling page with a submit button and, depending on the view model,
 * editable date and time pickers and an optional note editor. The page reads everything from an
 * IObservationView view model and rebuilds the scrolling content in Refresh whenever the view
 * model is set or reports new data. While the view model is busy, only an activity indicator is
 * shown, and OnViewStatus toggles that indicator without a rebuild. Submitting is left to the view
 * model through OnSubmit.
 */
using Microcharts;
using SkiaSharp;
using System;
using System.ComponentModel;
using PeldeVan.Fhir.Data;
using VelriRen;
using VelriRen.App;
using VelriRen.Util;
using VelriRen.XF;
using VelriRen.XF.Views;
using Xamarin.Forms;

// Generic screen layout for single observations

namespace ZaldaTia.Measure
{
    public class ObservationPage : TopBarPage, IDataView<FhirObservation>, IViewGUI
    {
        /// <summary>
        /// This is the same object as the base view model, cast to the observation interface; it
        /// stays null until SetViewModel runs, and Refresh does nothing while it is null.
        /// </summary>
        private IObservationView viewModel;

        private StackLayout mainLayout;
        private Button bottom;
        /// <summary>
        /// These fields point at controls inside the current layout and are set back to null on
        /// each rebuild, so stale controls from an earlier Refresh are never updated.
        /// </summary>
        private ActivityIndicator indicator;
        private DatePicker datePicker;
        private TimePicker timePicker;
        private Button comButton;
        private DralavanEditor comment;

        public ObservationPage(DralavanViewModel vm) : base(vm)
        {
            mainLayout = new StackLayout()
            {
                Orientation = StackOrientation.Vertical,
                Spacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(LibStyles.Dims[15], 0, LibStyles.Dims[15], LibStyles.Dims[10])
            };
            ScrollView scroll = new ScrollView
            {
                Content = mainLayout,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };
            // The scroll area and the submit button are added once here, and Refresh only replaces
            // what is inside mainLayout, so the button stays below the scrolling content.
            AddChildView(scroll);

            bottom = new Button
            {
                Style = (Style)Application.Current.Resources["AffirmativeButtonStyle"],
                Text = HealthStrings.measure_result_send,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.End,
                WidthRequest = LibStyles.Dims[16],
                Margin = new Thickness(0, LibStyles.Dims[12])
            };

            // The handler reads the viewModel field when clicked, so it follows any later
            // SetViewModel without being attached again.
            bottom.Clicked += (object o, EventArgs e) => {
                viewModel.OnSubmit();
            };

            AddChildView(bottom);

            // This runs last because Refresh needs bottom and mainLayout to exist already.
            SetViewModel(vm);
        }

        public override void SetViewModel(DralavanViewModel vm)
        {
            base.SetViewModel(vm);
            // A view model that does not implement IObservationView throws InvalidCastException
            // here.
            viewModel = (IObservationView)vm;
            Refresh();
        }

        /// <summary>
        /// The data argument is not used; the page redraws from viewModel.Observation instead.
        /// </summary>
        public void OnViewData(FhirObservation data)
        {
            if(viewModel != null)
            {
                Refresh();
            }
        }

        /// <summary>
        /// This only changes the visibility of an indicator created by the last Refresh; when the
        /// page was built while idle, the indicator is null and the call has no effect.
        /// </summary>
        public void OnViewStatus(int status, bool active)
        {
            if(indicator != null)
            {
                indicator.IsVisible = active;
            }
        }

        public override void Refresh()
        {
            if (viewModel == null)
                return;

            // Button visibility is set before the early returns below, so it is updated even while
            // busy or when there is no observation.
            bottom.IsVisible = viewModel.CanSubmit;

            mainLayout.Children.Clear();

            indicator = null;
            datePicker = null;
            timePicker = null;

            // While the view model is busy, the page shows only a running spinner and skips all
            // observation content.
            if (viewModel.IsActive)
            {
                indicator = new ActivityIndicator
                {
                    Style = (Style)Application.Current.Resources["ActIndStyle"],
                    IsRunning = true
                };
                mainLayout.Children.Add(indicator);
                return;
            }

            FhirObservation obs = viewModel.Observation;
            if (obs == null)
                return;

            string s = Loinc.GetFhirObsType(obs);
            if (s != null)
            {
                Label l = new Label
                {
                    Style = (Style)Application.Current.Resources["Heading3Style"],
                    Text = s,
                    Margin = new Thickness(0, LibStyles.Dims[11], 0, 0)
                };
                mainLayout.Children.Add(l);
            }
            s = viewModel.Description;
            if(s != null)
            {
                Label d = new Label
                {
                    Style = (Style)Application.Current.Resources["BodyTextStyle"],
                    Text = s,
                    Margin = new Thickness(0, 0, 0, LibStyles.Dims[12])
                };
                mainLayout.Children.Add(d);
            }

            foreach (FhirObsComponent component in obs.component)
            {
                string lbl = Loinc.GetComponentLabel(component);
                string val = component.GetValueString();
                // Components whose value string is null get no row or separator at all.
                if(val != null)
                {
                    if(component.interpretation != null)
                    {
                        // Only the first interpretation is used; for example, a value "72" whose
                        // first interpretation text is "normal" shows as "72 - normal", and a null
                        // first entry leaves a trailing " - ".
                        val = val + " - " + component.interpretation[0]?.text;
                    }
                    RenderComponent(lbl, val);

                    BoxView hline = new BoxView
                    {
                        BackgroundColor = (Color)Application.Current.Resources["SeparatorColor"],
                        HeightRequest = 1,
                        HorizontalOptions = LayoutOptions.FillAndExpand
                    };
                    mainLayout.Children.Add(hline);
                }
            }

            // The pickers display the timestamp in local time, while the read-only row formats the
            // DateTimeOffset with the general short pattern "g".
            DateTimeOffset t = viewModel.Observation.effectiveDateTime;
            if (viewModel.CanEditTime)
            {
                Label tl = new Label
                {
                    Style = (Style)Application.Current.Resources["SmallLabelStyle"],
                    Text = "TODO date & time",
                    Margin = new Thickness(0, LibStyles.Dims[13], 0, LibStyles.Dims[11])
                };
                mainLayout.Children.Add(tl);

                // The pickers are filled from the observation's time, but none of the shown code
                // reads their values back.
                datePicker = new DralavanDatePicker
                {
                    Style = (Style)Application.Current.Resources["DatePickerStyle"],
                    Margin = new Thickness(0, 0, 0, LibStyles.Dims[11]),
                    HorizontalOptions = LayoutOptions.Center,
                    WidthRequest = LibStyles.Dims[16],
                    Date = t.LocalDateTime,
                    Format = "D",
                    Image = "view_date"
                };
                mainLayout.Children.Add(datePicker);
                timePicker = new DralavanTimePicker
                {
                    Style = (Style)Application.Current.Resources["TimePickerStyle"],
                    Margin = new Thickness(0, 0, 0, LibStyles.Dims[12]),
                    HorizontalOptions = LayoutOptions.Center,
                    WidthRequest = LibStyles.Dims[16],
                    Time = t.LocalDateTime.TimeOfDay,
                    Format = "t"
                };
                mainLayout.Children.Add(timePicker);
            } else
            {
                RenderComponent(HealthStrings.measure_result_time, t.ToString("g"));
            }

            // As in ObservationLayout, the note editor starts hidden behind a text button and only
            // OnComment makes it visible.
            if (viewModel.CanEditNote)
            {
                comButton = new Button
                {
                    Style = (Style)Application.Current.Resources["ClickableTextStyle"],
                    Text = HealthStrings.measure_result_comment,
                    HorizontalOptions = LayoutOptions.Center,
                    Margin = LibStyles.Dims[10]
                };
                comButton.Clicked += OnComment;
                mainLayout.Children.Add(comButton);

                comment = new DralavanEditor
                {
                    Style = (Style)Application.Current.Resources["EditorStyle"],
                    HeightRequest = 100,
                    Margin = new Thickness(LibStyles.Dims[12], LibStyles.Dims[10]),
                    IsVisible = false
                };
                mainLayout.Children.Add(comment);
            }
        }

        /// <summary>
        /// Each row is a small caption above a body-text value, with spacing above the caption and
        /// below the value.
        /// </summary>
        protected void RenderComponent(string label, string value)
        {
            Label l = new Label
            {
                Style = (Style)Application.Current.Resources["SmallLabelStyle"],
                Text = label,
                Margin = new Thickness(0, LibStyles.Dims[11], 0, 0)
            };
            mainLayout.Children.Add(l);
            Label v = new Label
            {
                Style = (Style)Application.Current.Resources["BodyTextStyle"],
                Text = value,
                Margin = new Thickness(0, 0, 0, LibStyles.Dims[11])
            };
            mainLayout.Children.Add(v);
        }

        public void OnDateChanged(object sender, DateChangedEventArgs e)
        {

        }

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if(e.PropertyName == TimePicker.TimeProperty.PropertyName)
            {
                if (timePicker.Time != TimeSpan.MinValue)
                {
                }
            }
        }

        /// <summary>
        /// Hides the comment button and shows the editor; the fields point at the controls from the
        /// latest Refresh, so this runs only after CanEditNote built them.
        /// </summary>
        public void OnComment(object sender, EventArgs e)
        {
            comButton.IsVisible = false;
            comment.IsVisible = true;
        }
    }
}
