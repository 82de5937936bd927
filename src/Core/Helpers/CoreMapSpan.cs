/*
 * Immutable value that describes a map region as a centre point and its latitude and longitude
 * extents; the constructor takes latitude before longitude.
 */
using System;

namespace Lightning.MAUI.Core.Helpers
{
	public struct CoreMapSpan
	{
		public CoreMapSpan(double centerLatitude, double centerLongitude, double latitudeSpan, double longitudeSpan)
		{
			this.CenterLongitude = centerLongitude;
			this.CenterLatitude = centerLatitude;
			this.LongitudeSpan = longitudeSpan;
			this.LatitudeSpan = latitudeSpan;
		}

		public Double CenterLongitude { get; }

		public Double CenterLatitude { get; }

		public Double LongitudeSpan { get; }

		public Double LatitudeSpan { get; }
	}
}
