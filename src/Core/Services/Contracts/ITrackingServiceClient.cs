/*
 * Declares the tracking client. It covers create, read, update and delete for Tracking and
 * TrackingNote through both ICrudNew forms keyed by nullable Guid, plus batch submission and
 * tracking-type lookups.
 */
using Lightning.MAUI.Core.Services.Models.Trackings;
using Lightning.MAUI.Core.Shared.Models;

namespace Lightning.MAUI.Core.Services.Contracts;

public interface ITrackingServiceClient : ICrudNew<Tracking>, ICrudNew<Tracking, Guid?>,
    ICrudNew<TrackingNote>, ICrudNew<TrackingNote, Guid?>
{
    Task<ServiceResult> Submit(IEnumerable<TrackingSubmit> items);
    Task<ServiceResult<IList<TrackingType>>> GetAllTrackingTypes();
    Task<ServiceResult<TrackingType>> GetTrackingType(Guid id);
}
