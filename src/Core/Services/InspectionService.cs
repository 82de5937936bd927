/*
 * Runs a claim inspection as a walk through a tree of ClaimFormInput nodes that are copied per
 * claim from form templates. The current node, its input result, the claim result and the selected
 * form are kept as shared state. Initialize loads a claim and builds the form list with
 * completeness. SelectForm finds or creates the claim result and the copied tree, then moves to
 * the tree's root. SelectItem, CompleteContinueButtonPressed and InitializeForFormInputId move
 * between nodes, and each ends in InitializeCurrentNode, which rebuilds ReportItems or the add
 * page and the shared ViewItem. Placeholder nodes are expanded into sub-form copies on demand, and
 * regaining connectivity starts a background sync of the last initialized claim.
 */
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using CommunityToolkit.Mvvm.ComponentModel;
using Lightning.MAUI.Core.Enums;
using Lightning.MAUI.Core.Extensions;
using Lightning.MAUI.Core.Model;
using Lightning.MAUI.Core.Model.ReportItemExtentions;
using Lightning.MAUI.Core.Plugins.Analytics.AppInsights;
using Lightning.MAUI.Core.Services.Enums;
using Lightning.MAUI.Core.Services.Models.Inspection;
using Lightning.MAUI.Core.Services.Models.Media;
using Lightning.MAUI.Core.Shared.Enums;
using Lightning.MAUI.Core.Shared.Models;
using Lightning.MAUI.Resources;
using Microsoft.Extensions.Logging;

namespace Lightning.MAUI.Core.Services;

/// <summary>
/// Navigation state lives in instance fields rather than being passed per call, so one instance
/// serves one inspection flow at a time. SelectForm must run before any method that reads
/// _CurrentNode, _CurrentClaimResult or _SelectedForm.
/// </summary>
public class InspectionService : ObservableObject, IInspectionService
{
    private readonly IClaimFormInputCopyService _ClaimFormInputCopyService;
    private readonly IInputCompletenessCalculatorService _InputCompletenessCalculatorService;
    private readonly IInspectionDataManagerService _InspectionDataManagerService;
    private readonly IClaimsService _ClaimService;
    private readonly ISynchronizationService _SynchronizationService;
    private readonly IAppService _AppService;
    private readonly IMediaService _MediaService;
    private readonly IAuthenticationService _authenticationService;
    private readonly IAppInsightsService _appInsightsService;
    private readonly ILogger<InspectionService> _Log;
    /// <summary>
    /// Guard set for the whole of ToggleMultiSelectOptionWithId, so a second toggle that arrives
    /// while the first is still awaiting saves or deletes returns at once.
    /// </summary>
    private bool isCompletingToggle;
    /// <summary>
    /// Node shown on the current page. It is assigned only in InitializeCurrentNode and read by the
    /// navigation, add, toggle and delete methods to find children.
    /// </summary>
    private ClaimFormInput _CurrentNode;
    /// <summary>
    /// Form input type of the current node. SetUpCompleteButton maps it to a page kind and reads
    /// its ShowComplete flag.
    /// </summary>
    private FormInputType _CurrentViewType;
    /// <summary>
    /// Input result of the current node, created on demand in InitializeCurrentNode. On
    /// single-select pages its FormOptionId holds the chosen option.
    /// </summary>
    private ClaimInputResult _CurrentClaimInputResult;
    /// <summary>
    /// Record for the selected claim and form that owns the copied tree. Its Id is stamped on every
    /// new ClaimInputResult.
    /// </summary>
    private ClaimResult _CurrentClaimResult;
    /// <summary>
    /// Set by SelectForm. It supplies the page type, the icon and area name for nodes without an
    /// asset category, and the form id used for sub-form copies.
    /// </summary>
    private Form _SelectedForm;
    /// <summary>
    /// Cached asset category of the current area. It is refetched only while null and is cleared on
    /// moving to a node whose category is Guid.Empty.
    /// </summary>
    private ClaimAssetCategory _CurrentClaimAssetCategory;

    public InspectionService(IInspectionDataManagerService inspectionDataManagerService,
        IClaimFormInputCopyService claimFormInputCopyService,
        IClaimsService claimService,
        IAppInsightsService appInsightsService,
        ISynchronizationService synchronizationService,
        IAppService appService,
        IInputCompletenessCalculatorService inputCompletenessCalculatorService,
        IMediaService mediaService,
        ILogger<InspectionService> logProvider,
        IAuthenticationService authenticationService)
    {
        // Assigned first because the InspectionLog call on the next line writes through it.
        _Log = logProvider;

        InspectionLog("Creating", "ctor");
        _ClaimService = claimService;
        _appInsightsService = appInsightsService;
        _ClaimFormInputCopyService = claimFormInputCopyService;
        _InputCompletenessCalculatorService = inputCompletenessCalculatorService;
        _InspectionDataManagerService = inspectionDataManagerService;
        _SynchronizationService = synchronizationService;
        _AppService = appService;
        _MediaService = mediaService;
        _authenticationService = authenticationService;
        // Regaining a connection while signed in starts a background sync of the last initialized
        // claim.
        _AppService.ConnectivityChanged += OnConnectivityChanged;
    }

    /// <summary>
    /// CallerMemberName fills method when the caller omits it. Call sites that pass nameof
    /// explicitly get the same text. Output is written at Debug level only.
    /// </summary>
    private void InspectionLog(string message, [CallerMemberName] string method = "?")
    {
        _Log?.LogDebug($"{nameof(InspectionService)} - {method} - {message}");
    }

    /// <summary>
    /// Raised at the end of SetUpCompleteButton with the current node id and the shared ViewItem
    /// instance.
    /// </summary>
    public event EventHandler<(Guid?, ViewItem)> ViewItemUpdatedForNode;

    /// <summary>
    /// Option item that led to the current node. SelectItem sets it just before initializing the
    /// next node.
    /// </summary>
    public OptionItem ParentOptionItem { get; set; } = null;

    /// <summary>
    /// Rows of the current page: option rows on select pages and child-node rows on add pages. It
    /// is replaced wholesale on each page build.
    /// </summary>
    public ObservableCollection<OptionItem> ReportItems { get; } = [];

    /// <summary>
    /// One entry per displayable form with its completeness status, rebuilt by
    /// GetFormsAndCompleteness.
    /// </summary>
    public ObservableCollection<FormItem> FormsAndCompleteness { get; } = [];

    /// <summary>
    /// Placeholder options offered on an add page, ordered by Order. AddItemToForm(string) and
    /// MandatorySelectAddItemTitle use only the first entry.
    /// </summary>
    public ObservableCollection<AddableFormItem> AddableFormItems { get; } = [];

    /// <summary>
    /// Dereferences _CurrentNode without a null check, so it is valid only after a node has been
    /// initialized.
    /// </summary>
    public Guid? CurrentFormInputId => _CurrentNode.Id;

