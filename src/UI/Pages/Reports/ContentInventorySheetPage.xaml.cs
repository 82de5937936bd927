namespace Lightning.MAUI.UI.Pages.Reports;

/// <summary>
/// Reports detail page for Content Inventory Valuations.
/// </summary>
[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class ContentInventorySheetPage : BaseClaimDetailsPage
{
}
