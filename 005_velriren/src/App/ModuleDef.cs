/*
 * Describes a module: its id, controller type, views, view subscriptions and an optional config
 * group. DralavanApp merges the config group into the persistent properties at init and keeps the
 * running controller in ControllerRef.
 */
using System;
using System.Collections.Generic;
using System.Text;
using VelriRen.Data;
using VelriRen.Data.Model;

namespace VelriRen.App {

  public class ModuleDef {

    public string ModuleId { get; }
    public Type ControllerClass { get; }
    /// <summary>
    /// Set and cleared by DralavanApp as the controller is created and destroyed.
    /// </summary>
    internal ModuleController ControllerRef { get; set; }

    private IList<ViewDef> views;
    private IList<String> viewSubscriptions;
    private MetaGroupNode configuration;

    public ModuleDef(string id, Type cls) {
      ModuleId = id;
      ControllerClass = cls;
      views = new List<ViewDef>();
    }

    /// <summary>
    /// Returns this so that calls can be chained.
    /// </summary>
    public ModuleDef AddView(ViewDef viewDef) {
      views.Add(viewDef);
      return this;
    }

    /// <summary>
    /// The list is created on first use; SubscribesToView returns false while it is absent.
    /// </summary>
    public ModuleDef AddViewSubscription(string viewId) {
      if (viewSubscriptions == null) {
        viewSubscriptions = new List<String>();
      }
      viewSubscriptions.Add(viewId);
      return this;
    }

    /// <summary>
    /// Replaces any earlier group, dropping the items already added to it.
    /// </summary>
    public void SetConfCategory(string catName) {
      configuration = new MetaGroupNode(catName, 1);
    }

    public string GetConfCategory() {
      return configuration?.Name;
    }

    /// <summary>
    /// SetConfCategory must be called first, or configuration is null here.
    /// </summary>
    public void AddConfItem(MetaItemNode confItem) {
      configuration.PutNode(confItem);
    }

    internal void AddConfToModel(RootHandle model) {
      if (configuration != null) {
        model.AddMetaNode(null, configuration);
      }
    }

    public bool HasView(string viewId) {
      foreach (ViewDef vd in views) {
        if (vd.ViewId.Equals(viewId)) {
          return true;
        }
      }
      return false;
    }

    public bool SubscribesToView(string viewId) {
      if (viewSubscriptions != null) {
        foreach (string vs in viewSubscriptions) {
          if (vs == viewId) {
            return true;
          }
        }
      }
      return false;
    }

    public ViewDef GetViewDef(string viewId) {
      foreach (ViewDef vd in views) {
        if (vd.ViewId.Equals(viewId)) {
          return vd;
        }
      }
      return null;
    }

    /// <summary>
    /// Example: id "main" with views "a" and "b" gives "Name: main - Pages: {a b }".
    /// </summary>
    public override string ToString() {
      StringBuilder sb = new StringBuilder();
      sb.Append("Name: ").Append(ModuleId);
      sb.Append(" - Pages: {");
      foreach (ViewDef pd in views) {
        sb.Append(pd.ViewId);
        sb.Append(' ');
      }

      sb.Append('}');
      return sb.ToString();
    }
  }
}