    public ReportPageType CurrentPageType
    {
        get
        {
            // For the Scope form, the page kind depends on whether the breadcrumb still equals the
            // area name. For example, AreaName "Kitchen" with Path "Kitchen" gives Scope, while
            // Path "Kitchen > Floor" gives ScopeInside. A null _SelectedForm falls through to
            // Undefined.
            return _SelectedForm?.NameCode switch
            {
                FormNameCode.Scope => ViewItem?.AreaName == ViewItem?.Path
                    ? ReportPageType.Scope
                    : ReportPageType.ScopeInside,
                FormNameCode.Liability => ReportPageType.Liability,
                FormNameCode.Property => ReportPageType.Property,
                FormNameCode.Demand => ReportPageType.ODA,
                _ => ReportPageType.Undefined,
            };
        }
    }
    public string CurrentPageResult => _CurrentClaimInputResult.Result;
    public string MandatorySelectAddItemTitle
    {
        get
        {
            // Falls back to the resource title when the add page offers no placeholder options.
            return AddableFormItems.FirstOrDefault()?.Name ?? AppResources.MandatorySelectAddTitle;
        }
    }
    public Guid? CurrentPageFormOptionIdResult => _CurrentClaimInputResult.FormOptionId;
    public Guid? CurrentClaimAssetCategoryId => _CurrentNode?.ClaimAssetCategoryId;
    public Guid? CurrentClaimInputResultId => _CurrentClaimInputResult?.Id;
    /// <summary>
    /// A single instance that is mutated in place for every page, so event subscribers always
    /// receive the same reference.
    /// </summary>
    public ViewItem ViewItem { get; } = new ViewItem();
    /// <summary>
    /// Set at the end of Initialize and cleared by Cleanup. It serves both as the re-initialization
    /// guard and as the claim id for connectivity syncs.
    /// </summary>
    public Guid? LastInitializedClaimId {  get; private set; }
    public async Task Initialize()
    {
        InspectionLog($"ClaimId: {_ClaimService?.SelectedClaim?.Id}", nameof(Initialize));
        // Re-entering with the same claim skips reloading. Cleanup resets the guard, so the next
        // call reloads.
        if(_ClaimService.SelectedClaim.Id == LastInitializedClaimId)
        {
            InspectionLog("Service already initialized. Return", nameof(Initialize));
            return;
        }

        // Cleared before the awaited load so the previous claim's forms are not shown during it.
        FormsAndCompleteness.Clear();
        await _InspectionDataManagerService.Initialize(_ClaimService.SelectedClaim.Id.Value);
        GetFormsAndCompleteness();
        // Set only after loading and the list build succeed, so if either throws the guard stays
        // unset and the next call retries.
        LastInitializedClaimId = _ClaimService.SelectedClaim.Id;
    }

    private void OnConnectivityChanged(object sender, EventArgs e)
    {
        using (_Log.LogInOut())
        {
            // Both a connection and an authenticated user are required before syncing.
            if (_AppService.Connected && _authenticationService.IsAuthenticated)
            {
                // Sync is skipped while a report submission for the same claim is running.
                if (!_ClaimService.IsClaimReportSubmissionInProgress(LastInitializedClaimId))
                {
                    _Log.LogInformation($"{nameof(OnConnectivityChanged)}: Synchronizing claim inspection data for Claim ID = {LastInitializedClaimId}");
                    // Runs on the thread pool without being awaited, so the handler returns at
                    // once. The lambda reads LastInitializedClaimId when it executes, not when it
                    // is queued.
                    Task.Run(() => _SynchronizationService.SynchronizeClaimInspection(LastInitializedClaimId));                                        
                }
                else
                {
                    _Log.LogInformation($"{nameof(OnConnectivityChanged)}: Skipping synchronization — report submission is in progress for Claim ID = {LastInitializedClaimId}");
                }
            }
        }
    }

    public void GetFormsAndCompleteness()
    {
        InspectionLog($"Claim: {_ClaimService?.SelectedClaim?.Id}, Online: {_AppService.Connected}", nameof(GetFormsAndCompleteness));
        // Without a selected claim, Undefined is used and normally matches no line of business.
        var lobCode = _ClaimService.SelectedClaim?.LineOfBusinessCode ?? LineOfBusinessCode.Undefined;
        var lob = _InspectionDataManagerService.LineOfBusinesses.FirstOrDefault(x => x.Code == lobCode);
        var serviceType = _ClaimService.SelectedClaim?.ServiceTypeCode ?? ServiceTypeCode.Undefined;
        var forms = new List<Form>();

        // These two service-type codes mark ODA work. The flag decides form visibility through
        // ShouldDisplay.
        bool isOdaServiceType = serviceType is ServiceTypeCode.CXPTask or ServiceTypeCode.CXPTSKPL;
        InspectionLog($"Claim: {_ClaimService?.SelectedClaim?.Id} Online: {_AppService.Connected} LobCode: {lobCode} Lob: {lob?.Id} ServiceType: {serviceType} IsOdaType: {isOdaServiceType}", nameof(GetFormsAndCompleteness));
        if (lob != null)
        {
            // With a matching line of business, only forms linked through FormLineOfBusinesses are
            // kept. Links to missing forms and hidden forms are dropped. If the link list is null,
            // the ?? keeps the empty list.
            forms = _InspectionDataManagerService.FormLineOfBusinesses
                                                    ?.Where(x => x.LineOfBusinessId == lob.Id)?.Select(x =>
                                                        _InspectionDataManagerService.Forms.FirstOrDefault(y => y.Id == x.FormId))
                                                    ?.Where(x => x != null && x.ShouldDisplay(isOdaServiceType))?.ToList() ??
                    forms;
        }
        else
        {
            // With no matching line of business, every form that ShouldDisplay accepts is listed.
            forms = _InspectionDataManagerService.Forms.Where(x => x.ShouldDisplay(isOdaServiceType)).ToList();
        }

        List<FormItem> items = [];
        // Forms are listed alphabetically by Name, for example Demand, Liability, Property, Scope.
        foreach (Form form in forms.OrderBy(x => x.Name))
        {
            InspectionLog($"Claim: {_ClaimService?.SelectedClaim?.Id}, FormId: {form.Id}, Online: {_AppService.Connected}", nameof(GetFormsAndCompleteness));
            // There is one claim result per claim and form. Without one, the form has never been
            // opened and is NotStarted.
            var claimResult = _InspectionDataManagerService.ClaimResults.FirstOrDefault(s =>
                                                          s.ClaimId == _ClaimService.SelectedClaim.Id.Value && s.FormId == form.Id);
            if(claimResult == null)
            {
                items.Add(new FormItem(form, ClaimInputCompletenessStatus.NotStarted));
                continue;
            }

            // The root is the node of that claim result with no parent.
            var rootFormInput = _InspectionDataManagerService.ClaimFormInputs.FirstOrDefault(s =>
                                     s.ClaimResultId == claimResult.Id && s.ParentFormInputId == null);

            // Nothing is created here. The tree is only built when the form is selected, through
            // GetOrCreateDecisionTreeForForm.
            if (rootFormInput == null)
            {
                items.Add(new FormItem(form, ClaimInputCompletenessStatus.NotStarted));
                InspectionLog($"No root node found. Create new.", nameof(GetFormsAndCompleteness));
                continue;
            }

            // Status of the whole tree, taken from its root with the flag pair false, true.
            // Page-level calls in InitializeCurrentNode pass other combinations.
            var complenessResult = _InputCompletenessCalculatorService.GetComplenessStatusForNode(rootFormInput, false, true);
            items.Add(new FormItem(form, complenessResult));
            InspectionLog($"Done completness status for form: {rootFormInput.Id} with status: {complenessResult}",
                nameof(GetFormsAndCompleteness));
        }

        // Swaps in the new list in one step, passing OnPropertyChanged to the extension.
        FormsAndCompleteness.ReplaceWith(items, OnPropertyChanged);
        InspectionLog($"Done checking form and completness - Claim: {_ClaimService?.SelectedClaim?.Id}, Online: {_AppService.Connected}", nameof(GetFormsAndCompleteness));
    }

    public async Task<InspectionView> SelectForm(Form form)
    {
        InspectionLog($"Claim: {_ClaimService?.SelectedClaim?.Id}, FormId: {form?.Id}, Online: {_AppService.Connected}", nameof(SelectForm));
        try
        {
            // Assigned before InitializeCurrentNode, which reads _SelectedForm for the icon and
            // area name of nodes without a category.
            _SelectedForm = form;
            ViewItem.OptionText = form.Description;
            // Title and button are reset here and set again by SetUpViewUIForFormInput and
            // SetUpCompleteButton during node initialization.
            ViewItem.CompleteButtonVisible = false;
            InspectionLog($"Form details. Title: {form.Description}, Btn visible: false",
                nameof(SelectForm));
            // The claim result and copied tree must exist before the root lookup below can find
            // anything.
            await GetOrCreateDecisionTreeForForm(form);

            var nextNode = _InspectionDataManagerService.ClaimFormInputs.FirstOrDefault(s =>
                s.FormId == form.Id && s.ClaimResultId == _CurrentClaimResult.Id &&
                s.ParentFormInputId == null);
            InspectionLog($"Found next node: {nextNode?.Id}.", nameof(SelectForm));
            // A null root makes InitializeCurrentNode throw, which ends in the catch below.
            await InitializeCurrentNode(nextNode);
            var formInputType = _InspectionDataManagerService.FormInputTypes.FirstOrDefault(s =>
                s.Id == _CurrentNode.FormInputTypeId);
            InspectionLog($"Found input type: {formInputType?.Id}.", nameof(SelectForm));
            return formInputType.ToInspectionView();
        }
        catch (Exception e)
        {
            // Any failure is logged and sent to App Insights, and the caller gets
            // InspectionView.Undefined instead of an exception.
            _Log.LogException(nameof(InspectionService), $"Exception selecting Form: {form?.Id}", e,
                nameof(SelectForm));
            _appInsightsService.RecordException(e, "SelectFormexception");
            return InspectionView.Undefined;
        }
    }

