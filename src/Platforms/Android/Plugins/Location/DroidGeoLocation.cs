/*
 * Android location that copies latitude, longitude, heading and speed from another GeoLocation and
 * stamps it with the local time of construction.
 */
using Lightning.MAUI.Core.Plugins.Location;
using System;

namespace Lightning.MAUI.Platforms.Android.Plugins.Location
{
    public sealed class DroidGeoLocation : GeoLocation
    {
        public DroidGeoLocation(GeoLocation location)
        {
            TimeStamp = DateTime.Now;
            Latitude = location.Latitude;
            Longitude = location.Longitude;
            Heading = location.Heading;
            Speed = location.Speed;
        }
    }
}
