using CommunityToolkit.Mvvm.ComponentModel;
using Lightning.MAUI.Core.Enums;
using Lightning.MAUI.Core.Extensions;
using Lightning.MAUI.Core.Framework.Extensions;
using Lightning.MAUI.Core.Infrastructure;
using Lightning.MAUI.Core.Services;
using Lightning.MAUI.Core.Services.Models.Inspection;
using Microsoft.Extensions.Logging;

namespace Lightning.MAUI.Core.ViewModels.Reports
{
    /// <summary>
    /// View Model representing a item inside a form
    /// </summary>
    public sealed class FormItemViewModel : ObservableObject, IFieldReportItem
    {
        private readonly ILogger<FormItemViewModel> _logger;
        private readonly IInspectionService _inspectionService;
        private readonly INavigationService _navigationService;
        private bool _isErrorImageVisible;

        /// <summary>
        /// Form must be assigned before Command runs, because SelectForm reads Form.Id without a
        /// null check.
        /// </summary>
        public FormItemViewModel(ILogger<FormItemViewModel> logProvider, IInspectionService inspectionService,
            INavigationService navigationService)
        {
            _logger = logProvider;
            _inspectionService = inspectionService;
            _navigationService = navigationService;

            // SelectForm returns a Task that this lambda discards, so a failure after its first
            // await is not seen by the caller of Command.
            Command = new CommandExt(() =>
                {
                    SelectForm();
                }
            );
        }
        
        public Form Form { get; set; }
        
        // Property to track the status of the form
        public ClaimInputCompletenessStatus Status { get; set; }

        // Property to hold the navigation command
        public ICommandExt Command { get; }
        
        public bool IsErrorImageVisible
        {
            get => _isErrorImageVisible;
            set => SetProperty(ref _isErrorImageVisible, value);
        }

        /// <summary>
        /// Navigates only when the inspection service resolves the form to a non-Empty view; the
        /// route is the view name plus "Page".
        /// </summary>
        private async Task SelectForm()
        {
            // Logging for tracking navigation
            using var _ = _logger.LogInOut();

            // Log the navigation details
            _logger.LogDebug($"Form: {Form.Id}");

            // Select the form in the inspection service
            InspectionView view = await _inspectionService.SelectForm(Form);

            // Log view detail
            _logger.LogDebug($"Navigate to {view}.");

            // Check if the view is not an empty page
            if (view != InspectionView.Undefined)
            {
                // Fetch the right page to navigate to based on view type
                var type = view.ToPageViewModelType();

                // Navigate to the page asynchronously
                await _navigationService.GoToAsync($"{view}Page");
            }
        }
    }
}
