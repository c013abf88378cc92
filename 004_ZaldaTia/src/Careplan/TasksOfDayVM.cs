using System;
using System.Collections.Generic;
using System.Text;
using ZaldaTia.Queries;
using VelriRen.App;
using VelriRen.Log;
using VelriRen.Session;
using VelriRen.UI;
using VelriRen.Util;

namespace ZaldaTia.Careplan
{
	public class TasksOfDayVM : DataViewModel<IList<TaskView>>, IQueryListener<IList<PeldeVan.Fhir.Data.Task>>, ITransactionListener
	{
		/// <summary>
		/// TaskSelected refuses tasks more than this many hours ahead and shows an alert instead.
		/// </summary>
		public static readonly int FUTURE_TASK_HOURS = 12;

		private GetPatientTasksOfTheDay query;
		public DateTime SelectedDate { set; get; }

		public List<TaskView> TodoTasks
		{
			private set;
			get;
		}
		public List<TaskView> DoneTasks
		{
			private set;
			get;
		}
		public int TotalTasks
		{
			get { return TodoTasks.Count + DoneTasks.Count; }
		}

		public override bool IsActive
		{
			// With a listener attached this reads query, which is null before OnViewShown and
			// after OnViewHidden.
			get { return listener == null ? false : query.IsActive(); }
		}

		/// <summary>
		/// Forces the next OnQueryData to replace the lists even if they are unchanged. It is set
		/// by showing, Refresh and SetTaskDone, and cleared after every result.
		/// </summary>
		bool update;

		public TasksOfDayVM(ModuleController mc, string id) : base(mc, id)
		{
			Name = HealthStrings.careplan_tasklist_title;
			SelectedDate = DateTime.Now.Date;
			TodoTasks = new List<TaskView>();
			DoneTasks = new List<TaskView>();

			Summary = "";
			Count = 0;
		}

        public Logger GetLogger()
        {
            return Controller.Log;
        }

		//-----------------------------------------------
		// DralavanViewModel interface
		//-----------------------------------------------

		public override void OnViewShown(IViewGUI view) {
			// Forces the first result after showing to publish, even if it matches the lists kept
			// from last time.
			update = true;
			view.Refresh();

			IDataLayer dl = Controller.GetDataLayer();
			// Looking the query up by name reuses an instance from an earlier showing, along with
			// its data. A new query is cached always, refreshed every 12000 ms, and registered on
			// the data layer.
			query = (GetPatientTasksOfTheDay) dl.GetTransaction(GetPatientTasksOfTheDay.NAME);
			if (query == null) {
				query = new GetPatientTasksOfTheDay();
				query.RefreshRate = 12000;
				query.Cacheable = Transaction.CACHE_ALWAYS;
				query.SelectedDate = SelectedDate;
				dl.AddTransaction(query);
			} else if (query.SelectedDate != SelectedDate) {
				query.SelectedDate = SelectedDate;
			}
			query.SetQueryListener(this);
			query.Run();
		}

		public override void OnViewHidden()
		{
			if (query != null) { query.SetListener(null); }
			query = null;
			// The date goes back to today on hide, so the next showing starts on the current day.
			if (SelectedDate != DateTime.Now.Date)
			{
				SelectedDate = DateTime.Now.Date;
			}
		}

		public override void Refresh()
		{
			TodoTasks.Clear();
			DoneTasks.Clear();
			update = true;
			if (query != null)
			{
				// Cancels the query and reruns it for SelectedDate. The cleared lists and the
				// update flag make the next result publish unconditionally.
				query.Cancel(false);
				query.SelectedDate = SelectedDate;
				query.Run();
			}
		}

		//-----------------------------------------------
		// IQueryListener<IList<Task>> interface
		//-----------------------------------------------

