/*
 * Keeps an in-memory copy of the inspection form catalog and of one claim's input, input-result
 * and claim-result rows, and writes that claim's changes to local repositories. Initialize sets
 * the current claim, loads each catalog table in full and loads the claim tables filtered by that
 * claim id. Each save, insert or delete writes to its repository, reloads the affected claim
 * table, and, only when the app reports a connection, starts a background synchronization it does
 * not wait for. Cleanup clears the claim id and every cached list, so Initialize must run again
 * before the data is used.
 */
using Lightning.MAUI.Core.Contracts;
using Lightning.MAUI.Core.Enums;
using Lightning.MAUI.Core.Services.Models.Inspection;
using Lightning.MAUI.Core.Shared.Models;
using Microsoft.Extensions.Logging;

namespace Lightning.MAUI.Core.Services;

public class InspectionDataManagerService : IInspectionDataManagerService
{
    /// <summary>
    /// Repositories are the source for every cached list below; each cache is refreshed from its
    /// repository rather than edited in place, except the brief in-memory update in
    /// SaveClaimInputResult.
    /// </summary>
    private readonly IAppService _AppService;
    private readonly IRepository<ClaimFormInput> _ClaimFormInputRepository;
    private readonly IRepository<ClaimInputResult> _ClaimInputResultRepository;
    private readonly IRepository<ClaimResult> _ClaimResultRepository;
    private readonly IRepository<FormInput> _FormInputRepository;
    private readonly IRepository<FormInputType> _FormInputTypeRepository;
    private readonly IRepository<FormLineOfBusiness> _FormLineOfBusinessRepository;
    private readonly IRepository<FormOption> _FormOptionRepository;
    private readonly IRepository<FormOptionType> _FormOptionTypeRepository;
    private readonly IRepository<Form> _FormRepository;
    private readonly IRepository<FormText> _FormTextRepository;
    private readonly IRepository<LineOfBusiness> _LineOfBusinessRepository;
    private readonly ILogger<InspectionDataManagerService> _Log;
    private readonly ISynchronizationService _SynchronizationService;
    /// <summary>
    /// Caches start empty so the read-only properties return empty collections, not null, before
    /// Initialize runs and after Cleanup.
    /// </summary>
    private List<ClaimFormInput> _ClaimFormInputs = new List<ClaimFormInput>();
    private List<ClaimInputResult> _ClaimInputResults = new List<ClaimInputResult>();
    private List<ClaimResult> _ClaimResults = new List<ClaimResult>();
    /// <summary>
    /// Guid.Empty until Initialize sets it; every claim-filtered query and every synchronization
    /// call reads this field.
    /// </summary>
    private Guid _CurrentClaimId;
    private List<FormInput> _FormInputs = new();
    private List<FormInputType> _FormInputTypes = new List<FormInputType>();
    private List<FormLineOfBusiness> _FormLineOfBusinesses = new List<FormLineOfBusiness>();
    private List<FormOption> _FormOptions = new List<FormOption>();
    private List<FormOptionType> _FormOptionTypes = new List<FormOptionType>();
    private List<Form> _Forms = new List<Form>();
    private List<FormText> _FormTexts = new List<FormText>();
    private List<LineOfBusiness> _LineOfBusinesses = new List<LineOfBusiness>();
    #region Constructors
    
