/*
 * Android location settings that add an app Context and a location provider to the shared base
 * configuration.
 */
using Android.Content;
using Lightning.MAUI.Core.Plugins.Location;
using System;

namespace Lightning.MAUI.Platforms.Android.Plugins.Location
{
    public sealed class LocationConfig : LocationConfigBase
    {
        public Context AppContext { get; set; }
        public LocationProvider Provider { get; set; }
    }
}
