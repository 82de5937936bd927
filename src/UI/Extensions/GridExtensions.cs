using Microsoft.Maui;
using Microsoft.Maui.Controls;

// In the namespace that encloses every UI view, so the views reach it without a using.
namespace Lightning.MAUI.UI;

/// <summary>
/// Grid helpers the code-built views use.
/// </summary>
public static class GridExtensions
{
    /// <summary>
    /// Adds the view at the row and column, spanning the given rows and columns.
    /// </summary>
    public static void AddWithSpan(this Grid grid, IView view, int row, int column, int rowSpan, int columnSpan)
    {
        grid.Add(view, column, row);
        grid.SetRowSpan(view, rowSpan);
        grid.SetColumnSpan(view, columnSpan);
    }
}
