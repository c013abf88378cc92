using System;
using System.Collections.Generic;
using Xamarin.Essentials;
using Xamarin.Forms;
using PeldeVan.Fhir.Data;
using VelriRen.XF;
using VelriRen.XF.Views;
using VelriRen.XF.Adapters;
using VelriRen.App;
using VelriRen;

namespace ZaldaTia.Careplan {



	/// <summary>
	/// TasksOfDayPage shows a page describing tasks taken from the
	/// CarePlan. It is used by the non-account version of the app.
	/// The view will show two lists, to-do and done - the tasks for
	/// a day selected by the user.
	/// 
	/// Each list may have 0 tasks - if both are zero, and the query
	/// is complete, then an empty notice is shown instead.
	/// 
	/// Therefore, the data is TaskView objects, not CarePlan objects.
	/// 
	/// Also a datepicker let's the user chose which day to present.
	/// </summary>
	public class TasksOfDayPage : TopBarPage, IDataView<IList<TaskView>> {

		/// <summary>
		/// This key must exist in the application resources, because CreateDoneTask looks the style
		/// up by it.
		/// </summary>
		public const string STYLE_FIELD_TASKDONE = "TaskDoneStyle";


		// The model:
		TasksOfDayVM model;

		// The views:
		DatePicker datePicker;
		Label todoLabel;
		DynamicListAdapter<TaskView> todoList;
		Label doneLabel;
		DynamicListAdapter<TaskView> doneList;
		ActivityIndicator indicator;
		Label emptyLabel;


		public TasksOfDayPage(DralavanViewModel vm) : base (vm) {
			// The vm with the associated datalayer - used in refresh():
			model = (TasksOfDayVM)vm;

			// Create the views, and set the stylesheets, which define the look.
			// Thus, all views can be given appropriate page margins, fonts, etc., 
			// since this is what the stylesheet describes. 
			Label title = new Label() { 
				Style = (Style) Application.Current.Resources ["Heading3Style"],
				Text = HealthStrings.careplan_tasklist_title,
				Margin = new Thickness(0, LibStyles.Dims[11], 0, 0)
			};
			Label descr = new Label() { 
				Style = (Style) Application.Current.Resources ["BodyTextStyle"],
				Text = HealthStrings.careplan_tasklist_instr, 
				Margin = new Thickness(0, 0, 0, LibStyles.Dims[12])
			};
			Label pickLabel = new Label () { 
				Style = (Style) Application.Current.Resources ["MicroLabelStyle"],
				Text = HealthStrings.careplan_tasklist_date
			};
			datePicker = new DralavanDatePicker () {
				Style = (Style) Application.Current.Resources ["DatePickerStyle"],
				Image = "view_date",
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Margin = new Thickness(0, 0, 0, LibStyles.Dims[12])
			};
			// The handler is attached here, so every later change of Date, including the one made
			// in Refresh, starts a new query.
			datePicker.DateSelected += QueryTasksWithDate;
			indicator = new ActivityIndicator () {
				Style = (Style) Application.Current.Resources ["ActIndStyle"],
				IsRunning = true
			};
			emptyLabel = new Label () {
				Style = (Style) Application.Current.Resources ["LargeTextStyle"],
				Text = HealthStrings.careplan_tasklist_empty,
				Margin = new Thickness (0, LibStyles.Dims[11]),
				IsVisible = false
			};
			todoLabel = new Label () { 
				Text = HealthStrings.careplan_tasklist_todo, 
				Style = (Style) Application.Current.Resources ["SmallLabelStyle"]
			};
			todoList = new DynamicListAdapter<TaskView> () { Scroll=false, Indicator=false };
			todoList.CreateItem += CreateTodoTask;
			todoList.OnItemClicked += OnTodoPressed;
			// note: asking for the views ensures their creation
			View todoView = todoList.CreateViews (1, Application.Current.Resources)[0];
			todoView.Margin = new Thickness (0, 0, 0, LibStyles.Dims[12]);
			doneLabel = new Label () {
				Text = HealthStrings.careplan_tasklist_done, 
				Style = (Style) Application.Current.Resources ["SmallLabelStyle"]
			};
			doneList = new DynamicListAdapter<TaskView> () { Scroll=false, Indicator=false };
			doneList.CreateItem += CreateDoneTask;
			doneList.OnItemClicked += OnDonePressed;
			// note: asking for the view ensures their creation
			View doneView = doneList.CreateViews (1, Application.Current.Resources)[0];
			doneView.Margin = new Thickness (0, 0, 0, LibStyles.Dims[12]);

			// Take the views and build them into a stackLayout, which is an invisible layout to
			// create the arrangement of the views.
			// The StackLayout is a single view, which is then placed in a ScrollView, important since the
			// layout may be taller than the screen.
			// The ScrollView is then added to the page. The ScrollView, and all other layouts,
			// need layout options to define how much space each layout should take up on the
			// screen.
			// A good practice is to give the screen padding, so that the content don't overlap the
			// screen borders.
			StackLayout s = new StackLayout () {
				Children = { 
					title, descr, pickLabel, datePicker, indicator, emptyLabel,
					todoLabel, todoView, doneLabel, doneView
				},
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Margin = new Thickness (LibStyles.Dims [15], 0)
			};
			ScrollView sc = new ScrollView () {
				Content = s,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand
			};

			// Finally, add the scrollview to the page (this):
			AddChildView (sc);
		}


