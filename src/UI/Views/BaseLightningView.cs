/*
 * Lays out a white, 44-high form row with a title (plus an icon on displays wider than 375), a
 * text Entry, an image action button and a one-unit grey separator. OnPropertyChanged pushes the
 * bindable properties onto the child controls. EntryText is kept in step in both directions:
 * changes to the property are written into the Entry, and the Entry's TextChanged writes back into
 * EntryText before re-raising OnTextChanged. The Entry and the button are public fields that this
 * class creates but does not add to the grid. CalculateEntryWidth derives a width for them from
 * the column definitions and the display width.
 */
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Lightning.MAUI.Core.Extensions;
using Lightning.MAUI.Core.Helpers;
using Lightning.MAUI.Helpers;
using Lightning.MAUI.Resources;
using Lightning.MAUI.Resources.Styles;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Lightning.MAUI.UI.Views;

public abstract class BaseLightningView : Grid
{
    /// <summary>
    /// Bindable property for <see cref="EntryKeyboard"/>.
    /// </summary>
    public static readonly BindableProperty EntryKeyboardProperty =
        BindableProperty.Create(
            nameof(EntryKeyboard),
            typeof(Keyboard),
            typeof(BaseLightningView),
            Keyboard.Text,
            BindingMode.OneWay,
            propertyChanged: null);

    /// <summary>
    /// Bindable property for <see cref="EntryText"/>.
    /// </summary>
    public static readonly BindableProperty EntryTextProperty =
        BindableProperty.Create(
            nameof(EntryText),
            typeof(string),
            typeof(BaseLightningView),
            string.Empty,
            BindingMode.TwoWay,
            propertyChanged: OnEntryTextPropertyChanged);

    /// <summary>
    /// Bindable property for <see cref="IsPassword"/>.
    /// </summary>
    public static readonly BindableProperty IsPasswordProperty =
        BindableProperty.Create(
            nameof(IsPassword),
            typeof(bool),
            typeof(BaseLightningView),
            false,
            BindingMode.TwoWay,
            propertyChanged: null);

    public static readonly BindableProperty TextChangedCommandProperty =
        BindableProperty.Create(
            "TextChangedCommand",
            typeof(ICommand),
            typeof(BaseLightningView),
            null,
            BindingMode.OneWay,
            propertyChanged: null);

    /// <summary>
    /// Bindable property for <see cref="TitleIcon"/>.
    /// </summary>
    public static readonly BindableProperty TitleIconProperty =
        BindableProperty.Create(
            nameof(TitleIcon),
            typeof(string),
            typeof(BaseLightningView),
            string.Empty,
            propertyChanged: null);

    /// <summary>
    /// Bindable property for <see cref="Title"/>.
    /// </summary>
    public static readonly BindableProperty TitleProperty =
        BindableProperty.Create(
            nameof(Title),
            typeof(string),
            typeof(BaseLightningView),
            string.Empty,
            propertyChanged: null);

    /// <summary>
    /// Bindable property for <see cref="TitleStyle"/>
    /// </summary>
    public static readonly BindableProperty TitleStyleProperty =
        BindableProperty.Create(
            nameof(TitleStyle),
            typeof(Style),
            typeof(BaseLightningView),
            MainStyles.ExtendedEntryViewTitle,
            propertyChanged: null);

    /// <summary>
    /// Bindable property for <see cref="HasDisclosureIndicator"/>.
    /// </summary>
    public static readonly BindableProperty HasDisclosureIndicatorProperty =
        BindableProperty.Create(
            nameof(HasDisclosureIndicator),
            typeof(bool),
            typeof(BaseLightningView),
            false,
            propertyChanged: null);

    /// <summary>
    /// Protected and settable, so derived types may replace the logger that the constructor
    /// resolves.
    /// </summary>
    protected ILogger<BaseLightningView> Logger { get; set; }

    private static readonly ImageSource HideInputImage = ImageHelper.GetImageSource("hide_password");
    private static readonly ImageSource ShowInputImage = ImageHelper.GetImageSource("view_password");

    /// <summary>
    /// Sets the keyboard type of the <see cref="TextEntry"/>.
    /// </summary>
    public Keyboard EntryKeyboard
    {
        get => (Keyboard)GetValue(EntryKeyboardProperty);
        set => SetValue(EntryKeyboardProperty, value);
    }

    /// <summary>
    /// Sets the text of the <see cref="TextEntry"/>.
    /// </summary>
    public string EntryText
    {
        get => (string)GetValue(EntryTextProperty);
        set => SetValue(EntryTextProperty, value);
    }

    public bool HasDisclosureIndicator
    {
        get => (bool)GetValue(HasDisclosureIndicatorProperty);
        set => SetValue(HasDisclosureIndicatorProperty, value);
    }

    /// <summary>
    /// Determines whether indicated text input is a password.
    /// </summary>
    public bool IsPassword
    {
        get => (bool)GetValue(IsPasswordProperty);
        set => SetValue(IsPasswordProperty, value);
    }