		public void OnQueryData(string name, IList<PeldeVan.Fhir.Data.Task> data)
		{
			// A null result leaves the lists and the update flag untouched.
			if (data == null) return;
			DateTimeOffset? nextTask = null;
			List<TaskView> newPending = new List<TaskView>();
			List<TaskView> newComplete = new List<TaskView>();

			Controller.Log.Debug("Task query returned # items", null, data.Count);

			foreach (PeldeVan.Fhir.Data.Task tk in data)
			{
				// Tasks without a restriction period are skipped and appear in neither list.
				if (tk.restriction?.period == null)
				{
					Controller.Log.Warn("Task with no restriction period");
					continue;
				}
				TaskView view = new TaskView(tk);
				if (tk.status == "completed")
				{
					newComplete.Add(view);
				}
				else if (tk.status != "cancelled")
				{
					// Cancelled tasks reach neither list. nextTask keeps the earliest pending
					// time: for pending tasks at 09:00, 14:00 and 08:30, it ends at 08:30.
					newPending.Add(view);
					if (nextTask != null && view.Time >= nextTask) continue;
					nextTask = view.Time;
				}
			}
			newPending.Sort();
			newComplete.Sort();
			// Compare new list of tasks with former list to decide whether we should update the data.

			if (newPending.Count != TodoTasks.Count || newComplete.Count != DoneTasks.Count) update = true;
			// The element-by-element compare runs only when both counts match. It relies on both
			// lists being sorted, so equal positions line up.
			if (!update) {
				for (int x = 0; x < newPending.Count; x++)
				{
					if (!newPending[x].SameTask(TodoTasks[x].Task))
					{
						update = true;
						break;
					}
				}
			}
			if (!update) {
				for (int x = 0; x < newComplete.Count; x++)
				{
					if (!newComplete[x].SameTask(DoneTasks[x].Task))
					{
						update = true;
						break;
					}
				}
			}
			if (update)
			{
				TodoTasks = newPending;
				DoneTasks = newComplete;
				Controller.Log.Info("TodoTasks updated, list has # tasks", null, TodoTasks.Count);
				Controller.Log.Info("DoneTasks updated, list has # tasks", null, DoneTasks.Count);
				// No listener means summary mode. For example, 3 pending tasks give the multi text
				// formatted with 3, followed by a newline and the earliest pending time in
				// short-time format.
				if (listener == null)
				{
					Count = TodoTasks.Count;
					StringBuilder bld = new StringBuilder();
					if (Count == 0) {
						bld.Append(HealthStrings.careplan_tasklist_none);
					}
					else if (Count == 1) {
						bld.Append(HealthStrings.careplan_tasklist_one);
					}
					else {						
						bld.Append(string.Format(HealthStrings.careplan_tasklist_multi, Count));
					}
					if (nextTask != null) {
						bld.Append('\n');
						bld.Append(string.Format(HealthStrings.careplan_tasklist_nexttime, ((DateTimeOffset)nextTask).ToString("t")));
					}
					Summary = bld.ToString();
					View?.Refresh();
				}
				else
				{
					listener.OnViewData(TodoTasks);
				}
			}
			// Reset so later identical results are ignored.
			update = false;
		}

		//-----------------------------------------------
		// ITransactionListener interface
		//-----------------------------------------------

		public void OnTransactionStatus(string name, int status)
		{
			if (listener != null)
			{
				int dstate = status;
				// Once the query has a positive Timestamp, bit 16 is masked out of the second
				// argument. The status category is still computed from the unmasked status.
				if (query != null && query.Timestamp > 0) dstate &= ~16;
				listener.OnViewStatus(ServiceStatus.StatusCatFromFlags((byte) status), (dstate & 16) != 0);
			}
		}

		//-----------------------------------------------
		// Other public methods
		//-----------------------------------------------

		public void TaskSelected(TaskView task)
		{
			Controller.Log.Debug("Open Task $", task.Title, 0);
			// A task with a video meeting is handed to the "Video" module whatever its time.
			// Nothing happens if that module is absent.
			if (task.Task?.videoMeeting != null)
			{
				Video.VideoController vc = (Video.VideoController)App.GetModuleController("Video");
				if (vc != null) vc.JoinMeeting(task.Task);
				return;
			}
			// Example: at 08:00 the limit is 20:00, so a task at 21:00 triggers the alert.
			if (task.Time > DateTimeOffset.Now.AddHours(FUTURE_TASK_HOURS))
			{
				Controller.Gui.ShowAlert(HealthStrings.careplan_task_notyet, 
				                        string.Format(HealthStrings.careplan_task_notyetmsg, FUTURE_TASK_HOURS.ToString()),
				                        VelriRen.LibStrings.common_button_ok);
				return;
			}
			// A task with neither a questionnaire nor an observation does nothing.
			if (task.Task?.questionnaire != null)
			{
				((CareController) Controller).DoTaskQuestionnaire(task.Task);
			}
			else if (task.Task?.observation != null)
			{
				((CareController) Controller).DoTaskObservation(task.Task);
			}
		}

		public void TodoTaskSelected(int index)
		{
			// An out-of-range index is logged and ignored.
			if (index < 0 || index >= TodoTasks.Count)
			{
				Controller.Log.Error("Invalid index # in TodoTasks", null, index);
				return;
			}
			TaskSelected(TodoTasks[index]);
		}

		public void DoneTaskSelected(int index)
		{
			if (index < 0 || index >= DoneTasks.Count)
			{
				Controller.Log.Error("Invalid index # in DoneTasks", null, index);
				return;
			}
			TaskSelected(DoneTasks[index]);
		}

        public void SetTaskDone(string tid)
        {
            TaskView foundTask = null;
            foreach (TaskView tv in TodoTasks)
            {
                if (tv.Task.id == tid)
                {
                    foundTask = tv;
                    break;
                }
            }
            if (foundTask != null) {
                TodoTasks.Remove(foundTask);
                foundTask.Task.status = "completed";
                Controller.Log.Info("Adding completion to task $", foundTask.Title, 0);
                DoneTasks.Add(foundTask);
                DoneTasks.Sort();
                update = true;
				if (listener != null) listener.OnViewData(TodoTasks);
            }
        }
	}
}
