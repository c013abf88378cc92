/*
 * Contracts for app services and the networking layer, plus platform and browser result enums.
 * DralavanApp drives IAppService: it reads ConfigDef during ApplicationInit and calls OnStart at
 * application start. OnGuiShown, OnGuiHidden and OnExit then follow the GUI and exit lifecycle.
 */
using VelriRen.Data;
using VelriRen.Log;

namespace VelriRen.App {

  /// <summary>
  /// DroidArm has the same value as ANDROID.
  /// </summary>
  public enum AppPlatform {
    ANDROID, IOS,
    DroidArm = ANDROID
  }

  public enum BrowserResultType {
    Success, HttpError, UserCancel, Timeout, UnknownError
  }

  // Services -----------------------------------------------------

  public interface IAppService {
    string Name { get; }
    MetaGroupNode ConfigDef { get; }
    /// <summary>
    /// config receives the app's PropertyManager, and stateHandle is the model handle on the node
    /// named after the service.
    /// </summary>
    void OnStart(Logger l, IModelHandle stateHandle, IModelHandle config);
    void OnExit();
    void OnGuiShown();
    void OnGuiHidden();
    bool RequestPermissions();
    void OnPermissionResult(string[] permissions, bool[] granted);
  }

  public interface IBrowserService : IAppService {
    System.Threading.Tasks.Task<BrowserResult> LaunchBrowserAsync(string url, string redirectUri);
  }

  // Networking ---------------------------------------------------

  public interface IDataLayer {
    void SetAccessToken(string newToken);
    void SetListener(IDataLayerListener l);
    void AddTransaction(Transaction trans);
    void RunTransaction(Transaction trans);
    void Resume(bool removeCurrent = false);
    void CancelTransaction(Transaction trans, bool remove = false);
    Transaction GetTransaction(string name);
    void RemoveTransaction(Transaction trans);
    void RemoveTransactions(string name);
    void CancelTransactions();
    void RemoveTransactions();
  }

  public interface IDataLayerListener {
    void OnTransaction(LogEvent result);
  }

  public interface ITransactionListener {
    void OnTransactionStatus(string name, int status);
  }
}
