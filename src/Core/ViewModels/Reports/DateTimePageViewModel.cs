/*
 * A report page whose answer is a date and time, stored through the inspection service as a
 * round-trip "o" string. The constructor loads the current page result and falls back to
 * DateTime.Now when the result doesn't parse. Picker changes and completion both save the value
 * with the complete flag set to true.
 */
using Lightning.MAUI.Core.Services;
using Lightning.MAUI.Resources;
using System;

namespace Lightning.MAUI.Core.ViewModels.Reports;

public sealed class DateTimePageViewModel : BaseReportPageViewModel
{
    public override string PageName => "DateTime";

    private DateTime _DateTime;

    public DateTime DateTime
    {
        get => _DateTime;
        set => SetProperty(ref _DateTime, value);
    }

    protected override async Task CompleteOrContinue()
    {
        // The answer is saved before the base step runs, so it is already stored when that step
        // continues.
        await InspectionService.SetResultForCurrentPage(DateTime.ToString("o"), CurrentClaimInputResultId, true);
        await base.CompleteOrContinue();
    }

    public DateTimePageViewModel(IInspectionService inspectionService) : base(inspectionService)
    {
        DateTime = DateTime.TryParse(InspectionService.CurrentPageResult, out var _result)
             ? _result
             : DateTime.Now;
    }

    public void OnDateTimeChanged(DateTime e)
    {
        // The returned Task is not awaited, so this handler returns before the save finishes.
        InspectionService.SetResultForCurrentPage(e.ToString("o"), CurrentClaimInputResultId, true);
    }

    public override string PageTitle => AppResources.DateTimePageTitle;
}
