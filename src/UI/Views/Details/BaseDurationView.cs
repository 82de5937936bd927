namespace Lightning.MAUI.UI.Views.Details;

/// <summary>
/// Two-row grid for duration rows: column 0 for an image, column 1 for the content.
/// </summary>
public abstract class BaseDurationView : Grid
{
    protected BaseDurationView()
    {
        BackgroundColor = Colors.White;
        Padding = new Thickness(15, 0);
        ColumnSpacing = 10;
        RowDefinitions = new RowDefinitionCollection { new() { Height = GridLength.Auto }, new() { Height = GridLength.Auto } };
        ColumnDefinitions = new ColumnDefinitionCollection { new() { Width = GridLength.Auto }, new() { Width = GridLength.Star } };
    }
}
