/*
 * Builds the screen that lists video meetings in two sections, meetings in progress that can be
 * joined and meetings scheduled for the coming days, above a menu of request options. The page is
 * the data view for VideoMenuVM. The view model's query callbacks call OnViewData to refill both
 * lists from its CurrentTasks and PlannedTasks. They call OnViewStatus to switch between the
 * loading spinner, the section headings and the empty-state text. Tapping a row passes its index
 * back to the view model, which joins that meeting through the video controller.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

using VelriRen;
using VelriRen.XF;
using VelriRen.App;
using VelriRen.XF.Views;
using VelriRen.XF.Adapters;
using VelriRen.UI.Model;

using ZaldaTia.Careplan;

namespace ZaldaTia.Video
{
	/// <summary>
	/// Video meeting selection view.
	/// </summary>
	public class VideoMenuPage : TopBarPage, IDataView<IList<TaskView>>
	{
		// The view model
		private VideoMenuVM viewModel;

		// The list of current meetings
		private Label currentLabel;
		/// <summary>
		/// Holds in-progress meetings; its rows are built by CreateCurrentMeeting and its taps go
		/// to OnItemClicked.
		/// </summary>
		private DynamicListAdapter<TaskView> currentList;

		// List of planned meetings
		private Label plannedLabel;
		/// <summary>
		/// Holds scheduled meetings; its rows are built by CreatePlannedMeeting and its taps go to
		/// OnPlannedPressed.
		/// </summary>
		private DynamicListAdapter<TaskView> plannedList;

		/// <summary>
		/// Only OnViewStatus changes the visibility of the spinner and of the empty-state label.
		/// </summary>
		private ActivityIndicator indicator;
		private Label emptyLabel;

		public VideoMenuPage(DralavanViewModel vm)
			:base(vm)
		{
			// This cast throws InvalidCastException for any other view model type, and every later
			// use of viewModel depends on it being a VideoMenuVM.
			viewModel = (VideoMenuVM)vm;

			// Construct the view hierarchy for currents

			var title = new Label {
				Style = (Style)Application.Current.Resources["Heading3Style"],
				Text = HealthStrings.video_list_title,
				Margin = new Thickness(0.0, LibStyles.Dims[11], 0.0, 0.0)
			};

			var instr =
				new Label
				{
					Style = (Style)Application.Current.Resources["BodyTextStyle"],
					Text = HealthStrings.video_list_instr,
					Margin = new Thickness(0.0, 0.0, 0.0, LibStyles.Dims[12])
				};


			indicator = new ActivityIndicator
			{
				Style = (Style)Application.Current.Resources["ActIndStyle"]
			};
			// The spinner runs from the start, and OnViewStatus only decides whether it is
			// visible.
			indicator.IsRunning = true;

			// It starts hidden and is shown only after a status callback reports the query
			// inactive while the meeting count is zero.
			emptyLabel = new Label
			{
				Style = (Style)Application.Current.Resources["LargeTextStyle"],
				Text = HealthStrings.video_list_notasks,
				Margin = new Thickness(0.0, LibStyles.Dims[11]),
				IsVisible = false
			};


			// Construct the current meeting list
			currentLabel = new Label { Text = HealthStrings.video_list_current };
			currentLabel.Style = (Style)Application.Current.Resources["SmallLabelStyle"];

			// Scroll and Indicator are switched off for both list adapters, and the whole layout
			// is scrolled by the outer ScrollView.
			currentList = new DynamicListAdapter<TaskView>
			{
				Scroll = false,
				Indicator = false
			};
			currentList.CreateItem += CreateCurrentMeeting;
			currentList.OnItemClicked += OnItemClicked;

			// Construct the planned meeting list.
			plannedLabel = new Label { Text = HealthStrings.video_list_planned };
			plannedLabel.Style = (Style)Application.Current.Resources["SmallLabelStyle"];

			plannedList = new DynamicListAdapter<TaskView>
			{
				Scroll = false,
				Indicator = false
			};
			plannedList.CreateItem += CreatePlannedMeeting;
			plannedList.OnItemClicked += OnPlannedPressed;

			var optLabel = new Label
			{
				Text = HealthStrings.video_list_requests,
				Style = (Style)Application.Current.Resources["SmallLabelStyle"],
				Margin = new Thickness(0.0, LibStyles.Dims[12], 0.0, 0.0)
			};

			// The options adapter is built from the view model's menu list, and [0] takes the
			// single view requested with a count of 1.
			var optList = new MenuListAdapter(viewModel.Options);
			var option = optList.CreateViews(1, Application.Current.Resources)[0];

			// Each list's view goes into the layout now, before any data arrives, and is filled
			// later through SetData in OnViewData.
			var currItem = currentList.CreateViews(1, Application.Current.Resources)[0];
			
			var planItem = plannedList.CreateViews(1, Application.Current.Resources)[0];

			// The order of Children is the on-screen order: title, instructions, spinner, empty
			// text, current section, planned section, then the request options.
			var optionsLayout = new StackLayout
			{
				Children = { title, instr, indicator, emptyLabel, currentLabel, currItem,
				plannedLabel, planItem, optLabel, option },
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Margin = new Thickness(LibStyles.Dims[15], 0.0)
		};

			var scroller = new ScrollView()
			{
				Content = optionsLayout,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand
			};

			AddChildView(scroller);
		}


		/// <summary>
		/// Builds a centred card for a joinable meeting: the title, a video icon and a join prompt,
		/// all inside a pressable frame.
		/// </summary>
		private ClickableFrame CreateCurrentMeeting(TaskView tv)
		{
			Label title = new Label { Text = tv.Title };
			title.Style = (Style)Application.Current.Resources["SmallLabelStyle"];
			title.TextColor = (Color)Application.Current.Resources["LightTextColor"];
			title.HorizontalOptions = LayoutOptions.Center;
			
			Image image = new Image { Source = "icon_video.png" };
			image.HorizontalOptions = LayoutOptions.Center;
			image.WidthRequest = LibStyles.Dims[20];
			image.HeightRequest = LibStyles.Dims[20];

			Label detail = new Label { Text = HealthStrings.video_list_join };
			detail.Style = (Style)Application.Current.Resources["LabelStyle"];
			detail.TextColor = (Color)Application.Current.Resources["LightTextColor"];
			detail.HorizontalOptions = LayoutOptions.Center;

			StackLayout layout = new StackLayout
			{
				Children = { title, image, detail },
				Orientation = StackOrientation.Vertical
			};

			ClickableFrame frame = new ClickableFrame();
			frame.Style = (Style)Application.Current.Resources["OpenFieldStyle"];
			frame.PressedColor = (Color)Application.Current.Resources["LightPressedColor"];
			frame.Padding = LibStyles.Dims[11];
			frame.Content = layout;
			return frame;
		}


		/// <summary>
		/// Builds a card with the meeting title and a second line describing when the meeting takes
		/// place, formatted from tv.Time.
		/// </summary>
		private ClickableFrame CreatePlannedMeeting(TaskView tv)
		{
			Label title = new Label { Text = tv.Title };
			title.Style = (Style)Application.Current.Resources["SmallLabelStyle"];
			title.TextColor = (Color)Application.Current.Resources["LightTextColor"];
			Label detail = new Label {};
			detail.Style = (Style)Application.Current.Resources["SmallLabelStyle"];
			detail.TextColor = (Color)Application.Current.Resources["LightTextColor"];

			// Only the calendar dates are compared, so any meeting later today gets the "today"
			// wording instead of a weekday and month.
			if (tv.Time.Date == DateTimeOffset.Now.Date)
			{
				var weekday = LibStrings.unit_time_today;
				var stb = new System.Text.StringBuilder();
				// Capitalises the first letter of the shared "today" word; if that word is
				// "today", the line reads "Today, " followed by the short time.
				stb.Append(weekday.Substring(0, 1).ToUpper());
				stb.Append(weekday.Substring(1));
				stb.Append(", ");
				stb.Append(tv.Time.ToString("t"));
				detail.Text = stb.ToString();
			}
			else
			{
				var stb = new System.Text.StringBuilder();
				// Other days follow the pattern "<weekday> <day>. <month>, <short time>", using
				// the current culture's names and time format.
				stb.Append(tv.Time.ToString("dddd d")).Append(". ");
				stb.Append(tv.Time.ToString("MMMM")).Append(", ");
				stb.Append(tv.Time.ToString("t"));
				detail.Text = stb.ToString();
			}

			StackLayout layout = new StackLayout
			{
				Children = { title, detail },
				Orientation = StackOrientation.Vertical,
			};

			ClickableFrame frame = new ClickableFrame();
			frame.Style = (Style)Application.Current.Resources["OpenFieldStyle"];
			frame.PressedColor = (Color)Application.Current.Resources["LightPressedColor"];
			frame.Padding = LibStyles.Dims[11];
			frame.Content = layout;
			return frame;
		}

		/// <summary>
		/// The argument is not read; both lists come from the view model. Its OnQueryData replaces
		/// CurrentTasks and PlannedTasks with new lists before calling here. Each section heading
		/// is shown only when its list has at least one item.
		/// </summary>
		public void OnViewData(IList<TaskView> data)
		{
			currentList.SetData(viewModel.CurrentTasks);
			if (viewModel.CurrentTasks.Count == 0) currentLabel.IsVisible = false;
			else currentLabel.IsVisible = true;

			plannedList.SetData(viewModel.PlannedTasks);
			if (viewModel.PlannedTasks.Count == 0) plannedLabel.IsVisible = false;
			else plannedLabel.IsVisible = true;
		}

		/// <summary>
		/// While the query is active, the spinner shows and the section headings and empty text are
		/// hidden. When it is not active, this method decides only the empty text, shown when the
		/// view model's Count (current plus planned) is zero. The headings come back only through
		/// OnViewData, and the status argument is not used.
		/// </summary>
		public void OnViewStatus(int status, bool active)
		{
			indicator.IsVisible = active;
			if (active) {
				currentLabel.IsVisible = false;
				plannedLabel.IsVisible = false;
				emptyLabel.IsVisible = false;
			}
			else emptyLabel.IsVisible = viewModel.Count == 0;
		}


		/// <summary>
		/// The index is the row position in the current list; the view model checks it against
		/// CurrentTasks and logs an error instead of joining when it is out of range.
		/// </summary>
		public void OnItemClicked(int index)
		{
			viewModel.CurrentTaskSelected(index);
		}

		/// <summary>
		/// Planned rows use the same range check, and a valid planned row is joined the same way as
		/// a current one.
		/// </summary>
		public void OnPlannedPressed(int index)
		{
			viewModel.PlannedTaskSelected(index);
		}

	}
}
