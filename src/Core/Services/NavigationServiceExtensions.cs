using Lightning.MAUI.Core.Plugins.Dialogs;

namespace Lightning.MAUI.Core.Services;

public static class NavigationServiceExtensions
{
    /// <summary>
    /// Navigates to the route with the loading dialog shown until the navigation is done.
    /// </summary>
    public static async Task GoToAsyncWithLoading(this INavigationService navigationService, IDialogService dialogService, string route)
    {
        await dialogService.ShowLoadingAsync();
        try
        {
            await navigationService.GoToAsync(route);
        }
        finally
        {
            await dialogService.HideLoadingAsync();
        }
    }
}
