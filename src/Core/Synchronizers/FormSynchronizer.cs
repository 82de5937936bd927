/*
 * Binds ServerSourceSynchronizer to Form items keyed by nullable Guid.
 */
using Lightning.MAUI.Core.Services.Models.Inspection;

namespace Lightning.MAUI.Core.Synchronizers;

public class FormSynchronizer : ServerSourceSynchronizer<Form, Guid?>
{
    public FormSynchronizer()
    {
    }
}
