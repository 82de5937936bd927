/*
 * A report row that shows a feet entry and an inches entry side by side, each followed by its unit
 * label. Each entry's text is bound two-way to the view's own Feet or Inches property, so a page
 * that binds those properties both reads and sets what the user types, and the inches entry also
 * carries a behaviour that reshapes what is typed into it.
 */
namespace Lightning.MAUI.UI.Views.Reports;

/// <summary>
/// Report row with a feet entry and an inches entry; both texts are bindable (TwoWay).
/// </summary>
public sealed class FeetInchesView : DotView
{
    /// <summary>
    /// Both properties default to an empty string and to TwoWay, so a page binding them without
    /// naming a mode still gets the typed text pushed back.
    /// </summary>
    public static readonly BindableProperty FeetProperty = BindableProperty.Create(nameof(Feet), typeof(string), typeof(FeetInchesView), string.Empty, BindingMode.TwoWay);
    public static readonly BindableProperty InchesProperty = BindableProperty.Create(nameof(Inches), typeof(string), typeof(FeetInchesView), string.Empty, BindingMode.TwoWay);

    private readonly Entry _feetEntry;
    private readonly Entry _inchesEntry;

    /// <summary>
    /// The base row is built without its status dot and edit icon, so this row shows only the two
    /// entries and their labels.
    /// </summary>
    public FeetInchesView() : base(hasStatusDot: false, hasEditIcon: false)
    {
        _feetEntry = CreateEntry(nameof(Feet));
        _inchesEntry = CreateEntry(nameof(Inches));
        // Only the inches entry gets this behaviour; text typed for feet reaches the Feet property
        // unchanged.
        _inchesEntry.Behaviors.Add(new Behaviors.EntryInchesBehaviour());

        var feetContainer = CreateEntryContainer(widthRequest: 70);
        feetContainer.Content = _feetEntry;
        var inchesContainer = CreateEntryContainer(widthRequest: 70);
        inchesContainer.Content = _inchesEntry;

        // The stack goes into column 2, row 0 of the base layout.
        this.Add(new HorizontalStackLayout
            {
                VerticalOptions = LayoutOptions.Center,
                Spacing = 5,
                Padding = new Thickness(0, 0, 10, 0),
                Children =
                {
                    feetContainer,
                    new Label { Text = "ft", VerticalOptions = LayoutOptions.Center },
                    inchesContainer,
                    new Label { Text = "in", VerticalOptions = LayoutOptions.Center }
                }
            },
            2, 0);
    }

    public string Feet
    {
        get => (string)GetValue(FeetProperty);
        set => SetValue(FeetProperty, value);
    }

    public string Inches
    {
        get => (string)GetValue(InchesProperty);
        set => SetValue(InchesProperty, value);
    }

    /// <summary>
    /// Takes the focus from both entries, which closes the keyboard.
    /// </summary>
    public void HideKeyboard()
    {
        // Both entries are unfocused because the view cannot tell which one holds the focus.
        _feetEntry.Unfocus();
        _inchesEntry.Unfocus();
    }

    private Entry CreateEntry(string path)
    {
        var entry = new Entry { Keyboard = Keyboard.Numeric, FontSize = 14, HorizontalTextAlignment = TextAlignment.End, ReturnType = ReturnType.Done };
        // The binding's source is this view, so the entry's text follows the view's own Feet or
        // Inches property named by path.
        entry.SetBinding(Entry.TextProperty, new Binding(path, BindingMode.TwoWay, source: this));
        return entry;
    }
}
