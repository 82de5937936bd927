/*
 * Page deriving from BasePage whose constructor only loads the layout declared in its XAML.
 */
using Lightning.MAUI.Core.ViewModels;
using Lightning.MAUI.Core.ViewModels.TimeNotesExpenses;
using Lightning.MAUI.UI.Behaviors;
using Lightning.MAUI.UI.Extensions;

namespace Lightning.MAUI.UI.Pages;

public partial class TneViewPage : BasePage
{
    public TneViewPage()
	{
        // Creates the XAML-declared elements, so named controls are null until this runs.
        InitializeComponent();
    }
}
