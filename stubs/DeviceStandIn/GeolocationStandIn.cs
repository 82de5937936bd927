// Stands in for the phone's GPS under MAUI Essentials' Geolocation: the device stands at a fixed
// location, from env LIGHTNING_LOCATION="lat,lon" (default Dallas, TX), which tests can move.
using System.Globalization;
using Microsoft.Maui.Devices.Sensors;

namespace DeviceStandIn;

/// <summary>A device at a fixed location; set <see cref="Location"/> to move it.</summary>
public sealed class GeolocationStandIn : IGeolocation
{
    Location _location = Parse(Environment.GetEnvironmentVariable("LIGHTNING_LOCATION")) ?? new Location(32.7767, -96.7970);

    /// <summary>Where the device is. Setting it raises LocationChanged while listening.</summary>
    public Location Location
    {
        get => _location;
        set
        {
            _location = value;
            if (IsListeningForeground) LocationChanged?.Invoke(this, new GeolocationLocationChangedEventArgs(Fix()));
        }
    }

    public bool IsListeningForeground { get; private set; }

    public bool IsEnabled => true;

    public event EventHandler<GeolocationLocationChangedEventArgs> LocationChanged;

    public event EventHandler<GeolocationListeningFailedEventArgs> ListeningFailed { add { } remove { } }

    public Task<Location> GetLastKnownLocationAsync() => Task.FromResult(Fix());

    public Task<Location> GetLocationAsync(GeolocationRequest request, CancellationToken cancelToken) => Task.FromResult(Fix());

    public Task<bool> StartListeningForegroundAsync(GeolocationListeningRequest request)
    {
        IsListeningForeground = true;
        return Task.FromResult(true);
    }

    public void StopListeningForeground() => IsListeningForeground = false;

    Location Fix() => new(_location.Latitude, _location.Longitude, DateTimeOffset.UtcNow) { Accuracy = 5 };

    static Location Parse(string text)
    {
        var parts = text?.Split(',');
        return parts?.Length == 2
            && double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var lat)
            && double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var lon)
            ? new Location(lat, lon) : null;
    }
}
