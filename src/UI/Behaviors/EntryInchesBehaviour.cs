/*
 * Keeps an entry's text to a non-negative number below twelve as the user types, by rewriting the
 * text on each change. Attaching the behavior subscribes to TextChanged and detaching
 * unsubscribes, so the handler only runs while attached.
 */
using System.Globalization;
using Microsoft.Maui.Handlers;

namespace Lightning.MAUI.UI.Behaviors;

internal sealed class EntryInchesBehaviour : Behavior<Entry>
{
    protected override void OnAttachedTo(Entry entry)
    {
        entry.TextChanged += EntryOnTextChanged;
        base.OnAttachedTo(entry);
    }

    protected override void OnDetachingFrom(Entry entry)
    {
        entry.TextChanged -= EntryOnTextChanged;
        base.OnDetachingFrom(entry);
    }

    private void EntryOnTextChanged(object? sender, TextChangedEventArgs e)
    {
        // Blank text returns early, so the field can be cleared, and clearing it below does not
        // loop.
        if(string.IsNullOrWhiteSpace(e.NewTextValue))
            return;
        
        var entry = (Entry)sender!;
        
        if(entry.Handler is EntryHandler { PlatformView: not null } handler)
            ((AndroidX.AppCompat.Widget.AppCompatEditText)handler.PlatformView).EmojiCompatEnabled = false;


        // Text that fails to parse under the current culture is wiped, e.g. "abc" becomes empty.
        if(!double.TryParse(e.NewTextValue, out double val))
        {
            entry.Text = string.Empty;
            return;
        }

        switch(val)
        { 
            case < 0:
                // The sign is dropped, so "-3.5" becomes "3.5"; writing Text raises TextChanged
                // again, which then passes.
                entry.Text = (-val).ToString(CultureInfo.InvariantCulture);
                return;
            // A zero is written back as "0", unless a decimal point was typed to go on below one.
            case 0 when !e.NewTextValue.Contains(NumberFormatInfo.CurrentInfo.NumberDecimalSeparator):
                entry.Text = "0";
                return;
            // Values at or above twelve are capped, e.g. "15" becomes "11.9".
            case >= 12:
                entry.Text = "11.9";
                return;
        }
    }
}
