namespace Lightning.MAUI.Core.ViewModels.Reports;

/// <summary>
/// Row of the contents report list; the page's template selector picks the template by its type.
/// </summary>
public interface IContentsReportItem
{
}