    public InspectionDataManagerService(IRepository<FormInput> formInputRepository, IRepository<Form> formRepository, IRepository<FormOption> formOptionRepository, IRepository<FormText> formTextRepository,
        IRepository<FormInputType> formInputTypeRepository, IRepository<FormOptionType> formOptionTypeRepository, IRepository<FormLineOfBusiness> formLineOfBusinessRepository, IRepository<LineOfBusiness> lineOfBusinessRepository,
        IRepository<ClaimInputResult> claimInputResultRepository, IRepository<ClaimFormInput> claimFormInputRepository, IRepository<ClaimResult> claimResultRepository, ISynchronizationService synchronizationService, 
        IAppService appService, ILogger<InspectionDataManagerService> logProvider)
    {
        // The logger is assigned first so the creation message below can be written before the
        // other dependencies are stored.
        _Log = logProvider;
        _Log.LogDebug("InspectionDataManagerService - Creating InspectionDataManagerService");
        _FormInputRepository = formInputRepository;
        _FormRepository = formRepository;
        _FormOptionRepository = formOptionRepository;
        _ClaimInputResultRepository = claimInputResultRepository;
        _ClaimFormInputRepository = claimFormInputRepository;
        _FormInputTypeRepository = formInputTypeRepository;
        _FormTextRepository = formTextRepository;
        _FormLineOfBusinessRepository = formLineOfBusinessRepository;
        _LineOfBusinessRepository = lineOfBusinessRepository;
        _ClaimResultRepository = claimResultRepository;
        _FormOptionTypeRepository = formOptionTypeRepository;
        _SynchronizationService = synchronizationService;        
        _AppService = appService;
    }
    
    #endregion

    #region Public Interface   
    
    /// <summary>
    /// Each property returns the list object held right now; because reloads assign new lists to
    /// the fields, a reference a caller kept from earlier keeps showing the old rows.
    /// </summary>
    public IReadOnlyCollection<Form> Forms => _Forms;
    public IReadOnlyCollection<FormInput> FormInputs => _FormInputs;
    public IReadOnlyCollection<FormInputType> FormInputTypes => _FormInputTypes;

    public IReadOnlyCollection<ClaimFormInput> ClaimFormInputs => _ClaimFormInputs;
    public IReadOnlyCollection<ClaimInputResult> ClaimInputResults => _ClaimInputResults;
    public IReadOnlyCollection<ClaimResult> ClaimResults => _ClaimResults;
    public IReadOnlyCollection<FormOption> FormOptions => _FormOptions;
    public IReadOnlyCollection<FormText> FormTexts => _FormTexts;
    public IReadOnlyCollection<FormOptionType> FormOptionTypes => _FormOptionTypes;        
    public IReadOnlyCollection<FormLineOfBusiness> FormLineOfBusinesses => _FormLineOfBusinesses;
    public IReadOnlyCollection<LineOfBusiness> LineOfBusinesses => _LineOfBusinesses;

    /// <inheritdoc />
    public async Task Initialize(Guid claimId)
    {
        _Log.LogDebug($"InspectionDataManagerService - Initializing for claim: {claimId}");
        
        // Set before the claim queries below because their filters read the field, not a local
        // copy.
        _CurrentClaimId = claimId;
        
        // Catalog tables are loaded without a filter, so they are shared by all claims and stay
        // the same across claim tables.
        _FormInputTypes = await _FormInputTypeRepository.GetAllAsync();
        _FormOptions = await _FormOptionRepository.GetAllAsync();
        
        _FormInputs = await _FormInputRepository.GetAllAsync();
        _FormTexts = await _FormTextRepository.GetAllAsync();
        _FormOptionTypes = await _FormOptionTypeRepository.GetAllAsync();    
        _Forms = await _FormRepository.GetAllAsync();                
        _FormLineOfBusinesses = await _FormLineOfBusinessRepository.GetAllAsync();
        _LineOfBusinesses = await _LineOfBusinessRepository.GetAllAsync();

        // Only the three claim tables are filtered, each by the claim id stored above.
        var formInputs = await _ClaimFormInputRepository.WhereAsync(s => _CurrentClaimId == s.ClaimId);
        _ClaimFormInputs = formInputs;

        var inputResults = await _ClaimInputResultRepository.WhereAsync(s => _CurrentClaimId == s.ClaimId);
        _ClaimInputResults = inputResults;
        
        var claimResults = await _ClaimResultRepository.WhereAsync(s => _CurrentClaimId == s.ClaimId);
        _ClaimResults = claimResults;        
    }
    
