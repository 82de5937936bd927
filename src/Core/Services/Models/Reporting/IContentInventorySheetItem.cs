namespace Lightning.MAUI.Core.Services.Models.Reporting;

/// <summary>
/// Marks a contents inventory sheet row.
/// </summary>
public interface IContentInventorySheetItem
{
}
