/*
 * Merge synchronizer for Tracking entities keyed by a nullable Guid. It looks up the local copy by
 * Id and gives the base class a fixed list of field names to ignore during the merge for every
 * entity pair.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Lightning.MAUI.Core.Contracts;
using Lightning.MAUI.Core.Services.Models.Trackings;

namespace Lightning.MAUI.Core.Synchronizers
{
    public class TrackingSynchronizer : MergeSynchronizerNew<Tracking, Guid?>
    {
        private static readonly string[] _IgnoreFields;

        static TrackingSynchronizer()
        {
            // Built once; the same array is returned for every local and remote pair.
            _IgnoreFields =
            [
                "Quantity",
                "TickRange",
            ];
        }

        protected override Task<Tracking?> GetLocalEntity(IRepository<Tracking> local, Guid? id)
        {
            if (!id.HasValue)
            {
                // A null key cannot match a stored row, so no repository query is made.
                return Task.FromResult<Tracking?>(null);
            }

            return local.FirstOrDefaultAsync((Expression<Func<Tracking?, bool>>)(x => x.Id == id));
        }
        
        protected override string[]? GetIgnoreFields(Tracking localEntity, Tracking remoteEntity)
        {
            return _IgnoreFields;
        }
    }
}