    private async Task GetOrCreateDecisionTreeForForm(Form form)
    {
        InspectionLog($"Claim: {_ClaimService?.SelectedClaim?.Id}, FormId: {form?.Id}, Online: {_AppService.Connected}", nameof(GetOrCreateDecisionTreeForForm));
        // Also sets the shared _CurrentClaimResult that later result records and the root lookup
        // in SelectForm use.
        _CurrentClaimResult = await GetOrCreateCurrentClaimResult(form.Id.Value);
        InspectionLog($"Found current claim result: {_CurrentClaimResult?.Id}", nameof(GetOrCreateDecisionTreeForForm));
        // Any node under the claim result counts as an existing tree, so the template is copied at
        // most once per claim result.
        var existingClaimFormInput = _InspectionDataManagerService.ClaimFormInputs.FirstOrDefault(s =>
            s.ClaimResultId == _CurrentClaimResult.Id);
        IEnumerable<ClaimFormInput> claimFormInputs;
        if (existingClaimFormInput == null)
        {
            // Copies the form's template inputs into claim-specific nodes tied to this claim
            // result and claim, then inserts them.
            claimFormInputs = _ClaimFormInputCopyService.ConvertFormInputsToClaimForInputs(
                _InspectionDataManagerService.FormInputs.Where(s => s.FormId == form.Id), _CurrentClaimResult.Id.Value,
                _ClaimService.SelectedClaim.Id.Value);
            await _InspectionDataManagerService.InsertNewClaimFormInputs(claimFormInputs);
            InspectionLog("No input tree were found. Create one.", nameof(GetOrCreateDecisionTreeForForm));
        }
        else
        {
            // The existing tree is only counted for the log. Nothing else is done with it.
            claimFormInputs = _InspectionDataManagerService.ClaimFormInputs.Where(s =>
                s.ClaimResultId == _CurrentClaimResult.Id.Value);
            InspectionLog($"Found claim form inputs tree with {claimFormInputs.Count()} items.", nameof(GetOrCreateDecisionTreeForForm));
        }
    }

    private async Task<ClaimResult> GetOrCreateCurrentClaimResult(Guid formId)
    {
        InspectionLog($"Claim: {_ClaimService?.SelectedClaim?.Id}, FormId: {formId.ToString()}, Online: {_AppService.Connected}", nameof(GetOrCreateCurrentClaimResult));
        // Claim results are keyed by claim and form, so a repeat call for the same form returns
        // the same record.
        var currentClaimResult = _InspectionDataManagerService.ClaimResults.FirstOrDefault(s =>
                                     s.ClaimId == _ClaimService.SelectedClaim.Id.Value &&
                                     s.FormId == formId);

        if (currentClaimResult == null)
        {
            // A new record carries the claim, the form and a UTC start time. Callers use Id.Value
            // of the returned record, so it needs an Id after SaveClaimResult.
            currentClaimResult = new ClaimResult
            {
                ClaimId = _ClaimService.SelectedClaim.Id.Value,
                StartDate = DateTime.UtcNow,
                FormId = formId,
            };
            await _InspectionDataManagerService.SaveClaimResult(currentClaimResult);
            InspectionLog($"No claim result were found. Create one: {currentClaimResult.Id}", nameof(GetOrCreateCurrentClaimResult));
        }
        else
        {
            InspectionLog($"Found claim result: {currentClaimResult.Id}", nameof(GetOrCreateCurrentClaimResult));
        }
        return currentClaimResult;
    }

    public async Task<InspectionView> SelectItem(OptionItem item)
    {
        InspectionLog($"Claim: {_ClaimService?.SelectedClaim?.Id}, OptionItemId: {item.Id}, Online: {_AppService.Connected}", nameof(SelectItem));
        try
        {
            ClaimFormInput nextNode;
            // A FormInput-kind item names a node directly, as CompleteContinueButtonPressed does.
            // Any other kind is an option on the current page.
            if (item.Kind == OptionItemKind.FormInput)
            {
                nextNode = _InspectionDataManagerService.ClaimFormInputs.FirstOrDefault(s =>
                    s.Id == item.Id);
                InspectionLog($"Found next node: {nextNode?.Id} for option kind: {item.Kind}.", nameof(SelectItem));
            }
            else
            {
                var option = _InspectionDataManagerService.FormOptions.FirstOrDefault(s =>
                        s.Id == item.Id);
                InspectionLog($"Found option: {option?.Id} for option kind: {item.Kind}.", nameof(SelectItem));
                // Gallery options open the gallery without saving a selection or moving to another
                // node.
                if(option.GalleryLink)
                {
                    return InspectionView.Gallery;
                }

                // The selection is saved first, so SetUpCompleteButton sees the new FormOptionId
                // on single-select pages.
                await SaveFormInputOption(option);
                SetUpCompleteButton();
                // Preferred target: a real, non-placeholder child of the current node under the
                // chosen option.
                nextNode = _InspectionDataManagerService.ClaimFormInputs.FirstOrDefault(s =>
                    s.ParentFormInputId == _CurrentNode.Id && s.ParentFormOptionId == option.Id &&
                    !s.Placeholder);
                // Any child under the option, placeholder included. It is only used when no real
                // child exists.
                var placeHolderNode = _InspectionDataManagerService.ClaimFormInputs.FirstOrDefault(s =>
                    s.ParentFormInputId == _CurrentNode.Id && s.ParentFormOptionId == option.Id);
                switch (nextNode)
                {
                    case null when placeHolderNode != null:
                        // The copy's root takes the placeholder's parent node and option, so
                        // repeating the real-child query now finds it.
                        await CreateTreeFromPlaceholder(placeHolderNode);
                        nextNode = _InspectionDataManagerService.ClaimFormInputs.FirstOrDefault(s =>
                            s.ParentFormInputId == _CurrentNode.Id && s.ParentFormOptionId == option.Id &&
                            !s.Placeholder);
                        InspectionLog($"No next node found. Create new: {nextNode?.Id}",nameof(SelectItem));
                        break;
                    // The option leads nowhere, so the page stays as it is and Undefined is
                    // returned.
                    case null:
                        InspectionLog("No next node found. We are in the root.", nameof(SelectItem));
                        return InspectionView.Undefined;
                }
            }

            // Recorded before InitializeCurrentNode, so it is already in place when the page is
            // rebuilt.
            ParentOptionItem = item;
            await InitializeCurrentNode(nextNode);
            var formInputType =
                _InspectionDataManagerService.FormInputTypes.FirstOrDefault(s => s.Id == _CurrentNode.FormInputTypeId);
            InspectionLog($"Initialized form input: {formInputType?.Id}", nameof(SelectItem));
            return formInputType.ToInspectionView();
        }
        catch (Exception e)
        {
            _Log.LogException(nameof(InspectionService), $"Exception selecting OptionItem: {item.Id}", e,
                nameof(SelectItem));
            _appInsightsService.RecordException(e,"SelectItemexception");
            return InspectionView.Undefined;
        }
    }

