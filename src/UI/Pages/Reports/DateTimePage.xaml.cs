/*
 * Report page code-behind that passes changed date-time values on to its view model.
 */
using Lightning.MAUI.Core.ViewModels.Reports;

namespace Lightning.MAUI.UI.Pages.Reports;

public partial class DateTimePage : BaseReportPage
{
	public DateTimePage(DateTimePageViewModel viewModel)
	{
		InitializeComponent();		
	}

    /// <summary>
    /// Throws InvalidCastException unless BindingContext is a DateTimePageViewModel.
    /// </summary>
    public void OnDateTimeChanged(object sender, DateTime e)
    {
        ((DateTimePageViewModel)BindingContext).OnDateTimeChanged(e);
    }
}
