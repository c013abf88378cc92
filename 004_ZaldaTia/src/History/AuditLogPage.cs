/*
 * Shows a patient's audit log for a chosen date range as a list of grouped entries. Changing
 * either date picker writes both dates into AuditLogVM and calls its Refresh. The view model
 * pushes them into the audit-log query. When the raw events come back, OnQueryData merges runs of
 * similar events into AuditEntry objects, sorts them and passes them to the page's OnViewData.
 * Each list row is an AuditlogCell bound to an entry's display properties.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Microcharts;
using Microcharts.Forms;

using Xamarin.Forms;

using VelriRen.App;
using VelriRen.Session;
using VelriRen.XF;
using VelriRen.XF.Adapters;
using VelriRen.XF.Views;

namespace ZaldaTia.History
{
  public class AuditLogPage : TopBarPage, IDataView<IList<AuditEntry>>
  {
    AuditLogVM model;

    ListView listView;
    ActivityIndicator indicator;
    Label emptyLabel;

    DralavanDatePicker datePickerStart, datePickerEnd;
    /// <summary>
    /// Guard for OnDatePicked. It is cleared while code sets picker dates itself, so the
    /// DateSelected events this raises don't write back to the model or start another query.
    /// </summary>
    bool datePickersEnabled = true;

    public AuditLogPage(DralavanViewModel vm) : base(vm)
    {
      model = (AuditLogVM)vm;

      Label headingLabel = new Label()
      { 
        Style = (Style) Xamarin.Forms.Application.Current.Resources["Heading3Style"],
        Text = HealthStrings.history_auditlog_title,
        Margin = new Thickness(0, VelriRen.LibStyles.Dims[11], 0, 0)
      };

      Label instructionLabel = new Label()
      { 
        Style = (Style) Xamarin.Forms.Application.Current.Resources["BodyTextStyle"],
        Text = HealthStrings.history_auditlog_instr,
        Margin = new Thickness(0, 0, 0, VelriRen.LibStyles.Dims[12])
      };

      Grid grid = new Grid()
      {
        ColumnDefinitions =
         { 
           new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) },
           new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) }
         },
        RowDefinitions =
        {
          new RowDefinition() { Height = new GridLength(0, GridUnitType.Auto) },
          new RowDefinition() { Height = new GridLength(0, GridUnitType.Auto) }
        },
        ColumnSpacing = VelriRen.LibStyles.Dims[11],
        HorizontalOptions = LayoutOptions.FillAndExpand,
        Margin = new Thickness(0, 0, 0, VelriRen.LibStyles.Dims[12])
      };

      Label startLabel = new Label()
      {
        Style = (Style)Xamarin.Forms.Application.Current.Resources["InputLabelStyle"],
        Text = HealthStrings.history_list_from
      };
      grid.Children.Add(startLabel, 0, 0);
      Label endLabel = new Label()
      {
        Style = (Style)Xamarin.Forms.Application.Current.Resources["InputLabelStyle"],
        Text = HealthStrings.history_list_to
      };
      grid.Children.Add(endLabel, 1, 0);

      datePickerStart = new DralavanDatePicker()
      {
        Style = (Style) Xamarin.Forms.Application.Current.Resources["DatePickerStyle"],
        Image = "view_date"
      };
      datePickerStart.DateSelected += OnDatePicked;
      grid.Children.Add(datePickerStart, 0, 1);
      datePickerEnd = new DralavanDatePicker()
      {
        Style = (Style)Xamarin.Forms.Application.Current.Resources["DatePickerStyle"],
        Image = "view_date"
      };
      datePickerEnd.DateSelected += OnDatePicked;
      grid.Children.Add(datePickerEnd, 1, 1);

      indicator = new ActivityIndicator()
      {
        Style = (Style) Xamarin.Forms.Application.Current.Resources["ActIndStyle"],
        IsRunning = true,
        HorizontalOptions = LayoutOptions.Center
      };
      emptyLabel = new Label()
      {
        Style = (Style)Xamarin.Forms.Application.Current.Resources["LargeTextStyle"],
        Text = HealthStrings.history_auditlog_empty,
        Margin = new Thickness(0, VelriRen.LibStyles.Dims[11]),
        IsVisible = false
      };

      listView = new ListView()
      {
        BackgroundColor = Color.Transparent,
        VerticalOptions = LayoutOptions.FillAndExpand,
        ItemTemplate = new DataTemplate(typeof(AuditlogCell)),
        RowHeight = -1,
        HasUnevenRows = true,
        IsVisible = false,
        SelectionMode = ListViewSelectionMode.None
      };

      StackLayout layout = new StackLayout()
      {
        Children =
        {
          headingLabel,
          instructionLabel,
          grid,
          indicator,
          emptyLabel,
          listView
        },
        HorizontalOptions = LayoutOptions.FillAndExpand,
        VerticalOptions = LayoutOptions.FillAndExpand,
        Margin = new Thickness(VelriRen.LibStyles.Dims[15], 0)
      };

      this.AddChildView(layout);

      this.AddAdapterViews(new HomeButtonAdapter(vm));
    }

    public override void Refresh()
    {
      // Copies the model's dates into both pickers with the guard down. Both pickers are limited
      // to the last 365 days, up to the current time.
      datePickersEnabled = false;
      datePickerStart.Date = model.StartDate;
      datePickerStart.MinimumDate = DateTime.Now.AddDays(-365);
      datePickerStart.MaximumDate = DateTime.Now;
      datePickerEnd.Date = model.EndDate;
      datePickerEnd.MinimumDate = DateTime.Now.AddDays(-365);
      datePickerEnd.MaximumDate = DateTime.Now;
      datePickersEnabled = true;
    }

    public void OnViewData(IList<AuditEntry> data)
    {
      // A null or empty result hides the list and shows the empty message. Otherwise the new
      // entries become the list's items source.
      if (data == null || data.Count == 0)
      {
        listView.IsVisible = false;
        emptyLabel.IsVisible = true;
      }
      else
      {
        listView.ItemsSource = data;
        listView.IsVisible = true;
        emptyLabel.IsVisible = false;
      }
    }

    public void OnViewStatus(int status, bool active)
    {
      // The spinner follows the query's active state. The empty message is hidden while a query
      // runs, and OnViewData sets it again when results arrive.
      indicator.IsVisible = active;

      if (active)
      {
        emptyLabel.IsVisible = false;
      }
    }

    void OnDatePicked(object sender, DateChangedEventArgs e)
    {
      // Only user picks get here, because programmatic date changes run with the guard down.
      if (datePickersEnabled)
      {
        // A start later than the end is moved to the day before the end. For example, start 10th
        // and end 5th becomes start 4th. The guard stops that assignment from re-entering this
        // handler.
        if (datePickerStart.Date > datePickerEnd.Date)
        {
          datePickersEnabled = false;
          datePickerStart.Date = datePickerEnd.Date.AddDays(-1);
          datePickersEnabled = true;
        }

        // Both dates are always sent, even if only one picker changed, and then a new query is
        // run.
        model.StartDate = datePickerStart.Date;
        model.EndDate = datePickerEnd.Date;
        emptyLabel.IsVisible = false;
        model.Refresh();
      }
    }
  }

  /// <summary>
  /// Bindings use string property names of AuditEntry, so renaming those properties breaks the row
  /// text without a compile error.
  /// </summary>
  public class AuditlogCell : ViewCell
  {
    public AuditlogCell()
    {
      Label timeStr = new Label()
      {
        Style = (Style) Xamarin.Forms.Application.Current.Resources["SmallTextStyle"],
        HorizontalOptions = LayoutOptions.FillAndExpand,
        Margin = 0
      };
      timeStr.SetBinding(Label.TextProperty, "TimeString");

      Label actStr = new Label()
      {
        Style = (Style) Xamarin.Forms.Application.Current.Resources["SmallLabelStyle"],
        Margin = 0,
        HorizontalOptions = LayoutOptions.End
      };
      actStr.SetBinding(Label.TextProperty, "Action");

      StackLayout timeActLayout = new StackLayout()
      {
        Children = { timeStr, actStr },
        Orientation = StackOrientation.Vertical
      };

      Label entityStr = new Label()
      {
        Style = (Style) Xamarin.Forms.Application.Current.Resources["SmallLabelStyle"],
        Margin = 0
      };
      entityStr.SetBinding(Label.TextProperty, "Entity");

      Label userStr = new Label()
      {
        Style = (Style) Xamarin.Forms.Application.Current.Resources["SmallTextStyle"],
        Margin = 0
      };
      userStr.SetBinding(Label.TextProperty, "UserName");

      View = new StackLayout()
      {
        Children = { timeActLayout, entityStr, userStr },
        Orientation = StackOrientation.Horizontal,
        Spacing = 0,
        Margin = new Thickness(0, VelriRen.LibStyles.Dims[11])
      };
    }
  }

  /// <summary>
  /// Groups one or more raw audit events that share action, entity and user into a single display
  /// row. It tracks the earliest event, the latest time and the event count.
  /// </summary>
  public class AuditEntry : IComparable<AuditEntry>
  {
    public string Action { get; }
    public string Entity { get; }
    public string UserName { get; }
    public string TimeString { get; }

    public PeldeVan.Fhir.Data.AuditEvent FirstEvent { get; private set; }
    public int EventCount { get; private set; }

    /// <summary>
    /// Follows FirstEvent, so it moves if AddEvent finds an earlier event.
    /// </summary>
    public DateTimeOffset StartTime { get => FirstEvent.recorded; }
    public DateTimeOffset EndTime { get; private set; }

    /// <summary>
    /// Maps the one-letter action code and the resource type to localized text; unknown values
    /// become an empty string. Equals is called on action and mainEntity, so both must be non-null.
    /// </summary>
    public AuditEntry(PeldeVan.Fhir.Data.AuditEvent fae)
    {
      // Action strings
      if (fae.action.Equals("C"))
        Action = HealthStrings.history_audit_create;
      else if (fae.action.Equals("R"))
        Action = HealthStrings.history_audit_read;
      else if (fae.action.Equals("U"))
        Action = HealthStrings.history_audit_update;
      else if (fae.action.Equals("D"))
        Action = HealthStrings.history_audit_delete;
      else
        Action = "";
      
      // Entity name
      if (fae.mainEntity.Equals("Device"))
        Entity = HealthStrings.measure_device_objname;
      else if (fae.mainEntity.Equals("Questionnaire"))
        Entity = HealthStrings.question_questionnaire_objname;
      else if (fae.mainEntity.Equals("CarePlan"))
        Entity = HealthStrings.careplan_plan_objname;
      else if (fae.mainEntity.Equals("Observation"))
        Entity = HealthStrings.measure_observation_objname;
      else if (fae.mainEntity.Equals("Task"))
        Entity = HealthStrings.careplan_task_objname;
      else if (fae.mainEntity.Equals("QuestionnaireResponse"))
        Entity = HealthStrings.question_response_objname;
      else if (fae.mainEntity.Equals("Patient"))
        Entity = HealthStrings.careplan_patient_objname;
      else
        Entity = "";

      FirstEvent = fae;
      // The history_audit_user format string receives the event's user name as its only argument.
      UserName = string.Format(HealthStrings.history_audit_user, fae.userName);
      TimeString = fae.recorded.LocalDateTime.ToString();
      EventCount = 1;
      EndTime = fae.recorded;
    }

    /// <summary>
    /// Counts the event and widens the time span. Only one bound moves per call: a later event sets
    /// EndTime, an earlier one becomes FirstEvent.
    /// </summary>
    public void AddEvent(PeldeVan.Fhir.Data.AuditEvent fae)
    {
      EventCount++;

      if (fae.recorded > EndTime)
        EndTime = fae.recorded;
      else if (fae.recorded < FirstEvent.recorded)
        FirstEvent = fae;
    }

    public bool IsSameEntry(PeldeVan.Fhir.Data.AuditEvent fae)
    {
      // Compared against FirstEvent only, with ordinal string equality. Time is checked by the
      // caller, not here.
      return FirstEvent.action == fae.action && FirstEvent.mainEntity == fae.mainEntity && FirstEvent.userName == fae.userName;
    }

    public int CompareTo(AuditEntry other)
    {
      // A null entry sorts before any real entry.
      if (other == null)
        return 1;
      return StartTime.CompareTo(other.StartTime);
    }
  }


  /// <summary>
  /// Runs the patient audit-log query for StartDate..EndDate and turns the returned events into
  /// grouped AuditEntry rows for the page.
  /// </summary>
  public class AuditLogVM : DataMappingVM<PeldeVan.Fhir.Data.AuditEvent, AuditEntry>
  {
    /// <summary>
    /// Both default to midnight of the current day, so a new view model queries just today.
    /// </summary>
    public DateTime StartDate { get; set; } = DateTime.Now.Date;
    public DateTime EndDate { get; set; } = DateTime.Now.Date;

    public AuditLogVM(ModuleController mc, string id) : base(mc, id) { }

    protected override DataQuery<IList<PeldeVan.Fhir.Data.AuditEvent>> GetQuery(IDataLayer dl)
    {
      // Reuses the query already registered in the data layer under its name. It creates and
      // registers one only on first use.
      Queries.GetPatientAuditLog q = (Queries.GetPatientAuditLog) dl.GetTransaction(Queries.GetPatientAuditLog.NAME);
      if (q == null)
      {
        q = new Queries.GetPatientAuditLog();
        dl.AddTransaction(q);
      }

      return q;
    }

    protected override void UpdateQuery(DataQuery<IList<PeldeVan.Fhir.Data.AuditEvent>> q)
    {
      Queries.GetPatientAuditLog gq = (Queries.GetPatientAuditLog)q;

      // Copies the page's current range onto the query before it runs.
      gq.From = StartDate;
      gq.To = EndDate;
    }

    protected override AuditEntry CreateItem(PeldeVan.Fhir.Data.AuditEvent source)
    {
      // OnQueryData below builds entries from groups of events and doesn't call this.
      return null;
    }

    public override void OnQueryData(string name, IList<PeldeVan.Fhir.Data.AuditEvent> qdata)
    {
      // Events are grouped in the order they arrive. Only neighbouring events can merge, so a
      // different event in between starts a new entry.
      List<AuditEntry> newData = new List<AuditEntry>();

      if (qdata != null)
      {
        AuditEntry entry = null;

        foreach (PeldeVan.Fhir.Data.AuditEvent e in qdata)
        {
          if (entry == null)
            entry = new AuditEntry(e);
          else
          {
            // An event merges only if it matches and falls within an hour of the entry's latest
            // time. Example: reads at 10:00, 10:40 and 11:30 form one entry, because 11:30 < 10:40
            // + 1h. A read at 12:45 starts a new one, because 12:45 is not < 12:30.
            if (entry.IsSameEntry(e) && e.recorded < entry.EndTime + TimeSpan.FromHours(1))
              entry.AddEvent(e);
            else
            {
              newData.Add(entry);
              entry = new AuditEntry(e);
            }
          }
        }
        // Flushes the last open entry, which the loop never adds itself.
        if (entry != null)
          newData.Add(entry);

        Controller.Log.Debug("Created # audit entries", null, newData.Count);

        // Sorts ascending by StartTime through AuditEntry.CompareTo.
        newData.Sort();
      }

      // A null result still replaces the data with an empty list and notifies the page, which then
      // shows the empty message.
      this.data = newData;
      if (this.listener != null)
        listener.OnViewData(this.data);
    }
  }
}