    public async Task AddItemToForm(string customName)
    {
        InspectionLog($"Claim: {_ClaimService?.SelectedClaim?.Id}, CustomName: {customName ?? string.Empty}, Online: {_AppService.Connected}", nameof(AddItemToForm));
        // Always expands the first addable item, and its placeholder is looked up among the
        // current node's children.
        var addableItem = AddableFormItems.FirstOrDefault();
        var subFormRoot = _InspectionDataManagerService.ClaimFormInputs.FirstOrDefault(s =>
            s.ParentFormInputId == _CurrentNode.Id && s.ParentFormOptionId == addableItem.Id);
        // The custom name replaces the generated text-plus-count name of the new sub-tree root.
        await CreateTreeFromPlaceholder(subFormRoot, customName);
        // Options of the current node's option type. InitializeDynamicPage pairs each child node
        // with one of them.
        var nextOptions = _InspectionDataManagerService.FormOptions
            .Where(s => s.FormOptionTypeId == _CurrentNode.FormOptionTypeId).ToList();
        await InitializeDynamicPage(nextOptions);
        InspectionLog($"Initialized form options with {nextOptions.Count} items.", nameof(AddItemToForm));
    }

    public async Task AddItemToForm(AddableFormItem item)
    {
        InspectionLog($"Claim: {_ClaimService?.SelectedClaim?.Id}, Item: {item?.Id}, Type: {item?.GetType().Name}, Online: {_AppService.Connected}", nameof(AddItemToForm));
        // Expands the placeholder under the given item's option, using the default generated name.
        var subFormRoot = _InspectionDataManagerService.ClaimFormInputs.FirstOrDefault(s =>
            s.ParentFormInputId == _CurrentNode.Id && s.ParentFormOptionId == item.Id);
        await CreateTreeFromPlaceholder(subFormRoot);
        var nextOptions = _InspectionDataManagerService.FormOptions
                .Where(s => s.FormOptionTypeId == _CurrentNode.FormOptionTypeId).ToList();
        await InitializeDynamicPage(nextOptions);
        InspectionLog($"Initialized form options with {nextOptions.Count} items.", nameof(AddItemToForm));
    }

    public async Task InitializeForFormInputId(Guid formInputId)
    {
        InspectionLog($"Claim: {_ClaimService?.SelectedClaim?.Id}, FormInputId: {formInputId}, Online: {_AppService.Connected}", nameof(InitializeForFormInputId));
        var currentNode = _InspectionDataManagerService.ClaimFormInputs.FirstOrDefault(s =>
            s.Id == formInputId);
            // If the id is already current, InitializeCurrentNode returns without rebuilding,
            // because no refresh is forced.
            await InitializeCurrentNode(currentNode);
    InspectionLog($"Initialized current node: {currentNode?.Id}.", nameof(InitializeForFormInputId));
    }

    public async Task<InspectionView?> CompleteContinueButtonPressed()
    {
        InspectionLog($"Claim: {_ClaimService?.SelectedClaim?.Id}, Online: {_AppService.Connected}", nameof(CompleteContinueButtonPressed));
        // With a chosen option, continues to the child under that option; otherwise to any child
        // of the node.
        var formChildNode = _CurrentClaimInputResult.FormOptionId != null
            ? _InspectionDataManagerService.ClaimFormInputs.FirstOrDefault(s =>
                s.ParentFormInputId == _CurrentNode.Id && s.ParentFormOptionId == _CurrentClaimInputResult.FormOptionId)
            : _InspectionDataManagerService.ClaimFormInputs.FirstOrDefault(s => s.ParentFormInputId == _CurrentNode.Id);
        if (formChildNode == null)
        {
            InspectionLog("No child node were found.", nameof(CompleteContinueButtonPressed));
            // A null result tells the caller there is no next page.
            return null;
        }
        InspectionLog($"Found child node: {formChildNode.Id}.", nameof(CompleteContinueButtonPressed));
        // Reuses the FormInput path of SelectItem, so no selection is saved on the way.
        return await SelectItem(new OptionItem { Id = formChildNode.Id.Value, Kind = OptionItemKind.FormInput });
    }

    public int NumberOfPagesToGoBack()
    {
        // Both select-add page kinds count as select-type ancestors.
        var specialCases = new HashSet<InspectionView>
        {
            InspectionView.MandatorySelect,
            InspectionView.MultiSelect,
            InspectionView.MandatorySelectAdd,
            InspectionView.MultiSelectAdd,
        };

        // Counts pages up to the nearest select-type ancestor. For example, a MandatorySelect
        // parent gives 1, and a SingleSelect parent under a MultiSelect gives 2. The walk assumes
        // such an ancestor exists: past the root, parentNode becomes null and the next lookup
        // throws.
        var depth = 1;
        var currentFormInputType =
            _InspectionDataManagerService.FormInputTypes.First(s => s.Id == _CurrentNode.FormInputTypeId);
        var parentNode = _InspectionDataManagerService.ClaimFormInputs.FirstOrDefault(s => s.Id == _CurrentNode.ParentFormInputId);
        var parentViewType =
            _InspectionDataManagerService.FormInputTypes.First(s => s.Id == parentNode.FormInputTypeId)
                .ToInspectionView();
        // Each pass climbs one level and checks the page kind of the new ancestor.
        while (!specialCases.Contains(parentViewType))
        {
            depth++;
            parentNode =
                _InspectionDataManagerService.ClaimFormInputs.FirstOrDefault(s =>
                    s.Id == parentNode.ParentFormInputId);
            currentFormInputType =
                _InspectionDataManagerService.FormInputTypes.First(s => s.Id == parentNode.FormInputTypeId);
            parentViewType = currentFormInputType.ToInspectionView();
        }

        InspectionLog($"Num of pages to go back: {depth}.", nameof(NumberOfPagesToGoBack));
        return depth;
    }

    public async Task ClearClaimInputResultsFromClaim(bool shouldClearLocalOnly = true)
    {
        // Lazy query, enumerated again by each of the two loops below.
        var claimResults = _InspectionDataManagerService.ClaimResults.Where(s =>
            s.ClaimId == _ClaimService.SelectedClaim.Id.Value);
        // For each form, the claim result id is taken from the form's first node for this claim.
        // Only Complete input results are deleted here, unlike the partial clear, which deletes
        // them all.
        foreach (var claimInputResults in claimResults.Select(claimResult =>
                     _InspectionDataManagerService.ClaimFormInputs.Where(a =>
                         a.ClaimId == _ClaimService.SelectedClaim.Id.Value && a.FormId == claimResult.FormId))
                     .Select(partialClaimFormInputs =>
                         partialClaimFormInputs.FirstOrDefault().ClaimResultId)
                     .Select(claimResultId =>
                         _InspectionDataManagerService.ClaimInputResults.Where(a =>
                             a.ClaimId == _ClaimService.SelectedClaim.Id.Value && a.Complete &&
                             a.ClaimResultId == claimResultId)))
        {
            // The node list is null, so this call covers input results only. Nodes are removed by
            // the second loop.
            await _InspectionDataManagerService.DeleteInspectionData(claimInputResults, null, shouldClearLocalOnly);
        }

        // For each form, takes the first non-placeholder node in store order and deletes its
        // direct real children. DeleteNodeWithId then removes each child's whole subtree and
        // re-initializes the current node every time.
        foreach (var nodesToDelete in from claimResult in claimResults
                 select _InspectionDataManagerService.ClaimFormInputs.Where(a =>
                     a.ClaimId == _ClaimService.SelectedClaim.Id.Value && a.FormId == claimResult.FormId &&
                     !a.Placeholder).FirstOrDefault()
                     .Id
                 into formId
                 select _InspectionDataManagerService.ClaimFormInputs.Where(a =>
                     a.ParentFormInputId == formId && !a.Placeholder).ToList())
        {
            foreach (var node in nodesToDelete)
            {
                await DeleteNodeWithId(node.Id.Value, true, shouldClearLocalOnly);
            }
        }
        // The form list is rebuilt so the cleared forms show their new status.
        GetFormsAndCompleteness();
        InspectionLog($"Clear claim input results.", nameof(ClearClaimInputResultsFromClaim));
    }

