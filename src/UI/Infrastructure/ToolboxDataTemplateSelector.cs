using Lightning.MAUI.Core.ViewModels.Reports;

namespace Lightning.MAUI.UI.Infrastructure;

/// <summary>
/// The toolbox rows: the contents report row or the Hover row.
/// </summary>
public class ToolboxDataTemplateSelector : DataTemplateSelector
{
    #region Public Properties
    public DataTemplate? HoverPageItemTemplate { get; set; }

    public DataTemplate? ContentsReportItemTemplate { get; set; }
    #endregion

    #region Methods
    protected override DataTemplate? OnSelectTemplate(object item, BindableObject container)
        => item is ContentsReportItemViewModel ? ContentsReportItemTemplate : HoverPageItemTemplate;
    #endregion
}
