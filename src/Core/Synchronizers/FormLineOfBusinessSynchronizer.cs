/*
 * Binds ServerSourceSynchronizer to FormLineOfBusiness items keyed by nullable Guid.
 */
using Lightning.MAUI.Core.Services.Models.Inspection;

namespace Lightning.MAUI.Core.Synchronizers;

public class FormLineOfBusinessSynchronizer : ServerSourceSynchronizer<FormLineOfBusiness, Guid?>
{
    public FormLineOfBusinessSynchronizer()
    {
    }
}
