/*
 * Edits one square-footage figure for the current inspection page and stores it in the inspection
 * service as an invariant-culture string. Initialize loads any stored result into SquareFeet, and
 * each later change goes through the debouncer. Leaving the view saves at once. Saves do nothing
 * until the base class sets IsInitialized, and a zero value is saved as a null result with
 * completion off.
 */
using System.Globalization;
using Lightning.MAUI.Core.Contracts;
using Lightning.MAUI.Core.Framework.Extensions;
using Lightning.MAUI.Core.Helpers;
using Lightning.MAUI.Core.Services;

namespace Lightning.MAUI.Core.ViewModels.Reports;

public sealed class AreaPageViewModel : BaseReportPageViewModel
{
    private double _squareFeet;
    private string _dimensionTitle;
    private readonly Debouncer _debouncer = new Debouncer();
    
    public AreaPageViewModel(IInspectionService inspectionService) : base(inspectionService)
    {
    }

    public override string PageName => "Area";

    public double SquareFeet
    {
        get => _squareFeet;
        set
        {
            SetProperty(ref _squareFeet, value);
            // Also runs for the value set in Initialize, but SaveValue returns early for any
            // change made before IsInitialized becomes true.
            SaveValueWithDebounce();
            OnPropertyChanged(nameof(CanComplete));
        }
    }

    public override bool CanComplete => !SquareFeet.AreEqual(0);

    public string DimensionTitle
    {
        get { return _dimensionTitle; }
        set { SetProperty(ref _dimensionTitle, value); }
    }

    public override async Task Initialize()
    {
        await base.Initialize();
        DimensionTitle = InspectionService.ParentOptionItem.OptionText;

        if (!string.IsNullOrWhiteSpace(InspectionService.CurrentPageResult))
        {
            // Parses with the invariant culture, matching how SaveValue writes the value, so
            // "12.5" reads back as 12.5; a non-numeric string throws FormatException.
            var item = Convert.ToDouble(InspectionService.CurrentPageResult, CultureInfo.InvariantCulture);
            SquareFeet = item;
        }
    }

    public override void ViewDisappearing()
    {
        base.ViewDisappearing();
        // Saves directly instead of through the debouncer, so the value is written while the view
        // is closing.
        SaveValue();
    }

    private void SaveValueWithDebounce()
    {
        _debouncer.Debounce(500, SaveValue);
    }

    private void SaveValue()
    {
        if (!IsInitialized)
        {
            return;
        }

        // Stays null when CanComplete is false, so a zero area clears the stored result.
        string result = null;
        if (CanComplete)
        {
            result = $"{SquareFeet.ToString(CultureInfo.InvariantCulture)}";
        }

        MauiThreadDispatcher.DispatchAsync(async () =>
        {
            await InspectionService.SetResultForCurrentPage(result, CurrentClaimInputResultId, CanComplete);
        });
    }
}
