/*
 * Loads the last week of video assistance requests through a shared GetAssistanceRequests
 * transaction and sorts them for RequestListPage. Showing the view reuses or registers the
 * transaction, sets its date window and listener, and runs it. Results arrive in OnQueryData and
 * status changes arrive in OnTransactionStatus. Hiding the view detaches the listener.
 */
using System;
using System.Collections.Generic;
using VelriRen;
using VelriRen.App;
using VelriRen.Util;
using VelriRen.Session;
using VelriRen.XF;
using VelriRen.XF.Adapters;
using PeldeVan.Fhir.Data;

using ZaldaTia.Queries;

namespace ZaldaTia.Video
{
public class RequestListVM : DataViewModel<IList<AssistanceRequest>>,
  IQueryListener<IList<AssistanceRequest>>, ITransactionListener
{
  /// <summary>
  /// The value is negative, so AddDays moves back and the window starts seven days before now.
  /// </summary>
  public static readonly int REQUEST_DAYS = -7;

  private GetAssistanceRequests reqQuery;

  public List<AssistanceRequest> SentRequests { get; private set; }
  public List<AssistanceRequest> RejectedRequests { get; private set; }

  public override bool IsActive => reqQuery?.IsActive() ?? false;

  public RequestListVM(ModuleController mc, string id) : base(mc, id)
  {
    SentRequests = new List<AssistanceRequest>();
    RejectedRequests = new List<AssistanceRequest>();
  }

  public override void OnViewShown(IViewGUI view)
  {
    var dlayer = Controller.GetDataLayer();
    // The data layer holds one transaction under this name, so an earlier instance is reused
    // instead of a second one being added.
    reqQuery = (GetAssistanceRequests)dlayer.GetTransaction(
      GetAssistanceRequests.NAME);
    if (reqQuery == null) {
      reqQuery = new GetAssistanceRequests();
      reqQuery.RequestType = AssistanceRequestType.VIDEO;
      dlayer.AddTransaction(reqQuery);
    };
    reqQuery.From = DateTime.Now.AddDays(REQUEST_DAYS);
    reqQuery.To = DateTime.Now.AddDays(1);
    reqQuery.SetQueryListener(this);
    reqQuery.Run();
  }

  public override void OnViewHidden()
  {
    reqQuery?.SetQueryListener(null);
    reqQuery = null;
  }

  public override void Refresh()
  {
    SentRequests.Clear();
    RejectedRequests.Clear();
    if (reqQuery != null) {
      // The lists are emptied first, then the query is stopped and started again so fresh data
      // replaces them.
      reqQuery.Cancel(false);
      reqQuery.Run();
    };
  }

  // IQueryListener -------
  public void OnQueryData(string name, IList<AssistanceRequest> data)
  {
    SentRequests.Clear();
    RejectedRequests.Clear();
    if (data != null) {
      foreach (AssistanceRequest ar in data) {
        // Completed requests are dropped; every status except rejected and completed counts as
        // sent.
        if (ar.status == "rejected") {
          RejectedRequests.Add(ar);
        }
        else if (ar.status != "completed") {
          SentRequests.Add(ar);
        }
      };
    };
    Count = SentRequests.Count + RejectedRequests.Count;
    Controller.Log.Debug("Meeting requests updated, showing # requests",
      null, Count);
    listener.OnViewData(SentRequests);
  }

  // ITransactionListener -------
  public void OnTransactionStatus(string name, int status)
  {
    // The low byte of the status gives its category, and the bit with value 16 is passed as the
    // active flag.
    listener?.OnViewStatus(ServiceStatus.StatusCatFromFlags((byte)status),
      (status & 16) != 0);
  }
}
}