    /// <summary>
    /// Style object for <see cref="TextEntry"/>.
    /// </summary>
    public Style TextStyle
    {
        // This property is write-only and not bindable. The value goes straight into
        // TextEntry.Style and cannot be read back through this view.
        set => TextEntry.Style = value;
    }

    /// <summary>
    /// Label for <see cref="TextEntry"/>
    /// </summary>
    public string Title
    {
        get => (string)GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }

    /// <summary>
    /// Icon shown next to the title.
    /// </summary>
    public string TitleIcon
    {
        get => (string)GetValue(TitleIconProperty);
        set => SetValue(TitleIconProperty, value);
    }

    /// <summary>
    /// Style object for the title label.
    /// </summary>
    public Style TitleStyle
    {
        get => (Style)GetValue(TitleStyleProperty);
        set => SetValue(TitleStyleProperty, value);
    }

    /// <summary>
    /// Event triggered when <see cref="TextEntry"/> is focused.
    /// </summary>
    public event EventHandler<FocusEventArgs> OnEntryFocused
    {
        // Handlers attach to the Entry itself, so they receive the Entry as sender, not this view.
        add => TextEntry.Focused += value;
        remove => TextEntry.Focused -= value;
    }

    /// <summary>
    /// Raised from TextEntry_TextChanged after EntryText has been updated, with the Entry as
    /// sender.
    /// </summary>
    public event EventHandler<TextChangedEventArgs> OnTextChanged;

    private readonly Image TitleImage;

    private readonly Label TitleLabel;

    private readonly HorizontalStackLayout TitleLabelStackLayout;

    /// <summary>
    /// Created in the constructor, but this class never adds it to the grid.
    /// </summary>
    public readonly Entry TextEntry;

    public readonly ImageButton ActionButton;

    protected BaseLightningView()
    {
        TitleImage = new Image
        {
            WidthRequest = 15,
            HeightRequest = 15
        };

        TitleLabel = new Label
        {
            Style = MainStyles.ExtendedEntryViewTitle
        };

        TitleLabelStackLayout = new HorizontalStackLayout
        {
            Spacing = 10
        };

        // Assigned before the try block so that a failure while building the layout can still be
        // logged.
        Logger = App.ServiceProvider.GetService<ILogger<BaseLightningView>>();

        try
        {
            BackgroundColor = Colors.White;
            HeightRequest = 44;
            ColumnSpacing = 0;

            // Row 0 holds the content and takes all remaining height. Row 1 is a one-unit strip
            // for the bottom separator.
            RowDefinitions = new RowDefinitionCollection
            {
                new()
                {
                    Height = new GridLength(1, GridUnitType.Star),
                },
                new()
                {
                    Height = new GridLength(1, GridUnitType.Absolute),
                }
            };

            // The columns are a 15-unit left margin, two equally weighted star columns, a 35-unit
            // column and a 15-unit right margin. CalculateEntryWidth reads these same definitions,
            // so changing them changes its result.
            ColumnDefinitions = new ColumnDefinitionCollection
            {
                new()
                {
                    Width = new GridLength(15, GridUnitType.Absolute),
                },
                new()
                {
                    Width = new GridLength(1, GridUnitType.Star),
                },
                new()
                {
                    Width = new GridLength(1, GridUnitType.Star),
                },
                new()
                {
                    Width = new GridLength(35, GridUnitType.Absolute),
                },
                new()
                {
                    Width = new GridLength(15, GridUnitType.Absolute)
                }
            };

            // On displays 375 wide or narrower the icon image is never added, so later TitleIcon
            // changes update an image that is not shown. At this point TitleIcon still holds its
            // default value; the real icon arrives through OnPropertyChanged once the property is
            // set.
            if (DisplayHelper.DisplayWidth > 375)
            {
                TitleImage.Source = ImageHelper.GetImageSource(TitleIcon);
                TitleLabelStackLayout.Children.Add(TitleImage);
            }

            TitleLabelStackLayout.Children.Add(TitleLabel);

            this.Add(TitleLabelStackLayout, 1, 0);

            // EntryText still holds its default here, so the Entry starts with the same text as
            // the property.
            TextEntry = new Entry
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                TextColor = Colors.Gray,
                Text = EntryText,
                Placeholder = AppResources.Placeholder,
            };

            // Must come after the Entry is created, because the TextStyle setter writes into
            // TextEntry.
            TextStyle = MainStyles.ExtendedEntryView;

            TextEntry.TextChanged += TextEntry_TextChanged;

            ActionButton = new ImageButton
            {
                WidthRequest = 25,
                HeightRequest = 25,
                Source = HideInputImage,
            };

            var bottomLine = new BoxView
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.End,
                HeightRequest = 1,
                BackgroundColor = BaseTheme.GraySeparator
            };

