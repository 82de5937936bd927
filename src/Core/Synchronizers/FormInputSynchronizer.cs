/*
 * Binds ServerSourceSynchronizer to FormInput items keyed by nullable Guid.
 */
using Lightning.MAUI.Core.Services.Models.Inspection;

namespace Lightning.MAUI.Core.Synchronizers;

public class FormInputSynchronizer : ServerSourceSynchronizer<FormInput, Guid?>
{
    public FormInputSynchronizer()
    {
    }
}
