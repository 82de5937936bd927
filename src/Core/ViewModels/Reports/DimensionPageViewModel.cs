/*
 * A report page capturing width and length in feet and inches. The values are stored as
 * "wf,wi;lf,li" using invariant-culture numbers. Each setter schedules a debounced save and
 * refreshes CanComplete. Initialize parses the stored string back into the four properties, and
 * leaving the view saves at once. SaveValues does nothing before IsInitialized, and all-zero
 * values are stored as null.
 */
using Lightning.MAUI.Core.Framework.Extensions;
using Lightning.MAUI.Core.Helpers;
using Lightning.MAUI.Core.Services;
using System.Globalization;

namespace Lightning.MAUI.Core.ViewModels.Reports;

public sealed class DimensionPageViewModel : BaseReportPageViewModel
{
    public override string PageName => "Dimension";

    private double _widthFeet;

    public double WidthFeet
    {
        get => _widthFeet;
        set
        {
            // SetProperty's result is ignored, so the save and the CanComplete notification happen
            // even when the value is unchanged.
            SetProperty(ref _widthFeet, value);
            SaveValuesWithDebounce();
            OnPropertyChanged(nameof(CanComplete));
        }
    }

    private double _widthInches;

    public double WidthInches
    {
        get => _widthInches;
        set
        {
            SetProperty(ref _widthInches, value);
            SaveValuesWithDebounce();
            OnPropertyChanged(nameof(CanComplete));
        }
    }

    private double _lengthFeet;

    public double LengthFeet
    {
        get => _lengthFeet;
        set
        {
            SetProperty(ref _lengthFeet, value);
            SaveValuesWithDebounce();
            OnPropertyChanged(nameof(CanComplete));
        }
    }


    private double _lengthInches;

    public double LengthInches
    {
        get => _lengthInches;
        set
        {
            SetProperty(ref _lengthInches, value);
            SaveValuesWithDebounce();
            OnPropertyChanged(nameof(CanComplete));
        }
    }

    /// <summary>
    /// Each dimension needs its feet or its inches to differ from 0 by more than 0.001. For
    /// example, 0 ft 6 in by 10 ft 0 in passes, while 0 ft 0 in for either dimension fails.
    /// </summary>
    public override bool CanComplete => (!_widthFeet.AreEqual(0, 0.001) || !_widthInches.AreEqual(0, 0.001)) &&
        (!_lengthFeet.AreEqual(0, 0.001) || !_lengthInches.AreEqual(0, 0.001));

    public DimensionPageViewModel(IInspectionService inspectionService) : base(inspectionService)
    {
    }

    public override async Task Initialize()
    {
        await base.Initialize();
        // A result without ';' leaves all four values at their defaults. For example, "12,6;10,0"
        // gives 12 ft 6 in wide and 10 ft 0 in long.
        if (!string.IsNullOrWhiteSpace(InspectionService.CurrentPageResult) && InspectionService.CurrentPageResult.Contains(';'))
        {
            var measurements = InspectionService.CurrentPageResult.Split(';');

            // The index [1] exists here because the result contains ';'. A segment without a comma
            // leaves its two fields unchanged.
            if (!string.IsNullOrWhiteSpace(measurements[0]) && measurements[0].Contains(','))
            {
                var widthMeasurements = measurements[0].Split(',');
                // A failed parse yields 0 and still assigns it, and each assignment schedules a
                // debounced save.
                double.TryParse(widthMeasurements[0], NumberStyles.Any, CultureInfo.InvariantCulture, out double widthFeetResult);
                WidthFeet = widthFeetResult;
                double.TryParse(widthMeasurements[1], NumberStyles.Any, CultureInfo.InvariantCulture, out double widthInchesResult);
                WidthInches = widthInchesResult;
            }
            if (!string.IsNullOrWhiteSpace(measurements[1]) && measurements[1].Contains(','))
            {
                var lengthMeasurements = measurements[1].Split(',');
                double.TryParse(lengthMeasurements[0], NumberStyles.Any, CultureInfo.InvariantCulture, out double lengthFeetResult);
                LengthFeet = lengthFeetResult;
                double.TryParse(lengthMeasurements[1], NumberStyles.Any, CultureInfo.InvariantCulture, out double lengthInchesResult);
                LengthInches = lengthInchesResult;
            }
        }
    }
    public override void ViewDisappearing()
    {
        base.ViewDisappearing();
        // Saves the current values at once when the view goes away, rather than through the
        // debouncer.
        SaveValues();
    }

    /// <summary>
    /// All four setters share this single debouncer.
    /// </summary>
    private readonly Debouncer _debouncer = new();
    private void SaveValuesWithDebounce()
    {
        // Every setter change passes SaveValues to Debounce with a delay of 500.
        _debouncer.Debounce(500, SaveValues);
    }

    private void SaveValues()
    {
        if (!IsInitialized)
        {
            return;
        }
        // Invariant formatting keeps '.' as the decimal separator, which matches the
        // InvariantCulture parsing in Initialize.
        var result = $"{WidthFeet.ToString(CultureInfo.InvariantCulture)},{WidthInches.ToString(CultureInfo.InvariantCulture)};" +
            $"{LengthFeet.ToString(CultureInfo.InvariantCulture)},{LengthInches.ToString(CultureInfo.InvariantCulture)}";
        // With all four values at 0 the string is exactly "0,0;0,0". Null is stored instead, so an
        // untouched page keeps no result.
        if (result == "0,0;0,0")
        {
            result = null;
        }

        // CanComplete is passed as the completion flag, so the stored result is marked complete
        // only when both dimensions are nonzero.
        MauiThreadDispatcher.DispatchAsync(async () => await InspectionService.SetResultForCurrentPage(result, CurrentClaimInputResultId, CanComplete));
    }
}
