using Lightning.MAUI.Core.ViewModels.Reports;

namespace Lightning.MAUI.UI.Infrastructure;

/// <summary>
/// Custom options (RemoveItemViewModel) get the removable cell; other options the plain one.
/// </summary>
public class MandatorySelectAddCellTemplateSelector : DataTemplateSelector
{
    #region Public Properties
    public DataTemplate? CellTemplate { get; set; }

    public DataTemplate? RemoveCellTemplate { get; set; }
    #endregion

    #region Methods
    protected override DataTemplate? OnSelectTemplate(object item, BindableObject container)
        => item is RemoveItemViewModel ? RemoveCellTemplate : CellTemplate;
    #endregion
}
