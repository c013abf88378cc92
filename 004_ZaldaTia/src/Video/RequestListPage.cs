/*
 * Lists the user's recent video assistance requests in a sent section and a rejected section, with
 * a busy indicator while the query runs. RequestListVM fills its SentRequests and RejectedRequests
 * lists and then calls OnViewData. OnViewData rebuilds the whole list from those two lists rather
 * than from its data argument. OnViewStatus shows or hides the indicator according to the
 * transaction's active flag.
 */
using System.Collections.Generic;
using Xamarin.Essentials;
using Xamarin.Forms;
using VelriRen;
using VelriRen.App;
using VelriRen.XF;
using VelriRen.XF.Adapters;
using PeldeVan.Fhir.Data;

namespace ZaldaTia.Video
{
public class RequestListPage : TopBarPage, IDataView<IList<AssistanceRequest>>, IViewGUI
{
  private ActivityIndicator indicator;

  /// <summary>
  /// Held as the concrete type so OnViewData can read Count and both request lists.
  /// </summary>
  private RequestListVM viewModel;
  private StackLayout listLayout;

  public RequestListPage(DralavanViewModel vm) : base(vm)
  {
    viewModel = (RequestListVM)vm;
    var header = new Label {
      Style = (Style)Application.Current.Resources["Heading3Style"],
      Text = HealthStrings.video_reqlist_title,
      Margin = new Thickness(0, LibStyles.Dims[11], 0, 0)
    };
    var instr = new Label {
      Style = (Style)Application.Current.Resources["BodyTextStyle"],
      Text = HealthStrings.video_reqlist_instr,
      Margin = new Thickness(0, 0, 0, LibStyles.Dims[12])
    };
    indicator = new ActivityIndicator {
      Style = (Style)Application.Current.Resources["ActIndStyle"],
      IsRunning = true
    };
    listLayout = new StackLayout {
      Orientation = StackOrientation.Vertical,
      HorizontalOptions = LayoutOptions.FillAndExpand,
      VerticalOptions = LayoutOptions.FillAndExpand
    };
    var ascr = new ScrollView {
      Content = listLayout,
      HorizontalOptions = LayoutOptions.FillAndExpand,
      VerticalOptions = LayoutOptions.FillAndExpand
    };
    var column = new StackLayout {
      Orientation = StackOrientation.Vertical,
      Children = { header, instr, indicator, ascr },
      HorizontalOptions = LayoutOptions.FillAndExpand,
      VerticalOptions = LayoutOptions.FillAndExpand,
      Margin = new Thickness(LibStyles.Dims[15], 0)
    };
    AddChildView(column);

    AddAdapterViews(new HomeButtonAdapter(vm));
  }

  public void OnViewData(IList<AssistanceRequest> data)
  {
    // The list is rebuilt from scratch on every update, so old rows never linger.
    listLayout.Children.Clear();
    if (viewModel.Count == 0) {
      listLayout.Children.Add(new Label {
        Style = (Style)Application.Current.Resources["LargeTextStyle"],
        Text = HealthStrings.video_reqlist_empty
      });
    }
    else {
      // Top margin for the rejected heading: zero when no sent section sits above it, otherwise
      // one spacing step.
      double spac = 0.0;
      if (viewModel.SentRequests.Count > 0) {
        listLayout.Children.Add(new Label {
          Style = (Style)Application.Current.Resources["SmallLabelStyle"],
          Text = HealthStrings.video_reqlist_sent
        });
        foreach (var ar in viewModel.SentRequests) {
          RenderRequest(ar);
        }
        spac = LibStyles.Dims[12];
      };

      if (viewModel.RejectedRequests.Count > 0) {
        listLayout.Children.Add(new Label {
          Style = (Style)Application.Current.Resources["SmallLabelStyle"],
          Text = HealthStrings.video_reqlist_rejected,
          Margin = new Thickness(0, spac, 0, 0)
        });
        foreach (var ar in viewModel.RejectedRequests) {
          RenderRequest(ar);
        }
      };
    };
  }

  private void RenderRequest(AssistanceRequest ar)
  {
    var reason = ar.reason;
    // An empty reason falls back to a generic title, and a long one is cut; for example, a
    // 40-character reason shows its first 32 characters plus three dots.
    if (reason == null || reason == "") {
      reason = HealthStrings.video_video_title;
    }
    else if (reason.Length > 32) {
      reason = reason.Substring(0, 32) + "...";
    };
    var rLabel = new Label {
      Style = (Style)Application.Current.Resources["SmallTextStyle"],
      Text = reason,
      HorizontalOptions = LayoutOptions.StartAndExpand
    };
    
    string status;
    // Any status other than rejected, including an unknown one, is shown as requested.
    if (ar.status == "rejected") {
      status = HealthStrings.video_item_rejected;
    }
    else {  // requested
      status = HealthStrings.video_item_requested;
    };
    var statLabel = new Label {
      Style = (Style)Application.Current.Resources["SmallLabelStyle"],
      Text = status,
      HorizontalOptions = LayoutOptions.End
    };
    var topRow = new StackLayout {
      Orientation = StackOrientation.Horizontal,
      Children = { rLabel, statLabel },
      Margin = new Thickness(0, LibStyles.Dims[11], 0, 0)
    };
    // Each request adds three children: this row, a time line and a separator.
    listLayout.Children.Add(topRow);

    string timeString = "-";
    // The time is shown in the device's local time with the short date and time pattern; a missing
    // date shows a dash.
    if (ar.authoredOn.HasValue) {
      var lt = ar.authoredOn.Value.ToLocalTime();
      timeString = lt.ToString("g");
    };
    var timeLine = new Label {
      Style = (Style)Application.Current.Resources["SmallTextStyle"],
      Text = string.Format(HealthStrings.video_item_reqtime, timeString)
    };
    listLayout.Children.Add(timeLine);
    
    // A thin one-unit-high line closes each request block.
    var sep = new BoxView {
      BackgroundColor = (Color)(Application.Current.Resources["SeparatorColor"]),
      HeightRequest = 1,
      HorizontalOptions = LayoutOptions.FillAndExpand
    };
    listLayout.Children.Add(sep);
  }

  public void OnViewStatus(int status, bool active)
  {
    // Only the active flag is used; the status category is ignored.
    indicator.IsVisible = active;
  }
}
}
