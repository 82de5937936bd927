/*
 * Binds ServerSourceSynchronizer to FormOptionType items keyed by nullable Guid.
 */
using Lightning.MAUI.Core.Services.Models.Inspection;

namespace Lightning.MAUI.Core.Synchronizers;

public class FormOptionTypeSynchronizer : ServerSourceSynchronizer<FormOptionType, Guid?>
{
    public FormOptionTypeSynchronizer()
    {
    }
}
