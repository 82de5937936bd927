/*
 * Manages one local database file per user. Every repository created through the constructor is
 * opened against that file and later torn down from it. The file name is the user id plus ".db3",
 * resolved through the storage service. InitializeAsync opens each repository in turn.
 * DestroyAsync goes further: it first reads the media records to delete their image and thumbnail
 * files, then destroys the repositories, deletes the database file and finally destroys any extra
 * destroyable services. Both methods log and swallow exceptions, so the Initialized flag is the
 * only sign to a caller of whether the work finished.
 */
using Lightning.MAUI.Core.Contracts;
using Lightning.MAUI.Core.Plugins.LocalStorage;
using Lightning.MAUI.Core.Services.Models.ActivityLog;
using Lightning.MAUI.Core.Services.Models.Claims;
using Lightning.MAUI.Core.Services.Models.Hover;
using Lightning.MAUI.Core.Services.Models.Inspection;
using Lightning.MAUI.Core.Services.Models.Media;
using Lightning.MAUI.Core.Services.Models.Reporting;
using Lightning.MAUI.Core.Services.Models.TimeNotesExpenses;
using Lightning.MAUI.Core.Services.Models.Trackings;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;

namespace Lightning.MAUI.Core.Services
{
    public class DatabaseWorker : IDatabaseWorker
    {
        #region Private Fields

        /// <summary>
        /// Fields are protected, so derived classes can use single repositories; the constructor
        /// also gathers them into Repositories for bulk initialize and destroy.
        /// </summary>
        protected readonly IRepository<Claim> ClaimRepository;
        protected readonly IRepository<MediaAsset> MediaRepository;
        protected readonly IRepository<AssetCategory> AssetCategoryRepository;
        protected readonly IRepository<ClaimAssetCategory> ClaimsAssetCategoryRepository;
        protected readonly IRepository<Form> FormRepository;
        protected readonly IRepository<FormInput> FormInputRepository;
        protected readonly IRepository<FormInputType> FormInputTypeRepository;
        protected readonly IRepository<FormOption> FormOptionRepository;
        protected readonly IRepository<FormOptionType> FormOptionTypeRepository;
        protected readonly IRepository<FormText> FormTextsRepository;
        protected readonly IRepository<FormLineOfBusiness> FormLineOfBusinessRepository;
        protected readonly IRepository<LineOfBusiness> LineOfBusinessRepository;
        protected readonly IRepository<ClaimInputResult> ClaimInputResultRepository;
        protected readonly IRepository<ClaimFormInput> ClaimFormInputRepository;
        protected readonly IRepository<ClaimResult> ClaimResultRepository;
        protected readonly IRepository<Tracking> TrackingRepository;
        protected readonly IRepository<TrackingNote> TrackingNoteRepository;
        protected readonly IRepository<TrackingType> TrackingTypeRepository;
        protected readonly IRepository<WorkCode> WorkCodeRepository;
        protected readonly IRepository<TneEntry> TneEntryRepository;
        protected readonly IRepository<HoverJob> HoverJobRepository;
        protected readonly IRepository<ActivityLogData> ActivityLogRepository;
        protected readonly IRepository<ContentInventorySheetItem> ContentInventorySheetItemRepository;
        protected readonly IRepository<ContentInventoryLog> ContentInventoryLogRepository;
        protected readonly IRepository<ContentInventoryLogItem> ContentInventoryLogItemRepository;
        /// <summary>
        /// Used to resolve the database path and to check for and delete the database and media
        /// files.
        /// </summary>
        protected readonly ILocalStorageService StorageService;
        protected readonly ILogger _Log;

        #endregion

        #region Public Constructors

