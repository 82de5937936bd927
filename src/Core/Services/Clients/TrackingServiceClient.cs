using Lightning.MAUI.Core.Plugins.Network.Contracts;
using Lightning.MAUI.Core.Services.Contracts;
using Lightning.MAUI.Core.Services.Models.Trackings;
using Lightning.MAUI.Core.Shared.Models;
using System.Threading.Tasks;

namespace Lightning.MAUI.Core.Services.Clients
{
    /// <inheritdoc />
    /// <summary>
    /// Provides access to CRUD functions for Tracking.
    /// </summary>
    public sealed class TrackingServiceClient : BaseClient, ITrackingServiceClient
    {
        #region Constants

        // API
        private const string TRACKING_URL = "tracking/api/v1-tracking/Tracking";
        /// <summary>
        /// TrackingType and TrackingNote use the same service prefix and API version as
        /// TRACKING_URL, so keep all three in step when the version changes.
        /// </summary>
        private const string TRACKING_TYPE_URL = "tracking/api/v1-tracking/TrackingType";
        private const string TRACKING_NOTE_URL = "tracking/api/v1-tracking/TrackingNote";
        #endregion Constants

        #region Private Properties

        private readonly IRestService _RestService;

        #endregion Private Properties

        #region Contructor

        /// <summary>
        /// Constructor
        /// </summary>
        public TrackingServiceClient(IRestService restService)
        {
            _RestService = restService;
        }

        #endregion Contructor

        #region Tracking
        #region ICrud : C

        /// <inheritdoc />
        /// <summary>
        /// Creates an instance of Tracking.
        /// </summary>
        /// <param name="Tracking">Tracking</param>
        /// <returns></returns>
        public Task<ServiceResult> Create(Tracking tracking)
        {
            // The whole Tracking is the POST body, and the typed reply is a plain ServiceResult
            // with no payload.
            return HandleResponse(_RestService.PostAsync<ServiceResult, Tracking>(TRACKING_URL, tracking));
        }

        #endregion ICrud : C

        #region ICrud : R

        /// <inheritdoc />
        /// <summary>
        /// Retrieves listing of Tracking
        /// </summary>
        /// <param name="t">Tracking</param>
        /// <returns></returns>
        public Task<ServiceResult<System.Collections.Generic.IList<Tracking>>> Retrieve(Tracking t)
        {
            // Reads the full Tracking list from the base route with roleLevel 1. No filter is
            // added to the URL.
            return HandleResponse(_RestService.GetAsync<ServiceResult<System.Collections.Generic.IList<Tracking>>>(roleLevel: 1, TRACKING_URL));
        }

        /// <inheritdoc />
        /// <summary>
        /// Returns an instance of Tracking.
        /// </summary>
        /// <param id="id">The unique Tracking ID</param>
        /// <returns></returns>
        public Task<ServiceResult<Tracking>> RetrieveById(System.Guid? id, Tracking t)
        {
            // The id is a path segment here but a query parameter on delete. A null id becomes
            // empty text, so the URL ends in a bare '/'.
            return HandleResponse(_RestService.GetAsync<ServiceResult<Tracking>>(1, $"{TRACKING_URL}/{id}"));
        }

        #endregion ICrud : R

        #region ICrud : U

        /// <inheritdoc />
        /// <summary>
        /// Updates the designated Tracking.
        /// </summary>
        /// <param ID="Tracking">The Tracking to update</param>
        /// <returns></returns>
        public Task<ServiceResult> Update(Tracking tracking)
        {
            // The URL carries no id, so the only way to identify the target is the Id inside the
            // body.
            return HandleResponse(_RestService.PutAsync<ServiceResult, Tracking>(TRACKING_URL, tracking));
        }

        #endregion ICrud : U

        #region ICrud : D

        /// <inheritdoc />
        /// <summary>
        /// Deletes the designated Tracking.
        /// </summary>
        /// <param name="Tracking">The Tracking to delete</param>
        public Task<ServiceResult> Delete(Tracking tracking)
        {
            // Throws NullReferenceException when tracking is null, because Id is read before any
            // request is made.
            return DeleteById(tracking.Id, tracking);
        }

        /// <inheritdoc />
        /// <summary>
        /// Deletes the designated Tracking.
        /// </summary>
        /// <param name="Tracking">The Tracking ID to delete</param>
        public Task<ServiceResult> DeleteById(System.Guid? id, Tracking t)
        {
            // Deletes send the id as '?id=' rather than as a path segment. A null id sends the
            // parameter empty.
            return HandleResponse(_RestService.DeleteAsync<ServiceResult>($"{TRACKING_URL}?id={id}"));
        }

        #endregion ICrud : D

        #region non-ICrud

