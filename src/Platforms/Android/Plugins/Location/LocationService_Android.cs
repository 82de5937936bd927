/*
 * Tracks the device position on Android through MAUI Geolocation foreground listening. Start
 * stores the config and callbacks, wires the Geolocation events and begins listening.
 * OnLocationChanged filters fixes by distance, keeps the accepted one in CurrentLocation and
 * passes it to the location callback. OnListeningFailed and caught exceptions set State to Error
 * and call the error callback. Every State change is announced through StateChanged, and
 * RequestAccess only asks for permission and records the answer in State.
 */
using Lightning.MAUI.Core.Plugins.Location;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices.Sensors;
using System;

namespace Lightning.MAUI.Platforms.Android.Plugins.Location
{
    /// <summary>
    /// Android location service: follows the device position through MAUI Geolocation and hands each
    /// fix on as a DroidGeoLocation.
    /// </summary>
    public sealed class LocationService_Android : ILocationService
    {
        LocationServiceState _state;
        LocationConfigBase _config;
        Action<GeoLocation> _locationChanged;
        Action<Exception> _locationError;

        public GeoLocation CurrentLocation { get; set; }

        /// <summary>
        /// Setting a different state calls StateChanged.
        /// </summary>
        public LocationServiceState State
        {
            get => _state;
            set
            {
                if (_state == value) return;
                _state = value;
                StateChanged?.Invoke();
            }
        }

        public Action StateChanged { get; set; }

        /// <summary>
        /// Starts listening. Fine accuracy asks for the best fix; UpdateInterval is the least time in
        /// milliseconds between fixes; fixes closer than MovementThreshold meters to the last one are skipped.
        /// </summary>
        public async void Start(LocationConfigBase config, Action<GeoLocation> locationChanged, Action<Exception> locationError)
        {
            _config = config;
            _locationChanged = locationChanged;
            _locationError = locationError;

            // A null CheckEnabled skips this check. Only an explicit false marks the service
            // Disabled, and then no Geolocation events are wired.
            if (config.CheckEnabled?.Invoke() == false)
            {
                State = LocationServiceState.Disabled;
                return;
            }

            try
            {
                // Removing each handler before adding it keeps one handler per event when Start
                // runs again, so a fix is not handled twice.
                Geolocation.Default.LocationChanged -= OnLocationChanged;
                Geolocation.Default.LocationChanged += OnLocationChanged;
                Geolocation.Default.ListeningFailed -= OnListeningFailed;
                Geolocation.Default.ListeningFailed += OnListeningFailed;

                var accuracy = config.Accuracy == LocationAccuracy.Fine ? GeolocationAccuracy.Best : GeolocationAccuracy.Medium;
                // UpdateInterval is clamped to at least 1 ms, so 0 or a negative value asks for
                // fixes every 1 ms.
                var request = new GeolocationListeningRequest(accuracy, TimeSpan.FromMilliseconds(Math.Max(config.UpdateInterval, 1)));
                State = await Geolocation.Default.StartListeningForegroundAsync(request) ? LocationServiceState.Started : LocationServiceState.Error;
            }
            catch (Exception ex)
            {
                // Start is async void, so callers cannot catch its failures; they surface only
                // here, through State and the error callback.
                State = LocationServiceState.Error;
                _locationError?.Invoke(ex);
            }
        }

        public void Stop()
        {
            Geolocation.Default.LocationChanged -= OnLocationChanged;
            Geolocation.Default.ListeningFailed -= OnListeningFailed;
            // CurrentLocation is kept, so GetCurrentLocation still returns the old fix and the
            // next Start filters new fixes against it.
            Geolocation.Default.StopListeningForeground();
            State = LocationServiceState.Stopped;
        }

        /// <summary>
        /// Asks for location permission: while in use for Partial, always for Full. The state tells the answer.
        /// </summary>
        public async void RequestAccess(AccessType accessType)
        {
            try
            {
                var status = accessType switch
                {
                    AccessType.Partial => await Permissions.RequestAsync<Permissions.LocationWhenInUse>(),
                    AccessType.Full => await Permissions.RequestAsync<Permissions.LocationAlways>(),
                    _ => PermissionStatus.Unknown
                };

                // None falls to Unknown without asking for anything, and State is left as it was.
                if (accessType != AccessType.None)
                    State = status == PermissionStatus.Granted ? LocationServiceState.Enabled : LocationServiceState.Disabled;
            }
            catch (Exception ex)
            {
                State = LocationServiceState.Error;
                // The error callback is set only by Start, so before Start runs, only State
                // reports the failure.
                _locationError?.Invoke(ex);
            }
        }

        /// <summary>
        /// The last fix received, or null before the first.
        /// </summary>
        public GeoLocation GetCurrentLocation() => CurrentLocation;

        void OnLocationChanged(object sender, GeolocationLocationChangedEventArgs e)
        {
            var fix = e.Location;
            var last = CurrentLocation;

            // The first fix always passes. After that, a fix is dropped when it lies nearer than
            // MovementThreshold meters to the last accepted fix: with a threshold of 10 and a
            // distance of 0.004 km, the fix is 4 m away and is skipped. Dropped fixes leave
            // CurrentLocation alone, so slow drift is measured from the last accepted fix.
            if (last != null && _config?.MovementThreshold > 0
                && Microsoft.Maui.Devices.Sensors.Location.CalculateDistance(last.Latitude, last.Longitude, fix.Latitude, fix.Longitude, DistanceUnits.Kilometers) * 1000 < _config.MovementThreshold)
            {
                return;
            }

            // A missing course or speed is stored as 0.
            CurrentLocation = new DroidGeoLocation(new GeoLocation
            {
                Latitude = fix.Latitude,
                Longitude = fix.Longitude,
                Heading = fix.Course ?? 0,
                Speed = fix.Speed ?? 0
            });

            _locationChanged?.Invoke(CurrentLocation);
        }

        void OnListeningFailed(object sender, GeolocationListeningFailedEventArgs e)
        {
            State = LocationServiceState.Error;
            _locationError?.Invoke(new InvalidOperationException($"Location listening failed: {e.Error}"));
        }
    }
}
