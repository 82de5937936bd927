/*
 * A report page that dismisses the keyboard of its width and length inputs when tapped.
 */
namespace Lightning.MAUI.UI.Pages.Reports;

public partial class DimensionPage : BaseReportPage
{
    public DimensionPage()
    {
        InitializeComponent();
    }

    private void TapGestureRecognizer_Tapped(object sender, TappedEventArgs e)
    {
        // Both views are told to hide, whichever one has focus.
        widthFeetInchesView.HideKeyboard();
        lengthFeetInchesView.HideKeyboard();
    }
}
