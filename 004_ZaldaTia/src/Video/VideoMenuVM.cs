using System;
using System.Collections.Generic;
using System.Text;

using VelriRen;
using VelriRen.App;
using VelriRen.Log;
using VelriRen.Session;
using VelriRen.UI.Model;
using VelriRen.Util;

using PeldeVan.Fhir.Data;

using ZaldaTia.Careplan;
using ZaldaTia.Queries;

namespace ZaldaTia.Video
{
	/// <summary>
	/// View model for the video menu. Handles several main operations:
	/// * Setup of video controller for the current view session.
	/// * Reminder query activation.
	/// </summary>
	public class VideoMenuVM: DataViewModel<IList<TaskView>>,
		IQueryListener<IList<Task>>, ITransactionListener
	{
		/// <summary>
		/// Tasks are queried from the moment the view is shown until this many days ahead.
		/// </summary>
		public static readonly int PLANNED_DAYS = 7;

		#region Instance Data

		// Set for easy access to logger
		private Logger log;

		// For reminders
		private GetVideoMeetingPatientTasks taskQuery;

		// Task info "cache"
		private bool update;

		private string selectedTask;

		// The menu options on this screen.
		public MenuList Options { get; private set;}


        public List<TaskView> CurrentTasks { get; private set; }

        public List<TaskView> PlannedTasks { get; private set; }

		/// <summary>
		/// Without a listener the menu is never reported active. Otherwise it follows the task
		/// query.
		/// </summary>
		public override bool IsActive
		{
			get
			{
				if (listener == null) return false;
				return taskQuery.IsActive();
			}
		}

		#endregion

		public VideoMenuVM(ModuleController mc, string id) : base(mc, id)
		{
			log = mc.Log;
			Name = HealthStrings.video_list_title;

			// Prepare options
			Options = new MenuList(null);
			Options.AddItem(new MenuItem { Label = HealthStrings.video_reqlist_title,
							ViewId = "videoReqList",
							ViewMode = ViewMode.Model });
			Options.AddItem(new MenuItem { Label = HealthStrings.video_list_request,
							ViewId = "videoRequest",
							ViewMode = ViewMode.Model });
			Options.Gui = mc.Gui;

			// Prepare task tables
			CurrentTasks = new List<TaskView>();
			PlannedTasks = new List<TaskView>();

			Summary = "";
			Count = 0;
		}


		/// <summary>
		/// Forces the next query data to rebuild the lists and summary even when nothing changed.
		/// </summary>
		public override void OnViewShown(IViewGUI view)
		{
			update = true;
			if (listener != null)
			{
				var sound = App.GetSoundManager();
				sound?.RequestPermissions();
			}

			var db = Controller.GetDataLayer();
			if (db == null)
			{
				log.Error("No data layer for VideoMenu View");
				return;
			}

			// The query is shared through the data layer by name. An existing one is reused, and a
			// new one is added only if none is registered.
			taskQuery = (GetVideoMeetingPatientTasks)db.GetTransaction(GetVideoMeetingPatientTasks.NAME);
			if (taskQuery == null)
			{
				taskQuery = new GetVideoMeetingPatientTasks();
				taskQuery.RefreshRate = 13 * 1000;
				db.AddTransaction(taskQuery);
			}

			// The window moves each time the view is shown, because From and To are taken from the
			// current time.
			taskQuery.From = DateTime.Now;
			taskQuery.To = DateTime.Now.AddDays(PLANNED_DAYS);
			taskQuery.SetQueryListener(this);
			taskQuery.Run();  // Will listen to normal updates too.
		}
		
		
		/// <summary>
		/// Only detaches this listener. The query stays registered in the data layer.
		/// </summary>
		public override void OnViewHidden()
		{
			taskQuery?.SetQueryListener(null);
			taskQuery = null;
        }

        public override void Refresh()
		{
			CurrentTasks.Clear();
			PlannedTasks.Clear();

			update = true;
			if (taskQuery!=null)
			{
				// The running query is cancelled before it is rerun, and the cleared lists force a
				// rebuild on the next data.
				taskQuery.Cancel(false);
				taskQuery.Run();
			}
		}

		
		// ============ IQueryListener<Task> Implementation ==============
		
		/// <summary>
		/// Callback from the reminder query. Update the state upon query data reception.
		/// </summary>
		/// <param name="name"></param>
		/// <param name="data"></param>
		public void OnQueryData(string name, IList<Task> data)
		{
			// Null data leaves the lists and summary as they were.
			if (data == null) {
				return;
			}

			DateTimeOffset? nextMeeting = null;
			var currents = new List<TaskView>();
			var planneds = new List<TaskView>();
			
			log.Debug("Video meeting query returned # items", null, data.Count);
			// Only "in-progress" (current) and "ready" (planned) tasks are kept. Others are
			// dropped and never count as the next meeting.
			foreach (var task in data) {
				TaskView view = null;
				if (task.status == "in-progress") {
					view = new TaskView(task);
					currents.Add(view);
				}
				else if (task.status == "ready") {
					view = new TaskView(task);
					planneds.Add(view);
				}
				// Check out the earliest meeting
				if (view != null)
				{
					// The continue only skips the assignment, leaving nextMeeting as the earliest
					// Time among the kept tasks.
					if (nextMeeting != null)
					{
						if (view.Time >= nextMeeting) continue;
					}
					nextMeeting = view.Time;
				}
			}
			
			// Sorting makes the position-by-position comparison below meaningful.
			currents.Sort();
			planneds.Sort();
			
			// The loops below run only when the counts match, so indexing the old lists stays in
			// range.
			if ((currents.Count != CurrentTasks.Count)
					|| (planneds.Count != PlannedTasks.Count))
						update = true;
			
			if (!update)
			{
				for (int i = 0; i < currents.Count; i++) {
					if (!currents[i].SameTask(CurrentTasks[i].Task))
					{
						update = true;
						break;
					}
				}
			}
			if (!update)
			{
				for (int i = 0; i < planneds.Count; i++)
				{
					if (!planneds[i].SameTask(PlannedTasks[i].Task))
					{
						update = true;
						break;
					}
				}
			}
			
			if (update)
			{
				// The lists are replaced, not changed in place, so any list handed out earlier
				// keeps its old contents.
				CurrentTasks = currents;
				PlannedTasks = planneds;
				Count = CurrentTasks.Count + PlannedTasks.Count;
				
				log.Debug("Video meetings updated, has # meetings", null, Count);
				
				// Note: The code in this if-block does not apply when VideoMenuView is viewed from
				// another control, in which case the listener will be set.
				if (listener == null)
				{
					// Prepare summary text for the main menu. Create summary string components.
					var stb = new StringBuilder();
					// e.g. Count 3 gives video_summary_multi formatted with 3.
					if (Count == 0) stb.Append(HealthStrings.video_summary_none);
					else if (Count == 1) stb.Append(HealthStrings.video_summary_one);
					else stb.Append(string.Format(HealthStrings.video_summary_multi, Count));
					
					if (nextMeeting != null)
					{
						stb.Append('\n');
						stb.Append(HealthStrings.video_summary_next).Append(' ');
						var next = (DateTimeOffset)nextMeeting;
						// A meeting today shows the "today" word. Any other day is shown as day
						// and month name in the current culture, followed by the short time.
						if (next.Date == DateTimeOffset.Now.Date) stb.Append(LibStrings.unit_time_today);
						else stb.Append(next.ToString("d. MMMM"));
						stb.Append(' ').Append(next.ToString("t"));
					}
					
					Summary = stb.ToString();
					View?.Refresh(); // Main menu may want to update summary
				}
				else
				{
					listener.OnViewData(PlannedTasks);
				}
			}
			
			// Cleared after every batch so that only real changes rebuild next time. A pending
			// selection is retried against the new lists.
			update = false;
			if (selectedTask != null) FindSelectedTask();
		}

		/// <summary>
		/// Update the view according to the transaction status.
		/// </summary>
		/// <param name="name"></param>
		/// <param name="status"></param>
		public void OnTransactionStatus(string name, int status)
		{
			if (listener != null)
			{
				// Bit value 16 sets active only until the task query has a positive Timestamp.
				bool active = (status & 16) != 0;
				if (taskQuery != null) if (taskQuery.Timestamp > 0) active = false;

				listener.OnViewStatus(ServiceStatus.StatusCatFromFlags((byte)status), active);
			}
		}
		
		public void SelectTask(string taskId)
		{
			selectedTask = taskId;
			FindSelectedTask();
		}

		/// <summary>
		/// Only current tasks can match. A match joins and clears the selection, and no match
		/// leaves it pending.
		/// </summary>
		private void FindSelectedTask() {
			foreach (var current in CurrentTasks)
			{
				if (current.Task.id == selectedTask)
				{
					((VideoController)Controller).JoinMeeting(current.Task);
					selectedTask = null;
					return;
				}
			}
		}

		public void OnSelected(TaskView tv)
		{
			((VideoController)Controller).JoinMeeting(tv.Task);
		}

		/// <summary>
		/// An out-of-range index is logged and ignored.
		/// </summary>
		public void CurrentTaskSelected(int index)
		{
			if ((index >= 0) && (index < CurrentTasks.Count)) OnSelected(CurrentTasks[index]);
			else log.Error("Invalid index # in CurrentTasks", null, index);
		}

		public void PlannedTaskSelected(int index)
		{
			if ((index >= 0) && (index < PlannedTasks.Count)) OnSelected(PlannedTasks[index]);
			else log.Error("Invalid index # in PlannedTasks", null, index);
		}


		public void OnOption(MenuItem mid)
		{
			Gui.RequestView(mid.ViewId, mid.ViewMode);
		}

	}
}
