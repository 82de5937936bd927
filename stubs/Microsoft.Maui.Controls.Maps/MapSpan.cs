// Stand-in for Microsoft.Maui.Maps.MapSpan and Microsoft.Maui.Maps.MapType (Microsoft.Maui.Maps package).
namespace Microsoft.Maui.Maps;

/// <summary>
/// The kind of map drawn.
/// </summary>
public enum MapType
{
	Street,
	Satellite,
	Hybrid
}

/// <summary>
/// A map region: its center and its height and width in degrees.
/// </summary>
public class MapSpan(Location center, double latitudeDegrees, double longitudeDegrees)
{
	public Location Center { get; } = center;
	public double LatitudeDegrees { get; } = Math.Min(Math.Max(latitudeDegrees, 8.993216059187306E-06), 90.0);
	public double LongitudeDegrees { get; } = Math.Min(Math.Max(longitudeDegrees, 8.993216059187306E-06), 180.0);

	public override string ToString() => $"{Center.Latitude},{Center.Longitude} ±{LatitudeDegrees}/{LongitudeDegrees}";
}
