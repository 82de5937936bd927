/*
 * Tracks a media item's load state; zero, the default, is NotLoaded.
 */
namespace Lightning.MAUI.Core.Services.Enums;

public enum MediaLoadingStatus
{
	NotLoaded = 0, Loading = 1, Loaded = 2, Error = 3, NotAvailable = 4
}
