// Stand-in for FFImageLoading.Maui.CachedImage and FFImageLoading.Maui.ImageSourceConverter.
using System.ComponentModel;
using System.Globalization;

namespace FFImageLoading.Maui;

/// <summary>
/// An image view; MAUI's Image does the loading and caching here.
/// </summary>
public class CachedImage : Image
{
}

/// <summary>
/// Turns a string (file name or URI) into an image source, as MAUI's own converter does.
/// </summary>
public class ImageSourceConverter : TypeConverter
{
	readonly Microsoft.Maui.Controls.ImageSourceConverter _converter = new();

	public override bool CanConvertFrom(ITypeDescriptorContext? context, Type sourceType) => _converter.CanConvertFrom(context, sourceType);

	public override object? ConvertFrom(ITypeDescriptorContext? context, CultureInfo? culture, object value) => _converter.ConvertFrom(context, culture, value);
}
