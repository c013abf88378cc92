using System;
using System.Collections;
using System.Collections.Generic;
using Xamarin.Forms;
using VelriRen.App;
using VelriRen;
using VelriRen.UI;
using VelriRen.XF;
using VelriRen.XF.Views;
using PeldeVan.Fhir.Data;

namespace ZaldaTia.History {
	/// <summary>
	/// Lists questionnaire responses for a date range, and each row expands to show its answers.
	/// </summary>
	public class ResponsesPage : TopBarPage, IDataView<IList<QuestionnaireResponse>> {
		// Pointer to the model
		private ResponsesVM model;
		// The list view showing the history questionnaires
		private ListView listView;
		// Activity indicator
		private ActivityIndicator indicator;
		// Empty list label
		private Label emptyLabel;
		// Date pickers for start and end
		private DralavanDatePicker datePickerStart, datePickerEnd;
		// Temp disable for date pickers, to avoid triggering events
		private bool datePickersEnabled = true;

		public ResponsesPage( DralavanViewModel vm ) : base( vm ) {
			// The view model must be a ResponsesVM, or this cast throws.
			this.model = (ResponsesVM) vm;

			// Create title
			Label title = new Label() {
				Style = (Style) Application.Current.Resources["Heading3Style"],
				Text = HealthStrings.history_question_title,
				Margin = new Thickness(0, LibStyles.Dims[11], 0, 0)
			};
			// Create Instructions
			Label instr = new Label() {
				Style = (Style) Application.Current.Resources["BodyTextStyle"],
				Text = HealthStrings.history_question_instr,
				Margin = new Thickness( 0, 0, 0, LibStyles.Dims[12] )
			};
			// Create grid for the pickers
			Grid pickerGrid = new Grid() {
				ColumnDefinitions = {
					new ColumnDefinition() { Width = new GridLength( 1, GridUnitType.Star ) },
					new ColumnDefinition() { Width = new GridLength( 1, GridUnitType.Star ) } },
				RowDefinitions = {
					new RowDefinition() { Height = new GridLength( 0, GridUnitType.Auto ) },
					new RowDefinition() { Height = new GridLength( 0, GridUnitType.Auto ) } },
				ColumnSpacing = LibStyles.Dims[11],
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Margin = new Thickness( 0, 0, 0, LibStyles.Dims[11] )
			};
			Label fromLabel = new Label() {
				Style = (Style) Application.Current.Resources["InputLabelStyle"],
				Text = HealthStrings.history_list_from
			};
			pickerGrid.Children.Add( fromLabel, 0, 0 );
			Label toLabel = new Label() {
				Style = (Style) Application.Current.Resources["InputLabelStyle"],
				Text = HealthStrings.history_list_to
			};
			pickerGrid.Children.Add( toLabel, 1, 0 );
			datePickerStart = new DralavanDatePicker() {
				Style = (Style) Application.Current.Resources["DatePickerStyle"],
				Image = "view_date"
			};
			datePickerStart.DateSelected += OnDatePicked;
			pickerGrid.Children.Add( datePickerStart, 0, 1 );
			datePickerEnd = new DralavanDatePicker() {
				Style = (Style) Application.Current.Resources["DatePickerStyle"],
				Image = "view_date"
			};
			datePickerEnd.DateSelected += OnDatePicked;
			pickerGrid.Children.Add( datePickerEnd, 1, 1 );
			// Create activity indicator
			indicator = new ActivityIndicator() {
				Style = (Style) Application.Current.Resources["ActIndStyle"],
				IsRunning = true,
				HorizontalOptions = LayoutOptions.Center,
			};
			// Create no events label
			emptyLabel = new Label() {
				Style = (Style) Application.Current.Resources["LargeTextStyle"],
				Text = HealthStrings.history_list_empty,
				Margin = new Thickness( 0, LibStyles.Dims[11] ),
				IsVisible = false
			};

			// Create first part of view
			StackLayout firstPart = new StackLayout() {
				Children = { title, instr, pickerGrid, indicator, emptyLabel },
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Margin = new Thickness( LibStyles.Dims[15], 0 )
			};
			AddChildView( firstPart );

			// Create the list of responses
			listView = new ListView() {
				BackgroundColor = Color.Transparent,
				VerticalOptions = LayoutOptions.FillAndExpand,
				ItemTemplate = new DataTemplate( typeof( ResponseCell ) ),
				RowHeight = -1,
				HasUnevenRows = true,
				IsVisible = false,
				SelectionMode = ListViewSelectionMode.None
			};
			listView.ItemTapped += OnItemClicked;
			AddChildView( listView );
		}

		/* View assist methods */

		public override void Refresh() {
			// Setting the pickers from the model would raise DateSelected; the flag stops
			// OnDatePicked from sending those dates back.
			datePickersEnabled = false;
			datePickerStart.Date = model.StartDate;
			// Both pickers only allow the past 365 days up to now.
			datePickerStart.MinimumDate = DateTime.Now.AddDays( -365 );
			datePickerStart.MaximumDate = DateTime.Now;
			datePickerEnd.Date = model.EndDate;
			datePickerEnd.MinimumDate = DateTime.Now.AddDays( -365 );
			datePickerEnd.MaximumDate = DateTime.Now;
			datePickersEnabled = true;
		}

		public void OnDatePicked( object sender, DateChangedEventArgs e ) {
			if( datePickersEnabled ) {
				// A start after the end is moved to one day before the end, for example end 10th
				// and start 12th becomes 9th, with events muted while it is set.
				if( datePickerStart.Date > datePickerEnd.Date ) {
					datePickersEnabled = false;
					datePickerStart.Date = datePickerEnd.Date.AddDays( -1 );
					datePickersEnabled = true;
				}
				model.SetDates( datePickerStart.Date, datePickerEnd.Date );
			}
		}

