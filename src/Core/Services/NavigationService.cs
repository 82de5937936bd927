using System.Diagnostics.CodeAnalysis;

using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Dispatching;

namespace Lightning.MAUI.Core.Services;

public class NavigationService(ILogger<NavigationService> logger, IServiceProvider serviceProvider) : INavigationService
{
    private readonly ILogger<NavigationService> _logger = logger;
    private readonly IServiceProvider _serviceProvider = serviceProvider;

#if !DEBUG
    [ExcludeFromCodeCoverage]
#endif
    public async Task<bool> DisplayAlertConfirmation(string title, string message, string accept, string cancel)
    {
        try
        {
            if (Shell.Current != null && Shell.Current.CurrentPage != null)
            {
                return await Shell.Current.CurrentPage.DisplayAlert(title, message, accept, cancel);
            }
            return false;
        }
        catch (Exception e)
        {
            _logger.LogError(e, $"{nameof(NavigationService)}.{nameof(DisplayAlertConfirmation)}", title, message);
            return false;
        }
    }

#if !DEBUG
    [ExcludeFromCodeCoverage]
#endif
    public async Task<bool> DisplayAlertInfo(string title, string message, string cancel)
    {
        try
        {
            if (Shell.Current != null && Shell.Current.CurrentPage != null)
            {
                await Shell.Current.CurrentPage.DisplayAlert(title, message, cancel);
                return true;
            }
            return false;
        }
        catch (Exception e)
        {
            _logger.LogError(e, $"{nameof(NavigationService)}.{nameof(DisplayAlertInfo)}", title, message);
            return false;
        }
    }

#if !DEBUG
    [ExcludeFromCodeCoverage]
#endif
    public async Task<string> DisplayPromptAsync(
        string title,
        string message,
        Keyboard keyboard,
        string? accept = null,
        string? cancel = null,
        string? placeholder = null,
        int maxLength = -1,
        string? initialValue = null)
    {
        try
        {
            string result = string.Empty;

            await Task.Delay(1);

            await Microsoft.Maui.ApplicationModel.MainThread.InvokeOnMainThreadAsync(async () =>
            {
                if (Shell.Current != null && Shell.Current.CurrentPage != null)
                {
                    result = await Shell.Current.CurrentPage.DisplayPromptAsync(
                        title,
                        message,
                        accept,
                        cancel,
                        placeholder,
                        maxLength,
                        keyboard,
                        initialValue);
                }
            });

            return result;
        }
        catch (Exception e)
        {
            _logger.LogError(e, $"{nameof(NavigationService)}.DisplayPromptInfo", title, message);
            return string.Empty;
        }
    }

#if !DEBUG
    [ExcludeFromCodeCoverage]
#endif
    public async Task GoToAsync(string route, bool animate, Dictionary<string, object>? parameters = null)
    {
        try
        {
            await Microsoft.Maui.ApplicationModel.MainThread.InvokeOnMainThreadAsync(async () =>
            {
                /* 
                    On iOS a naviagtion event occuring on the UI thread can cause a deadlock, this is annoying. 
                    @See: https://github.com/xamarin/Xamarin.Forms/issues/10268
                */

                if (parameters != null && parameters.Any())
                {
                    await Shell.Current.GoToAsync(route, animate, parameters);
                }
                else
                {
                    await Shell.Current.GoToAsync(route, animate);
                }
            });

            IUserService? _userService = _serviceProvider.GetService<IUserService>();

            _logger.LogInformation($"GoToAsync: {route}", route);
        }
        catch (Exception e)
        {
            _logger.LogError(e, $"{nameof(NavigationService)}.{nameof(GoToAsync)}", route);
        }
    }
#if !DEBUG
    [ExcludeFromCodeCoverage]
#endif
    public async Task GoBackAsync(string? backRoute = null, Dictionary<string, object>? parameters = null)
    {
        try
        {
            string route = string.IsNullOrEmpty(backRoute) ? ".." : backRoute;

            await Microsoft.Maui.ApplicationModel.MainThread.InvokeOnMainThreadAsync(async () =>
            {
                /* 
                    On iOS a naviagtion event occuring on the UI thread can cause a deadlock, this is annoying. 
                    @See: https://github.com/xamarin/Xamarin.Forms/issues/10268
                */

                if (parameters != null && parameters.Any())
                {
                    await Shell.Current.GoToAsync(route, true, parameters);
                }
                else
                {
                    await Shell.Current.GoToAsync(route, true);
                }
            });

            if (!string.IsNullOrEmpty(backRoute))
            {
                IUserService? _userService = _serviceProvider.GetService<IUserService>();
                _logger.LogInformation($"GoToAsync: {route}", route);
            }
        }
        catch (Exception e)
        {
            _logger.LogError(e, $"{nameof(NavigationService)}.{nameof(GoBackAsync)}", backRoute!);
        }
    }

#if !DEBUG
    [ExcludeFromCodeCoverage]
#endif
    public async Task GoBackAsync(int numberOfPagesToClose, Dictionary<string, object>? parameters = null)
    {
        string route = "..";

        try
        {
            await Task.Delay(1);

            await Microsoft.Maui.ApplicationModel.MainThread.InvokeOnMainThreadAsync(async () =>
            {
                for (int i = 0; i < numberOfPagesToClose; i++)
                {
                    if (parameters != null && parameters.Any())
                    {
                        await Shell.Current.GoToAsync(route, true, parameters);
                    }
                    else
                    {
                        await Shell.Current.GoToAsync(route, true);
                    }
                }
            });
        }
        catch (Exception e)
        {
            _logger.LogError(e, $"{nameof(NavigationService)}.{nameof(GoBackAsync)}({numberOfPagesToClose})", route);
        }
    }
}
