using Lightning.MAUI.Resources;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace Lightning.MAUI.UI.Extensions;

/// <summary>
/// XAML markup extension giving the AppResources text of a key: {ext:Translate Key} or
/// {ext:Translate Text=Key}. An unknown key gives the key itself. Code may call ProvideValue
/// with no service provider.
/// </summary>
[ContentProperty(nameof(Text))]
public class TranslateExtension : IMarkupExtension<string>
{
    public string Text { get; set; }

    public string ProvideValue(IServiceProvider serviceProvider) => Text.Localize();

    object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);
}

/// <summary>
/// Resource keys that code passes to <see cref="UIExtensions.Localize"/>.
/// </summary>
public static class LocalizationConstants
{
    public const string StandardMapType = nameof(StandardMapType);
    public const string SatelliteMapType = nameof(SatelliteMapType);
}
