/*
 * Drives the launch screen shown before login. It turns the session controller's state registry
 * into a status category, status text, instruction and main-button label, and sends the main
 * button to login, deployment retry or the store page. OnViewShown fetches the session data,
 * renders the current state once and then subscribes for updates. OnViewHidden unsubscribes, saves
 * the device name and drops the session data. The button handler picks its action by comparing the
 * current label with the labels the update method assigned, so the two methods must change
 * together.
 */
using System;
using VelriRen;
using VelriRen.App;
using VelriRen.Data;
using VelriRen.Util;
using VelriRen.Log;
using Xamarin.Essentials;

namespace ZaldaTia.Session
{
  public class AuthLaunchVM : DralavanViewModel, IDataUpdateSubscriber
  {
    /// <summary>
    /// Same object as the ModuleController passed to the constructor, cast once so session-specific
    /// calls need no repeated casts.
    /// </summary>
    protected DralavanSessionController sessionContr;
    /// <summary>
    /// Set only while the view is shown; OnDataValueUpdate reads it without a null check.
    /// </summary>
    protected DralavanSessionData sessionData;


    /// <summary>
    /// Shows "-" both before the view is shown and when no deployment is chosen.
    /// </summary>
    public string Deployment
    { get
      {
        if (sessionData == null || sessionData.Deployment == null)
          return "-";
        else return sessionData.Deployment.Name;
      }
    }


    public string ServiceName
    { get
      {
        if (sessionData == null || sessionData.ServiceName == null)
          return HealthStrings.session_service_none;
        else return sessionData.ServiceName;
      }
    }


    public string DeviceName { get; set; }


    public int StatusCat { get; protected set; }

    public string StatusText { get; protected set; }

    public string Instruction { get; protected set; }

    public string MainButton { get; protected set; }


    /// <summary>
    /// The device name comes from this module's persisted "deviceName" value, falling back to the
    /// "name" entry of the "Device" state, then to an empty string.
    /// </summary>
    public AuthLaunchVM (ModuleController mc, string id) : base (mc, id, null)
    {
      sessionContr = (DralavanSessionController)mc;
      string name = App.GetStateManager().GetHandle("Device").GetString("name", "");
      IDataHandle persist = App.GetPersistentProperties().GetHandle(mc.ModuleId);
      DeviceName = persist.GetString("deviceName", name);
    }


    public override void OnViewShown(IViewGUI view)
    {
      // This must be assigned before the first OnDataValueUpdate call below, which reads it
      // unchecked. Rendering once before subscribing fills the screen even if no update ever
      // arrives.
      sessionData = (DralavanSessionData)sessionContr.GetSessionData();
      OnDataValueUpdate(Controller.StateReg);
      Controller.StateReg.AddSubscription(this);
    }


    public override void OnViewHidden()
    {
      // Unsubscribing before sessionData is cleared keeps later state changes from reaching
      // OnDataValueUpdate with null session data.
      Controller.StateReg.RemoveSubscription(this);
      // Save the DeviceName
      IDataHandle dataPersi = App.GetPersistentProperties().GetHandle(Controller.ModuleId);
      dataPersi.StartTransaction();
      dataPersi.SetValue("deviceName", DeviceName);
      dataPersi.CommitTransaction();
      sessionData = null;
    }


    public virtual void OnDataValueUpdate(IModelHandle data)
    {
      int statusId = data.GetInt("StateId", 0);

      if (statusId == DralavanSessionController.STATE_LOGGED_OUT)
      {
        // Bit value 4 of the deployment status picks category 2 instead of 3; for example, Status
        // 6 gives 2 and Status 2 gives 3.
        if ((sessionData.Deployment.Status & 4) != 0)
          StatusCat = 2;
        else StatusCat = 3;
        StatusText = HealthStrings.session_launch_statusok;

        // A message supplied by the deployment overrides both the demo and the ready instruction.
        if (sessionData.Deployment.StatusMessage != null)
          Instruction = sessionData.Deployment.StatusMessage;
        else if (sessionData.IsOffline())
          Instruction = HealthStrings.session_launch_demo;
        else Instruction = HealthStrings.session_launch_ready;

        if (sessionData.IsOffline())
          MainButton = LibStrings.session_login_demo;
        else MainButton = LibStrings.session_login_button;
      }

      else if (statusId == DralavanSessionController.STATE_INVALID_APP)
      {
        StatusCat = 1;
        StatusText = HealthStrings.session_launch_statusapp;
        Instruction = HealthStrings.session_launch_invalidapp;
        // The platform check ignores case, and a missing entry reads as "", which counts as not
        // Android and selects the iOS store label.
        if (data.GetString("/Device/platform", "").Equals("android", StringComparison.OrdinalIgnoreCase))
          MainButton = HealthStrings.session_launch_storedroid;
        else MainButton = HealthStrings.session_launch_storeios;
      }

      else if (statusId == DralavanSessionController.STATE_INVALID_OS)
      {
        StatusCat = 1;
        StatusText = HealthStrings.session_launch_statusos;
        if (data.GetString("/Device/platform", "").Equals("android", StringComparison.OrdinalIgnoreCase))
          Instruction = HealthStrings.session_launch_invaliddroid;
        else Instruction = HealthStrings.session_launch_invalidios;
        MainButton = null;
      }

      else if (statusId == DralavanSessionController.STATE_INVALID)
      {
        StatusCat = 1;
        StatusText = HealthStrings.session_launch_statusinv;
        // With no deployment the user can retry. A deployment with bit 4 set shows its own message
        // or the offline text and no button. Any other invalid deployment offers retry.
        if (sessionData.Deployment == null)
        {
          Instruction = HealthStrings.session_launch_nodepl;
          MainButton = LibStrings.session_login_retry;
        }
        else if ((sessionData.Deployment.Status & 4) != 0)
        {
          if (sessionData.Deployment.StatusMessage != null)
            Instruction = sessionData.Deployment.StatusMessage;
          else Instruction = HealthStrings.session_launch_offline;
          MainButton = null;
        }
        else
        {
          Instruction = HealthStrings.session_launch_invalid;
          MainButton = LibStrings.session_login_retry;
        }
      }

      else
      {
        // Any other state shows no button and leaves StatusText and Instruction at their previous
        // values.
        StatusCat = 0;
        MainButton = null;
      }

      // View is null before a view is attached; in that case only the properties are updated.
      if (View != null)
        View.Refresh();
    }


    public virtual void OnMainButton()
    {
      // String == compares by value, so this dispatch matches the labels assigned in
      // OnDataValueUpdate. Every other label, including both store labels, opens the store page.
      if (MainButton == LibStrings.session_login_button || MainButton == LibStrings.session_login_demo)
        sessionContr.DoLogin();
      else if (MainButton == LibStrings.session_login_retry)
        sessionContr.RetryDeployment();
      else App.OpenStorePage();
    }


    public virtual void OnStatusButton()
    {
      Controller.Gui.RequestView("statusView", ViewMode.Overlay);
    }


    public virtual void SelectService()
    {
      sessionContr.ReselectService();
    }
  }
}
