/*
 * One startable hover report type for the selected claim. Its enabled state is computed in the
 * background. Roof and full exterior exclude each other: each is disabled once a deep link for the
 * other exists locally. Every other type stays enabled. The command warns when the item is
 * disabled. Otherwise it shows a loader, checks the loss address and fetches a deep link, then
 * asks for confirmation. It then opens the link in the app or falls back to the store URL. Once
 * confirmation is shown, hiding the loader becomes the job of the dialog callbacks.
 */
using Lightning.MAUI.Resources;
using Lightning.MAUI.Core.Enums;
using Lightning.MAUI.Core.Infrastructure;
using Lightning.MAUI.Core.Services;
namespace Lightning.MAUI.Core.ViewModels.Hover;

using Lightning.MAUI.Core.Plugins.Dialogs;

public sealed class HoverReportItemViewModel : ObservableObject, IHoverReportItem
{
    private readonly IAppLauncherService _appLauncherService;
    private readonly IDialogService _dialogService;
    private readonly IClaimsService _claimsService;
    private readonly IHoverService _hoverService;
    private readonly IAppSettingsService _appSettingsService;

    public HoverReportItemViewModel(IAppLauncherService appLauncherService, IDialogService dialogService, IClaimsService claimsService, IHoverService hoverService, IAppSettingsService appSettingsService, HoverReportType reportType, string title)
    {
        _appLauncherService = appLauncherService;
        _dialogService = dialogService;
        _claimsService = claimsService;
        _hoverService = hoverService;
        _appSettingsService = appSettingsService;

        ReportType = reportType;
        Title = title;
        // Requires a selected claim with a non-null Id; otherwise construction throws.
        ClaimId = _claimsService.SelectedClaim.Id.Value;
        // IsEnabled starts false and stays false until the background check finishes, so a tap
        // before then shows the warning.
        Refresh();

        Command = new CommandExt(() =>
        {
            // The task from OpenHoverJob is discarded, so the command returns at its first await.
            OpenHoverJob();
        });
    }

    public ICommandExt Command { get; }

    public HoverReportType ReportType { get; }

    public Guid ClaimId { get; }

    public string Title { get; }

    private bool _isEnabled;
    public bool IsEnabled
    {
        get { return _isEnabled; }
        set
        {
            SetProperty(ref _isEnabled, value);
        }
    }

    public void Refresh()
    {
        // The check runs on the thread pool, and IsEnabled is assigned and notified from that
        // thread.
        Task.Run(async () => IsEnabled = await IsHoverJobEnabled());
    }

    private async Task<bool> IsHoverJobEnabled()
    {
        // Example: for Roof, if a FullExterior deep link is stored locally, the result is false.
        // Interior is not matched and falls through to true.
        switch (ReportType)
        {
            case HoverReportType.Roof:
                var hasFullExteriorReport = await _hoverService.HasDeepLinkLocally(ClaimId, HoverReportType.FullExterior);
                return !hasFullExteriorReport;
            case HoverReportType.FullExterior:
                var hasRoofExteriorReport = await _hoverService.HasDeepLinkLocally(ClaimId, HoverReportType.Roof);
                return !hasRoofExteriorReport;
        }

        return true;
    }

    private async Task OpenHoverJob()
    {
        if (!IsEnabled)
        {
            await _dialogService.AlertAsync(AppResources.HoverSecondExteriorWarning,
                AppResources.Warning,
                AppResources.Ok);

            return;
        }

        await _dialogService.ShowLoadingAsync();
        // Tracks whether hiding the loader has been handed to the confirmation callbacks; while
        // false, the finally block hides it.
        var keepShowingLoader = false;

        try
        {
            // With no selected claim or a null Id, nothing runs except hiding the loader in
            // finally.
            if (_claimsService.SelectedClaim is { Id: not null })
            {
                // Each early return still reaches finally, which hides the loader because
                // keepShowingLoader is still false.
                if (string.IsNullOrEmpty(_claimsService?.SelectedClaim?.LossAddress1))
                {
                    await _dialogService.AlertAsync(AppResources.HoverAddress1Missing,
                        AppResources.Error,
                        AppResources.Ok);

                    return;
                }

                // A null, empty or whitespace link is treated as missing.
                var hoverDeepLink = await _hoverService.GetDeepLinkForClaim(this);
                if (string.IsNullOrWhiteSpace(hoverDeepLink))
                {
                    await _dialogService.AlertAsync(AppResources.HoverLinkMissing,
                        AppResources.Error,
                        AppResources.Ok);

                    return;
                }

                // Set before the confirmation so finally leaves the loader up. Open then hides it
                // through OpenHoverApp's finally, and Cancel hides it directly.
                keepShowingLoader = true;
                await _dialogService.ConfirmAsync(AppResources.HoverAcceptToOpen, string.Empty, AppResources.Open, () =>
                {
                    // The task from OpenHoverApp is not awaited by this callback.
                    OpenHoverApp(hoverDeepLink);
                }, AppResources.Cancel, () =>
                {
                    _dialogService.HideLoadingAsync();
                });
            }
        }
        finally
        {
            if (!keepShowingLoader)
            {
                await _dialogService.HideLoadingAsync();
            }
        }
    }

    private async Task OpenHoverApp(string hoverDeepLink)
    {
        try
        {
            // If the link can be opened but opening reports failure, the user is alerted and an
            // exception is thrown. If the link cannot be opened, the store URL is used only when
            // it is not blank; otherwise nothing opens. In every case the finally block hides the
            // loader.
            if (await Launcher.CanOpenAsync(hoverDeepLink))
            {
                if (!await Launcher.OpenAsync(hoverDeepLink))
                {
                    await _dialogService.AlertAsync(AppResources.HoverNotAvailable, AppResources.Error, AppResources.Ok);
                    throw new Exception($"HoverItemViewModel.OpenHoverApp() failed to open app via deep.");
                }
            }
            else if (!string.IsNullOrWhiteSpace(_appSettingsService.CoreApplicationSettings.HoverStoreUrl))
            {
                await Launcher.OpenAsync(_appSettingsService.CoreApplicationSettings.HoverStoreUrl);
            }
        }
        finally
        {
            await _dialogService.HideLoadingAsync();
        }
    }
}
