/*
 * Watches the device's default network and declares the network permissions, recording their grant
 * state in the service's state node through the PermissionChecker base. The nested NetworkListener
 * receives ConnectivityManager callbacks and forwards them to the manager's internal methods,
 * which only log them.
 */
using Android.Net;
using Android.Content;
using VelriRen.App;
using VelriRen.Data;
using VelriRen.Log;

namespace VelriRen.Droid
{
    public class NetworkManager : PermissionChecker, IAppService
    {
        private Logger log;
        private IModelHandle dataHandle;
        private Context context;
        private ConnectivityManager conManager;
        private NetworkListener listener;

        public string Name { get => "Network"; }
        public MetaGroupNode ConfigDef => null;

        public NetworkManager(Context c) 
            : base(c)
        {
            context = c;
            // Both are MEDIUM, so a denial is stored as false but is never added to the missing
            // list by CheckPermissions.
            AddPermission("android.permission.ACCESS_NETWORK_STATE", Importance.MEDIUM);
            AddPermission("android.permission.INTERNET", Importance.MEDIUM);
        }

        public void OnStart(Logger l, IModelHandle stateHandle, IModelHandle config)
        {
            // Init must come before CheckPermissions, which writes through the handle it stores.
            Init(stateHandle);
            // The logger is set before the callback is registered, because callbacks may arrive
            // soon after registration and log through it.
            log = l;
            dataHandle = stateHandle;
            listener = new NetworkListener(this);
            conManager = (ConnectivityManager) context.GetSystemService("connectivity");
            conManager.RegisterDefaultNetworkCallback(listener);
            CheckPermissions();
        }

        

        public void OnExit()
        {
            // Unregisters the listener instance that OnStart registered, so OnExit assumes OnStart
            // ran.
            conManager.UnregisterNetworkCallback(listener);
            listener = null;
            conManager = null;
        }

        public void OnGuiShown()
        {
        }

        public void OnGuiHidden()
        {
        }

        internal void OnAvailable(Network network)
        {
            log.Info("NetworkManager OnAvailable");
        }

        internal void OnCapabilitiesChanged(Network network, NetworkCapabilities networkCapabilities)
        {
            log.Info("NetworkManager OnCapabilitiesChanged");
        }

        internal void OnLost(Network network)
        {
            log.Info("NetworkManager OnLost");
        }

        internal void OnUnavailable()
        {
            log.Info("NetworkManager OnUnavailable");
        }

        /// <summary>
        /// Adapts the Android callback class to the manager's internal methods and holds a strong
        /// reference to its owner.
        /// </summary>
        private class NetworkListener : ConnectivityManager.NetworkCallback
        {
            private NetworkManager owner;

            public NetworkListener(NetworkManager nm)
                : base()
            {
                owner = nm;
            }
            public override void OnAvailable(Network network)
            {
                owner.OnAvailable(network);
            }
            public override void OnCapabilitiesChanged(Network network, NetworkCapabilities networkCapabilities)
            {
                owner.OnCapabilitiesChanged(network, networkCapabilities);
            }
            public override void OnLost(Network network)
            {
                owner.OnLost(network);
            }
            public override void OnUnavailable()
            {
                owner.OnUnavailable();
            }
        }
    }
}
