/*
 * A detail row whose only added content is the title label; a layout failure in the constructor is
 * logged rather than thrown.
 */
using Microsoft.Maui.Controls;
using Lightning.MAUI.Core.Extensions;

namespace Lightning.MAUI.UI.Views.Details;

public sealed class TitleView : BaseClaimDetailView
{
    public TitleView() : base()
    {
        try
        {
            this.AddWithSpan(TitleLabel, 0, 1, 1, 3);
        }
        catch (Exception exception)
        {
            Logger.LogException(nameof(BaseClaimDetailView), "Exception", exception, ".ctor");
        }
    }
}
