/*
 * Represents one activity log entry whose command opens the submission log page. The constructor
 * stores the services passed in by the owning page and builds that command once.
 */
using System.Threading.Tasks;
using Lightning.MAUI.Core.Framework.Settings;
using Lightning.MAUI.Core.Infrastructure;
using Lightning.MAUI.Core.Plugins.Dialogs;
using Lightning.MAUI.Core.Services;
using Lightning.MAUI.Core.Shared.Models;
using Lightning.MAUI.Resources;

namespace Lightning.MAUI.Core.ViewModels.ActivityLog;

public sealed class LogItemViewModel : IActivityLogItem
{
    public ICommandExt Command { get; }
    private readonly IAppLauncherService _appLauncherService;
    private readonly INavigationService _navigationService;
    private readonly IDialogService _dialogService;
    private readonly IClaimsService _claimsService;
    private readonly IAppSettingsService _appSettingsService;
    
    public LogItemViewModel(IAppLauncherService appLauncherService, INavigationService navigationService, IDialogService dialogService, IClaimsService claimsService, IAppSettingsService appSettingsService)
    {
        _appLauncherService = appLauncherService;
        _navigationService = navigationService;
        _dialogService = dialogService;
        _claimsService = claimsService;
        _appSettingsService = appSettingsService;
        // The command starts Navigate on a thread-pool task and returns at once. The caller never
        // awaits the navigation and never sees its exceptions.
        Command = new CommandExt(() => { Task.Run(Navigate); });
    }

    private async Task Navigate()
    {
        await _navigationService.GoToAsync("SubmissionLogPage");
    }
}
