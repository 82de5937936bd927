using Lightning.MAUI.Core.ViewModels.Hover;

namespace Lightning.MAUI.UI.Infrastructure;

/// <summary>
/// The Hover pages: the row that opens the exterior page, or a report row.
/// </summary>
public class HoverDataTemplateSelector : DataTemplateSelector
{
    #region Public Properties
    public DataTemplate? HoverReportItemTemplate { get; set; }

    public DataTemplate? HoverPageExteriorItemTemplate { get; set; }
    #endregion

    #region Methods
    protected override DataTemplate? OnSelectTemplate(object item, BindableObject container)
        => item is HoverOpenExteriorPageItemViewModel ? HoverPageExteriorItemTemplate : HoverReportItemTemplate;
    #endregion
}