    public async Task ClearPartialClaimInputResultsFromClaim(IEnumerable<string> partialReports, bool shouldClearLocalOnly = true)
    {
        // Forms are matched by Description against FormsAndCompleteness, so that list must already
        // be built. The query is lazy and reads the collection when claimResults is enumerated.
        var partialFormIds = FormsAndCompleteness.Where(a => partialReports.Contains(a.Form.Description)).Select(a => a.Form.Id);
        var claimResults = _InspectionDataManagerService.ClaimResults.Where(s =>
            s.ClaimId == _ClaimService.SelectedClaim.Id.Value && partialFormIds.Contains(s.FormId));
        // Same two-phase clear as the full clear, limited to the matched forms, and every input
        // result is deleted, not just completed ones.
        foreach (var claimInputResults in claimResults.Select(claimResult =>
                     _InspectionDataManagerService.ClaimFormInputs.Where(a =>
                         a.ClaimId == _ClaimService.SelectedClaim.Id.Value && a.FormId == claimResult.FormId))
                     .Select(partialClaimFormInputs =>
                         partialClaimFormInputs.FirstOrDefault().ClaimResultId)
                     .Select(claimResultId =>
                         _InspectionDataManagerService.ClaimInputResults.Where(a =>
                             a.ClaimId == _ClaimService.SelectedClaim.Id.Value &&
                             a.ClaimResultId == claimResultId).ToList()))
        {
            await _InspectionDataManagerService.DeleteInspectionData(claimInputResults, null, shouldClearLocalOnly);
        }

        // Deletes the direct real children of each matched form's first non-placeholder node,
        // including their subtrees.
        foreach (var nodesToDelete in from claimResult in claimResults
                 select _InspectionDataManagerService.ClaimFormInputs.Where(a =>
                     a.ClaimId == _ClaimService.SelectedClaim.Id.Value && a.FormId == claimResult.FormId &&
                     !a.Placeholder).FirstOrDefault()
                     .Id
                 into formId
                 select _InspectionDataManagerService.ClaimFormInputs.Where(a =>
                     a.ParentFormInputId == formId && !a.Placeholder).ToList())
        {
            foreach (var node in nodesToDelete)
            {
                await DeleteNodeWithId(node.Id.Value, true, shouldClearLocalOnly);
            }
        }
        GetFormsAndCompleteness();
        InspectionLog($"Clear partial claim input results.", nameof(ClearPartialClaimInputResultsFromClaim));
    }

    public async Task SetResultForCurrentPage(string result, Guid claimInputResultId, bool complete = false)
    {
        InspectionLog($"Claim: {_ClaimService?.SelectedClaim?.Id}, Result: {result ?? string.Empty}, ClaimInputResultId: {claimInputResultId}, Complete: {complete}, Online: {_AppService.Connected}", nameof(SetResultForCurrentPage));
        // First throws if no input result has this id.
        var claimInputResult = _InspectionDataManagerService.ClaimInputResults.First(s =>
            s.Id == claimInputResultId);
        // An unchanged result that is not being completed is ignored. For example, stored "5" with
        // result "5" and complete false returns here.
        if (result == claimInputResult.Result && !complete)
        {
            InspectionLog($"Found incomplete claim input result: {claimInputResult.Id}. Return.", nameof(SetResultForCurrentPage));
            return;
        }

        // An unchanged result that is already complete is not saved again. Stored "5" not yet
        // complete, with result "5" and complete true, still saves to mark it complete.
        if (result == claimInputResult.Result & complete && claimInputResult.Complete)
        {
            InspectionLog($"Found completed claim input result: {claimInputResult.Id}. Return.", nameof(SetResultForCurrentPage));
            return;
        }

        // Both fields are overwritten, so a changed result passed with complete false clears an
        // earlier Complete flag.
        claimInputResult.Complete = complete;
        claimInputResult.Result = result;
        await _InspectionDataManagerService.SaveClaimInputResult(claimInputResult);
        InspectionLog($"Save claim input result: {claimInputResult.Id}.", nameof(SetResultForCurrentPage));
    }

    public async Task RenameNodeWithId(Guid id, string newName)
    {
        InspectionLog($"Claim: {_ClaimService?.SelectedClaim?.Id}, Node Id: {id}, New Name: {newName ?? string.Empty}, Online: {_AppService.Connected}", nameof(RenameNodeWithId));
        // First throws if the id is unknown.
        var currentNode = _InspectionDataManagerService.ClaimFormInputs.First(s => s.Id == id);
        if (currentNode.ClaimAssetCategoryId != Guid.Empty)
        {
            // The media category rename runs in the background and is not awaited. Only nodes with
            // a category trigger it.
            Task.Run(() => _MediaService.RenameClaimAssetCategory(currentNode.ClaimAssetCategoryId, newName));
        }
        // The saved Name overrides template text in OptionText and in the breadcrumb.
        currentNode.Name = newName;
        await _InspectionDataManagerService.SaveClaimFormInput(currentNode);
        InspectionLog($"Save claim input result: {currentNode.Id} with new name.", nameof(RenameNodeWithId));
    }

    public async Task ToggleMultiSelectOptionWithId(Guid id)
    {
        InspectionLog($"Claim: {_ClaimService?.SelectedClaim?.Id}, OptionId: {id}, Online: {_AppService.Connected}", nameof(ToggleMultiSelectOptionWithId));
        if (isCompletingToggle)
        {
            InspectionLog("Can't toggle multiselect page, completing previos selection.", nameof(ToggleMultiSelectOptionWithId));
            return;
        }

        isCompletingToggle = true;
        // On multi-select pages each chosen option has its own result on the current node, keyed
        // by FormOptionId.
        var result = _InspectionDataManagerService.ClaimInputResults.FirstOrDefault(s =>
            s.ClaimFormInputId == _CurrentNode.Id && s.FormOptionId == id);
        if (result == null)
        {
            // No result yet means the option is being switched on, so a result is created for it.
            result = new ClaimInputResult
            {
                ClaimFormInputId = _CurrentNode.Id.Value,
                Timestamp = DateTime.Now,
                FormOptionId = id,
                ClaimId = _ClaimService.SelectedClaim.Id.Value,
                ClaimResultId = _CurrentClaimResult.Id.Value,
            };
            await _InspectionDataManagerService.SaveClaimInputResult(result);
            InspectionLog($"No claim input result were found. Create new: {result.Id}.", nameof(ToggleMultiSelectOptionWithId));
        }
        else
        {
            // Switching an option off removes its result and the real child sub-tree hanging under
            // it, if any.
            var nodeToDelete = _InspectionDataManagerService.ClaimFormInputs.FirstOrDefault(s =>
                s.ParentFormInputId == _CurrentNode.Id && s.ParentFormOptionId == id && !s.Placeholder);
            await _InspectionDataManagerService.DeleteInspectionData(new List<ClaimInputResult> { result }, null, false);
            if (nodeToDelete != null)
            {
                // Reinitialization is skipped here because the forced refresh below rebuilds the
                // page once.
                await DeleteNodeWithId(nodeToDelete.Id.Value, false);
            }
            InspectionLog($"Delete claim input form: {nodeToDelete?.Id} and claim input form: {result.Id}.", nameof(ToggleMultiSelectOptionWithId));
        }

        // A forced refresh recomputes the row statuses after the change.
        await InitializeCurrentNode(_CurrentNode, true);
        isCompletingToggle = false;
        InspectionLog("Toggle done.", nameof(ToggleMultiSelectOptionWithId));
    }