            // Using MAUI's row, column, row-span, column-span order, this places the line in the
            // one-unit second row from column 1 across four columns. The line therefore runs under
            // everything except the left margin.
            this.AddWithSpan(bottomLine, 1, 1, 1, 4);
        }
        catch (Exception exception)
        {
            // The failure is logged and construction continues, so fields assigned after the
            // failing step, such as TextEntry, stay null.
            Logger.LogException("Exception", exception);
        }
    }

    /// <summary>
    /// Copies each bindable property onto the child control that shows it. The AutomationId check
    /// below is a separate if, so it runs for every property name.
    /// </summary>
    protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        base.OnPropertyChanged(propertyName);
        if (propertyName == EntryTextProperty.PropertyName)
        {
            // Check if EntryText is null to prevent changing between rows
            if (EntryText != null && TextEntry.Text != EntryText)
            {
                // The inequality test skips the write when the Entry already holds this text. That
                // is the case when the change came from the Entry's own TextChanged.
                TextEntry.Text = EntryText;
            }
        }
        else if (propertyName == EntryKeyboardProperty.PropertyName)
        {
            TextEntry.Keyboard = EntryKeyboard;
        }
        else if (propertyName == IsPasswordProperty.PropertyName)
        {
            if (TextEntry.IsPassword != IsPassword)
            {
                TextEntry.IsPassword = IsPassword;
            }
        }
        else if (propertyName == TitleIconProperty.PropertyName && !string.IsNullOrEmpty(TitleIcon))
        {
            // An empty or null TitleIcon is ignored, which leaves the previous image in place.
            TitleImage.Source = ImageHelper.GetImageSource(TitleIcon);
        }
        else if (propertyName == TitleProperty.PropertyName)
        {
            TitleLabel.Text = Title;
        }
        else if (propertyName == TitleStyleProperty.PropertyName)
        {
            TitleLabel.Style = TitleStyle;
            // Set as a local value after the style, so the label stays vertically centred whatever
            // the new style contains; local values override style setters.
            TitleLabel.VerticalOptions = LayoutOptions.Center;
        }

        // The property-name test comes first, so changes raised in the constructor before
        // TextEntry exists never touch the Entry. An AutomationId already set on the Entry is
        // kept.
        if (propertyName == nameof(AutomationId) && string.IsNullOrEmpty(TextEntry.AutomationId))
        {
            TextEntry.AutomationId = AutomationId;
        }
    }

    /// <summary>
    /// Sets the text of the <see cref="TextEntry"/>.
    /// </summary>
    /// <param name="bindable"></param>
    /// <param name="oldValue"></param>
    /// <param name="newValue"></param>
    private static void OnEntryTextPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        // Any object that is not a BaseLightningView is ignored. The method reads the current
        // EntryText rather than newValue.
        if (bindable is not BaseLightningView component)
        {
            return;
        }

        component.TextEntry.Text = component.EntryText;
    }

    /// <summary>
    /// Used to sync entry text with associated bindable property.
    /// </summary>
    /// <param name="sender"><see cref="TextEntry"/>.</param>
    /// <param name="e"></param>
    protected void TextEntry_TextChanged(object sender, TextChangedEventArgs e)
    {
        try
        {
            // When the Entry's text equals EntryText, BindableObject skips the assignment as
            // unchanged, so the two-way sync does not loop. With a TwoWay binding the new text
            // also reaches the source.
            EntryText = TextEntry.Text;
            // A fresh TextChangedEventArgs is built from the original old and new values.
            OnTextChanged?.Invoke(TextEntry, new TextChangedEventArgs(e.OldTextValue, e.NewTextValue));
        }
        catch (Exception exception)
        {
            // Exceptions from the binding update or from subscribers are logged and not rethrown.
            Logger.LogException(nameof(BaseLightningView), "Exception", exception);
        }
    }

    /// <summary>
    /// Returns the share of the usable display width that belongs to column 2, computed from the
    /// column definitions rather than the laid-out size. Star weights act as ratios and absolute
    /// widths as units. With the default columns (15, 1*, 1*, 35, 15) on a 375-wide display: usable
    /// = 375 − 15 − 15 = 345, and adjusted = (345 − 35) × 1 / 2 = 155. The range of columns 2 to 3
    /// gives 190.
    /// </summary>
    protected double CalculateEntryWidth(int startColumn, int endColumn)
    {
        // GridLength is a struct, so the zero fallback applies only to a missing definition
        // object. An index beyond the defined columns throws.
        double GetColumnWidth(int column)
        {
            var columnDef = ColumnDefinitions[column];
            return columnDef?.Width.Value ?? 0;
        }

        double col1 = GetColumnWidth(0);
        double col2 = GetColumnWidth(1);
        double col3 = GetColumnWidth(2);
        double col4 = GetColumnWidth(3);
        double col5 = GetColumnWidth(4);

        // Calculate the total width excluding the first and fifth columns
        double usableWidth = DisplayHelper.DisplayWidth - col1 - col5;

        // Calculate the width of columns 2 and 3 combined
        double col2And3Width = col2 + col3;

        // Calculate the share of column 3 within columns 2 and 3
        double adjustedWidth = (usableWidth - col4) * (col3 / col2And3Width);

        // Add the width of the 4th column if specified
        if (startColumn == 2 && endColumn == 3)
        {
            // Only the pair 2 and 3 adds the 35-unit column; any other pair returns the plain
            // column-2 share.
            adjustedWidth += col4;
        }

        return adjustedWidth;
    }
}