    /// <inheritdoc />   
    public async Task SaveClaimFormInput(ClaimFormInput claimFormInput)
    {
        _Log.LogDebug($"InspectionDataManagerService - Saving Claim Form Input - ClaimId: {_CurrentClaimId}, ClaimFormInputId: {claimFormInput.Id}, Online: {_AppService.Connected}");
        
        // Update the local database record
        await _ClaimFormInputRepository.SaveAsync(claimFormInput);
        
        // The whole claim list is reloaded rather than patched, so the cache matches the
        // repository after the save, including rows other code wrote.
        var formInputs = await _ClaimFormInputRepository.WhereAsync(s => _CurrentClaimId == s.ClaimId);
        
        _ClaimFormInputs = formInputs;
        
        // Attempt to save the data online only when we are connected
        if (_AppService.Connected)
        {
            // The sync runs on the thread pool and this method returns without awaiting it, so
            // callers only know the local save finished.
            _ = Task.Run(() => _SynchronizationService.SynchronizeEntity(claimFormInput, SourceOfTruth.Mobile, true)).ConfigureAwait(false);
        }
    }

    /// <inheritdoc />   
    public async Task InsertNewClaimFormInputs(IEnumerable<ClaimFormInput> newClaimFormInputs)
    {
        _Log.LogDebug($"InspectionDataManagerService - Inserting new ClaimFormInputs - ClaimId: {_CurrentClaimId}, Online: {_AppService.Connected}");
        
        // Update the local database record
        await _ClaimFormInputRepository.InsertAllAsync(newClaimFormInputs);

        // Reloaded after the bulk insert so the new rows appear in ClaimFormInputs with whatever
        // the repository stored for them.
        var formInputs = await _ClaimFormInputRepository.WhereAsync(s => _CurrentClaimId == s.ClaimId);
        _ClaimFormInputs = formInputs;
        
        // Attempt to save the data online only when we are connected
        if (_AppService.Connected)
        {
            // Synchronize claim inputs
            _ = Task.Run(() => _SynchronizationService.SynchronizeCompatibleTypes<ClaimFormInput, Guid?, Guid>(_CurrentClaimId, SourceOfTruth.Mobile, true)).ConfigureAwait(false);
        }
    }

    /// <inheritdoc />
    public async Task SaveClaimResult(ClaimResult currentClaimResult)
    {
        _Log.LogDebug($"InspectionDataManagerService - Saving ClaimResult - ClaimId: {_CurrentClaimId}, ClaimResultId: {currentClaimResult.Id}, Online: {_AppService.Connected}");
        
        // Update the local database record
        await _ClaimResultRepository.SaveAsync(currentClaimResult).ConfigureAwait(false);

        // Grab the post-save ClaimResults
        var claimResults = await _ClaimResultRepository.WhereAsync(s => _CurrentClaimId == s.ClaimId);
        _ClaimResults = claimResults;

        // Attempt to save the data online only when we are connected
        if (_AppService.Connected)
        {
            _ = Task.Run(() => _SynchronizationService.SynchronizeEntity(currentClaimResult, SourceOfTruth.Mobile, true)).ConfigureAwait(false);
        }
    }
    
    /// <inheritdoc />
    public async Task SaveClaimInputResult(ClaimInputResult claimInputResult)
    {
        _Log.LogDebug($"InspectionDataManagerService - Saving ClaimInputResult - ClaimId: {_CurrentClaimId}, ClaimInputResultId: {claimInputResult.Id}, Online: {_AppService.Connected}");
        
        // Check if a result already exists for this input and update it to keep it on the page
        var index = _ClaimInputResults.IndexOf(claimInputResult);
        if (index == -1)
        {
            // The in-memory list is changed before the database write so readers see the new
            // result while the save is in progress; the reload below then replaces this list
            // entirely.
            _ClaimInputResults.Add(claimInputResult);
        }
        else
        {
            _ClaimInputResults[index] = claimInputResult;
        }   

        // Update the local database record       
        var id = await _ClaimInputResultRepository.SaveAsync(claimInputResult).ConfigureAwait(false);
        
        // Grab the post-save ClaimInputResults
        var claimInputResults = await _ClaimInputResultRepository.WhereAsync(s => _CurrentClaimId == s.ClaimId);
        _ClaimInputResults = claimInputResults;  
        
        // Attempt to save the data online only when we are connected
        if (_AppService.Connected)
        {
            _ = Task.Run(() => _SynchronizationService.SynchronizeEntity(claimInputResult, SourceOfTruth.Mobile, true)).ConfigureAwait(false);
        }
    }

