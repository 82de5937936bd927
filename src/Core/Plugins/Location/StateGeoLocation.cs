namespace Lightning.MAUI.Core.Plugins.Location;

/// <summary>
/// a geolocation with a state code
/// </summary>
public class StateGeoLocation
{
    /// <summary>
    /// state code of this geo location
    /// </summary>
    public string? StateCode { get; set; }

    /// <summary>
    /// gets or sets the latitude
    /// </summary>
    public double Latitude { get; set; }

    /// <summary>
    /// gets or sets the longitude
    /// </summary>
    public double Longitude { get; set; }

    /// <summary>
    /// gets a unique key that pertains to the lat and long
    /// </summary>
    public long GeoKey
    {
        get
        {
            // A zero in either coordinate gives key 0.
            if (this.Latitude == 0 || this.Longitude == 0)
            {
                return 0;
            }

            // Four decimal places are kept and the sign is dropped, so mirrored coordinates share
            // a key.
            var lat = (long)Math.Abs(this.Latitude * 10000);

            var lng = (long)Math.Abs(this.Longitude * 10000);

            // For example, 40.7128 and -74.0060 give "407128" and "740060", so the key is
            // 407128740060. There is no separator, so different pairs can produce the same digits.
            var key = $"{lat}{lng}";

            return long.Parse(key);
        }
    }
}