		public void OnItemClicked( object sender, ItemTappedEventArgs e ) {
			QuestionnaireResponse m = (QuestionnaireResponse) e.Item;
			// Toggling this flips the bound icons and the answer list of that row.
			m.IsExpanded = !m.IsExpanded;
		}

		public void OnViewData( IList<QuestionnaireResponse> data ) {
			// We make two data binding changes here... if no data, we show the empty label and hide the list,
			// otherwise we show the list and hide the empty label
			if( data==null || data.Count == 0 ) {
				// An empty or null result hides the list and shows the empty label.
				emptyLabel.IsVisible = true;
				listView.IsVisible = false;
			} else {
				// Show the list
				emptyLabel.IsVisible = false;
				// Refresh the list source... that's the fastest way of updating when data changes
				listView.ItemsSource = null;
				// Clearing the source first forces the list to rebind, even when the same list
				// object is set again.
				listView.ItemsSource = data;
				listView.IsVisible = true;
			}
		}

		public void OnViewStatus( int status, bool active ) {
			// Only the indicator follows the status; the list and empty label change only in
			// OnViewData.
			indicator.IsVisible = active;
		}
	}

	// A single history event in the list view
	public class ResponseCell : ViewCell {
		private StackLayout valueList;

		/// <summary>
		/// The answer rows are not built here but each time the binding changes.
		/// </summary>
		public ResponseCell() {
			// Expand image
			Image expandImage = new Image() {
				Source = "icon_expand.png",
				WidthRequest = LibStyles.Dims[19],
				HeightRequest = LibStyles.Dims[19],
				VerticalOptions = LayoutOptions.Center
			};
			// Exactly one of the two icons shows: expand while contracted, contract while
			// expanded.
			expandImage.SetBinding( View.IsVisibleProperty, "IsContracted" );
			// Contract image
			Image contractImage = new Image() {
				Source = "icon_contract.png",
				WidthRequest = LibStyles.Dims[19],
				HeightRequest = LibStyles.Dims[19],
				VerticalOptions = LayoutOptions.Center
			};
			contractImage.SetBinding( View.IsVisibleProperty, "IsExpanded" );
			// Title linked to the type name
			Label title = new Label() {
				Style = (Style) Application.Current.Resources["SmallLabelStyle"]
			};
			title.SetBinding( Label.TextProperty, "Title" );
			// The timestamp
			Label time = new Label() {
				Style = (Style) Application.Current.Resources["SmallTextStyle"]
			};
			time.SetBinding( Label.TextProperty, "TimeString" );
			// The time string layout
			StackLayout timeLayout = new StackLayout() {
				Children = { title, time },
				Orientation = StackOrientation.Horizontal,
				Spacing = 0,
				HorizontalOptions = LayoutOptions.FillAndExpand
			};
			// The full first line layout
			StackLayout topLine = new StackLayout() {
				Children = { expandImage, contractImage, timeLayout },
				Orientation = StackOrientation.Horizontal,
				Spacing = LibStyles.Dims[11],
			};

			// For the value list, we need to add children each time we bind a new question response
			valueList = new StackLayout() {
				Orientation = StackOrientation.Vertical,
				Spacing = 0,
				Margin = new Thickness( LibStyles.Dims[12], 0, 0, 0 )
			};
			// Answers are shown only while the response is expanded.
			valueList.SetBinding( View.IsVisibleProperty, "IsExpanded" );

			// Create root layout for parent
			StackLayout root = new StackLayout() {
				Children = { topLine, valueList },
				Orientation = StackOrientation.Vertical,
				Spacing = LibStyles.Dims[11],
				Margin = new Thickness( LibStyles.Dims[15], LibStyles.Dims[10] )
			};
			View = root;

			// Hacky for now: make sure the cell resizes after layout change
			Tapped += ( sender, e ) => ForceUpdateSize();
		}

		protected override void OnBindingContextChanged() {
			// Clear the list
			base.OnBindingContextChanged();
			// Cells are reused for other rows, so the previous response's answers are removed
			// before new ones are added.
			valueList.Children.Clear();
			if( BindingContext != null ) {
				QuestionnaireResponse qr = (QuestionnaireResponse) BindingContext;
				// For each value provided, add new component entries
				foreach( DisplayItem displayItem in qr.displayItem ) {
					valueList.Children.Add( new Label() {
						Text = displayItem.questionText,
						Style = (Style) Application.Current.Resources["SmallTextStyle"]
					} );
					// Only the first answer is checked: an empty array or an empty first answer
					// shows "-", so ["", "x"] also shows "-".
					if( displayItem.answerText.Length == 0 || displayItem.answerText[0].Length == 0 ) {
						valueList.Children.Add( new Label() {
							Text = "-",
							Style = (Style) Application.Current.Resources["SmallLabelStyle"],
							Margin = new Thickness( 0, 0, 0, LibStyles.Dims[11] )
						} );
					} else {
						// Several answers share one line, so ["a", "b"] shows "a, b".
						valueList.Children.Add( new Label() {
							Text = string.Join( ", ", displayItem.answerText ),
							Style = (Style) Application.Current.Resources["SmallLabelStyle"],
							Margin = new Thickness( 0, 0, 0, LibStyles.Dims[11] )
						} );
					}
				}
			}
		}
	}
}
