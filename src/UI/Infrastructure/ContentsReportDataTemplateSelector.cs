using Lightning.MAUI.Core.ViewModels.Reports;

namespace Lightning.MAUI.UI.Infrastructure;

/// <summary>
/// The contents report rows: pack-out detail and its toggle, the inventory sheet toggle, and the inventory sheet row for anything else.
/// </summary>
public class ContentsReportDataTemplateSelector : DataTemplateSelector
{
    #region Public Properties
    public DataTemplate? PackOutDetailTemplate { get; set; }

    public DataTemplate? PackOutDetailToggleTemplate { get; set; }

    public DataTemplate? ContentInventorySheetTemplate { get; set; }

    public DataTemplate? ContentInventorySheetToggleTemplate { get; set; }
    #endregion

    #region Methods
    protected override DataTemplate? OnSelectTemplate(object item, BindableObject container)
        => item switch
        {
            PackOutDetailPageViewModel => PackOutDetailTemplate,
            PackOutDetailToggleViewModel => PackOutDetailToggleTemplate,
            ContentInventorySheetToggleViewModel => ContentInventorySheetToggleTemplate,
            _ => ContentInventorySheetTemplate
        };
    #endregion
}
