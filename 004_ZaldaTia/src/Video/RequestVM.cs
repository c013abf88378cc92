using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using VelriRen;
using VelriRen.App;

namespace ZaldaTia.Video
{
// The form for requesting a video meeting: day, time of day (or a custom time) and subject
public class RequestVM : DralavanViewModel, INotifyPropertyChanged
{
  public event PropertyChangedEventHandler PropertyChanged;

  private int timeIndex;

  public DateTime DateInput { get; set; } = DateTime.Today;
  public List<string> TimeOptions { get; } = new List<string> {
    HealthStrings.video_request_morning, HealthStrings.video_request_afternoon,
    HealthStrings.video_request_allday, HealthStrings.video_request_customtime };
  /// <summary>
  /// Setting the index also raises IsCustomTime, because that value depends on the index; without
  /// it a binding on the custom-time field would not update.
  /// </summary>
  public int TimeIndex {
    get => timeIndex;
    set {
      if (value == timeIndex) return;
      timeIndex = value;
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(TimeIndex)));
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsCustomTime)));
    }
  }
  // The last option lets the user write the time
  public bool IsCustomTime => timeIndex == TimeOptions.Count - 1;
  public string TimeInput { get; set; }
  public string SubjectInput { get; set; }

  public RequestVM(ModuleController mc, string id) : base(mc, id)
  {
  }

  /// <summary>
  /// The time is sent as "yyyy-MM-dd" plus a space plus either the h:mm text or the chosen option
  /// label.
  /// </summary>
  public void MakeRequest()
  {
    // A negative index means nothing is selected and gives null, which fails the check below.
    string time = IsCustomTime ? TimeInput?.Trim() : (timeIndex >= 0 ? TimeOptions[timeIndex] : null);
    // A chosen time is a time of day (h:mm) still to come
    bool timeValid = IsCustomTime ? TimeSpan.TryParseExact(time ?? "", @"h\:mm", CultureInfo.InvariantCulture, out TimeSpan at)
      && DateInput.Date + at > DateTime.Now : time != null;
    // Past days are refused. For a preset option today is accepted at any hour, while a custom
    // time must still be ahead of now.
    if (DateInput.Date < DateTime.Today || !timeValid) {
      Gui?.ShowAlert(HealthStrings.video_request_header, HealthStrings.video_request_invalid, LibStrings.common_button_ok);
      return;
    }
    ((VideoController)Controller).RequestMeeting(SubjectInput, DateInput.ToString("yyyy-MM-dd") + " " + time);
  }
}
}
