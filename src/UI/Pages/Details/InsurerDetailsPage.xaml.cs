/*
 * Subclass of BaseClaimDetailsPage; the constructor only builds the XAML-declared layout.
 */
using Lightning.MAUI.Core.ViewModels.Details;

namespace Lightning.MAUI.UI.Pages.Details;

public partial class InsurerDetailsPage : BaseClaimDetailsPage
{
    public InsurerDetailsPage()
    {
        // Loads the XAML, creating the elements it names.
        InitializeComponent();
        
    }
    
}
