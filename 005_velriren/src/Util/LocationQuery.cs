using System;
using System.Threading.Tasks;
using VelriRen.Log;
using VelriRen.Session;
using Xamarin.Essentials;

namespace VelriRen.Util
{
    /// <summary>
    /// A query for the device's position (Xamarin.Essentials Geolocation), run by a data layer like any other
    /// query: a missing position is a temporary error, retried at RetryRate.
    /// </summary>
    public class LocationQuery : DataQuery<Location>
    {
        public GeolocationAccuracy Accuracy { get; set; } = GeolocationAccuracy.Medium;

        /// <summary>Seconds to wait for a position.</summary>
        public int LocationTimeout { get; set; } = 30;

        public LocationQuery(string name) : base(name)
        {
        }

        protected override async Task<LogEvent> ExecuteQuery(Logger log)
        {
            GeolocationRequest request = new GeolocationRequest(Accuracy, TimeSpan.FromSeconds(LocationTimeout));
            // The request carries both the accuracy and the timeout in seconds, and tokenSource
            // lets the wait be cancelled. A null result still overwrites Data.
            Data = await Geolocation.GetLocationAsync(request, tokenSource.Token);
            if (Data == null)
            {
                // No position is reported as a level-3 event, which the summary treats as a
                // temporary error to retry.
                return new LogEvent(null, null, "No position", 3);
            }
            // Timestamp is set only on success, so a failed attempt keeps the time of the last
            // position.
            Timestamp = DateTime.UtcNow.Ticks;
            queryListener?.OnQueryData(DataName, Data);
            return new LogEvent(null, null, "Position retrieved OK", 0);
        }
    }
}
