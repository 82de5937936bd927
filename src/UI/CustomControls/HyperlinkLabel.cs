/*
 * A label drawn as a link, blue and underlined from its constructor, that runs a bound command
 * when tapped. Setting LinkCommand fires a change callback that replaces every gesture recognizer
 * on the label with one tap recognizer carrying the new command. Url is kept as a separate
 * bindable string.
 */
using System.Windows.Input;

namespace Lightning.MAUI.UI.CustomControls;

public class HyperlinkLabel : Label
{
    public HyperlinkLabel()
    {
        TextDecorations = TextDecorations.Underline;
        TextColor = Colors.Blue;
    }

    public static readonly BindableProperty UrlProperty = BindableProperty.Create(
        "Url", typeof(string), typeof(HyperlinkLabel), null, BindingMode.OneWay);

    public string Url
    {
        get => (string)GetValue(UrlProperty);
        set => SetValue(UrlProperty, value);
    }

    public static readonly BindableProperty LinkCommandProperty = BindableProperty.Create(
        propertyName: "LinkCommand",
        returnType: typeof(ICommand),
        declaringType: typeof(HyperlinkLabel),
        defaultValue: default(ICommand),
        defaultBindingMode: BindingMode.OneWay,
        propertyChanged: LinkCommandDidSet);

    public ICommand LinkCommand
    {
        get => (ICommand)GetValue(LinkCommandProperty);
        set => SetValue(LinkCommandProperty, value);
    }

    /// <summary>
    /// Clearing first leaves one tap recognizer per label, so binding a new command does not stack
    /// handlers. A null or non-ICommand value skips the swap and keeps the current recognizer.
    /// </summary>
    private static void LinkCommandDidSet(BindableObject bindable, object oldValue, object newValue)
    {
        var linkLabel = bindable as HyperlinkLabel;
        if (linkLabel != null)
        {
            var command = newValue as ICommand;
            if (command != null)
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
