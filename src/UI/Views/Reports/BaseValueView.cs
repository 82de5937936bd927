/*
 * Base for report rows built on TitleView. It can show a value label in column 2 and a disclosure
 * icon in column 3. Value and Status are bindable strings. Value is pushed into the label and
 * hides it when blank, while Status is only stored here for subclasses to act on. Constructor
 * flags can leave out either part, which leaves its field null.
 */
using FFImageLoading.Maui;
using Lightning.MAUI.Helpers;
using Lightning.MAUI.Resources.Styles;
using System.Runtime.CompilerServices;

namespace Lightning.MAUI.UI.Views.Reports;

public abstract class BaseValueView : TitleView
{
    public static readonly BindableProperty ValueProperty =
        BindableProperty.Create(nameof(Value), typeof(string), typeof(BaseValueView), string.Empty,
                                defaultBindingMode: BindingMode.OneWay);

    public static readonly BindableProperty StatusProperty =
        BindableProperty.Create(nameof(Status), typeof(string), typeof(BaseValueView), string.Empty,
            defaultBindingMode: BindingMode.OneWay);

    public string Value
    {
        get => (string)GetValue(ValueProperty);
        set => SetValue(ValueProperty, value);
    }

    public string Status
    {
        get => (string)GetValue(StatusProperty);
        set => SetValue(StatusProperty, value);
    }

    /// <summary>
    /// Null when the view is constructed with hasValue false.
    /// </summary>
    protected readonly Label ValueLabel;

    /// <summary>
    /// Null when the view is constructed with hasEditIcon false. Subclasses built through the
    /// parameterless constructor always get it.
    /// </summary>
    protected readonly CachedImage EditImage;

    /// <summary>
    /// Builds both the value label and the edit icon.
    /// </summary>
    protected BaseValueView() : this(true, true)
    {
    }

    protected BaseValueView(bool hasEditIcon = true, bool hasValue = true)
    {
        if (hasValue)
        {
            ValueLabel = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                TextColor = BaseTheme.InfoGrayTextColor,
                FontSize = 17,
                Margin = new Thickness(6, 0, 6, 0)
            };

            this.Add(ValueLabel, 2, 0);
        }

        if (hasEditIcon)
        {
            EditImage = new CachedImage
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 8,
                HeightRequest = 13,
                Margin = new Thickness(11, 0, 16, 0),
                Source = ImageHelper.GetImagePath("disclosure_indicator")
            };
            this.Add(EditImage, 3, 0);
        }
    }

    protected override void OnPropertyChanged([CallerMemberName] string propertyName = default)
    {
        base.OnPropertyChanged(propertyName);

        // The null check covers views built without a label. A Value of "  " is still copied into
        // the label, but the label is hidden.
        if (ValueLabel is not null && propertyName == ValueProperty.PropertyName)
        {
            ValueLabel.Text = Value;
            ValueLabel.IsVisible = !string.IsNullOrWhiteSpace(Value);
        }
    }
}