		/// <summary>
		/// Refresh page - sets the selected date and the minimum and maximum
		/// limits of the date picker.
		/// </summary>
		public override void Refresh ()
		{
			// Assigning a Date that differs from the current one raises DateSelected, which runs
			// QueryTasksWithDate and model.Refresh. The limits allow 365 days either side of now.
			datePicker.Date = model.SelectedDate;
			datePicker.MinimumDate = DateTime.Now.AddDays(-365);
			datePicker.MaximumDate = DateTime.Now.AddDays (365);
		}



		/// <summary>
		/// Create a task layout to be cached by the adapter - and then within
		/// this, we can set the containing data via bindings that will be very
		/// fast, providing a smooth scrolling experience.
		/// The views are not layed out, so the code is straightforward, reminding
		/// one of XML page descriptions.
		/// </summary>
		ClickableFrame CreateTodoTask(TaskView tv) {

			Label title = new Label () {
				Text = tv.Careplan,
				Style = (Style) Application.Current.Resources ["SmallTextStyle"],
				TextColor = (Color)Application.Current.Resources ["LightTextColor"],
				HorizontalOptions = LayoutOptions.StartAndExpand
			};
			Image icon = new Image () {
				Source = "icon_open_light.png",
				HorizontalOptions = LayoutOptions.End,
				WidthRequest = LibStyles.Dims[19],
				HeightRequest = LibStyles.Dims[19]
			};
			StackLayout s1 = new StackLayout () {
				Children = { title, icon },
				Orientation = StackOrientation.Horizontal
			};

			Label activity = new Label () {
				Text = tv.Title,
				Style = (Style) Application.Current.Resources ["NavigateTextStyle"]
			};
			Label time = new Label () {
				Text = tv.TimeStr,
				Style = (Style) Application.Current.Resources ["SmallLabelStyle"],
				TextColor = (Color)Application.Current.Resources ["LightTextColor"]
			};
			StackLayout s0 = new StackLayout () {
				Children = { s1, activity, time },
				Orientation = StackOrientation.Vertical
			};

			ClickableFrame box = new ClickableFrame () {
				PressedColor = (Color)Application.Current.Resources ["LightPressedColor"],
				Style = (Style) Application.Current.Resources ["OpenFieldStyle"],
				Padding = LibStyles.Dims[11],
				Content = s0
			};

			return box;
		}



		ClickableFrame CreateDoneTask(TaskView tv) {

			Label title = new Label () {
				Text = tv.Careplan,
				Style = (Style) Application.Current.Resources ["SmallTextStyle"],
				HorizontalOptions = LayoutOptions.StartAndExpand
			};
			Image icon = new Image () {
				Source = "icon_done.png",
				HorizontalOptions = LayoutOptions.End,
				WidthRequest = LibStyles.Dims[19],
				HeightRequest = LibStyles.Dims[19]
			};
			StackLayout s1 = new StackLayout () {
				Children = { title, icon },
				Orientation = StackOrientation.Horizontal
			};

			Label activity = new Label () {
				Text = tv.Title,
				Style = (Style) Application.Current.Resources ["Heading4Style"]
			};
			Label time = new Label () {
				Text = tv.TimeStr,
				Style = (Style) Application.Current.Resources ["SmallLabelStyle"]
			};
			StackLayout s0 = new StackLayout () {
				Children = { s1, activity, time },
				Orientation = StackOrientation.Vertical
			};

			ClickableFrame box = new ClickableFrame () {
				PressedColor = (Color)Application.Current.Resources ["DarkPressedColor"],
				Style = (Style) Application.Current.Resources [STYLE_FIELD_TASKDONE],
				Padding = LibStyles.Dims[11],
				Content = s0
			};

			return box;
		}


		/// <summary>
		/// The argument is not used. Both lists are read from the model. A heading is shown only
		/// when its list has at least one task.
		/// </summary>
		public void OnViewData (IList<TaskView> data) {
			todoList.SetData (model.TodoTasks);
			if (model.TodoTasks.Count == 0)
				todoLabel.IsVisible = false;
			else
				todoLabel.IsVisible = true;
			doneList.SetData (model.DoneTasks);
			if (model.DoneTasks.Count == 0)
				doneLabel.IsVisible = false;
			else
				doneLabel.IsVisible = true;
		}


