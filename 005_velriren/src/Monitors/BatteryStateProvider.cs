/*
 * Registers a data provider under the id "Battery" with key names for level, plugged, status and
 * health. It reports that it needs no configuration, and its start, config-update and stop hooks
 * do nothing.
 */
using VelriRen.Data;
using VelriRen.Data.Model;

namespace VelriRen.Monitors
{
    public class BatteryStateProvider : DataProvider
    {
        public static readonly string PROVIDER_ID = "Battery";

        /// <summary>
        /// Key names for the battery values under this provider.
        /// </summary>
        public static readonly string BATTERY_LEVEL = "level";
        public static readonly string BATTERY_PLUGGED = "plugged";
        public static readonly string BATTERY_STATUS = "status";
        public static readonly string BATTERY_HEALTH = "health";

        public BatteryStateProvider()
            :base(PROVIDER_ID)
        {}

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
