/*
 * Connects the deployment picker view to a shared DeploymentList. It exposes the list, current URL
 * and custom entry, and pushes them to the view when shown. On selection it either warns about a
 * missing URL or selects the deployment and closes, reporting whether the selection changed.
 */
using System.Collections.Generic;
using VelriRen;
using VelriRen.App;
using VelriRen.Util;

namespace ZaldaTia.Session
{
  public class DeploymentsVM : DataViewModel<IList<Deployment>>
  {
    private DeploymentList deplList;


    public IList<Deployment> Deployments
    {
      get { return deplList.Deployments; }
    }


    public string CurrentUrl
    {
      get { return deplList.CurrentUrl; }
    }


    public Deployment Custom
    {
      get { return deplList.Custom; }
    }


    public override bool IsActive
    {
      get { return false; }
    }


    public DeploymentsVM (int stateId, ModuleController mc, DeploymentList dl, string viewId) : base (stateId, mc, viewId)
    {
      deplList = dl;
    }


    public override void OnViewShown (IViewGUI view)
    {
      // Status 3 with active false enables Cancel and hides the busy indicator before the data is
      // shown.
      listener.OnViewStatus(3, false);
      listener.OnViewData(deplList.Deployments);
    }


    public override void Refresh()
    { }


    public void SelectDeployment(int index)
    {
      Deployment d = deplList.Deployments[index];

      // An entry without a URL, such as an empty custom entry, only shows an alert and keeps the
      // picker open.
      if (d.Url == null || d.Url == "")
        Controller.Gui.ShowAlert(HealthStrings.session_deploy_nourl, "", LibStrings.common_button_ok);
      else
      {
        bool modified = deplList.SelectDeployment(d);
        // The close result is true only when the selected URL differs from the previous one.
        OnClose?.Invoke(this, modified);
      }
    }
  }
}
