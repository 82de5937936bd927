using System.Globalization;
using System.Runtime.Serialization;

namespace Lightning.MAUI.Core.Plugins.Location;

/// <summary>
/// a geolocation
/// </summary>
[DataContract]
public class GeoLocation
{
    /// <summary>
    /// converts this geolocation to a string
    /// </summary>
    public override string ToString()
    {
        // Prints latitude then longitude separated by a space, the same order the string
        // constructor reads.
        return $"{Latitude} {Longitude}";
    }

    /// <summary>
    /// constructor
    /// </summary>
    public GeoLocation()
    {
        // Only this constructor stamps the local time; the string constructor leaves TimeStamp at
        // its default.
        this.TimeStamp = DateTime.Now;
    }

    /// <summary>
    /// constructor
    /// </summary>
    /// <param name="data"></param>
    public GeoLocation(string? data)
    {
        if(string.IsNullOrEmpty(data)) 
        {
            // Null or empty input leaves the coordinates at 0, 0.
            return;
        }

        if(data.StartsWith("POINT", StringComparison.InvariantCulture))
        {
            // Removes the seven-character "POINT (" prefix and the last character, so "POINT (12.5
            // 40.1)" becomes "12.5 40.1".
            data = data.Substring(7, data.Length - 8);
        }

        var split = data.Split(' ');

        // Parsing tries the invariant culture first, then the current culture; a bad number throws
        // FormatException, and a single value throws IndexOutOfRangeException.
        this.Latitude = ParseCoordinate(split[0]);

        this.Longitude = ParseCoordinate(split[1]);
    }

    private static double ParseCoordinate(string value)
    {
        return double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var result)
            ? result
            : double.Parse(value);
    }

    /// <summary>
    /// the local date and time of this location
    /// </summary>
    [DataMember()]
    public DateTime TimeStamp { get; set; }

    /// <summary>
    /// the latitude
    /// </summary>
    [DataMember()]
    public double Latitude { get; set; }

    /// <summary>
    /// the longitude
    /// </summary>
    [DataMember()]
    public double Longitude { get; set; }

    /// <summary>
    /// the current heading as received from the GPS sensor
    /// </summary>
    [DataMember()]
    public double Heading { get; set; }

    /// <summary>
    /// the speed above ground
    /// </summary>
    [DataMember()]
    public double Speed { get; set; }
}

/// <summary>
/// a rectangle axis based upon geolocation
/// </summary>
public class GeoRectangle
{
    /// <summary>
    /// the southwest corner
    /// </summary>
    public GeoLocation SouthWest { get; set; } = default!;

    /// <summary>
    /// the northeast corner
    /// </summary>
    public GeoLocation NorthEast { get; set; } = default!;
}
