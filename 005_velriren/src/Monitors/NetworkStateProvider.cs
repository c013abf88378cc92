/*
 * Registers a data provider under the id "network" with the key "current" for the connection
 * state. It defines integer codes for the connection types and a lookup from a code to its display
 * name. It needs no configuration, and its lifecycle hooks do nothing.
 */
using VelriRen.Data;
using VelriRen.Data.Model;

namespace VelriRen.Monitors
{
    public class NetworkStateProvider : DataProvider
    {
        public static readonly string PROVIDER_ID = "network";

        public static readonly string NETWORK_CONNECTION = "current";
        
        // Network connection types
        public static readonly int CONNECTION_UNKNOWN = -1;
        public static readonly int CONNECTION_NONE = 0;
        public static readonly int CONNECTION_MOBILE = 1;
        public static readonly int CONNECTION_WIFI = 2;
        public static readonly int CONNECTION_ETHERNET = 3;
        /// <summary>
        /// Array positions match the CONNECTION_ codes from 0 to 3.
        /// </summary>
        private static readonly string[] CONNECTION_STATES = { "None", "Mobile", "WiFi", "Ethernet"};
        /// <summary>
        /// Any negative code, including CONNECTION_UNKNOWN (-1), gives an empty string. Other codes
        /// index the array directly, so CONNECTION_WIFI (2) gives "WiFi".
        /// </summary>
        public static string GetStateName(int conState) {
            if (conState < 0)
                return "";
            // else
            return CONNECTION_STATES[conState]; }
        
        public NetworkStateProvider()
            : base(PROVIDER_ID)
        { }

        public override bool NeedsConfig()
        {
            return false;
        }

        public override void OnStart(IDataHandle configs)
        {
        }

        public override void OnConfigUpdate(IDataHandle configs)
        {
        }

        public override void OnStop()
        {
        }
    }
}