		/// <summary>
		/// Sets the status, which is inherited from the view interface IViewGUI.
		/// The method must be called before data is set for the data to have any effect (it seems)
		/// </summary>
		/// <param name="status">Status.</param>
		/// <param name="active">Active.</param>
		public void OnViewStatus(int status, bool active) {
			// While the query runs, the headings and the empty notice are hidden. Afterwards only
			// the empty notice is set here, and OnViewData restores the headings.
			indicator.IsVisible = active;
			if (active) {
				todoLabel.IsVisible = false;
				doneLabel.IsVisible = false;
				emptyLabel.IsVisible = false;
			} else
				emptyLabel.IsVisible = (model.TotalTasks == 0);
		}


		/// <summary>
		/// Queries the tasks with date.
		/// This method is called, when the date has changed in the
		/// picker. We then tell the model's logic to update its
		/// selected date and query the pertinent tasks, and then
		/// refresh, which will then perform an asynchronous query on
		/// the datalayer and update our views via OnViewData and
		/// OnViewStatus.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">Event.</param>
		void QueryTasksWithDate(object sender, DateChangedEventArgs e) {
			model.SelectedDate = e.NewDate;
			model.Refresh ();
		}


		/// <summary>
		/// Task has been pressed in the listview, so 
		/// show the target task, as determined by the
		/// Task bundle.
		/// </summary>
		void OnTodoPressed(int index) {
			model.TodoTaskSelected (index);
		}
		void OnDonePressed(int index) {
			model.DoneTaskSelected (index);
		}


	}


	/// <summary>
	/// Wraps one Task for display. Instances sort by Time and then by Title, so a list of them
	/// sorts chronologically.
	/// </summary>
	public class TaskView : IComparable {
		public Task Task { get; }
		public string Careplan { 
			get {
				// Falls back to the video title when there is no care plan title, and to an empty
				// string when the task has neither.
				if (Task.carePlan?.title != null) return Task.carePlan.title;
				if (Task.videoMeeting != null) return HealthStrings.video_video_title;
				return "";  // should not happen...
			}
		}
		public string Title { get; set; }
		public DateTimeOffset Time { get; set; }
		/// <summary>
		/// The quoted colon fixes the separator whatever the culture, e.g. "14:05". When no time
		/// was found, Time keeps its default value and shows as 00:00.
		/// </summary>
		public string TimeStr { get { return HealthStrings.careplan_activity_timing + ": " + Time.ToString ("HH':'mm"); } }
		/// <summary>
		/// Only the exact status "completed" counts as done.
		/// </summary>
		public bool IsDone { get { return Task.status == "completed"; } }

	

		public TaskView(Task t) {
			Task = t;

			// Note: We always show 'local' time in the app.

			// proper title - localize if Video Chat or Questionnaire,
			// use observation's CA as title otherwise (user-written)
			if (t.videoMeeting != null) {
				string desc = t.videoMeeting.appointment.description;
				if (desc == null || desc == "")
					desc = HealthStrings.video_video_title;
				else
					desc = HealthStrings.video_item_subject + " " + desc;
				// Long video titles are cut to 36 characters plus "...". A 50-character
				// description becomes 39 characters.
				if (desc.Length > 36)
					Title = desc.Substring (0, 36) + "...";
				else
					Title = desc;
			}
			else if (t.questionnaire != null) {
				// When none of these branches match, Title stays null.
				Title = t.questionnaire.title;
			}
			else if ( t.observation!=null && t.observation.identifier!=null && t.observation.identifier.Count>0 ) {
				Title = t.observation.identifier [0].value;
			}

			// time:
			if (t.videoMeeting != null) {
				// Times are converted to local time, because the app always shows local time. A
				// task with neither source keeps the default Time.
				Time = t.videoMeeting.appointment.start.ToLocalTime();
			}
			else if (t.restriction?.period?.start != null) {
				Time = t.restriction.period.start.ToLocalTime();
			}
		}


		/// <summary>
		/// Only id and status are compared, so a change in any other field does not make the tasks
		/// differ.
		/// </summary>
		public bool SameTask (Task other) {
			if (Task.id != other.id) return false;
			if (Task.status != other.status) return false;

			// what is not in model is considered immaterial...
			return true;
		}



		// This allows us to sort on time, which is the natural sorting here.
		public int CompareTo (Object obj)
		{
			// A null object sorts after this one.
			if (obj == null) return -1;

			TaskView other = obj as TaskView;
			if (other != null) {
				// Equal times are ordered by Title. A null Title here falls back to the time
				// comparison, which returns 0.
				if ((Time.CompareTo (other.Time)==0) && (Title!=null)) {
					return Title.CompareTo (other.Title);
				} else
					return Time.CompareTo (other.Time);
			} else
				throw new ArgumentException("Object is not a TaskView");
		}

	}

}
