/*
 * Binds ServerSourceSynchronizer to LineOfBusiness items keyed by nullable Guid.
 */
using Lightning.MAUI.Core.Services.Models.Inspection;

namespace Lightning.MAUI.Core.Synchronizers
{
    public class LineOfBusinessSynchronizer : ServerSourceSynchronizer<LineOfBusiness, Guid?>
    {
        public LineOfBusinessSynchronizer()
        {
        }
    }
}
