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

            // Four decimal places are kept with their sign, so mirrored coordinates get their own
            // keys.
            var lat = (long)(this.Latitude * 10000);

            var lng = (long)(this.Longitude * 10000);

            // The longitude stays within 1800000 either way, so shifting the latitude by 10^7 keeps
            // every pair apart: 40.7128 and -74.0060 give 407128 * 10^7 - 740060.
            return lat * 10000000 + lng;
        }
    }
}
