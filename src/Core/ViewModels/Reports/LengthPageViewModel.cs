/*
 * Edits a length as separate feet and inches values for the current inspection page and stores
 * them as one text result. Initialize reads the stored result back into the two properties. Each
 * change to a property goes through a debounced save, and leaving the view saves at once. The
 * saved text has the form "feet,inches" in invariant culture, and a pair of zeros is stored as
 * null.
 */
using System;
using System.Globalization;
using Lightning.MAUI.Core.Extensions;
using Lightning.MAUI.Core.Framework.Extensions;
using Lightning.MAUI.Core.Helpers;
using Lightning.MAUI.Core.Infrastructure;
using Lightning.MAUI.Core.Services;
using Lightning.MAUI.Resources;
namespace Lightning.MAUI.Core.ViewModels.Reports
{
    public sealed class LengthPageViewModel : BaseReportPageViewModel
    {
        private readonly Debouncer _debouncer = new Debouncer();
       
        private double _feet;
        private double _inches;
        private string _dimensionTitle;
                
        public LengthPageViewModel(IInspectionService inspectionService)
            : base(inspectionService)
        {
        }

        public double Feet
        {
            get => _feet;
            set
            {
                SetProperty(ref _feet, value);
                SaveValuesWithDebounce();
                OnPropertyChanged(nameof(CanComplete));
            }
        }

        public double Inches
        {
            get => _inches;
            set
            {
                SetProperty(ref _inches, value);
                SaveValuesWithDebounce();
                OnPropertyChanged(nameof(CanComplete));
            }
        }

        public string DimensionTitle
        {
            get => _dimensionTitle;
            set => SetProperty(ref _dimensionTitle, value);
        }

        /// <summary>
        /// At least one part must be non-zero to complete: 0 ft 6 in counts as complete, 0 ft 0 in
        /// does not.
        /// </summary>
        public override bool CanComplete => !_feet.AreEqual(0) || !_inches.AreEqual(0);

        public override string PageName => "Length";

        public override async Task Initialize()
        {
            await base.Initialize();

            DimensionTitle = InspectionService.ParentOptionItem.OptionText;
            
            if (!string.IsNullOrWhiteSpace(InspectionService.CurrentPageResult))
            {
                // A stored value is read only if it contains a comma; without one, both fields
                // keep their current values. A part that fails to parse becomes 0, because
                // TryParse sets its out value to 0 on failure.
                if (InspectionService.CurrentPageResult.Contains(","))
                {
                    string[] sizes = InspectionService.CurrentPageResult.Split(',');
                    double.TryParse(sizes[0], NumberStyles.Any, CultureInfo.InvariantCulture, out double feet);
                    Feet = feet;
                    double.TryParse(sizes[1], NumberStyles.Any, CultureInfo.InvariantCulture, out double inches);
                    Inches = inches;
                }
            }
        }

        public override void ViewDisappearing()
        {
            base.ViewDisappearing();

            SaveValues();
        }

        private void SaveValuesWithDebounce()
        {
            // Passes each save to the debouncer with a 500 ms delay instead of writing on every
            // property change.
            _debouncer.Debounce(500, () =>
            {
                SaveValues();
            });
        }
        
        private void SaveValues()
        {
            // No result is written until IsInitialized is set.
            if (!IsInitialized)
            {
                return;
            }

            // Example: Feet 5 and Inches 7.5 give "5,7.5". Feet 0 and Inches 0 give "0,0", which
            // becomes null and clears the stored result.
            string valuesToSave = $"{Feet.ToString(CultureInfo.InvariantCulture)},{Inches.ToString(CultureInfo.InvariantCulture)}";
            if (valuesToSave == "0,0")
            {
                valuesToSave = null;
            }

            // The service call runs through MauiThreadDispatcher, and the current CanComplete
            // value is passed along with the text.
            MauiThreadDispatcher.DispatchAsync(async () =>
            {
                await InspectionService.SetResultForCurrentPage(valuesToSave, CurrentClaimInputResultId, CanComplete);
            });
        }
    }
}
