/*
 * A text span version of the hyperlink label that takes a CommunityToolkit RelayCommand instead of
 * any ICommand. Assigning LinkCommand fires a change callback that swaps the span's gesture
 * recognizers for a single tap recognizer running that command.
 */
namespace Lightning.MAUI.UI.CustomControls;

using CommunityToolkit.Mvvm.Input;

public sealed class HyperlinkSpan : Span
{

    public static readonly BindableProperty UrlProperty = BindableProperty.Create(
            "Url", typeof(string), typeof(HyperlinkSpan), null, BindingMode.OneWay);

    public string Url
    {
        get => (string)GetValue(UrlProperty);
        set => SetValue(UrlProperty, value);
    }

    public static readonly BindableProperty LinkCommandProperty = BindableProperty.Create(
        propertyName: "LinkCommand",
        returnType: typeof(RelayCommand),
        declaringType: typeof(HyperlinkSpan),
        defaultValue: default(RelayCommand),
        defaultBindingMode: BindingMode.OneWay,
        propertyChanged: LinkCommandDidSet);

    public RelayCommand LinkCommand
    {
        get => (RelayCommand)GetValue(LinkCommandProperty);
        set => SetValue(LinkCommandProperty, value);
    }

    /// <summary>
    /// Only a non-null RelayCommand replaces the recognizers. Setting the property to null keeps
    /// the previous tap recognizer and its command.
    /// </summary>
    private static void LinkCommandDidSet(BindableObject bindable, object oldValue, object newValue)
    {
        var linkLabel = bindable as HyperlinkSpan;
        if (linkLabel is not null)
        {
            var command = newValue as RelayCommand;
            if (command is not null)
            {
                linkLabel.GestureRecognizers.Clear();
                linkLabel.GestureRecognizers.Add(new TapGestureRecognizer
                {
                    Command = command
                });
            }
        }
    }
}
