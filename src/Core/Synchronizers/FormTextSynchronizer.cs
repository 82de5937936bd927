/*
 * Binds ServerSourceSynchronizer to FormText items keyed by nullable Guid.
 */
using Lightning.MAUI.Core.Services.Models.Inspection;

namespace Lightning.MAUI.Core.Synchronizers;

public class FormTextSynchronizer : ServerSourceSynchronizer<FormText, Guid?>
{
    public FormTextSynchronizer()
    {
    }
}
