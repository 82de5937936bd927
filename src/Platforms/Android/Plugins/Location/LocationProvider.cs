/*
 * Chooses the Android location source, Play Services or legacy; zero is PlayServices.
 */
namespace Lightning.MAUI.Platforms.Android.Plugins.Location;

public enum LocationProvider
{
	PlayServices,
	Legacy
}
