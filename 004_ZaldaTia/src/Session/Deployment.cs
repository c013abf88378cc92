/*
 * Holds one deployment's connection details, service list and status flags, and writes its name,
 * provider, URLs and version to a data handle or clears them from it.
 */
using VelriRen.Data;
using System.Collections.Generic;

namespace ZaldaTia.Session
{
  public class Deployment
  {
    public const string OFFLINE = "offline";


    public string Name { get; set; }
    public string ServiceProvider { get; set; }
    public string Url { get; set; }
    public string AuthUrl { get; set; }

    public IList<Service> ServiceList { get; set; }
    public string StatusMessage { get; set; }

    /// <summary>
    /// The default flag value 2 applies to entries built without a status, such as the custom and
    /// placeholder entries in DeploymentList.
    /// </summary>
    public int Status { get; set; } = 2;

    public string Version { get; set; }


    public string FullName
    {
      // With provider "P" and name " - X", this gives "P  - X".
      get { return ServiceProvider + " " + Name; }
    }


    public Deployment ()
    { }


    /// <summary>
    /// Only these five fields are written; StatusMessage, Status and ServiceList are not stored,
    /// and RemoveData clears the same five keys.
    /// </summary>
    public void ToDataHandle(IDataHandle data)
    {
      data.SetValue("name", Name);
      data.SetValue("serviceProvider", ServiceProvider);
      data.SetValue("url", Url);
      data.SetValue("authUrl", AuthUrl);
      data.SetValue("version", Version);
    }


    public static void RemoveData(IDataHandle data)
    {
      data.SetValue("name", null);
      data.SetValue("serviceProvider", null);
      data.SetValue("url", null);
      data.SetValue("authUrl", null);
      data.SetValue("version", null);
    }
  }
}