        public DatabaseWorker(IRepository<Claim> claimRepository,
            IRepository<MediaAsset> mediaRepository,
            IRepository<AssetCategory> assetCategoryRepository,
            IRepository<ClaimAssetCategory> claimsAssetCategoryRepository,
            IRepository<Form> formRepository,
            IRepository<FormInput> formInputRepository,
            IRepository<FormText> formTextsRepository,
            IRepository<FormInputType> formInputTypeRepository,
            IRepository<FormOption> formOptionRepository,
            IRepository<FormOptionType> formOptionTypeRepository,
            IRepository<FormLineOfBusiness> formLineOfBusinessRepository,
            IRepository<LineOfBusiness> lineOfBusinessRepository,
            IRepository<ClaimInputResult> claimInputResultRepository,
            IRepository<ClaimFormInput> claimFormInputRepository,
            IRepository<ClaimResult> claimResultRepository,
            IRepository<Tracking> trackingRepository,
            IRepository<TrackingNote> trackingNoteRepository,
            IRepository<TrackingType> trackingTypeRepository,
            IRepository<WorkCode> workCodeRepository,
            IRepository<TneEntry> tneEntryRepository,
            IRepository<HoverJob> hoverJobRepository,
            IRepository<ActivityLogData> activityLogRepository,
            IRepository<ContentInventorySheetItem> contentInventorySheetItemRepository,
            IRepository<ContentInventoryLog> contentInventoryLogRepository,
            IRepository<ContentInventoryLogItem> contentInventoryLogItemRepository,
            ILocalStorageService storageService,
            ILogger<DatabaseWorker> logProvider)
        {
            // Assigned first because the next line already logs through it.
            _Log = logProvider;

            _Log.LogDebug("Creating DatabaseWorker - {Method}", "ctor");
            ClaimRepository = claimRepository;
            MediaRepository = mediaRepository;
            ClaimsAssetCategoryRepository = claimsAssetCategoryRepository;
            AssetCategoryRepository = assetCategoryRepository;
            FormRepository = formRepository;
            FormInputRepository = formInputRepository;
            FormTextsRepository = formTextsRepository;
            FormInputTypeRepository = formInputTypeRepository;
            FormLineOfBusinessRepository = formLineOfBusinessRepository;
            LineOfBusinessRepository = lineOfBusinessRepository;
            ClaimInputResultRepository = claimInputResultRepository;
            ClaimFormInputRepository = claimFormInputRepository;
            ClaimResultRepository = claimResultRepository;
            FormOptionTypeRepository = formOptionTypeRepository;
            TrackingRepository = trackingRepository;
            TrackingNoteRepository = trackingNoteRepository;
            TrackingTypeRepository = trackingTypeRepository;
            WorkCodeRepository = workCodeRepository;
            TneEntryRepository = tneEntryRepository;
            HoverJobRepository = hoverJobRepository;
            ActivityLogRepository = activityLogRepository;
            ContentInventorySheetItemRepository = contentInventorySheetItemRepository;
            ContentInventoryLogRepository = contentInventoryLogRepository;
            ContentInventoryLogItemRepository = contentInventoryLogItemRepository;
            FormOptionRepository = formOptionRepository;
            StorageService = storageService;

            // The order of this list is the order in which repositories are initialized and
            // destroyed. A repository field that is not added here is skipped by both
            // InitializeAsync and DestroyAsync.
            Repositories = new List<IRepository>
            {
                ClaimRepository,
                MediaRepository,
                AssetCategoryRepository,
                ClaimsAssetCategoryRepository,
                FormRepository,
                FormInputRepository,
                FormInputTypeRepository,
                FormOptionRepository,
                FormOptionTypeRepository,
                FormTextsRepository,
                FormLineOfBusinessRepository,
                LineOfBusinessRepository,
                ClaimInputResultRepository,
                ClaimFormInputRepository,
                ClaimResultRepository,
                TrackingRepository,
                TrackingNoteRepository,
                TrackingTypeRepository,
                WorkCodeRepository,
                TneEntryRepository,
                HoverJobRepository,
                ActivityLogRepository,
                ContentInventorySheetItemRepository,
                ContentInventoryLogRepository,
                ContentInventoryLogItemRepository
            };
        }