    public async Task DeleteNodeWithId(Guid id, bool shouldReinitialize = true, bool isDeleteLocalOnly = false)
    {
        InspectionLog($"Claim: {_ClaimService?.SelectedClaim?.Id}, Node Id: {id}, shoudReinitialize: {shouldReinitialize}, Online: {_AppService.Connected}", nameof(DeleteNodeWithId));
        // First throws when the id is unknown or belongs to a placeholder, so placeholders cannot
        // be deleted directly.
        var currentNode = _InspectionDataManagerService.ClaimFormInputs.First(s =>
            s.Id == id && !s.Placeholder);

        var nodesToDelete = new List<ClaimFormInput> {currentNode};
        // A media category is deleted only when the option the node hangs under defines an asset
        // category.
        var formOption = _InspectionDataManagerService.FormOptions.FirstOrDefault(s =>
            s.Id == currentNode.ParentFormOptionId);
        if (formOption.AssetCategoryId != null)
        {
            await _MediaService.DeleteClaimAssetCategory(currentNode.ClaimAssetCategoryId); 
        }
        // Placeholder sibling under the same parent and option. Whether it exists decides if nodes
        // are passed to the delete call.
        var placeholderForm =
            _InspectionDataManagerService.ClaimFormInputs.FirstOrDefault(s =>
                s.ParentFormInputId == currentNode.ParentFormInputId && s.ParentFormOptionId == currentNode.ParentFormOptionId &&
                s.Placeholder);
        // Adds every descendant, placeholders included, after the node itself.
        NodesToDeleteForParent(currentNode, nodesToDelete);
        var deletedClaimFormInputIds = new HashSet<Guid?>(nodesToDelete.Select(s => s.Id));
        // Input results of every collected node are deleted together with the nodes.
        var claimInputResultsToDelete = _InspectionDataManagerService.ClaimInputResults
            .Where(s => deletedClaimFormInputIds.Contains(s.ClaimFormInputId))
            .ToList();
        if (placeholderForm == null)
        {
            // Without a placeholder sibling, null is passed in place of the node list, so only the
            // input results go to the delete call.
            nodesToDelete = null;
        }
        await _InspectionDataManagerService.DeleteInspectionData(claimInputResultsToDelete, nodesToDelete, isDeleteLocalOnly);
        InspectionLog($"Deleted {claimInputResultsToDelete.Count} claim input results.", nameof(DeleteNodeWithId));
        if (shouldReinitialize)
        {
            // A forced refresh rebuilds the current page without the deleted rows.
            await InitializeCurrentNode(_CurrentNode, true);
        }
        InspectionLog($"Node has been deleted.", nameof(DeleteNodeWithId));
    }

    public void Cleanup()
    {
        // Only the guard and the form list are reset. The node and form fields keep their values
        // until the next SelectForm.
        LastInitializedClaimId = null;
        FormsAndCompleteness.Clear();
        InspectionLog("", nameof(Cleanup));
    }

    /// <summary>
    /// Depth-first collection into the caller's list: children are appended, then each is recursed
    /// into. For example, A with children B and C, where B has D, gives [A, B, C, D].
    /// </summary>
    private void NodesToDeleteForParent(ClaimFormInput parentNode, List<ClaimFormInput> currentNodesToDelete)
    {
        InspectionLog($"Claim: {_ClaimService?.SelectedClaim?.Id}, Online: {_AppService.Connected}", nameof(NodesToDeleteForParent));
        var childrenForms =
            _InspectionDataManagerService.ClaimFormInputs.Where(s =>
                s.ParentFormInputId == parentNode.Id).ToList();
        if (childrenForms.Count == 0)
        {
            InspectionLog("No children forms were found. Return.", nameof(NodesToDeleteForParent));
            return;
        }
        InspectionLog($"Found {childrenForms.Count} children forms.", nameof(NodesToDeleteForParent));
        currentNodesToDelete.AddRange(childrenForms);
        foreach (var form in childrenForms)
        {
            NodesToDeleteForParent(form, currentNodesToDelete);
        }
        InspectionLog("Children forms deleting were completed.", nameof(NodesToDeleteForParent));
    }

    private async Task InitializeCurrentNode(ClaimFormInput currentNode, bool forceRefresh = false)
    {
        InspectionLog($"Claim: {_ClaimService?.SelectedClaim?.Id}, ClaimFormInputId: {currentNode?.Id}, forceRefresh: {forceRefresh}, ClaimAssetCategoryId: {currentNode?.ClaimAssetCategoryId}, Online: {_AppService.Connected}", nameof(InitializeCurrentNode));
        // Throws on a null node. Re-selecting the current node is a no-op unless forceRefresh is
        // set.
        if (_CurrentNode?.Id == currentNode.Id && !forceRefresh)
        {
            InspectionLog("Node already initialized.", nameof(InitializeCurrentNode));
            return;
        }

        // The category is fetched only when the node has one and none is cached. Otherwise the
        // cached category, icon and area name stay as they are.
        if(currentNode.ClaimAssetCategoryId != Guid.Empty && _CurrentClaimAssetCategory == null)
        {
            _CurrentClaimAssetCategory = await _MediaService.GetClaimAssetCategoryByIdAsync(currentNode.ClaimAssetCategoryId);
            ViewItem.IconUrl = _MediaService.AssetCategories.FirstOrDefault(s => s.Id == _CurrentClaimAssetCategory?.AssetCategoryId)?.IconUrl;
            ViewItem.AreaName = currentNode.Name;
            InspectionLog($"Get claim asset category: {_CurrentClaimAssetCategory?.Id}.", nameof(InitializeCurrentNode));
        }
        else if (currentNode.ClaimAssetCategoryId == Guid.Empty)
        {
            // Form-level nodes fall back to the selected form's icon and description as the area.
            _CurrentClaimAssetCategory = null;
            ViewItem.IconUrl = _SelectedForm.IconUrl;
            ViewItem.AreaName = _SelectedForm.Description;
            InspectionLog("Clear claim asset category.", nameof(InitializeCurrentNode));
        }

        var formInputType =
            _InspectionDataManagerService.FormInputTypes.First(s => s.Id == currentNode.FormInputTypeId);
        var inspectionView = formInputType.ToInspectionView();
        _CurrentViewType = formInputType;
        // Tells the media service which category is active, which is Guid.Empty for form-level
        // nodes.
        _MediaService.SelectCategory(currentNode.ClaimAssetCategoryId);
        // Set before the steps below, because the view, button and dynamic-page setup read
        // _CurrentNode.
        _CurrentNode = currentNode;
        // Multi-select nodes can hold several results, one per option, so this picks one of them.
        var result = _InspectionDataManagerService.ClaimInputResults.FirstOrDefault(s =>
            s.ClaimFormInputId == _CurrentNode.Id);

        if (result == null)
        {
            // An empty result is created for a first visit, then re-read from the store, so the
            // field holds the stored instance.
            result = new ClaimInputResult
            {
                ClaimFormInputId = _CurrentNode.Id.Value,
                Timestamp = DateTime.Now,
                ClaimId = _ClaimService.SelectedClaim.Id.Value,
                ClaimResultId = _CurrentClaimResult.Id.Value
            };
            await _InspectionDataManagerService.SaveClaimInputResult(result);
            result = _InspectionDataManagerService.ClaimInputResults.FirstOrDefault(s =>
                s.ClaimFormInputId == _CurrentNode.Id);
            InspectionLog($"No claim input result were found. Create new: {result.Id}.", nameof(InitializeCurrentNode));
        }
        else
        {
            InspectionLog($"Found claim input result: {result.Id}.", nameof(InitializeCurrentNode));
        }

        _CurrentClaimInputResult = result;
        var formOptions = _InspectionDataManagerService.FormOptions.Where(s =>
            s.FormOptionTypeId == _CurrentNode.FormOptionTypeId).ToList();
        // View text and path are set before the button, because SetUpCompleteButton raises
        // ViewItemUpdatedForNode with this ViewItem.
        SetUpViewUIForFormInput(currentNode);
        SetUpCompleteButton();
        InspectionLog($"Found {formOptions.Count} options.", nameof(InitializeCurrentNode));
        // Add pages list child nodes and placeholder options instead of plain options.
        if (inspectionView == InspectionView.MultiSelectAdd || inspectionView == InspectionView.MandatorySelectAdd)
        {
                await InitializeDynamicPage(formOptions);
                InspectionLog($"Initialize dynamic pages for input view: {inspectionView}.", nameof(InitializeCurrentNode));
        }
        else
        {
            InspectionLog($"Get Inspection data - Claim: {_ClaimService?.SelectedClaim?.Id}, ClaimFormInputId: {currentNode.Id}, Online: {_AppService.Connected}", nameof(InitializeCurrentNode));
            // One row per option, with Status filled in below from child progress.
            var reportItems = formOptions.Select(
                s => FormOptopmToReportItemConverter.ToReportItem(s, false)).ToList();
            var childNodes = _InspectionDataManagerService.ClaimFormInputs.Where(s =>
                s.ParentFormInputId == _CurrentNode.Id && !s.Placeholder).ToList();

            InspectionLog($"Found {childNodes.Count} child nodes.", nameof(InitializeCurrentNode));
            InspectionLog($"Set complete - Claim: {_ClaimService?.SelectedClaim?.Id}, ClaimFormInputId: {currentNode.Id}, Online: {_AppService.Connected}", nameof(InitializeCurrentNode));

            // Gallery links get no status.
            foreach (var item in reportItems.Where(item => !item.GalleryLink))
            {
                var formInput =
                    childNodes.FirstOrDefault(s => s.ParentFormOptionId == item.Id);
                ClaimInputCompletenessStatus? completenessResult;
                // Multi-select rows: NotStarted without a result for the option, InProgress with
                // one, and Complete only when the option's child sub-tree computes as Complete. A
                // toggled option with no child stays InProgress.
                if (inspectionView == InspectionView.MultiSelect)
                {
                    var inputResult = _InspectionDataManagerService.ClaimInputResults.FirstOrDefault(s =>
                        s.ClaimFormInputId == _CurrentNode.Id && s.FormOptionId == item.Id);
                    completenessResult = inputResult == null
                        ? ClaimInputCompletenessStatus.NotStarted
                        : ClaimInputCompletenessStatus.InProgress;
                    if (inputResult != null && formInput != null)
                    {
                        var formInputResult =
                            _InputCompletenessCalculatorService.GetComplenessStatusForNode(formInput, true);
                        completenessResult = formInputResult == ClaimInputCompletenessStatus.Complete
                            ? ClaimInputCompletenessStatus.Complete
                            : ClaimInputCompletenessStatus.InProgress;
                    }
                }
                else
                {
                    // On other pages, an option without a real child keeps no status.
                    if (formInput == null)
                    {
                        continue;
                    }

                    completenessResult = _InputCompletenessCalculatorService.GetComplenessStatusForNode(formInput);
                }
                
                // NotStarted leaves Status unset. Other statuses map to "Complete" or "In
                // Progress".
                if (completenessResult != ClaimInputCompletenessStatus.NotStarted)
                {
                    item.Status = completenessResult == ClaimInputCompletenessStatus.Complete
                        ? "Complete"
                        : "In Progress";
                }
                InspectionLog($"Completness has been calculated for {inspectionView} with result: {completenessResult}.", nameof(InitializeCurrentNode));
            }

            // Rows are shown in the options' Order, not in template order.
            ReportItems.ReplaceWith(reportItems.OrderBy(s => s.Order), OnPropertyChanged);
            foreach (var reportItem in ReportItems)
            {
                _Log.LogInfo($"{this}", $"{reportItem}", nameof(InitializeCurrentNode));
            }
        }
        
        InspectionLog($"Node initialized successfully.", nameof(InitializeCurrentNode));
    }

