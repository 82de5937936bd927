/*
 * Opens the hover report page from a toolbox entry: the constructor wraps navigation in a command,
 * and running that command starts a task that asks the navigation service to go to the "HoverPage"
 * route.
 */
using Lightning.MAUI.Core.Infrastructure;
using Lightning.MAUI.Core.Services;
using Lightning.MAUI.Core.ViewModels.Toolbox;

namespace Lightning.MAUI.Core.ViewModels.Reports
{
    public sealed class HoverReportToolboxItemViewModel : IToolboxItem
    {
        private readonly INavigationService _navigationService;

        public HoverReportToolboxItemViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;

            Command = new CommandExt(() =>
                {
                    Task.Run(OpenHoverReportPage);
                }
            );
        }

        public ICommandExt Command { get; }

        private async void OpenHoverReportPage()
        {
            await _navigationService.GoToAsync("HoverPage");
        }
    }
}
