/*
 * A toolbox entry that opens the contents report page. Its command navigates to the
 * "ContentsReportPage" route through GoToAsyncWithLoading, which receives the dialog service.
 */
using Lightning.MAUI.Core.Extensions;
using Lightning.MAUI.Core.Infrastructure;
using Lightning.MAUI.Core.Plugins.Dialogs;
using Lightning.MAUI.Core.Services;
using Lightning.MAUI.Core.ViewModels.Toolbox;

namespace Lightning.MAUI.Core.ViewModels.Reports
{
    public class ContentsReportItemViewModel : IToolboxItem
    {
        private readonly INavigationService _navigationService;
        private readonly IDialogService _dialogService;

        public ContentsReportItemViewModel(INavigationService navigationService, IDialogService dialogService)
        {
            _navigationService = navigationService;
            // The lambda runs only when the command executes, after construction. By then
            // _dialogService, which is assigned on the next line, is already set.
            Command = new CommandExt(async () => await OpenContentsReportPage());
            _dialogService = dialogService;
        }

        public ICommandExt Command { get; }

        private async Task OpenContentsReportPage() =>
            await _navigationService.GoToAsyncWithLoading(_dialogService, "ContentsReportPage");
    }
}