    /// <summary>
    /// Chooses between three button states. A single select with a chosen option shows Complete
    /// only if that option has no child node. A node with no children at all shows Complete. Any
    /// other node shows Continue, visible according to the input type's ShowComplete flag.
    /// </summary>
    private void SetUpCompleteButton()
    {
        InspectionLog($"Claim: {_ClaimService?.SelectedClaim?.Id}, Online: {_AppService.Connected}", nameof(SetUpCompleteButton));
        if (_CurrentViewType.ToInspectionView() == InspectionView.SingleSelect &&
            _CurrentClaimInputResult.FormOptionId != null)
        {
            var optionChildNode = _InspectionDataManagerService.ClaimFormInputs.FirstOrDefault(s =>
                s.ParentFormInputId == _CurrentNode.Id &&
                s.ParentFormOptionId == _CurrentClaimInputResult.FormOptionId);
            if (optionChildNode == null)
            {
                ViewItem.CompleteButtonVisible = true;
                ViewItem.CompleteButtonStyle = CompleteButtonStyle.Complete;
            }
            else
            {
                ViewItem.CompleteButtonVisible = false;
            }
        }
        else if (_InspectionDataManagerService.ClaimFormInputs.Count(s =>
                s.ParentFormInputId == _CurrentNode.Id) == 0)
        {
            ViewItem.CompleteButtonStyle = CompleteButtonStyle.Complete;
            ViewItem.CompleteButtonVisible = true;
        }
        else
        {
            ViewItem.CompleteButtonStyle = CompleteButtonStyle.Continue;
            ViewItem.CompleteButtonVisible = _CurrentViewType.ShowComplete;
        }

        InspectionLog($"Update complete button with state: {(ViewItem.CompleteButtonVisible ? "Visible" : "Hidden")}.", nameof(SetUpCompleteButton));
        // Subscribers receive the node id together with the updated shared ViewItem.
        ViewItemUpdatedForNode?.Invoke(this, (_CurrentNode.Id, ViewItem));
    }

    private void SetUpViewUIForFormInput(ClaimFormInput input)
    {
        var formInputText = _InspectionDataManagerService.FormTexts.FirstOrDefault(s => s.Id == input.FormTextId);
        // A node's own Name, for example a custom added item, takes precedence over the template
        // text.
        ViewItem.OptionText = input.Name ?? formInputText?.Text;
        ViewItem.Hint = formInputText?.Hint;
        // Built from _CurrentNode, which InitializeCurrentNode has already set to this same node.
        ViewItem.Path = CreatePathBreadcrumb(_CurrentNode);
    }

    private async Task InitializeDynamicPage(IList<FormOption> options)
    {
        InspectionLog($"Claim: {_ClaimService?.SelectedClaim?.Id}, Online: {_AppService.Connected}", nameof(InitializeDynamicPage));
        // Pairs each child node, placeholders included, with its parent option. First throws
        // unless every child's ParentFormOptionId is in the given options.
        var nextOptions = options.ToList();
        var childNodes = _InspectionDataManagerService.ClaimFormInputs
            .Where(s => s.ParentFormInputId == _CurrentNode.Id).ToList();
        InspectionLog($"Found {childNodes.Count} child nodes.", nameof(InitializeDynamicPage));
        var childNodeOptions = childNodes.Select(s => new Tuple<ClaimFormInput, FormOption>(s,
            nextOptions.First(o => o.Id == s.ParentFormOptionId))).ToList();

        InspectionLog($"Found {childNodeOptions.Count} node options.", nameof(InitializeDynamicPage));

        // Only real children become rows, named by node text or else by the option's OptionText,
        // with their sub-tree status.
        var reportItems = childNodeOptions
            .Where(s => !s.Item1.Placeholder).Select(s =>
            {
                var reportItem = FormInputToReportItemConverter.ToReportItem(s.Item1, false);
                reportItem.OptionText ??= s.Item2.OptionText;
                var completenessResult = _InputCompletenessCalculatorService.GetComplenessStatusForNode(s.Item1);
                if (completenessResult != ClaimInputCompletenessStatus.NotStarted)
                {
                    reportItem.Status = completenessResult == ClaimInputCompletenessStatus.Complete
                        ? "Complete"
                        : "In Progress";
                }
                // A row counts as custom when a placeholder exists for the same option, meaning it
                // was made from that placeholder.
                reportItem.IsCustom = childNodes.Where(c => c.Placeholder)
                    .Count(p => p.ParentFormOptionId == s.Item1.ParentFormOptionId) > 0;
                return reportItem;
            }).ToList();
        InspectionLog($"Found {reportItems.Count} report items.", nameof(InitializeDynamicPage));

        foreach (var item in reportItems)
        {
            var formInput =
                childNodes.FirstOrDefault(s => s.Id == item.Id);
            // Icons come from the node's asset category, or from the default category when the
            // category record is not found.
            if (formInput != null && formInput.ClaimAssetCategoryId != Guid.Empty)
            {
                var assetCategory = await _MediaService.GetClaimAssetCategoryByIdAsync(formInput.ClaimAssetCategoryId);
                var assetCategoryId = (assetCategory?.AssetCategoryId ?? AppConstants.DEFAULT_ASSET_CATEGORY_ID);
                item.IconUrl = _MediaService.AssetCategories.FirstOrDefault(s => s.Id == assetCategoryId)?.IconUrl;
            }
        }

        ReportItems.ReplaceWith(reportItems, OnPropertyChanged);
        // Placeholder options become the add choices offered on this page.
        var placeholderOptions = childNodeOptions.Where(s => s.Item1.Placeholder).Select(s => s.Item2);
        try
        {
            // Options without an Id are skipped. Failures are only logged, and AddableFormItems
            // then keeps its previous contents.
            List<AddableFormItem> addableFormItems = [.. 
                placeholderOptions
                .Where(option => option.Id != null)
                .Select(option => new AddableFormItem(option.Id.Value,option.Order) { Name = option.OptionText })
                .OrderBy(item => item.Order)];

            AddableFormItems.ReplaceWith(addableFormItems, OnPropertyChanged);
        } catch (Exception ex)
        {
            InspectionLog($"Addable form items failed: {ex.Message}", nameof(InitializeDynamicPage));
        }
        
        InspectionLog($"Page has been created.", nameof(InitializeDynamicPage));
    }

