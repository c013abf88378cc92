/*
 * Shows observation history for a date range and event type, either as a list of observations or
 * as line charts. The date and type pickers forward their choices to the HistoryVM. The model
 * reports back through OnViewStatus while loading and OnViewData when results arrive. The
 * graphs/list toggle sets the model's DisplayMode and switches which of the ListView and the chart
 * ScrollView is visible. The enabled flags mute picker handlers while the page sets picker values
 * itself, and hasGraphs records whether the chart layout already matches the current data.
 */
using System;
using System.Collections.Generic;

using Xamarin.Forms;

using Microcharts;
using Microcharts.Forms;

using VelriRen.UI.Model;
using VelriRen.XF.Adapters;
using VelriRen.XF;
using VelriRen.XF.Views;
using VelriRen.App;

namespace ZaldaTia.History {
    public class HistoryPage : TopBarPage, IDataView<IList<HistoryObservation>>, IViewGUI {
        HistoryVM    model;
        ListView     listView;
        ScrollView   chartView;
        StackLayout  chartLayout;
        /// <summary>
        /// Set once charts are built for the current data and cleared when a load starts, so
        /// switching back to graphs reuses them instead of rebuilding.
        /// </summary>
        bool         hasGraphs  = false;

        ActivityIndicator indicator;
        Label        emptyLabel;

        DralavanDatePicker datePickerStart;
        DralavanDatePicker datePickerEnd;
        DralavanPicker     typePicker;
        ChoiceItem      toggleCtrl;
        ToggleChoiceAdapter toggle;

        /// <summary>
        /// While false, OnDatePicked and OnTypePicked ignore the events raised by values the page
        /// sets itself.
        /// </summary>
        bool         datePickersEnabled = true;
        bool         typePickerEnabled = true;

