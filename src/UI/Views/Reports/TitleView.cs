/*
 * Builds a white header bar that shows one truncating title label with a thin gray separator along
 * its bottom. The constructor sets up a grid with four columns and two rows, and nests an inner
 * two-column grid that holds the label in column 1. It then draws the separator across all four
 * columns. Title changes are copied onto the label through OnPropertyChanged.
 */
using Lightning.MAUI.Resources.Styles;
using System.Runtime.CompilerServices;

namespace Lightning.MAUI.UI.Views.Reports;

public class TitleView : Grid
{
    public static readonly BindableProperty TitleProperty =
                                                    BindableProperty.Create(nameof(Title),
                                                    typeof(string),
                                                    typeof(TitleView),
                                                    string.Empty);

    public static readonly BindableProperty AutoScalingProperty =
                                                    BindableProperty.Create(nameof(AutoScaling),
                                                    typeof(bool),
                                                    typeof(TitleView));


    readonly Label _titleLabel;

    public TitleView()
    {
        if (AutoScaling == false)
            this.HeightRequest = 44;

        this.BackgroundColor = Colors.White;
        this.RowSpacing = 0;
        this.Padding = new Thickness(15, 0, 0, 0);
        // The star row takes the remaining height, and the second row is fixed at one unit.
        this.RowDefinitions = new RowDefinitionCollection()
                {
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = 1 }
                };
        // Column 1 is the only star column, so it takes whatever width the three auto columns
        // leave.
        this.ColumnDefinitions = new ColumnDefinitionCollection()
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Auto }
                };

        // The label sits in the star column, and the second column reserves a fixed 32 units
        // beside it.
        var doubleActionLayout = new Grid
        {
            ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = 32 }
                }
        };

        // Tail truncation keeps a long title on one line ending in an ellipsis, so it does not
        // widen the bar.
        _titleLabel = new Label
        {
            VerticalOptions = LayoutOptions.Center,
            TextColor = Colors.Black,
            LineBreakMode = LineBreakMode.TailTruncation,
            FontSize = 17,
        };

        doubleActionLayout.Add(_titleLabel, 0, 0);

        this.Add(doubleActionLayout, 1, 0);

        // Placed in row 0 and spanning all four columns; End alignment pins the one-unit line to
        // the bottom of that row.
        this.AddWithSpan(new BoxView
        {
            Color = BaseTheme.GraySeparator,
            HeightRequest = 1,
            VerticalOptions = LayoutOptions.End
        }, 0, 0, 1, 4);
    }

    public string Title
    {
        get => (string)GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }

    public bool AutoScaling
    {
        get => (bool)GetValue(AutoScalingProperty);
        set => SetValue(AutoScalingProperty, value);
    }

    protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        base.OnPropertyChanged(propertyName);

        // Only Title is forwarded. Its empty-string default never triggers this branch, so the
        // label starts with no text.
        if (propertyName == TitleProperty.PropertyName)
            _titleLabel.Text = Title;
    }
}
