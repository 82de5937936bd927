/*
 * Report page that loads its XAML layout and, when its tap gesture recognizer fires, hides
 * feetInchesView's keyboard.
 */
using Lightning.MAUI.Core.ViewModels.Reports;
using Lightning.MAUI.UI.Views.Reports;

namespace Lightning.MAUI.UI.Pages.Reports;

public partial class LengthPage : BaseReportPage
{
	public LengthPage()
	{
		InitializeComponent();
	}

	private void TapGestureRecognizer_Tapped(object sender, TappedEventArgs e)
	{
		feetInchesView.HideKeyboard();
	}
}
