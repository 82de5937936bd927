/*
 * Page derived from BasePage; its constructor only loads the layout declared in XAML.
 */
using Lightning.MAUI.Core.Model;
using Lightning.MAUI.Core.ViewModels;
using Lightning.MAUI.UI.Converters;
using Lightning.MAUI.UI.Extensions;
using Lightning.MAUI.UI.Pages;

namespace Lightning.MAUI.UI.Pages
{
	public partial class LogsPage : BasePage
	{
		public LogsPage()
        {
            // Builds the XAML elements; anything touching them must come after this call.
            InitializeComponent();
        }
	}
}
