/*
 * Keeps the known deployments plus a user-editable custom entry, tracks which one is current and
 * mirrors it into a state registry handle. The chosen URL, the custom URL and the chosen service
 * id are persisted in the properties handle, and the constructor restores them from there. The
 * constructor, SelectDeployment and Clear call UpdateStateReg so the registry follows the current
 * deployment. GetCurrentService resolves the stored service id against the current deployment's
 * services.
 */
using System;
using System.Collections.Generic;
using VelriRen.Data;
using VelriRen.Log;
using VelriRen.Util;

namespace ZaldaTia.Session
{
  public class DeploymentList
  {
    public const string CONF_DEPLOYMENT_URL = "deplUrl";
    public const string CONF_CUSTOMURL = "customUrl";
    public const string CONF_SERVICE_ID = "serviceId";

    /// <summary>
    /// State registry handle that UpdateStateReg rewrites; props is the persistent store for
    /// selections.
    /// </summary>
    protected IDataHandle data;
    protected IDataHandle props;
    protected string currentServiceId;

    public IList<Deployment> Deployments { get; protected set; }
    public string RetrieveUrl { get; set; }
    public Deployment Custom { get; set; }
    public string CurrentUrl { get; protected set; }
    public Deployment CurrentDeployment { get; protected set; }

    public bool IsUpToDate { get; set; } = true;


    /// <summary>
    /// A supplied list is used directly, and the custom entry, plus possibly a placeholder, is
    /// added to it.
    /// </summary>
    public DeploymentList (IDataHandle persistentProps, IDataHandle stateReg, IList<Deployment> depls=null)
    {
      props = persistentProps;
      data = stateReg;
      if (depls == null)
        Deployments = new List<Deployment>();
      else Deployments = depls;

      string customUrl = props.GetString(CONF_CUSTOMURL, null);
      Custom = new Deployment();
      Custom.Name = " - " + HealthStrings.session_deploy_custname;
      Custom.ServiceProvider = HealthStrings.session_deploy_custprov;
      Custom.Url = customUrl;
      Deployments.Add(Custom);

      CurrentUrl = props.GetString(CONF_DEPLOYMENT_URL, null);
      if (CurrentUrl != null && CurrentUrl.Length > 0)
      {
        CurrentDeployment = FindDeployment(CurrentUrl);
        // A stored URL that matches no entry gets a placeholder deployment holding only that URL,
        // so the previous selection survives even when the list lacks it.
        if (CurrentDeployment == null)
        {
          CurrentDeployment = new Deployment();
          CurrentDeployment.Url = CurrentUrl;
          Deployments.Add(CurrentDeployment);
        }
      }

      currentServiceId = props.GetString(CONF_SERVICE_ID, null);
      UpdateStateReg();
    }


    public void Log(Logger log)
    {
      if (CurrentDeployment == null)
        log.Debug("Deployment status: None - 0");
      else if (CurrentDeployment.Name == null)
        log.Debug("Deployment status: Unnamed $ - #", CurrentDeployment.Url, CurrentDeployment.Status);
      else log.Debug("Deployment status: $ - #", CurrentDeployment.Url, CurrentDeployment.Status);
    }


    public void UpdateStateReg()
    {
      data.StartTransaction();
      if (CurrentDeployment == null)
      {
        // Clearing first removes deployment fields left from a previous selection before the zero
        // status is written.
        data.ClearAll();
        data.SetValue("status", 0);
        data.SetValue("statusCat", 0);
      }
      else
      {
        CurrentDeployment.ToDataHandle(data);
        data.SetValue("status", CurrentDeployment.Status);
        // The cast keeps only the low eight bits of Status.
        data.SetValue("statusCat", ServiceStatus.StatusCatFromFlags((byte)CurrentDeployment.Status));
      }
      data.CommitTransaction();
    }


    public bool SelectDeployment(Deployment dep)
    {
      // Both URLs are persisted on every call, even when the selection does not change.
      props.StartTransaction();
      props.SetValue(CONF_CUSTOMURL, Custom.Url);
      props.SetValue(CONF_DEPLOYMENT_URL, dep.Url);
      props.CommitTransaction();
      CurrentDeployment = dep;

      // Only a changed URL counts as a change. It clears bit value 1 of the status unless the new
      // URL is the offline marker, forgets the chosen service and refreshes the registry.
      // Reselecting the same URL returns false and leaves the registry as it was.
      if (dep.Url != CurrentUrl)
      {
        CurrentUrl = dep.Url;
        if (CurrentUrl != Deployment.OFFLINE)
          CurrentDeployment.Status &= ~1;
        SetCurrentService(null);
        UpdateStateReg();
        return true;
      }
      return false;
    }


    public void Clear()
    {
      CurrentDeployment = null;
      UpdateStateReg();
    }


    public Deployment FindDeployment(string url)
    {
      if (Deployments == null || url == null)
        return null;

      try
      {
        // Strings that cannot be parsed as absolute URIs, such as "offline", throw here and fall
        // to the exact string comparison in the catch block. Parsed URIs are compared as Uri
        // values, so a differing host letter case still matches.
        Uri targetUrl = new Uri(url);
        foreach (Deployment d in Deployments)
        {
          if (d.Url != null)
          {
            try
            {
              // Entries whose URL cannot be parsed are skipped in this loop.
              Uri deplUrl = new Uri(d.Url);
              if (targetUrl == deplUrl)
                return d;
            }
            catch (Exception)
            { }
          }
        }
      }
      catch (Exception)
      {
        foreach (Deployment d in Deployments)
        {
          if (d.Url == url)
            return d;
        }
      }

      return null;
    }


    public void SetCurrentService(Service s)
    {
      currentServiceId = (s == null) ? null : s.Id;
      props.StartTransaction();
      props.SetValue(CONF_SERVICE_ID, currentServiceId);
      props.CommitTransaction();
    }


    public Service GetCurrentService()
    {
      // Requires CurrentDeployment to be set. Without a service list, a stored id yields a Service
      // built from the deployment's own name and URLs.
      if (CurrentDeployment.ServiceList == null)
      {
        if (currentServiceId != null)
          return new Service { Id=currentServiceId, Name=CurrentDeployment.Name, Url=CurrentDeployment.Url, AuthUrl=CurrentDeployment.AuthUrl };
        return null;
      }
      else
      {
        // A stored id must match a listed service or null is returned. With no stored id, a
        // deployment with exactly one service returns that service.
        if (currentServiceId != null)
        {
          foreach (Service s in CurrentDeployment.ServiceList)
          {
            if (s.Id == currentServiceId)
              return s;
          }
          return null;
        }
        else if (CurrentDeployment.ServiceList.Count == 1)
          return CurrentDeployment.ServiceList[0];
        else return null;
      }
    }
  }
}