    /// <inheritdoc />
    public async Task DeleteInspectionData(IEnumerable<ClaimInputResult> claimInputResults, IEnumerable<ClaimFormInput> claimFormInputs, bool isDeleteLocalOnly = false)
    {
        _Log.LogDebug($"InspectionDataManagerService - Deleting inspection data - ClaimId: {_CurrentClaimId}, Online: {_AppService.Connected}");
        
        // A null or empty collection skips that table entirely, leaving both the repository and
        // its cache untouched.
        if (claimFormInputs is not null && claimFormInputs.Any())
        {
            // This loop only logs each id. With the Any check and DeleteAllAsync, the sequence is
            // enumerated up to three times, so a lazily built sequence is evaluated on each pass.
            foreach (var cfi in claimFormInputs)
            {
                _Log.LogDebug($"InspectionDataManagerService - Deleting inspection data record - ClaimId: {_CurrentClaimId}, ClaimFormInputId: {cfi.Id}, Online: {_AppService.Connected}");               
            }

            // Form inputs are deleted and reloaded before input results; the two tables are
            // handled independently, so a failure in the second leaves the first already deleted.
            await _ClaimFormInputRepository.DeleteAllAsync(claimFormInputs).ConfigureAwait(false);        
            var formInputs = await _ClaimFormInputRepository.WhereAsync(s => _CurrentClaimId == s.ClaimId);
            _ClaimFormInputs = formInputs;
        }

        if (claimInputResults is not null && claimInputResults.Any())
        {
            await _ClaimInputResultRepository.DeleteAllAsync(claimInputResults).ConfigureAwait(false);        
            var inputResults = await _ClaimInputResultRepository.WhereAsync(s => _CurrentClaimId == s.ClaimId);
            _ClaimInputResults = inputResults;
        }
        
        // Attempt to save the data online only when we are connected
        if (_AppService.Connected && !isDeleteLocalOnly)
        {
            _Log.LogDebug($"{nameof(InspectionDataManagerService)} - Calling backend - ClaimId: {_CurrentClaimId}, Online: {_AppService.Connected}");

            // Synchronize claim inputs and outputs
            var claimId = _CurrentClaimId;
            _ = Task.Run(async() =>  
            {
                // Within the task, input results are synchronized before form inputs, and the
                // second call starts only after the first completes.
                await _SynchronizationService.SynchronizeCompatibleTypes<ClaimInputResult, Guid?, Guid>(claimId, SourceOfTruth.Mobile, true).ConfigureAwait(false);
                await _SynchronizationService.SynchronizeCompatibleTypes<ClaimFormInput, Guid?, Guid>(claimId ,SourceOfTruth.Mobile, true).ConfigureAwait(false);
            }).ConfigureAwait(false);
        }
    }
    
    /// <inheritdoc />
    public void Cleanup()
    {   
        // Only in-memory state is reset; no repository data is deleted here.
        _CurrentClaimId = Guid.Empty;
        
        _Forms = new List<Form>();
        _FormInputs = new List<FormInput>();
        _FormInputTypes = new List<FormInputType>();
        _FormTexts = new List<FormText>();
        _FormLineOfBusinesses = new List<FormLineOfBusiness>();
        _LineOfBusinesses = new List<LineOfBusiness>();        
                
        _ClaimFormInputs = new List<ClaimFormInput>();
        _ClaimInputResults = new List<ClaimInputResult>();
        _ClaimResults = new List<ClaimResult>();        
        _FormOptions = new List<FormOption>();        
        _FormOptionTypes = new List<FormOptionType>();        
    }        
    #endregion
}
