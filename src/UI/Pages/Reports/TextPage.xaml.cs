using Lightning.MAUI.Core.ViewModels.Reports;
using Microsoft.Maui.Controls;

namespace Lightning.MAUI.UI.Pages.Reports;

/// <summary>
/// Страница с многострочным текстовым полем для произвольных записей.
/// Данные подгружаются из связанного TextPageViewModel (поле Note).
/// </summary>
public sealed partial class TextPage : BaseReportPage
{
    public TextPage()
    {
        // Builds the Editor from XAML; its Note binding expects a TextPageViewModel context.
        InitializeComponent();
    }
}