        public Task<ServiceResult> Submit(System.Collections.Generic.IEnumerable<TrackingSubmit> items)
        {
            // All items go in one POST to '/submit', and the reply is a single ServiceResult for
            // the whole batch, not one per item.
            return HandleResponse(_RestService.PostAsync<ServiceResult, System.Collections.Generic.IEnumerable<TrackingSubmit>>(TRACKING_URL + "/submit", items));
        }
        #endregion non-ICrud

        #endregion Tracking

        #region TrackingType

        #region ICrud : R

        public Task<ServiceResult<System.Collections.Generic.IList<TrackingType>>> GetAllTrackingTypes()
        {
            // '/all' is its own action. The per-id read below puts the id directly after the
            // controller name instead.
            return HandleResponse(_RestService.GetAsync<ServiceResult<System.Collections.Generic.IList<TrackingType>>>(1, TRACKING_TYPE_URL + "/all"));
        }
        /// <inheritdoc />
        /// <summary>
        /// Returns an instance of TrackingType.
        /// </summary>
        /// <param id="id">The unique TrackingType ID</param>
        /// <returns></returns>
        public Task<ServiceResult<TrackingType>> GetTrackingType(System.Guid id)
        {
            // The Guid is not nullable here, so unlike the Tracking reads the URL always has an id
            // segment.
            return HandleResponse(_RestService.GetAsync<ServiceResult<TrackingType>>(1, $"{TRACKING_TYPE_URL}/{id}"));
        }

        #endregion ICrud : R
        #endregion TrackingType

        #region TrackingNote

        #region ICrud : C

        /// <inheritdoc />
        /// <summary>
        /// Creates an instance of TrackingNote.
        /// </summary>
        /// <param name="TrackingNote">TrackingNote</param>
        /// <returns></returns>
        public Task<ServiceResult> Create(TrackingNote trackingNote)
        {
            // Notes use the same create, read, update and delete URL shapes as Tracking, against
            // TRACKING_NOTE_URL.
            return HandleResponse(_RestService.PostAsync<ServiceResult, TrackingNote>(TRACKING_NOTE_URL, trackingNote));
        }

        #endregion ICrud : C

        #region ICrud : R

        /// <inheritdoc />
        /// <summary>
        /// Retrieves listing of TrackingNote
        /// </summary>
        /// <param name="TrackingNote">TrackingNote</param>
        /// <returns></returns>
        public Task<ServiceResult<System.Collections.Generic.IList<TrackingNote>>> Retrieve(TrackingNote t)
        {
            return HandleResponse(_RestService.GetAsync<ServiceResult<System.Collections.Generic.IList<TrackingNote>>>(roleLevel: 1, TRACKING_NOTE_URL));
        }

        /// <inheritdoc />
        /// <summary>
        /// Returns an instance of TrackingNote.
        /// </summary>
        /// <param id="id">The unique TrackingNote ID</param>
        /// <returns></returns>
        public Task<ServiceResult<TrackingNote>> RetrieveById(System.Guid? id, TrackingNote t)
        {
            return HandleResponse(_RestService.GetAsync<ServiceResult<TrackingNote>>(1, $"{TRACKING_NOTE_URL}/{id}"));
        }

        #endregion ICrud : R

        #region ICrud : U

        /// <inheritdoc />
        /// <summary>
        /// Updates the designated TrackingNote.
        /// </summary>
        /// <param ID="TrackingNote">The TrackingNote to update</param>
        /// <returns></returns>
        public Task<ServiceResult> Update(TrackingNote trackingNote)
        {
            return HandleResponse(_RestService.PutAsync<ServiceResult, TrackingNote>(TRACKING_NOTE_URL, trackingNote));
        }

        #endregion ICrud : U

        #region ICrud : D

        /// <inheritdoc />
        /// <summary>
        /// Deletes the designated TrackingNote.
        /// </summary>
        /// <param name="TrackingNote">The TrackingNote to delete</param>
        public Task<ServiceResult> Delete(TrackingNote trackingNote)
        {
            // Throws NullReferenceException when trackingNote is null, before any request is made.
            return DeleteById(trackingNote.Id, trackingNote);
        }

        /// <inheritdoc />
        /// <summary>
        /// Deletes the designated TrackingNote.
        /// </summary>
        /// <param name="TrackingNote">The TrackingNote ID to delete</param>
        public Task<ServiceResult> DeleteById(System.Guid? id, TrackingNote t)
        {
            // Uses the same '?id=' query form as Tracking deletes, and a null id sends it empty.
            return HandleResponse(_RestService.DeleteAsync<ServiceResult>($"{TRACKING_NOTE_URL}?id={id}"));
        }

        #endregion ICrud : D
        #endregion TrackingNote
    }
}
