/*
 * Binds ServerSourceSynchronizer to FormInputType items keyed by nullable Guid.
 */
using Lightning.MAUI.Core.Services.Models.Inspection;

namespace Lightning.MAUI.Core.Synchronizers;

public class FormInputTypeSynchronizer : ServerSourceSynchronizer<FormInputType, Guid?>
{
    public FormInputTypeSynchronizer()
    {
    }
}
