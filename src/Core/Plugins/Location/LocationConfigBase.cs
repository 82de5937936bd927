using System.Runtime.Serialization;

namespace Lightning.MAUI.Core.Plugins.Location;


/// <summary>
/// a base representation to configure the location service
/// </summary>
[DataContract]
public class LocationConfigBase
{
    /// <summary>
    /// the accuracy
    /// </summary>
    [DataMember()]
    public LocationAccuracy Accuracy { get; set; }

    /// <summary>
    /// the accuracy meters
    /// </summary>
    [DataMember()]
    public int AccuracyMeters { get; set; }

    /// <summary>
    /// the update interval
    /// </summary>
    [DataMember()]
    public int UpdateInterval { get; set; }

    /// <summary>
    /// a number of meters the user should move before a position update
    /// is triggered.
    /// setting this number to zero increases the location update frequency.
    /// </summary>
    public float MovementThreshold { get; set; } = default;

    /// <summary>
    /// determines whether the location is enabled
    /// </summary>
    public Func<bool>? CheckEnabled { get; set; }
}
