/*
 * Lays out a text entry and an action button side by side, and exposes four bindable properties
 * whose values are passed on to that button after the view is built. The constructor puts
 * TextEntry and ActionButton, both inherited from BaseLightningView, into a horizontal stack in
 * grid column 2. OnPropertyChanged copies each newly set value onto ActionButton and resizes
 * TextEntry when the button is shown or hidden. The properties are registered without change
 * callbacks, so all of this forwarding depends on the OnPropertyChanged override.
 */
using Lightning.MAUI.Core.Extensions;
using System.Runtime.CompilerServices;
using System.Windows.Input;

namespace Lightning.MAUI.UI.Views.Login;

public sealed class EntryActionView : BaseLightningView
{
    /// <summary>
    /// Copied to ActionButton.Command when set; the default is null, so the button has no command
    /// until one is assigned or bound.
    /// </summary>
    public static readonly BindableProperty ActionCommandProperty =
                                            BindableProperty.Create(nameof(ActionCommand),
                                                                    typeof(ICommand),
                                                                    typeof(EntryActionView));

    public static readonly BindableProperty ActionIconProperty =
                                            BindableProperty.Create(nameof(ActionIcon),
                                                                    typeof(string),
                                                                    typeof(EntryActionView),
                                                                    string.Empty);

    /// <summary>
    /// These true defaults are not pushed to ActionButton, because MAUI raises a property change
    /// only when a set alters the value. The button keeps its own enabled and visible state until a
    /// false value arrives.
    /// </summary>
    public static readonly BindableProperty IsActionEnabledProperty =
                                          BindableProperty.Create(nameof(IsActionEnabled),
                                                                  typeof(bool),
                                                                  typeof(EntryActionView),
                                                                  true);

    public static readonly BindableProperty IsActionVisibleProperty =
                                          BindableProperty.Create(nameof(IsActionVisible),
                                                                  typeof(bool),
                                                                  typeof(EntryActionView),
                                                                  true);

    public EntryActionView()
    {
        try
        {
            // Sized with the (2, 2) arguments, which match the default visible-button state;
            // OnPropertyChanged switches to (2, 3) when the button is hidden.
            TextEntry.WidthRequest = CalculateEntryWidth(2, 2);

            var subGrid = new HorizontalStackLayout
            {
                Spacing = 10,
                Children = { TextEntry, ActionButton }
            };

            // Placed in row 0 at column 2 and spanning that column and the next, so the entry and
            // button share that space.
            this.Add(subGrid, 2, 0);
            Grid.SetColumnSpan(subGrid, 2);
        }
        catch (Exception ex)
        {
            // A failure here is logged and swallowed, so the view is still constructed with
            // whatever steps finished before the exception.
            Logger.LogException("EntryActionView", "Exception", ex, ".ctor");
        }
    }

    public ICommand ActionCommand { get => (ICommand)GetValue(ActionCommandProperty); set => SetValue(ActionCommandProperty, value); }

    public string ActionIcon { get => (string)GetValue(ActionIconProperty); set => SetValue(ActionIconProperty, value); }

    public bool IsActionEnabled { get => (bool)GetValue(IsActionEnabledProperty); set => SetValue(IsActionEnabledProperty, value); }

    public bool IsActionVisible { get => (bool)GetValue(IsActionVisibleProperty); set => SetValue(IsActionVisibleProperty, value); }

    protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        try
        {
            base.OnPropertyChanged(propertyName);
            // Each case copies a newly set value onto the child controls; property names not
            // listed here pass through to the base only.
            switch (propertyName)
            {
                case nameof(IsActionEnabled):
                    ActionButton.IsEnabled = IsActionEnabled;
                    break;
                case nameof(IsActionVisible):
                    ActionButton.IsVisible = IsActionVisible;
                    // Hiding the button resizes the entry with the (2, 3) arguments instead of (2,
                    // 2); showing it again restores the width the constructor used.
                    TextEntry.WidthRequest = IsActionVisible
                                                ? CalculateEntryWidth(2, 2)
                                                : CalculateEntryWidth(2, 3);
                    break;
                case nameof(ActionIcon):
                    // ImageHelper turns the icon name into an image source on every change,
                    // including a change back to an empty string.
                    ActionButton.Source = MAUI.Helpers.ImageHelper.GetImageSource(ActionIcon);
                    break;
                case nameof(ActionCommand):
                    ActionButton.Command = ActionCommand;
                    break;
            }
        }
        catch (Exception ex)
        {
            Logger.LogException("EntryActionView", "Exception", ex, nameof(OnPropertyChanged));
        }
    }
}
