using Lightning.MAUI.Core.Shared.Models;
using Microsoft.Maui.Controls;
using System;
using System.Globalization;

namespace Lightning.MAUI.UI.Converters
{
    /// <summary>
    /// The field report button icon for a claim status: rejected, accepted or the plain report icon.
    /// </summary>
    public sealed class FieldReportRejectApproveIconConverter : Microsoft.Maui.Controls.IValueConverter
    {
        public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
            => ImageSource.FromFile(value switch
            {
                ClaimStatusId.Rejected => "error",
                ClaimStatusId.Accepted => "checkmark_blue",
                _ => "claim_details_field_report"
            });

        public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