    private async Task SaveFormInputOption(FormOption option)
    {
        InspectionLog($"Claim: {_ClaimService?.SelectedClaim?.Id}, FormOptionId: {option.Id}, Online: {_AppService.Connected}", nameof(SaveFormInputOption));
        // Lazy query over the current node's results, used by the select cases.
        var results = _InspectionDataManagerService.ClaimInputResults.Where(s =>
            s.ClaimFormInputId == _CurrentNode.Id);
        var currentInputType =
            _InspectionDataManagerService.FormInputTypes.FirstOrDefault(s => s.Id == _CurrentNode.FormInputTypeId);
        var currentView = currentInputType.ToInspectionView();
        switch (currentView)
        {
            // Re-selecting the same, already completed option fails this guard and falls to
            // default, so nothing is saved.
            case InspectionView.SingleSelect
                when _CurrentClaimInputResult.FormOptionId != option.Id || !_CurrentClaimInputResult.Complete:
                _CurrentClaimInputResult.Complete = true;
                _CurrentClaimInputResult.FormOptionId = option.Id;
                await _InspectionDataManagerService.SaveClaimInputResult(_CurrentClaimInputResult);
                InspectionLog($"Form has been saved.", nameof(SaveFormInputOption));
                return;
            // On these pages each option gets its own result. An option that already has one is
            // left unchanged.
            case InspectionView.MandatorySelect:
            case InspectionView.MultiSelect:
                var existingResult = results.FirstOrDefault(s => s.FormOptionId == option.Id);
                if (existingResult != null)
                {
                    InspectionLog($"Form can't be saved because not all options were completed: {existingResult.Id}.", nameof(SaveFormInputOption));
                    return;
                }

                var newClaimInputResult = new ClaimInputResult
                {
                    ClaimFormInputId = _CurrentNode.Id.Value,
                    Timestamp = DateTime.Now,
                    FormOptionId = option.Id,
                    ClaimId = _ClaimService.SelectedClaim.Id.Value,
                    ClaimResultId = _CurrentClaimResult.Id.Value,
                };
                await _InspectionDataManagerService.SaveClaimInputResult(newClaimInputResult);
                InspectionLog($"Form has been saved.", nameof(SaveFormInputOption));
                break;
            default:
                InspectionLog($"At this point there are no more conditions. Returns without saving.", nameof(SaveFormInputOption));
                break;
        }
    }

    /// <summary>
    /// Expands a placeholder. It copies the sub-form template into claim nodes, grafts the copy's
    /// root onto the placeholder's parent and option, names it, gives every copied node one asset
    /// category and inserts them.
    /// </summary>
    private async Task CreateTreeFromPlaceholder(ClaimFormInput placeHolderNode, string customName = null)
    {
        InspectionLog($"Claim: {_ClaimService?.SelectedClaim?.Id}, Placeholder ClaimFormInputId: {placeHolderNode?.Id}, Custom Name: {customName ?? string.Empty}, Online: {_AppService.Connected}", nameof(CreateTreeFromPlaceholder));
        var subFormId = placeHolderNode.SubFormId;
        var subFormNodes = _InspectionDataManagerService.FormInputs.Where(s =>
            s.FormId == subFormId);
        // Normally the existing claim result of the selected form, so the new nodes join the
        // current tree.
        var claimResult = await GetOrCreateCurrentClaimResult(_SelectedForm.Id.Value);
        var subFormCopy = _ClaimFormInputCopyService.ConvertFormInputsToClaimForInputs(subFormNodes, claimResult.Id.Value,
            _ClaimService.SelectedClaim.Id.Value);
        // First throws if the sub-form has no parentless input.
        var subFormRoot = subFormCopy.First(s => s.ParentFormInputId == null);
        subFormRoot.ParentFormInputId = placeHolderNode.ParentFormInputId;
        subFormRoot.ParentFormOptionId = placeHolderNode.ParentFormOptionId;
        if (customName != null)
        {
            subFormRoot.Name = customName;
        }
        else
        {
            // The default name counts the real siblings already under the same option of the
            // current node, which is where callers find the placeholder. For example, text
            // "Bedroom" gives "Bedroom" with none, "Bedroom 1" with one and "Bedroom 2" with two.
            var formInputWithTheSameParent =
                _InspectionDataManagerService.ClaimFormInputs.Where(s =>
                        s.ParentFormInputId == _CurrentNode.Id && s.ParentFormOptionId == placeHolderNode.ParentFormOptionId && !s.Placeholder)
                    .ToList();
            var formSufix = formInputWithTheSameParent.Count != 0 
                ? $" {formInputWithTheSameParent.Count}"
                : string.Empty;
            var formInputText = _InspectionDataManagerService.FormTexts.FirstOrDefault(s =>
                s.Id == placeHolderNode.FormTextId);
            subFormRoot.Name = formInputText.Text + formSufix;
        }

        var parentOption = _InspectionDataManagerService.FormOptions.First(s => s.Id == placeHolderNode.ParentFormOptionId);
        Guid claimAssetCategoryId;
        // A new media category, named after the root, is created only when the placeholder has
        // none and its option names a non-empty asset category. Otherwise the placeholder's
        // category, possibly Guid.Empty, is kept.
        if (placeHolderNode.ClaimAssetCategoryId == Guid.Empty && parentOption.AssetCategoryId != null && parentOption.AssetCategoryId != Guid.Empty)
        {
            var claimAssetCategory = await _MediaService.AddClaimsAssetCategory(parentOption.AssetCategoryId, subFormRoot.Name);
            claimAssetCategoryId = claimAssetCategory.Id;
        } else
        {
            claimAssetCategoryId = placeHolderNode.ClaimAssetCategoryId;
        }
        // The whole sub-tree shares one category, so every page in it shows the same area.
        foreach (var node in subFormCopy)
        {
            node.ClaimAssetCategoryId = claimAssetCategoryId;
        }

        await _InspectionDataManagerService.InsertNewClaimFormInputs(subFormCopy);
        InspectionLog($"Tree has been created.", nameof(CreateTreeFromPlaceholder));
    }

    /// <summary>
    /// Climbs to the root, putting each node's name in front. For example, "Scope", "Kitchen" and
    /// "Floor" give " &gt; Scope &gt; Kitchen &gt; Floor", and the leading " &gt; " is then cut
    /// off.
    /// </summary>
    private string CreatePathBreadcrumb(ClaimFormInput currentNode)
    {
        var breadcrumb = "";
        while (currentNode != null)
        {
            var formInputText = _InspectionDataManagerService.FormTexts.FirstOrDefault(s =>
                s.Id == currentNode.FormTextId);
            // A node with neither a Name nor a matching text adds an empty segment.
            var textName = currentNode.Name ?? formInputText?.Text;
            breadcrumb = breadcrumb.Insert(0, " > " + textName);
            currentNode = _InspectionDataManagerService.ClaimFormInputs.FirstOrDefault(s =>
                s.Id == currentNode.ParentFormInputId);
        }

        // The length check leaves an empty string for a null start node.
        if (breadcrumb.Length >= 3)
        {
            breadcrumb = breadcrumb.Remove(0, 3);
        }

        return breadcrumb;
    }

}
