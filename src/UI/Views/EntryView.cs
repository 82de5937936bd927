/*
 * Sizes the inherited TextEntry with CalculateEntryWidth and places it with AddWithSpan. A failure
 * is logged instead of thrown out of the constructor.
 */
using Lightning.MAUI.Core.Extensions;
using Microsoft.Extensions.Logging;

namespace Lightning.MAUI.UI.Views;

public class EntryView : BaseSecurityView
{
    public EntryView()
    {
        try
        {
            TextEntry.WidthRequest = CalculateEntryWidth(2, 2);
            this.AddWithSpan(TextEntry, 0, 2, 1, 2);
        }
        catch (Exception e)
        {
            Logger.LogException(nameof(EntryView), nameof(Exception), e);
        }
    }
}
