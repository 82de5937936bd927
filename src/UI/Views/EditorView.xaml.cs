/*
 * Keeps a "characters remaining" label in step with the bound Text and MaxLength. A Text change
 * rewrites the label from the current limit. A MaxLength change shows or hides the label and then
 * recounts the current text. The label only appears once a limit other than int.MaxValue is set.
 */
using Lightning.MAUI.UI.CustomControls;

namespace Lightning.MAUI.UI.Views;

public sealed partial class EditorView
{
    public EditorView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Two-way bound by default, so typing in the editor flows back to the bound source.
    /// </summary>
    public string? Text
    {
        get => (string?)GetValue(TextProperty);
        set => SetValue(TextProperty, value);
    }

    public int MaxLength
    {
        get => (int)GetValue(MaxLengthProperty);
        set => SetValue(MaxLengthProperty, value);
    }

    public static readonly BindableProperty TextProperty =
        BindableProperty.Create("Text", typeof(string), typeof(EditorView), null,
            BindingMode.TwoWay, propertyChanged: TextPropertyChanged);

    public static readonly BindableProperty MaxLengthProperty =
        BindableProperty.Create("MaxLength", typeof(int), typeof(EditorView), int.MaxValue,
            BindingMode.OneWay, propertyChanged: MaxLengthPropertyChanged);

    private static void TextPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        // A null text leaves the label as it was. For example, MaxLength 100 and text "hello" give
        // 95, formatted into the resource string.
        if (bindable is EditorView view && newValue is string s)
            view.CharactersRemainingLabel.Text = string.Format(Lightning.MAUI.Resources.AppResources.CharactersRemainingFormat,
                view.MaxLength - s.Length);
    }

    private static void MaxLengthPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is EditorView view && newValue is int i)
        {
            // int.MaxValue is the property's default, so the label stays hidden until a real limit
            // is bound.
            view.CharactersRemainingLabel.IsVisible = i != int.MaxValue;
            // The count is taken again against the new limit.
            TextPropertyChanged(view, null!, view.Text);
        }
    }
}