        #endregion

        #region Properties

        /// <summary>
        /// Becomes true only after every repository initialized without throwing, and false only
        /// after a complete destroy; a failure in either method leaves the previous value in place.
        /// </summary>
        public bool Initialized { get; protected set; }
        protected IList<IRepository> Repositories { get; }
        /// <summary>
        /// Extra services destroyed after the database file is removed; DestroyAsync treats a null
        /// value as an empty sequence.
        /// </summary>
        protected IEnumerable<IDestroyable> Services { get; private set; }

        #endregion

        #region Methods

        public async Task InitializeAsync(string userId)
        {
            _Log.LogDebug("Initializing data service - " + userId + ".");

            try
            {
                var dbFile = UserIdToDatabasePath(userId);


                // Repositories are opened one after another on the same file. If one throws, the
                // loop stops and the later repositories stay uninitialized. Earlier ones are not
                // rolled back, and Initialized stays false.
                foreach (var repository in Repositories)
                {
                    // Initialize repository
                    await repository.Initialize(dbFile)
                        .ConfigureAwait(false);
                }

                Initialized = true;
                _Log.LogDebug("Data service initialized - " + userId + ".");
            }
            catch (Exception exception)
            {
                // Logged and not rethrown, so callers learn of a failure only through Initialized.
                _Log.LogError(exception, "Exception Initializing DatabaseWorker");
            }
        }

        public async Task DestroyAsync(string userId)
        {
            _Log.LogDebug("Destroying data service - " + userId + ".");

            try
            {
                // DB file is ....../files/user_id.db3
                var dbFile = UserIdToDatabasePath(userId);

                // With no database file there is nothing to clean up, so the method returns before
                // touching repositories, services or Initialized.
                if (!StorageService.Exists(dbFile))
                {
                    return;
                }

                // The media repository is opened on the file here, even if InitializeAsync was
                // never called for this user, so its records can be read before the database that
                // holds the file names is removed.
                await MediaRepository.Initialize(dbFile);

                // Every media record is loaded, because every stored image belonging to this
                // user's database is removed.
                var assetsToDelete = await MediaRepository.GetAllAsync();

                foreach (var asset in assetsToDelete)
                {
                    // delete file at path
                    _Log.LogDebug("Delete asset on path: " + asset.FileName);
                    // Deletes both the thumbnail and the main file for each asset. A throw from
                    // Delete jumps to the catch below and leaves the repositories, the database
                    // file and any remaining media files in place.
                    StorageService.Delete(asset.ThumbnailFilename);
                    StorageService.Delete(asset.FileName);
                }

                // Repositories are destroyed in list order, before the database file they use is
                // deleted.
                foreach (var repository in Repositories)
                {
                    _Log.LogDebug($"Destroy {repository}");
                    await repository.Destroy()
                        .ConfigureAwait(false);
                }

                // remove DB file

                StorageService.Delete(dbFile);

                // Runs only after the database file has been deleted.
                foreach (var service in Services ?? Enumerable.Empty<IDestroyable>())
                {
                    _Log.LogDebug($"Destroy {service}");
                    await service.Destroy()
                        .ConfigureAwait(false);
                }

                // Reached only if every step above completed without an exception.
                Initialized = false;
                _Log.LogDebug("Data service destroyed - " + userId + ".");
            }
            catch (Exception exception)
            {
                _Log.LogError(exception, "Destroy exception");
            }
        }

        /// <summary>
        /// Builds the file name from the user id and lets the storage service resolve the full
        /// path, e.g. user id "u42" becomes GetPath("u42.db3"); InitializeAsync and DestroyAsync
        /// both rely on this to target the same file.
        /// </summary>
        private string UserIdToDatabasePath(string userId)
        {
            return StorageService.GetPath(userId + ".db3");
        }

        #endregion
    }
}
