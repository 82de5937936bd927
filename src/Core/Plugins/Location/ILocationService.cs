/*
 * Location plugin contract. Start takes a configuration plus callbacks for new locations and for
 * errors, and Stop is its counterpart. CurrentLocation and GetCurrentLocation expose position,
 * while State and the StateChanged action expose the service's lifecycle.
 */
using System;

namespace Lightning.MAUI.Core.Plugins.Location
{
    public interface ILocationService
    {
        GeoLocation CurrentLocation { get; set; }

        LocationServiceState State { get; set; }

        Action StateChanged { get; set; }

        void Start(LocationConfigBase config, Action<GeoLocation> locationChanged, Action<Exception> locationError);

        void Stop();

        void RequestAccess(AccessType accessType);

        GeoLocation GetCurrentLocation();
    }
}
