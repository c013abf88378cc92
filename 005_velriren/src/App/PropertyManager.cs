/*
 * Persistent app properties, stored as JSON in one file in the app data directory and registered
 * by DralavanApp as its first service. Init loads the file and falls back to the meta defaults
 * when loading throws. DralavanApp skips this service in OnStart, and OnExit clears its model
 * handles.
 */
using System;
using System.IO;
using VelriRen.Data;
using VelriRen.Data.Model;
using VelriRen.Data.Node;
using VelriRen.Log;
using Xamarin.Essentials;

namespace VelriRen.App {

  public class PropertyManager : ModelHandle, IAppService {

    public string Name => COMP_NAME;
    public MetaGroupNode ConfigDef => null;

    public static readonly string COMP_NAME = "PropManager";
    private static readonly string FILENAME = "AppProp.json";

    public PropertyManager(Logger log) : base(log, 32) {
      JsonSerializer ser = new JsonSerializer();
      ser.SetMetaOptions(MetaFlags.MissingCreate);
      SetMainSerializer(ser);
    }

    public void Init() {
      // Any failure, such as a missing file on a first run, leads to the defaults.
      try {
        InitFromFile();
      } catch (Exception e) {
        log.Warn("Could not load properties from file, using defaults", e);
        InitFromMeta();
      }
    }

    public void OnStart(Logger l, IModelHandle stateHandle, IModelHandle config) { }
    public void OnExit() {
      ClearModelHandles();
    }
    public void OnGuiShown() { }
    public void OnGuiHidden() { }
    public bool RequestPermissions() => false;

    public void OnPermissionResult(string[] permissions, bool[] granted) {
    }

    public bool IsLoaded() {
      return contextNodes != null;
    }

    /// <summary>
    /// instanceName is ignored, so every instance reads and writes the same file.
    /// </summary>
    protected override TextReader GetInputReader(string instanceName) {
      FileInfo fi = new FileInfo(FileSystem.AppDataDirectory + '/' + FILENAME);
      return new StreamReader(fi.OpenRead());
    }

    protected override TextWriter GetOutputWriter(string instanceName) {
      FileInfo fi = new FileInfo(FileSystem.AppDataDirectory + '/' + FILENAME);
      // FileMode.Create truncates an existing file before writing.
      return new StreamWriter(fi.Open(FileMode.Create, FileAccess.Write));
    }

  }
}
