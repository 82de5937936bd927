using System.Globalization;
using Lightning.MAUI.Core.Helpers;
using Lightning.MAUI.Resources;
using Lightning.MAUI.Resources.Styles;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices.Sensors;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Maps;

namespace Lightning.MAUI.UI.Extensions;

/// <summary>
/// Extension methods of the UI layer.
/// </summary>
public static class UIExtensions
{
    #region Resources
    /// <summary>
    /// The AppResources text of a key in the current UI culture; an unknown or empty key gives the
    /// key itself.
    /// </summary>
    public static string Localize(this string key)
    {
        if (string.IsNullOrEmpty(key))
            return string.Empty;

        return AppResources.ResourceManager.GetString(key, CultureInfo.CurrentUICulture) ?? key;
    }
    #endregion

    #region Elements
    /// <summary>
    /// The first element, the given one included, in a breadth-first walk of the logical tree
    /// that matches the predicate; null when none does or the element is null.
    /// </summary>
    public static Element FindFirstChildElement(this Element element, Func<Element, bool> predicate)
    {
        if (element == null)
            return null;

        var queue = new Queue<Element>();
        queue.Enqueue(element);
        while (queue.Count > 0)
        {
            var current = queue.Dequeue();
            if (predicate(current))
                return current;

            foreach (var child in ((IElementController)current).LogicalChildren)
                queue.Enqueue(child);
        }

        return null;
    }

    /// <summary>
    /// An image source reading the given bytes.
    /// </summary>
    public static ImageSource ToImageSource(this byte[] bytes) =>
        ImageSource.FromStream(() => new MemoryStream(bytes));
    #endregion

    #region Report status
    /// <summary>
    /// True for the "Complete" status text of a report item.
    /// </summary>
    public static bool IsComplete(this string status) =>
        status == "Complete" || status == AppResources.CompleteText;

    /// <summary>
    /// True for the "In Progress" status text of a report item.
    /// </summary>
    public static bool IsInProgress(this string status) =>
        status == "In Progress" || status == AppResources.InProgressText;

    /// <summary>
    /// The text colour of a report status: green when complete, orange in progress, grey otherwise.
    /// </summary>
    public static Color ToTextColor(this string status) =>
        status.IsComplete() ? BaseTheme.AlvonexGreenalt
        : status.IsInProgress() ? BaseTheme.AlvonexOrange
        : BaseTheme.InfoGrayTextColor;
    #endregion

    #region Map
    /// <summary>
    /// The map region of a span; a zoom below 1 widens it (0.9 leaves a margin round the claims).
    /// </summary>
    public static MapSpan ConvertToMapSpanWithZoom(this CoreMapSpan span, double zoom) =>
        new(new Location(span.CenterLatitude, span.CenterLongitude), span.LatitudeSpan / zoom, span.LongitudeSpan / zoom);
    #endregion
}
