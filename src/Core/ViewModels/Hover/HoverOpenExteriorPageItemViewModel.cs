/*
 * Report list entry that navigates to the exterior page instead of starting a job. It is always
 * enabled, has an undefined report type and does nothing on refresh.
 */
using Lightning.MAUI.Core.Enums;
using Lightning.MAUI.Core.Infrastructure;
using Lightning.MAUI.Core.Services;
namespace Lightning.MAUI.Core.ViewModels.Hover;

public sealed class HoverOpenExteriorPageItemViewModel : IHoverReportItem
{
    private readonly INavigationService _navigationService;
    private readonly IClaimsService _claimsService;

    public bool IsEnabled { get; set; } = true; // Hover Exterior page is always enabled.

    public HoverOpenExteriorPageItemViewModel(IClaimsService claimsService, INavigationService navigationService, string title)
    {
        _navigationService = navigationService;
        _claimsService = claimsService;

        Command = new CommandExt(() =>
        {
            // Navigation runs on a thread-pool task that is not awaited, so the command returns at
            // once.
            Task.Run(OpenHoverExteriorPage);
        });

        Title = title;
        ReportType = HoverReportType.Undefined;
        // Requires a selected claim with a non-null Id; otherwise construction throws.
        ClaimId = _claimsService.SelectedClaim.Id.Value;
    }

    public Guid ClaimId { get; }

    public HoverReportType ReportType { get; }

    public ICommandExt Command { get; }

    public string Title { get; }

    public void Refresh()
    {
    }

    async void OpenHoverExteriorPage()
    {
        await _navigationService.GoToAsync("HoverExteriorPage");
    }
}
