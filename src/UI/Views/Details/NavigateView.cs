/*
 * A detail row that shows a title and, beside it, an extra-info label with the edit navigation
 * image, and responds to taps through the inherited Tap recognizer. The label's text follows the
 * ExtInfo bindable property, and its style can be replaced through InfoStyle.
 */
using System.Runtime.CompilerServices;
using Microsoft.Maui.Controls;
using Lightning.MAUI.Core.Extensions;
using Lightning.MAUI.Resources.Styles;

namespace Lightning.MAUI.UI.Views.Details;

public class NavigateView : ActionView
{
    public NavigateView()
    {
        // Base has various extra bindings that need to access the ExtInfo property, and could be called at any time
        _extInfoLabel = new Label {Style = MainStyles.NeedEditsLabel};

        try
        {
            GestureRecognizers.Add(Tap);

            this.AddWithSpan(TitleLabel, 0, 1, 1, 2);

            HorizontalStackLayout _extInfoWithImageStack = new()
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                Spacing = 10,
                Children =
                {
                    _extInfoLabel,
                    EditNavImage
                }
            };

            this.Add(_extInfoWithImageStack, 3, 0);
        }
        catch (Exception exception)
        {
            // A layout failure is logged rather than thrown, leaving the view partly built.
            Logger.LogException(nameof(BaseClaimDetailView), "Exception", exception, ".ctor");
        }
    }

    private readonly Label _extInfoLabel;

    public static readonly BindableProperty ExtInfoProperty = BindableProperty.Create(
        nameof(ExtInfo),
        typeof(string),
        typeof(NavigateView),
        string.Empty,
        BindingMode.OneWay);

    protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        base.OnPropertyChanged(propertyName);

        // ExtInfo is copied into the label on each change; until the first change the label keeps
        // no text.
        if (propertyName == ExtInfoProperty.PropertyName)
            _extInfoLabel.Text = ExtInfo;
    }

    public string ExtInfo
    {
        get => (string)GetValue(ExtInfoProperty);
        set => SetValue(ExtInfoProperty, value);
    }

    public Style InfoStyle
    {
        // Write-only; the new style replaces the NeedEditsLabel style set in the constructor.
        set => _extInfoLabel.Style = value;
    }
}
