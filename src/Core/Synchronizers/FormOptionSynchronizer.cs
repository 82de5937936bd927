/*
 * Binds ServerSourceSynchronizer to FormOption items keyed by nullable Guid.
 */
using Lightning.MAUI.Core.Services.Models.Inspection;

namespace Lightning.MAUI.Core.Synchronizers;

public class FormOptionSynchronizer : ServerSourceSynchronizer<FormOption, Guid?>
{
    public FormOptionSynchronizer()
    {
    }
}
