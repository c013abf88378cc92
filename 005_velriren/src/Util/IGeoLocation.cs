/*
 * A position with latitude, longitude, a long timestamp and a float margin, compared through
 * IsSameLocation.
 */
namespace VelriRen.Util
{
    public interface IGeoLocation
    {
        double Latitude { get; set; }

        double Longitude { get; set; }

        long Timestamp { get; set; }

        float Margin { get; set; }

        bool IsSameLocation(IGeoLocation other);
    }
}
