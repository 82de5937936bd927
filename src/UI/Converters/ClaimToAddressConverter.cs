/*
 * Formats a claim's loss address from its parts and skips blank ones, so no stray separators
 * appear. A non-Claim value gives an empty string.
 */
using System.Linq;
using Lightning.MAUI.Core.Shared.Models.Claims;
using System;
using System.Globalization;

namespace Lightning.MAUI.UI.Converters
{
    /// <summary>
    /// A claim's loss address; a bool parameter of true puts the city line under the street line.
    /// </summary>
    public sealed class ClaimToAddressConverter : Microsoft.Maui.Controls.IValueConverter
    {
        public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            if (value is not Claim claim)
                return string.Empty;

            // Example: LossAddress1 "A", a blank LossAddress2, City "C", State "S" and Zip "Z"
            // give street "A", stateZip "S Z" and city "C, S Z". The result is "A, C, S Z".
            var street = string.Join(" ", new[] { claim.LossAddress1, claim.LossAddress2 }.Where(s => !string.IsNullOrWhiteSpace(s)));
            var stateZip = string.Join(" ", new[] { claim.State, claim.Zip }.Where(s => !string.IsNullOrWhiteSpace(s)));
            var city = string.Join(", ", new[] { claim.City, stateZip }.Where(s => !string.IsNullOrWhiteSpace(s)));
            var separator = parameter is true ? Environment.NewLine : ", ";
            // This filter drops an empty street or city part, so no leading or trailing separator
            // is left. If every part is blank, the result is an empty string.
            return string.Join(separator, new[] { street, city }.Where(s => s.Length > 0));
        }

        public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
