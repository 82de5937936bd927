using Microsoft.Maui.Maps.Handlers;

namespace Lightning.MAUI.UI.Handlers.CustomMapHandler;

/// <summary>
/// The handler every Map of the app is drawn by (HandlersExtensions.InitializeHandlers).
/// </summary>
public class CustomMapHandler : MapHandler
{
    public CustomMapHandler() : base(Mapper, CommandMapper)
    {
    }
}
