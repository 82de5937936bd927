/*
 * Chooses the row template for a field report list item by its view model type. Menu item, partial
 * submission and error view models each get their own template, and any other item, null included,
 * falls back to ReportItemTemplate.
 */
using Lightning.MAUI.Core.ViewModels.Gallery;
using Lightning.MAUI.Core.ViewModels.Reports;

namespace Lightning.MAUI.UI.Infrastructure;

/// <summary>
/// The field report rows: form items, the gallery menu row, the partial submission toggle and error rows.
/// </summary>
public class FieldReportDataTemplateSelector : DataTemplateSelector
{
    #region Public Properties
    public DataTemplate? ReportItemTemplate { get; set; }

    public DataTemplate? MenuItemDataTemplate { get; set; }

    public DataTemplate? PartialSubmissionItemTemplate { get; set; }

    public DataTemplate? ReportErrorItemTemplate { get; set; }
    #endregion

    #region Methods
    /// <summary>
    /// The switch tests type patterns from top to bottom. A template property left unset returns
    /// null for its case.
    /// </summary>
    protected override DataTemplate? OnSelectTemplate(object item, BindableObject container)
        => item switch
        {
            FieldReportMenuItemViewModel => MenuItemDataTemplate,
            PartialSubmissionItemViewModel => PartialSubmissionItemTemplate,
            ReportErrorItemViewModel => ReportErrorItemTemplate,
            _ => ReportItemTemplate
        };
    #endregion
}
