/*
 * Merges TrackingNote items keyed by nullable Guid, supplying only the local lookup that the base
 * synchronizer needs.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Lightning.MAUI.Core.Contracts;
using Lightning.MAUI.Core.Services.Models;
using Lightning.MAUI.Core.Services.Models.Trackings;
using Lightning.MAUI.Core.Synchronizers;

namespace Lightning.MAUI.Core.Synchronizers;

public class TrackingNoteSynchronizer : MergeSynchronizerNew<TrackingNote, Guid?>
{
    /// <summary>
    /// A null id yields a completed null task, so the note is treated as absent locally.
    /// </summary>
    protected override Task<TrackingNote> GetLocalEntity(IRepository<TrackingNote> local, Guid? id) 
    {
        return id.HasValue ? local.FirstOrDefaultAsync(x => x.Id == id) : Task.FromResult<TrackingNote>(null);
    }
}