        /// <summary>
        /// The view model must be a HistoryVM, or the cast throws. The list and chart views start
        /// hidden and the toggle invisible; OnViewStatus and OnSelectionChanged reveal them later.
        /// </summary>
        public HistoryPage (DralavanViewModel vm) : base (vm) {
            model = (HistoryVM)vm;

            Label title = new Label () {
                Style = (Style)Application.Current.Resources ["Heading3Style"],
                Text = HealthStrings.history_list_title,
                Margin = new Thickness (0, VelriRen.LibStyles.Dims [(int)Dim.MEDIUM_SPACING], 0, 0)
            };

            Label instructions = new Label () {
                Style = (Style)Application.Current.Resources ["BodyTextStyle"],
                Text = HealthStrings.history_list_instr,
                Margin = new Thickness (0, 0, 0, VelriRen.LibStyles.Dims [(int)Dim.SMALL_SPACING])
            };

            // Two equal-width columns with the from and to labels in row 0 and the start and end
            // date pickers under them in row 1.
            var container = new Grid ();
            container.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star) });
            container.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star) });
            container.RowDefinitions.Add (new RowDefinition { Height = new GridLength (0, GridUnitType.Auto) });
            container.RowDefinitions.Add (new RowDefinition { Height = new GridLength (0, GridUnitType.Auto) });
            container.ColumnSpacing = VelriRen.LibStyles.Dims [(int)Dim.MEDIUM_SPACING];
            container.HorizontalOptions = LayoutOptions.FillAndExpand;
            container.Margin = new Thickness (0, 0, 0, VelriRen.LibStyles.Dims [(int)Dim.MEDIUM_SPACING]);

            Label fromLabel = new Label () {
                Style = (Style)Application.Current.Resources ["InputLabelStyle"],
                Text = HealthStrings.history_list_from
            };
            container.Children.Add (fromLabel, 0, 0);

            Label toLabel = new Label () {
                Style = (Style)Application.Current.Resources ["InputLabelStyle"],
                Text = HealthStrings.history_list_to
            };
            container.Children.Add (toLabel, 1, 0);

            datePickerStart = new DralavanDatePicker () {
                Style = (Style)Application.Current.Resources ["DatePickerStyle"],
                Image = "view_date"
            };
            datePickerStart.DateSelected += OnDatePicked;
            container.Children.Add (datePickerStart, 0, 1);

            datePickerEnd = new DralavanDatePicker () {
                Style = (Style)Application.Current.Resources ["DatePickerStyle"],
                Image = "view_date"
            };
            datePickerEnd.DateSelected += OnDatePicked;
            container.Children.Add (datePickerEnd, 1, 1);

            Label typeLabel = new Label () {
                Style = (Style)Application.Current.Resources ["InputLabelStyle"],
                Text = HealthStrings.history_list_type
            };

            typePicker = new DralavanPicker () {
                Style = (Style)Application.Current.Resources ["PickerStyle"],
                Image = "view_picker",
                Margin = new Thickness (0, 0, 0, VelriRen.LibStyles.Dims [(int)Dim.SMALL_SPACING])
            };
            typePicker.SelectedIndexChanged += OnTypePicked;

            toggleCtrl = new ChoiceItem ();
            // Alternative 0 is GRAPHS and 1 is LIST, which is why UpdateToggle enables item 0 to
            // allow graphs.
            toggleCtrl.SetAlternatives (new IConvertible [] { ToggleMode.GRAPHS, ToggleMode.LIST },
                                        new string [] { HealthStrings.history_list_graph, HealthStrings.history_list_table });
            // Hidden until OnViewStatus reports a finished load and shows it.
            toggleCtrl.RemoveState (VelriRen.UI.UIFlags.Visible);
            toggleCtrl.OnSelectionEvent += OnSelectionChanged;

            toggle = new ToggleChoiceAdapter (toggleCtrl);

            indicator = new ActivityIndicator () {
                Style = (Style)Application.Current.Resources ["ActIndStyle"],
                IsRunning = true,
                HorizontalOptions = LayoutOptions.Center
            };

            emptyLabel = new Label () {
                Style = (Style)Application.Current.Resources ["LargeTextStyle"],
                Text = HealthStrings.history_list_empty,
                Margin = new Thickness (0, VelriRen.LibStyles.Dims [(int)Dim.MEDIUM_SPACING]),
                IsVisible = false
            };

            // RowHeight -1 together with HasUnevenRows lets each row size itself to its number of
            // component lines.
            listView = new ListView () {
                BackgroundColor = Color.Transparent,
                VerticalOptions = LayoutOptions.FillAndExpand,
                ItemTemplate = new DataTemplate (typeof (HistoryListCell)),
                RowHeight = -1,
                HasUnevenRows = true,
                IsVisible = false,
                SelectionMode = ListViewSelectionMode.None
            };
            listView.ItemTapped += (sender, e) => model.ShowObservation ((HistoryObservation)e.Item);

            chartLayout = new StackLayout () {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            chartView = new ScrollView () {
                Content = chartLayout,
                IsVisible = false
            };

            View toggleView = toggle.CreateViews (1, Application.Current.Resources) [0];

            StackLayout layout = new StackLayout () {
                Children = { title,
                             instructions,
                             container,
                             typeLabel, typePicker,
                             toggleView,
                             indicator,
                             emptyLabel
                },
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness (VelriRen.LibStyles.Dims [(int)Dim.LARGE_SPACING], 0)
            };

            // The header stack, the list and the chart scroll view are added as separate children
            // of the page, in this order.
            AddChildView (layout);
            AddChildView (listView);
            AddChildView (chartView);
        }

        /// <summary>
        /// Pushes model state into the controls with the handlers muted, so setting Date,
        /// ItemsSource or SelectedIndex here does not send the same values back to the model. Both
        /// date pickers are limited to the span from 365 days ago to now.
        /// </summary>
        public override void Refresh () {
            datePickersEnabled = false;
            datePickerStart.Date = model.StartDate;
            datePickerStart.MinimumDate = DateTime.Now.AddDays (-365);
            datePickerStart.MaximumDate = DateTime.Now;
            datePickerEnd.Date = model.EndDate;
            datePickerEnd.MinimumDate = DateTime.Now.AddDays (-365);
            datePickerEnd.MaximumDate = DateTime.Now;
            datePickersEnabled = true;

            typePickerEnabled = false;
            typePicker.ItemsSource = model.EventTypes;
            typePicker.SelectedIndex = model.GetTypeIndex ();
            typePickerEnabled = true;

            UpdateToggle ();
        }

        public void OnDatePicked (object sender, DateChangedEventArgs e) {
            if (!datePickersEnabled) return;

            // If the start passes the end, the start is moved to the day before the end; start
            // 10.05 with end 08.05 becomes start 07.05. Muting the handler keeps this assignment
            // from re-entering it, so SetDates is called once with the corrected range.
            if (datePickerStart.Date > datePickerEnd.Date) {
                datePickersEnabled = false;
                datePickerStart.Date = datePickerEnd.Date.AddDays (-1);
                datePickersEnabled = true;
            }

            model.SetDates (datePickerStart.Date, datePickerEnd.Date);
        }

        /// <summary>
        /// Syncs the toggle with the model's display mode and enables the graphs choice only when
        /// the model reports that graphs can be shown.
        /// </summary>
        void UpdateToggle () {
            toggle.SetSelected (model.DisplayMode);
            toggle.EnableItem (0, model.CanShowGraphs);
        }

        public void OnTypePicked (object sender, EventArgs e) {
            if (!typePickerEnabled) return;

            // The toggle is re-synced after the model takes the new type.
            model.SetEventType ((string)typePicker.SelectedItem);
            UpdateToggle ();
        }

        /// <summary>
        /// Stores the new mode in the model. In graphs mode it reuses the existing charts when
        /// hasGraphs is set and otherwise builds them from model.Data. In list mode it rebinds the
        /// list to model.Data every time.
        /// </summary>
        public void OnSelectionChanged (ChoiceItem sender, int selected, int deselected) {
            model.DisplayMode = selected;
            if (model.DisplayMode == ToggleMode.GRAPHS) {
                listView.IsVisible = false;
                if (hasGraphs) {
                    chartView.IsVisible = true;
                }
                else {
                    CreateGraphs (model.Data);
                }
            }
            else {
                chartView.IsVisible = false;
                ShowList (model.Data);
                listView.IsVisible = true;
            }
        }
        
        void CreateGraphs (IList<HistoryObservation> data) {
            chartLayout.Children.Clear ();

            // Gives about one labeled point per 16 observations: 10 observations give 1 (every
            // point labeled), and 40 give 3 (every third point labeled).
            int labelInt = 1 + (data.Count / 16);

            // The curves come from the components of the first observation. The loop then adds
            // each observation's values from the last item in the list to the first, converting
            // each time to local time for the date labels.
            ChartSet cset = new ChartSet (data [0].Observation.component, labelInt);
            for (int i = data.Count - 1; i >= 0; i--) {
                HistoryObservation ho = data [i];
                cset.AddValues (ho.Observation.component, ho.Time.ToLocalTime ());
            }

            var info = Xamarin.Essentials.DeviceDisplay.MainDisplayInfo;

            foreach (HistoryChart hc in cset.Charts) {
                // Only the first curve of each chart is drawn, and its heading becomes the title
                // label above the chart.
                HistoryCurve curve = hc.Curves [0];

                chartLayout.Children.Add (new Label () {
                    Text = curve.Heading,
                    Style = (Style)Application.Current.Resources ["SmallLabelStyle"],
                    Margin = new Thickness (VelriRen.LibStyles.Dims [(int)Dim.LARGE_SPACING], 0,
                                            VelriRen.LibStyles.Dims [(int)Dim.LARGE_SPACING], 0)
                });

                Microcharts.Chart c = new LineChart () {
                    ValueLabelOrientation = Orientation.Vertical,
                    LabelTextSize = (float)(VelriRen.LibStyles.Dims [(int)Dim.SMALL_TXT] * info.Density),
                    Entries = curve.Entries
                };

                chartLayout.Children.Add (new ChartView () {
                    HeightRequest = VelriRen.LibStyles.Dims [(int)Dim.XX_LARGE_SPACING],
                    Chart = c
                });
            }

            // Marks the charts as current, so a later switch back to graphs only makes them
            // visible.
            hasGraphs = true;
            chartView.IsVisible = true;
        }

        void ShowList (IList<HistoryObservation> data) {
            // Clearing the source first makes the ListView rebind even when the same list instance
            // is assigned again.
            listView.ItemsSource = null;
            listView.ItemsSource = data;
        }

        /// <summary>
        /// Reloads the event types and the selection with the type handler muted, keeping the
        /// current selection when GetTypeIndex returns a negative index. With null or empty data,
        /// the content views are left as they are.
        /// </summary>
        public void OnViewData (IList<HistoryObservation> data) {
            typePickerEnabled = false;
            typePicker.ItemsSource = model.EventTypes;
            int index = model.GetTypeIndex ();
            if (index >= 0) {
                typePicker.SelectedIndex = index;
            }
            typePickerEnabled = true;

            UpdateToggle ();

            if (data != null && data.Count > 0) {
                emptyLabel.IsVisible = false;
                // Only the content is built here; the visibility of the list and chart views is
                // set by OnViewStatus and OnSelectionChanged.
                if (model.DisplayMode == ToggleMode.GRAPHS) {
                    CreateGraphs (data);
                }
                else {
                    ShowList (data);
                }
            }
        }

        /// <summary>
        /// While active, the indicator shows, all content and the toggle are hidden, and hasGraphs
        /// is cleared so charts are rebuilt for the new data. When inactive, the toggle is
        /// re-synced and shown. Then either the view for the current mode or the empty label is
        /// shown, depending on whether model.Data holds any observations.
        /// </summary>
        public void OnViewStatus (int status, bool active) {
            indicator.IsVisible = active;
            if (active == true) {
                emptyLabel.IsVisible = false;
                toggleCtrl.RemoveState (VelriRen.UI.UIFlags.Visible);
                listView.IsVisible = false;
                chartView.IsVisible = false;
                hasGraphs = false;
            }
            else {
                UpdateToggle ();
                toggleCtrl.SetState (VelriRen.UI.UIFlags.Visible);
                if (model.Data.Count > 0) {
                    emptyLabel.IsVisible = false;
                    if (model.DisplayMode == ToggleMode.GRAPHS) {
                        chartView.IsVisible = true;
                        listView.IsVisible = false;
                    }
                    else {
                        chartView.IsVisible = false;
                        listView.IsVisible = true;
                    }
                }
                else {
                    emptyLabel.IsVisible = true;
                    listView.IsVisible = false;
                    chartView.IsVisible = false;
                }
            }
        }
    }
}
