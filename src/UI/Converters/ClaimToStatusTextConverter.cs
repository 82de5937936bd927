/*
 * Turns a bound claim into its progress text through the ClaimProgressDescriptionString extension.
 * Null or any other type gives an empty string.
 */
using Lightning.MAUI.Core.Helpers;
using Lightning.MAUI.Core.Services.Models.Claims;
using System;
using System.Globalization;

namespace Lightning.MAUI.UI.Converters
{
    /// <summary>
    /// A claim's progress as text (ClaimProgressDescriptionString).
    /// </summary>
    public sealed class ClaimToStatusTextConverter : Microsoft.Maui.Controls.IValueConverter
    {
        /// <summary>
        /// The Claim matched here comes from Core.Services.Models.Claims, a different namespace
        /// from the Claim that ClaimToAddressConverter takes.
        /// </summary>
        public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
            => value is Claim claim ? claim.ClaimProgressDescriptionString() : string.Empty;

        public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
